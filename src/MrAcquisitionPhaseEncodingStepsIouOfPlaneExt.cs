/*
 * Declares an annotator that shows the integer value of tag 0x00189232. It is configured entirely
 * in its constructor, with the label taken from the resource key it sets.
 */
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class MrAcquisitionPhaseEncodingStepsIouOfPlaneExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MrAcquisitionPhaseEncodingStepsIouOfPlaneExt";

        /// <summary>
        /// constructor
        /// </summary>
        public MrAcquisitionPhaseEncodingStepsIouOfPlaneExt()
            : base()
        {
            // The tag is both registered and set as DicomTag; Int selects the value kind, and the
            // label key is used exactly as spelled.
            AddTag(0x00189232u);
            DicomTag = 0x00189232u;
            this.ValueType = AnnotationValueType.Int;
            this.LabelID = "string.annotation.MrAcquisitionPhaseEncodingStepsIouOfPlane";
        }
    }
}
