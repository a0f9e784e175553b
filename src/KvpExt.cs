using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// It is used to support shutterless filter annotation.
    /// </summary>
    public class KvpExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "KvpExt";

        /// <summary>
        /// constructor
        /// </summary>
        public KvpExt()
            : base()
        {
            // Value taken from the KVP tag; the label key is shared with the kV unit in
            // KvpExposureExt.
            AddTag(DicomTags.KVP);
            DicomTag = DicomTags.KVP;
            this.ValueType = AnnotationValueType.StringDoubleArrayCouple;
            this.LabelID = "string.annotation.kvpexposure";
        }
    }
}
