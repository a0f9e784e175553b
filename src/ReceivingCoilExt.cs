namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates the Receiving Coil name that can be displayed in Info Blobs
    /// </summary>
    public class ReceivingCoilExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Reads the receiving coil tag as a string. Display formatting is left to the base
        /// calculator.
        /// </summary>
        public new const string EntryTagName = "ReceivingCoilExt";

        /// <summary>
        /// Constructor for the Receiving Coil extension. Default tag used is 0x181250.
        /// Also registers the LabelID and Value Type.
        /// </summary>
        public ReceivingCoilExt()
            : base()
        {
            AddTag(0x00181250u);
            DicomTag = 0x00181250u;
            ValueType = PmsValueType.String;
            LabelID = "string.annotation.receivingcoil";
        }
    }
}
