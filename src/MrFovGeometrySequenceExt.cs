using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class MrFovGeometrySequenceExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MrFovGeometrySequenceExt";

        /// <summary>
        /// constructor
        /// </summary>
        public MrFovGeometrySequenceExt()
            : base()
        {
            // Sequence tag 0018,9125; the base calculator receives it as a data object.
            AddTag(0x00189125u);
            DicomTag = 0x00189125u;
            this.ValueType = AnnotationValueType.DataObject;
            this.LabelID = "string.annotation.FovGeometrySequence";
        }
    }
}
