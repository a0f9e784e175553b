/*
 * Configures a decimal-valued annotation for Number of Frames in Rotation with its label ID; with
 * no Calculate override, reading and formatting the value are left to AnnotatorCalculatorBase,
 * driven by the tag, value type and label set in the constructor.
 */
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.RenderAgent;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class NumberOfFramesInRotationExt : AnnotatorCalculatorBase
    {
        // Tag name by MIP system to identify this Annotator.xml entry
        public const string EntryTagName = "NumberOfFramesInRotation";

        public NumberOfFramesInRotationExt()
        {
            AddTag(DicomTags.NumberOfFramesInRotation);
            DicomTag = DicomTags.NumberOfFramesInRotation;
            ValueType = (int)ValueTypes.Decimal;
            LabelID = "string.annotation.NumFrameInRotation";
        }
    }
}
