namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates the Recon Cutoff Value that can be displayed in Info Blobs
    /// </summary>
    public class ReconCutoffExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// Reads a private float tag through DicomValueCalculatorBase, which handles lookup and
        /// formatting.
        /// </summary>
        public new const string EntryTagName = "ReconCutoffExt";

        /// <summary>
        /// Constructor for the Recon Cutoff extension. Default tag used is 70511026.
        /// Also registers the LabelID i.e. "string.pmsSpect.annotation.cutoff" and Value Type Float (13).
        /// </summary>
        public ReconCutoffExt()
            : base()
        {
            Tag = 0x70511026u;
            ValueType = PmsValueType.Float; // Value Type is Float
            LabelID = "string.pmsSpect.annotation.cutoff";
        }
    }
}
