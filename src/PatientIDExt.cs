using System;
using Zentevik.PmsMip.Private.Base.Utilities.Logging;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates and formats Patient ID .
    /// </summary>
    public class PatientIDExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Hides the base entry name so this calculator is registered under its own name.
        /// </summary>
        public new const string EntryTagName = "PatientIDExt";

        /// <summary>
        /// Initializes a new instance of the PatientIDExt class.
        /// </summary>
        public PatientIDExt()
            : base()
        {
            AddTag(DicomTags.PatientID);
            DicomTag = DicomTags.PatientID;
            ValueType = PmsValueType.String;
            LabelID = "string.annotation.imageinformation.calculator.patientid";
        }

        /// <summary>
        /// Returns the value for Patient ID.
        /// </summary>
        /// <param name="image">Current image data object</param>
        /// <param name="presentationState">Current presentation state data object</param>
        /// <param name="volume">Current volume</param>
        /// <param name="parameters">Calculation parameters</param>
        /// <returns>Patient ID. Or null if unavailable for the specified image and presentation state.</returns>
        public override object Calculate(
            IDataObject image,
            IDataObject presentationState,
            IVolume volume,
            object[] parameters)
        {
            try
            {
                // Without an explicit de-identify action, the annotator's own de-identification
                // state decides whether the ID is hidden.
                if (DeIdentifyAction == null)
                {
                    if (AnnoUtil.IsDeIdentified(Annotator))
                    {
                        return null;
                    }
                }
                else
                {
                    if (AnnoUtil.IsDeIdentified(DeIdentifyAction))
                    {
                        return null;
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                Log.LogFailed(LogEvent.FAILURE, "Class: PatientIDExt, Func: Calculate", ex);
                return null;
            }

            if (Anonymized)
            {
                return null;
            }

            IDataObject dataObject = null;
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                // For volumes, the tag is read from the first original image of the first volume.
                dataObject = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            if (dataObject != null)
            {
                return base.Calculate(dataObject, presentationState, volume, parameters);
            }

            // No image and no volume gives an empty string, while hidden or de-identified data
            // gives null.
            return string.Empty;
        }
    }
}
