namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates the Reconstruction method name that can be displayed in Info Blobs
    /// </summary>
    public class ReconMethodExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// Reads a standard string tag through DicomValueCalculatorBase, which handles lookup and
        /// formatting.
        /// </summary>
        public new const string EntryTagName = "ReconMethodExt";

        /// <summary>
        /// Constructor for the Recon Algo Name extension. Default tag used is 00181210.
        /// Also registers the LabelID i.e. "string.pmsSpect.annotation.reconstructionmethodname" and Value Type String(15).
        /// </summary>
        public ReconMethodExt()
            : base()
        {
            Tag = 0x00181210u;
            ValueType = PmsValueType.String; // Value Type is String
            LabelID = "string.pmsSpect.annotation.reconstructionmethodname";
        }
    }
}
