/*
 * Produces the patient birth date annotation, optionally with a label, unless the data is
 * de-identified or anonymized. Calculate checks de-identification first, then the Anonymized flag,
 * so a suppressed birth date is never read from the data. It then resolves a data object from the
 * image or the streamed volume set. Finally it finds the object in that hierarchy that carries the
 * birth date and formats the date as text.
 */
namespace Zentevik.RennoZo.Viewing.Annotators 
{
    using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
    using Zentevik.PmsMip.Private.Viewing.ResourceManager;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
    using Zentevik.RennoZo.InformationModels;
    using Zentevik.RennoZo.InformationModels.Nm;
    using System;
    using System.Text;


    /// <summary>
    /// Extended Class for fetching Patient DateOfBirth
    /// </summary>
    public class DateOfBirthExt : AnnotatorCalculatorBase 
    {
        /// <summary>
        /// name 
        /// </summary>
        public const string EntryTagName = "DateOfBirthExt";

        /// <summary>
        /// The modalities
        /// </summary>
        private string[] modalities;
        /// <summary>
        /// The dicom modality
        /// </summary>
        private string dicomModality = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public DateOfBirthExt () {
            AddTag(DataElementTags.PatientBirthDate);
            DicomTag = DataElementTags.PatientBirthDate;
            LabelID = "string.annotation.DateOfBirth";
        }

        /// <summary>
        /// This method return the patient birthdate from the patient
        /// </summary>
        /// <param name="image">Image to the patient birthdate from</param>
        /// <param name="presentationState">
        /// Not used.
        /// </param>
        /// <param name="volume">
        /// Patient birthdate.
        /// </param>
        /// <param name="parameters">
        /// Not used.
        ///</param>
        /// <returns>Patient birthdate, optionally preceded by the label; null if de-identified or anonymized</returns>
        public override object Calculate (IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            //check anonymization status
            try
            {
                // When no DeIdentifyAction is set, the annotator's state decides
                // de-identification; otherwise the action decides. Either one reporting
                // de-identified data returns null.
                if (this.DeIdentifyAction == null)
                {
                    if (AnnoUtil.IsDeIdentified(Annotator))
                    {
                        return null;
                    }
                }
                else
                {
                    if (AnnoUtil.IsDeIdentified(this.DeIdentifyAction))
                    {
                        return null;
                    }
                }
            }
            catch
            {
                // A failing check also returns null, so an unknown de-identification state hides
                // the birth date.
                return null;
            }
            if (Anonymized)
            {
                return null;
            }
            string labelPatientDOB = string.Empty;
            // Only a null text triggers the fallback; an empty text from the text manager is kept,
            // and the date then appears unlabelled.
            if (IncludeHeader)
            {
                labelPatientDOB = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.DateOfBirth");
                if (labelPatientDOB == null)
                {
                    // The trailing space matters: label and date are appended with no separator,
                    // giving "DOB: " followed by the date text.
                    labelPatientDOB = "DOB: ";
                }
            }
            IDataObject dataObject = null;
            IHierarchicalDataObject hierarchicalDataObject = null;
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                // A null or non-streamable volume set gives no object, and an empty result.
                IVolumeSet volSet = volume.VolumeSet;
                Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable volSetStreamable = volSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetStreamable != null)
                {
                    dataObject = volSetStreamable.StreamToDataObject();
                }
                if (dataObject != null)
                {
                    // The hierarchical fallback comes from the first original image of the first
                    // volume and is fetched only once a streamed object exists.
                    hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
                }
            }
            string dicomPatientBirthDate;
            try
            {
                // With neither image nor volume, nothing is looked up and the method returns an
                // empty string.
                if (dataObject != null)
                {
                    Modality = AnnoUtil.GetModality(dataObject, hierarchicalDataObject).ToUpper();
                    // FindTagInHierarchy gives the object holding the birth date; when none is
                    // found the builder stays empty, and an empty string is returned rather than
                    // null.
                    IDataObject attObj = DAIUtil.FindTagInHierarchy(dataObject, DataElementTags.PatientBirthDate);
                    if (attObj != null)
                    {
                        try
                        {
                            dicomPatientBirthDate = AttributeFormatter.GetTextForAttribute(attObj, DataElementTags.PatientBirthDate, AttributeFormat.Text);
                            // An attribute that is present but formats to empty text returns null,
                            // the same as the de-identified cases.
                            if (!string.IsNullOrEmpty(dicomPatientBirthDate))
                            {
                                if (IncludeHeader)
                                {
                                    sb.AppendFormat("{0}", labelPatientDOB);
                                }
                                sb.AppendFormat("{0}", dicomPatientBirthDate);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    
                }
            }
            catch
            {
                return null;
            }
            return sb.ToString();
        }
    }
}
