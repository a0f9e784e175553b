/*
 * Produces the type of detector motion annotation for an image or volume. Calculate resolves a
 * data object from the image or the streamed volume set and searches its nested data objects for
 * the motion attribute. It passes the first value found through FormatOutput. A missing attribute
 * gives null, while a missing volume set, an unstreamable one or an exception gives an empty
 * string.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
    using Zentevik.RennoZo.InformationModels.Nm;
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Class for fetching Detector Motion
    /// </summary>
    public class DetectorMotionExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// name 
        /// </summary>
        public const string EntryTagName = "DetectorMotionExt";

        /// <summary>
        /// Constructor
        /// </summary>
        public DetectorMotionExt()
        {
            AddTag(DataElementTags.TypeOfDetectorMotion);
            DicomTag = DataElementTags.TypeOfDetectorMotion;
            ValueType = (int)CalculatorValueType.String;
            LabelID = "string.annotation.DetectorMotion";
        }

        /// <summary>
        /// This method return the Detector Motion from the patient
        /// </summary>
        /// <param name="image">Image to the Detector Motion from</param>
        /// <param name="presentationState">
        /// Not used.
        /// </param>
        /// <param name="volume">
        /// Detector Motion.
        /// </param>
        /// <param name="parameters">
        /// Not used.
        ///</param>
        /// <returns>Detector Motion information</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder motionType = new StringBuilder();
            // Starts as the image, so with neither image nor volume the null object reaches the
            // try block, where any exception becomes an empty string.
            IDataObject dataObject = image;
            IHierarchicalDataObject hierarchicalDataObject = null;

            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return motionType.ToString();
                }
                IVolumeSet volSet = volume.VolumeSet;
                var volSetStreamable = volSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetStreamable != null)
                {
                    dataObject = volSetStreamable.StreamToDataObject();
                }
                if (dataObject == null)
                {
                    return motionType.ToString();
                }
                // The first original image of the first volume is the hierarchical fallback used
                // for the modality lookup.
                hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            try
            {
                // The modality is stored in the base's Modality property before the value lookup,
                // and a failure there also lands in the catch.
                Modality = AnnoUtil.GetModality(dataObject, hierarchicalDataObject).ToUpper();
                string dicomValue = string.Empty;
                List<IDataObject> outlist = new List<IDataObject>();
                // Only the first collected object that actually has the attribute is read; later
                // matches are ignored.
                DAIUtil.FindTagInNestedDataObjects(dataObject, DataElementTags.TypeOfDetectorMotion, outlist);
                if (null != outlist && outlist.Count > 0)
                {
                    foreach (IDataObject dataObj in outlist)
                    {
                        if (dataObj.HasAttribute(DataElementTags.TypeOfDetectorMotion))
                        {
                            dicomValue = AttributeFormatter.GetTextForAttribute(dataObj, DataElementTags.TypeOfDetectorMotion, AttributeFormat.Text);
                            break;
                        }
                    }
                }

                // An absent attribute and one that formats to empty text both end here with null,
                // unlike the empty string returned on exceptions.
                if (string.IsNullOrEmpty(dicomValue))
                {
                    return null;
                }
                motionType.Append(FormatOutput(dicomValue));

            }
            catch (System.Exception)
            {
                return string.Empty;
            }
            return motionType.ToString();
        }

    }
}
