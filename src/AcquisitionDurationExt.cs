using System;
using System.Text;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.InformationModels;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// The class is used to annotate AcquisitionDuration of the DICOM images.
    /// </summary>
    public class AcquisitionDurationExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Storage is used to compare HF annotation that has been modified, created and layout from history file
        /// </summary>
        public const string EntryTagName = "AcquisitionDurationExt";

        #region Constructor

        /// <summary>
        /// Constructor of AcquisitionDurationExt calculator.
        /// </summary>
        public AcquisitionDurationExt()
        {
            // The following entries will be automatically parsed from any XML file that is used to construct annotations - i.e. PmsAnnotations.xml.
            LabelID = "string.annotation.AcquisitionDuration";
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
                    // The presence of a frame duration marks a dynamic image, which gets no
                    // acquisition-duration annotation.
                    dobj = DAIUtil.FindTagInHierarchy(image, Constants.ActualFrameDurationTag);
                }
                else
                {
                    dobj = DAIUtil.FindTagInHierarchy(imageHierarchicalDataObject, Constants.ActualFrameDurationTag);
                }

                if (dobj != null)
                {
                    long durationLong = AnnoUtil.GetInt32Value(dobj, Constants.ActualFrameDurationTag, out gotTag); // ms
                    // A frame duration that was read suppresses the annotation; one that cannot be
                    // read leaves it blank too, since the seconds tag is then not tried.
                    if (gotTag)
                    {
                        // Processing the dicom tag for dynamic image is not required.
                        return string.Empty;
                    }
                }
                else
                {
                    if (image != null)
                    {
                        // This tag holds the duration in seconds, and it is read only when no
                        // frame duration is present.
                        dobj = DAIUtil.FindTagInHierarchy(image, 0x00189073); //seconds
                    }
                    else
                    {
                        dobj = DAIUtil.FindTagInHierarchy(imageHierarchicalDataObject, 0x00189073);
                    }

                    if (dobj != null)
                    {
                        // The cast truncates to whole seconds: 12.7 gives 12.
                        long durationSeconds = (long)AnnoUtil.GetDoubleValue(dobj, 0x00189073, out gotTag); // s
                        if (gotTag)
                        {
                            string stringSeconds = DisplayEnvironment.Instance.TextManager.GetText("string.tac.seconds");
                            // The label is added only when headers are enabled and the resource
                            // text is not empty, e.g. "Acquisition Duration: 12 s".
                            if (IncludeHeader && !string.IsNullOrEmpty(Header))
                            {
                                sb.AppendFormat("{0}: {1} {2}", Header, durationSeconds, stringSeconds);
                            }
                            else
                            {
                                sb.AppendFormat("{0} {1}", durationSeconds, stringSeconds);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // This returns null on failure, not the empty string the other annotators return.
                return null;
            }

            return sb.ToString();
        }
    }
}
