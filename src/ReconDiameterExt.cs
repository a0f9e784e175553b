/*
 * Shows the reconstruction diameter to two decimals with a localized millimetre unit. The data
 * comes from the image or, failing that, from the volume set streamed into a data object, with the
 * first original image serving as the hierarchy for lookups. The method records the upper-cased
 * modality in the base Modality property. It returns an empty string whenever there is no data or
 * no value.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using System;
    using System.Text;
    using Zentevik.PmsMip.Private.Base.Utilities.Logging;
    using Zentevik.PmsMip.Private.Interfaces.Utilities;
    using Zentevik.PmsMip.Private.Viewing.ResourceManager;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

    /// <summary>
    /// Calculates the Reconstruction Diameter that can be displayed in Info Blobs
    /// </summary>
    public class ReconDiameterExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Declared with new, so it hides the base class EntryTagName.
        /// </summary>
        public new const string EntryTagName = "ReconDiameterExt";

        /// <summary>
        /// Constructor for the extension. Default tag used is 0x181100.
        /// Also registers the LabelID and Value Type.
        /// </summary>
        public ReconDiameterExt()
            : base()
        {
            AddTag(DicomTags.ReconstructionDiameter);
            DicomTag = DicomTags.ReconstructionDiameter;
            ValueType = PmsValueType.Float;
            LabelID = "string.annotation.recondiameter";
        }

        /// <summary>
        /// Calculator of the Reconstruction Diameter tag extension.
        /// </summary>
        /// <param name="image">Current image data object</param>
        /// <param name="presentationState">Current presentation state</param>
        /// <param name="volume">Current volume</param>
        /// <param name="parameters">Calculation parameters</param>
        /// <returns>Reconstruction Diameter as xx.xx mm formatted string</returns>
        public override object Calculate(
            IDataObject image,
            IDataObject presentationState,
            IVolume volume,
            object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            // Starting from image means that when both image and volume are null, a null
            // dataObject is passed into the lookups, and any exception ends as an empty string.
            IDataObject dataObject = image;
            IHierarchicalDataObject hierarchicalDataObject = null;
            // The localized unit falls back to "mm" when the text is null or empty.
            string unitText = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.unit.si.millimeter.short");
            if (string.IsNullOrEmpty(unitText))
            {
                unitText = "mm";
            }

            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                // A volume without a set gives an empty string.
                if (volume.VolumeSet == null)
                {
                    return sb.ToString();
                }

                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStreamable = volumeSet as
                    IDataObjectStreamable;
                if (dataObjectStreamable != null)
                {
                    dataObject = dataObjectStreamable.StreamToDataObject();
                }

                // A set that is not streamable, or that streams to null, also gives an empty
                // string.
                if (dataObject == null)
                {
                    return sb.ToString();
                }

                // This runs outside the try. The first volume must exist and hold at least one
                // original image.
                hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0]
                    as IHierarchicalDataObject;
            }

            try
            {
                Modality = AnnoUtil.GetModality(
                    dataObject,
                    hierarchicalDataObject).ToUpper();

                bool hasValue = false;
                // hasValue reports whether the tag was found, so a stored 0 is still shown.
                double value = AnnoUtil.GetDoubleValue(
                            dataObject,
                            hierarchicalDataObject,
                            DicomTags.ReconstructionDiameter,
                            out hasValue);

                if (hasValue)
                {
                    if (IncludeHeader)
                    {
                        // For example, with header "RD" and value 350 this gives "RD 350.00 mm".
                        // F2 follows the current culture's decimal separator.
                        sb.AppendFormat("{0} {1:F2} {2}", this.Header, value, unitText);
                    }
                    else
                    {
                        sb.AppendFormat("{0:F2} {1}", value, unitText);
                    }
                }
                else
                {
                    // A missing tag gives an empty string, as do the exceptions below.
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return sb.ToString();
        }
    }
}
