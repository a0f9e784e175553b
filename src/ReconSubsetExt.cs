namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates the Recon Subset Value that can be displayed in Info Blobs
    /// </summary>
    public class ReconSubsetExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// Reads a private integer tag through DicomValueCalculatorBase, which handles lookup and
        /// formatting.
        /// </summary>
        public new const string EntryTagName = "ReconSubsetExt";

        /// <summary>
        /// Constructor for the Recon Subset extension. Default tag used is 70511029.
        /// Also registers the LabelID i.e. "string.pmsSpect.annotation.subset" and Value Type Int (5).
        /// </summary>
        public ReconSubsetExt()
            : base()
        {
            Tag = 0x70511029u;
            ValueType = PmsValueType.Int; // Value Type is Int
            LabelID = "string.pmsSpect.annotation.subset";
        }
    }
}
