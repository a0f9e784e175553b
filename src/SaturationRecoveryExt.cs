namespace Zentevik.RennoZo.Viewing.Annotators
{
    //--------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// SaturationRecoveryExt: calculator for Saturation Recovery
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //--------------------------------------------------------------------------------------------------------------
    public class SaturationRecoveryExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// The tag is given as a raw number, not through DITag, and the base class shows it with
        /// value type 15.
        /// </summary>
        private const uint DicomTagGEValue = 0x00189024;
        public const string EntryTagName = "SaturationRecoveryExt";
        public SaturationRecoveryExt()
        {
            this.AddTag(DicomTagGEValue);
            DicomTag = DicomTagGEValue;
            ValueType = 15;
            LabelID = "string.annotation.saturationrecovery";
        }
    }
}
