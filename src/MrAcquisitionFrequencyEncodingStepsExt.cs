/*
 * Declares an annotator that shows the integer value of tag 0x00189058. It is configured entirely
 * in its constructor, with the label taken from the resource key it sets.
 */
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class MrAcquisitionFrequencyEncodingStepsExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MrAcquisitionFrequencyEncodingStepsExt";

        /// <summary>
        /// constructor
        /// </summary>
        public MrAcquisitionFrequencyEncodingStepsExt()
            : base()
        {
            // The tag is both registered and set as DicomTag; Int selects the value kind used for
            // it.
            AddTag(0x00189058u);
            DicomTag = 0x00189058u;
            this.ValueType = AnnotationValueType.Int;
            this.LabelID = "string.annotation.AcquisitionFrequenceEncodingSteps";
        }
    }
}
