using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class MrPercentPhaseFOVExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MrPercentPhaseFOVExt";

        /// <summary>
        /// constructor
        /// </summary>
        public MrPercentPhaseFOVExt()
            : base()
        {
            // Tag 0018,0094 with a string/double-array pair as its value type.
            AddTag(0x00180094u);
            DicomTag = 0x00180094u;
            this.ValueType = AnnotationValueType.StringDoubleArrayCouple;
            this.LabelID = "string.annotation.PercentPhaseFOV";
        }
    }
}
