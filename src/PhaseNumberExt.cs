namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculator to find the phase number for gated images
    /// </summary>
    public class PhaseNumberExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Reads a private tag as an integer. All formatting is left to the base calculator.
        /// </summary>
        public new const string EntryTagName = "PhaseNumberExt";

        /// <summary>
        /// Constructor for phase number Extenson 
        /// and stores the tag,valuetype and LabelID
        /// in form members
        /// </summary>
        public PhaseNumberExt()
            : base()
        {
            // The same tag is registered as a dependency and used as the tag that gets displayed.
            AddTag(0x20011008u);
            DicomTag = 0x20011008u;
            ValueType = PmsValueType.Int;
            LabelID = "string.annotation.phasenumber";
        }
    }
}
