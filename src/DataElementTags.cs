namespace Zentevik.RennoZo.InformationModels.Nm
{
    /// <summary>
    /// DICOM data element tags used by the nuclear medicine information model.
    /// </summary>
    public static class DataElementTags
    {
        /// <summary>
        /// Acquisition Date (0008,0022).
        /// </summary>
        public const uint AcquisitionDate = 0x00080022;

        /// <summary>
        /// Acquisition DateTime (0008,002A).
        /// </summary>
        public const uint AcquisitionDateTime = 0x0008002A;

        /// <summary>
        /// Acquisition Time (0008,0032).
        /// </summary>
        public const uint AcquisitionTime = 0x00080032;

        /// <summary>
        /// Content Date (0008,0023).
        /// </summary>
        public const uint ContentDate = 0x00080023;

        /// <summary>
        /// Content Time (0008,0033).
        /// </summary>
        public const uint ContentTime = 0x00080033;

        /// <summary>
        /// Patient's Birth Date (0010,0030).
        /// </summary>
        public const uint PatientBirthDate = 0x00100030;

        /// <summary>
        /// Contrast/Bolus Agent (0018,0010).
        /// </summary>
        public const uint ContrastBolusAgent = 0x00180010;

        /// <summary>
        /// Collimator/grid Name (0018,1180).
        /// </summary>
        public const uint CollimatorGridName = 0x00181180;

        /// <summary>
        /// Collimator Type (0018,1181).
        /// </summary>
        public const uint CollimatorType = 0x00181181;

        /// <summary>
        /// Chemical Shift Sequence (0018,9084).
        /// </summary>
        public const uint ChemicalShiftSequence = 0x00189084;

        /// <summary>
        /// Detector Information Sequence (0054,0022).
        /// </summary>
        public const uint DetectorInformationSequence = 0x00540022;

        /// <summary>
        /// Type of Detector Motion (0054,0202).
        /// </summary>
        public const uint TypeOfDetectorMotion = 0x00540202;

        /// <summary>
        /// Attenuation Correction Method (0054,1101).
        /// </summary>
        public const uint AttenuationCorrectionMethod = 0x00541101;
    }
}
