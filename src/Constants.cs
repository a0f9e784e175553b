namespace Zentevik.RennoZo.InformationModels
{
    /// <summary>
    /// DICOM tags shared by the RennoZo information models.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Accession Number (0008,0050).
        /// </summary>
        public const uint AccessionNumberTag = 0x00080050;

        /// <summary>
        /// Acquisition Date (0008,0022).
        /// </summary>
        public const uint AcquisitionDateTag = 0x00080022;

        /// <summary>
        /// Acquisition Time (0008,0032).
        /// </summary>
        public const uint AcquisitionTimeTag = 0x00080032;

        /// <summary>
        /// Actual Frame Duration (0018,1242), in milliseconds.
        /// </summary>
        public const uint ActualFrameDurationTag = 0x00181242;
    }
}
