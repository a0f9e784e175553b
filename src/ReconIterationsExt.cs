namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates the Recon Iterations Value that can be displayed in Info Blobs
    /// </summary>
    public class ReconIterationsExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// Reads a private integer tag through DicomValueCalculatorBase, which handles lookup and
        /// formatting.
        /// </summary>
        public new const string EntryTagName = "ReconIterationsExt";

        /// <summary>
        /// Constructor for the Recon Iterations extension. Default tag used is 70511028.
        /// Also registers the LabelID i.e. "string.icmtools.label.iterations" and Value Type Int (5).
        /// </summary>
        public ReconIterationsExt()
            : base()
        {
            Tag = 0x70511028u;
            ValueType = PmsValueType.Int; // Value Type is Int
            LabelID = "string.icmtools.label.iterations";
        }
    }
}
