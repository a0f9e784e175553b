namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// SliceProgressionDirection implementation class.
    /// </summary>
    public class SliceProgressionDirectionExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Entry xml tag, which is used for mapping to Calculator class.
        /// </summary>
        public new const string EntryTagName = "SliceProgressionDirectionExt";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SliceProgressionDirectionExt()
        {
            // The same tag is registered for lookup and set as the displayed tag, so the value is
            // shown straight from the data without a custom calculation.
            this.AddTag(0x00540500);
            this.DicomTag = 0x00540500;
            // The value type and label id are set in the base class, which formats the value.
            this.ValueType = PmsValueType.String;
            this.LabelID = "string.annotation.SliceProgressionDirection";
        }
    }
}
