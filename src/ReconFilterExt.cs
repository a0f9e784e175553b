namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates the Recon Filter that can be displayed in Info Blobs
    /// </summary>
    public class ReconFilterExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// Reads a private string tag through DicomValueCalculatorBase, which handles lookup and
        /// formatting.
        /// </summary>
        public new const string EntryTagName = "ReconFilterExt";

        /// <summary>
        /// Constructor for the Recon Filter extension. Default tag used is 70511025.
        /// Also registers the LabelID i.e. "string.pmsSpect.annotation.filter" and Value Type String (15).
        /// </summary>
        public ReconFilterExt()
            : base()
        {
            Tag = 0x70511025u;
            ValueType = PmsValueType.String; // Value Type is String
            LabelID = "string.pmsSpect.annotation.filter";
        }
    }
}
