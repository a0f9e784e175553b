using System;
using System.Text;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.InformationModels;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// The class is used to annotate ActualFrameDuration of the DICOM images.
    /// </summary>
    public class ActualFrameDurationExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Storage is used to compare HF annotation that has been modified, created and layout from history file
        /// </summary>
        public const string EntryTagName = "ActualFrameDurationExt";

        #region Constructor

        /// <summary>
        /// Constructor of ActualFrameDurationExt calculator.
        /// </summary>
        public ActualFrameDurationExt()
        {
            // The following entries will be automatically parsed from any XML file that is used to construct annotations - i.e. PmsAnnotations.xml.
            AddTag(Constants.ActualFrameDurationTag);
            DicomTag = Constants.ActualFrameDurationTag;
            LabelID = "string.annotation.ActualFrameDuration";
        }
        #endregion Constructor

        /// <summary>
        /// This method uses the data object to retrieve the information required 
        /// to construct the output shown on the Display.
        /// </summary>
        /// <param name="image">The DICOM data object.</param>
        /// <param name="presentationState">The curved presentation state.</param>
        /// <param name="volume">The volume associated with the annotation.</param>
        /// <param name="parameters">The parameters as defined in the ANNOTATIONS.XML file</param>
        /// <returns>Returns a string representative of the requested parameter.</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            IHierarchicalDataObject imageHierarchicalDataObject = null;
            string formattedResult = string.Empty;

            if (image == null && volume != null)
            {
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStream = volumeSet as IDataObjectStreamable;

                if (dataObjectStream != null)
                {
                    dataObjectStream.StreamToDataObject();
                }

                imageHierarchicalDataObject = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            try
            { 
                Modality = AnnoUtil.GetModality(image, imageHierarchicalDataObject).ToUpper();
                bool gotTag = false;

                IDataObject dobj = null;

                //Please DO NOT use MarkAsReadDobj for finding the value of a dicom tag outside of this DICOM Base class.
                if (image != null)
                {
                    // The image is searched first; only without an image is the first original
                    // image of the volume used.
                    dobj = DAIUtil.FindTagInHierarchy(image, Constants.ActualFrameDurationTag);
                }
                else
                {
                    dobj = DAIUtil.FindTagInHierarchy(imageHierarchicalDataObject, Constants.ActualFrameDurationTag);
                }

                if (dobj != null)
                {
                    // The tag value is in milliseconds.
                    long tempLong = AnnoUtil.GetInt32Value(dobj, Constants.ActualFrameDurationTag, out gotTag); // ms
                    if (gotTag)
                    {
                        // The milliseconds are split into hours, minutes and seconds: 3723456
                        // gives "01:02:03.456" and 60000 gives "00:01:00". Hours do not wrap, so
                        // 100 hours prints as "100".
                        int milliSeconds = (int)(tempLong % 1000);
                        int seconds = (int)(tempLong / 1000) % 60;
                        int minutes = (int)(tempLong / 60000) % 60;
                        int hours = (int)(tempLong / 3600000);

                        // The millisecond part is shown only when it is non-zero.
                        if (milliSeconds > 0)
                        {
                            formattedResult = string.Format("{0:00}:{1:00}:{2:00}.{3:000}", hours, minutes, seconds, milliSeconds);
                        }
                        else
                        {
                            formattedResult = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
                        }

                        sb.AppendFormat(FormatOutput(formattedResult));
                    }
                }
            }
            catch (Exception)
            {
                // Any failure yields an empty annotation.
                return string.Empty;
            }

            return sb.ToString();    
        }
    }
}
