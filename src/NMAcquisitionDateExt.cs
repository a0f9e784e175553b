using System.Text;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;
namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// The class is used to annotate the nm acquisition data.
    /// </summary>
    public class NMAcquisitionDateExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Storage is used to compare HF annotation that has been modified, created and layout from history file
        /// </summary>
        public const string EntryTagName = "NMAcquisitionDateExt";

        #region Constructor

        /// <summary>
        /// Constructor of NMAcquisitionDateExt calculator.
        /// </summary>
        public NMAcquisitionDateExt()
        {
            // The following entries will be automatically parsed from any XML file that is used to construct annotations - i.e. PmsAnnotations.xml.
            AddTag(InformationModels.Constants.AcquisitionDateTag);
            DicomTag = InformationModels.Constants.AcquisitionDateTag;
            LabelID = "string.annotation.AcquisitionDate";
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
                //Take the acquisition data
                //If not take study data
                NMAcquisitionDateCalculator acquisitionDateCalc = new NMAcquisitionDateCalculator();
                // Unlike NMAcquisitionDate, there is no study-date fallback and no label; a null
                // result gives an empty string.
                Modality = AnnoUtil.GetModality(image, imageHierarchicalDataObject);
                object acquisitionDate = acquisitionDateCalc.Calculate(image, presentationState, volume, parameters);
                      
                if (acquisitionDate != null)
                {
                    sb.Append(acquisitionDate.ToString());
                }
            }
            catch
            {
                // Any failure yields an empty annotation.
                return string.Empty;
            }
            return sb.ToString();
        }
    }
}
