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
    /// The class is used to annotate the acquisition time calculator data.
    /// </summary>
    public class NMAcquisitionTime : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName for acquisition time.
        /// </summary>
        public const string EntryTagName = "NMAcquisitionTime";

        #region Constructor
        /// <summary>
        /// Constructor of NMAcquisitionTime calculator.
        /// </summary>
        public NMAcquisitionTime()
        {
            // The following entries will be automatically parsed from any XML file that is used to construct annotations - i.e. PmsAnnotations.xml.
            DicomTag = Constants.AcquisitionTimeTag;
            LabelID = "string.annotation.AcquisitionTime";
        }
        #endregion Constructor

        #region  ICalculator

        /// <summary>
        /// This method uses the data object to retrieve the information required 
        /// to construct the output shown on the Display.
        /// </summary>
        /// <param name="image">The DICOM data object.</param>
        /// <param name="presentationState">The curved presentation state.</param>
        /// <param name="volume">The volume associated with the annotation.</param>
        /// <param name="parameters">The parameters as defined in the ANNOTATIONS.XML file</param>
        /// <returns>Returns a string representative of the requested parameter.</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume,
            object[] parameters)
        {
            int index = 0;
            StringBuilder sb = new StringBuilder();
            IDataObject dataObject = null;
            IHierarchicalDataObject imageHierarchicalDataObject = null;

            if ((parameters != null) && (parameters.Length > 0))
            {
                if (parameters.Length > 1)
                {
                    // parameters[1] is the viewport index; NM and SPECT values are shown only for
                    // index 0.
                    index = System.Convert.ToInt32((string)parameters[1]);
                }
            }

            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStream = volumeSet as IDataObjectStreamable;

                if (dataObjectStream != null)
                {
                    dataObject = dataObjectStream.StreamToDataObject();
                }

                imageHierarchicalDataObject = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try
            {
                object timeValue = null;

                Modality = AnnoUtil.GetModality(dataObject, imageHierarchicalDataObject).ToUpper();
                
                if(!string.IsNullOrEmpty(Modality))
                {
                    if(Modality.ToUpper() == "NM" || Modality.ToUpper() == "SPECT")
                    {
                        if (index != 0)
                        {
                            return string.Empty;
                        }
                    }
                }

                //Take the acquisition data
                //If not take study data
                NMAcquisitionTimeCalculator acquisitionTimeCalc = new NMAcquisitionTimeCalculator();
                // The acquisition time is tried first; the study time is used only when the
                // acquisition calculator returns null.
                timeValue = acquisitionTimeCalc.Calculate(image, presentationState, volume, parameters);

                if (timeValue == null)
                {
                    NMStudyTimeCalculator dicomStudyTimeCalculator = new NMStudyTimeCalculator();
                    timeValue = dicomStudyTimeCalculator.Calculate(image, presentationState, volume, parameters);

                    if (timeValue != null)
                    {

                        // The fallback value is labelled with the study-time text, so the viewer
                        // can tell it from an acquisition time.
                        string strBuf = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.StudyTime");
                        if (!string.IsNullOrEmpty(strBuf))
                        {
                            sb.AppendFormat("{0}: {1}",strBuf, timeValue.ToString());
                        }
                        else
                        {
                            sb.Append(timeValue.ToString());
                        }
                    }
                }
                else
                {
                    // An acquisition value is labelled with this calculator's own header, if any.
                    if (!string.IsNullOrEmpty(Header))
                    {
                        sb.AppendFormat("{0}: {1}",Header, timeValue.ToString());
                    }
                    else
                    {
                        sb.Append(timeValue.ToString());
                    }                   
                }
            }
            catch
            {
                // Any failure yields an empty annotation.
                return string.Empty;
            }

            return sb.ToString();
        }

        #endregion // ICalculator    
    }
}
