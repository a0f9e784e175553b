/*
 * Shows the metabolite map description found in the items of the MSPC preparation sequence, with a
 * localized header in front. Calculate reads from the image or, when it has none, from the
 * streamed volume set and the first original image of the first volume. It then scans the sequence
 * items and uses the first one that has the description. It returns an empty string when no item
 * has one, and null when an exception is thrown.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class MetaboliteMapDescriptionExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MetaboliteMapDescriptionExt";
        public MetaboliteMapDescriptionExt()
            : base()
        {
            // The description tag is registered, set as DicomTag and typed as String. LabelID uses
            // the same resource key that Calculate asks for its header.
            AddTag(DicomTags.MetaboliteMapDescription);
            DicomTag = DicomTags.MetaboliteMapDescription;
            ValueType = Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation.AnnotationValueType.String;
            LabelID = "string.annotation.metabolitemapdscp";
        }

        /// <summary>
        /// Get Calculated value
        /// </summary>
        /// <param name="image">current image</param>
        /// <param name="presentationState">current data base</param>
        /// <param name="volume">current volume</param>
        /// <param name="parameters">parameters - ignored</param>
        /// <returns>calculated value</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder builder = new StringBuilder();
            string headerStr = string.Empty;

            if (this.IncludeHeader)
            {
                headerStr = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.metabolitemapdscp");
                // Both a null text and an empty text fall back to "Map: ".
                headerStr = string.IsNullOrEmpty(headerStr) ? "Map: " : headerStr;
            }

            // Starts as null rather than as the image, so a call with neither image nor volume
            // reaches the lookups with null.
            IDataObject originalDataObject = null;
            IHierarchicalDataObject firstFrame = null;

            if (image != null)
            {
                originalDataObject = image;
            }
            else if (volume != null)
            {
                // There is no separate null check of the volume set here: a null set makes the
                // as-cast null, originalDataObject stays null and an empty string comes back.
                IVolumeSet volumeSet = volume.VolumeSet;
                Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable volSetDataObjectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetDataObjectStreamable != null)
                {
                    originalDataObject = volSetDataObjectStreamable.StreamToDataObject();
                }

                if (originalDataObject == null)
                {
                    return builder.ToString();
                }

                firstFrame = volume.VolumeSet.Volumes[0].OriginalImages[0]
                    as IHierarchicalDataObject;
            }

            bool addSuccessful = false;

            try
            {
                Modality = AnnoUtil.GetModality(originalDataObject, firstFrame).ToUpper();
                // The sequence is read from originalDataObject only; firstFrame is used just for
                // the modality.
                IDataAttribute mspcAttr = originalDataObject.GetAttribute(DicomTags.MSPCPreparationSequence);
                IDataObject mspcItem = null;

                if (mspcAttr != null)
                {
                    IDataObjectArray metaboliteMapDataArray = (IDataObjectArray)mspcAttr.Value;
                    if (metaboliteMapDataArray != null && metaboliteMapDataArray.NrOfElements > 0)
                    {
                        // Items are checked in order, and the loop stops at the first item that
                        // has the description, so later items are never shown.
                        for (int i = 0; i < metaboliteMapDataArray.NrOfElements; i++)
                        {
                            mspcItem = metaboliteMapDataArray.get_Element(i);
                            if (mspcItem != null && mspcItem.HasAttribute(DicomTags.MetaboliteMapDescription))
                            {
                                IDataAttribute metaboliteMapAttr = mspcItem.GetAttribute(DicomTags.MetaboliteMapDescription);
                                addSuccessful = true;
                                // The header goes directly before the value with no added space,
                                // which is why the default header ends with ": ".
                                builder.AppendFormat("{0}{1}", headerStr, Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetStringRepresentationOfValue(metaboliteMapAttr.Value));
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, for example when the attribute value is not a data object array,
                // gives null.
                return null;
            }

            // When no item had the description, an empty string is returned even if a header was
            // prepared.
            if (!addSuccessful)
            {
                return string.Empty;
            }

            return builder.ToString();
        }
    }
}
