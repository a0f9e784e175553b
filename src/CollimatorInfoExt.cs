/*
 * Builds the collimator type text for an NM or PT image or volume. Calculate first moves to the
 * parent of the hierarchical image, or of the streamed volume-set object, and reads the collimator
 * data at that level, branching on the modality found there. NM data keeps the value inside each
 * detector information sequence item, while PT data holds it directly on the parent object. Any
 * other modality gives an empty string, as do a missing parent and an exception.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.RennoZo.InformationModels;
    using Zentevik.RennoZo.InformationModels.Nm;
    using System;
    using System.Text;

    /// <summary>
    /// Class for fetching Collimator information
    /// </summary>
    public class CollimatorInfoExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// name 
        /// </summary>
        public const string EntryTagName = "CollimatorInfoExt";

        /// <summary>
        /// Constructor
        /// </summary>
        public CollimatorInfoExt()
        {
            AddTag(DataElementTags.CollimatorType);
            DicomTag = DataElementTags.CollimatorType;
            // No LabelID is set here, and the text built below carries no label.
            ValueType = (int)CalculatorValueType.String;
        }

        /// <summary>
        /// This method return the collimator information
        /// </summary>
        /// <param name="image">Image to get the collimator information from</param>
        /// <param name="presentationState">
        /// Not used.
        /// </param>
        /// <param name="volume">
        /// Volume to get the collimator information from.
        /// </param>
        /// <param name="parameters">
        /// Not used.
        ///</param>
        /// <returns>Collimator information</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder collimatorText = new StringBuilder();
            IHierarchicalDataObject dataObject = null;
            IHierarchicalDataObject hierarchicalDataObject = null;
            if (image != null)
            {
                // An image that is not an IHierarchicalDataObject has no parent to read, so
                // dataObject stays null and the result is empty.
                var hierarchicalImage = image as IHierarchicalDataObject;
                if (hierarchicalImage != null)
                {
                    dataObject = hierarchicalImage.Parent;
                }
            }
            else if (volume != null)
            {

                // A null or non-streamable volume set gives no object, and an empty result.
                var volumeSetStreamable = volume.VolumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                IDataObject streamedDataObject = volumeSetStreamable != null ? volumeSetStreamable.StreamToDataObject() : null;
                if (streamedDataObject != null)
                {
                    var hierarchicalStreamed = streamedDataObject as IHierarchicalDataObject;
                    if (hierarchicalStreamed != null)
                    {
                        dataObject = hierarchicalStreamed.Parent;
                    }
                    // The volume's first original image is fetched only once a streamed object
                    // exists, and it serves as the hierarchical fallback for the modality lookup.
                    hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
                }
            }
            if (dataObject == null)
            {
                return (collimatorText.ToString());
            }
            try
            {
                // The modality is compared exactly against upper-case codes, hence ToUpper; a
                // lower-case value in the data still matches.
                Modality = AnnoUtil.GetModality(dataObject, hierarchicalDataObject).ToUpper();
                string strValue = string.Empty;
                bool found = false;
                if (Modality.Equals("NM"))
                {

                    // found is reused through this branch: it first reports whether the sequence
                    // exists, then whether an item held the collimator type.
                    IDataObject[] objs = DAIUtil.GetDataObjectArrayValue(dataObject, DataElementTags.DetectorInformationSequence, ref found);

                    if (found && objs != null)
                    {
                        // The first item that holds the tag wins and later detectors are ignored.
                        // If the sequence is present but has no items, found stays true from the
                        // array lookup and the empty strValue is appended, so the text is still
                        // empty.
                        for (int i = 0; i < objs.Length; ++i)
                        {
                            strValue = DAIUtil.GetStringValue(objs[i], DataElementTags.CollimatorType, ref found);
                            if (found)
                            {
                                break;
                            }
                        }
                        if (found)
                        {
                            collimatorText.AppendFormat("{0}", strValue);
                        }

                    }
                }
                else if (Modality.Equals("PT"))
                {
                    strValue = DAIUtil.GetStringValue(dataObject, DataElementTags.CollimatorType, ref found);
                    if (found)
                    {
                        collimatorText.AppendFormat("{0}", strValue);
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return collimatorText.ToString();
        }
    }
}
