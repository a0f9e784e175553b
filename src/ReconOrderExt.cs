namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates the Recon Order Value that can be displayed in Info Blobs
    /// </summary>
    public class ReconOrderExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// Reads a private float tag through DicomValueCalculatorBase, which handles lookup and
        /// formatting.
        /// </summary>
        public new const string EntryTagName = "ReconOrderExt";

        /// <summary>
        /// Constructor for the Recon Order extension. Default tag used is 70511027.
        /// Also registers the LabelID i.e. "string.pmsSpect.annotation.order" and Value Type Float (13).
        /// </summary>
        public ReconOrderExt()
            : base()
        {
            Tag = 0x70511027u;
            ValueType = PmsValueType.Float; // Value Type is Float
            LabelID = "string.pmsSpect.annotation.order";
        }
    }
}
