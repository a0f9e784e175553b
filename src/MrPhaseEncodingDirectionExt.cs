using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class MrPhaseEncodingDirectionExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MrPhaseEncodingDirectionExt";

        /// <summary>
        /// constructor
        /// </summary>
        public MrPhaseEncodingDirectionExt()
            : base()
        {
            // Tag 0018,1312 shown as plain text through the base calculator.
            AddTag(0x00181312u);
            DicomTag = 0x00181312u;
            this.ValueType = AnnotationValueType.String;
            this.LabelID = "string.annotation.PhaseEncodingDirection";
        }
    }
}
