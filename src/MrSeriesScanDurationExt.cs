using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class MrSeriesScanDurationExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MrSeriesScanDurationExt";

        /// <summary>
        /// constructor
        /// </summary>
        public MrSeriesScanDurationExt()
            : base()
        {
            // Private tag 2005,1033, shown as a float through the base calculator.
            AddTag(0x20051033u);
            DicomTag = 0x20051033u;
            this.ValueType = AnnotationValueType.Float;
            this.LabelID = "string.annotation.SeriesScanDuration";
        }
    }
}
