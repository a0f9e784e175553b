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
        /// The tag is given as a raw number, not through DITag, and the base class shows it as a
        /// string.
        /// </summary>
        private const uint SaturationRecoveryTag = 0x00189024;
        public const string EntryTagName = "SaturationRecoveryExt";
        public SaturationRecoveryExt()
        {
            this.AddTag(SaturationRecoveryTag);
            DicomTag = SaturationRecoveryTag;
            ValueType = PmsValueType.String;
            LabelID = "string.annotation.saturationrecovery";
        }
    }
}
