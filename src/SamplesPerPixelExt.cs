/*
 * Configures the base calculator to show one tag under the samples-per-pixel label. The class adds
 * no calculation of its own, so reading and formatting are done by the base class.
 */
using DITag = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.DITag;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    //--------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// SamplesPerPixelExt: calculator for SamplesPerPixeles
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //--------------------------------------------------------------------------------------------------------------
    public class SamplesPerPixelExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "SamplesPerPixelExt";
        
        public SamplesPerPixelExt()
        {
            // The same tag value is passed to AddTag and assigned to DicomTag, so changing one
            // without the other leaves them out of step.
            this.AddTag((uint)DITag.SamplesPerPixel);
            DicomTag = (uint)(DITag.SamplesPerPixel);
            ValueType = 3;
            LabelID = "string.annotation.SamplesPerPixel";
        }
    }
}
