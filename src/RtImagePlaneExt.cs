using DITag = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.DITag;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    //--------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// RtImagePlaneExt: calculator for RTImagePlane
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //--------------------------------------------------------------------------------------------------------------
    public class RtImagePlaneExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "RtImagePlaneExt";
       
        public RtImagePlaneExt()
        {
            // The base class shows this tag as a string under the rtimageplane label.
            this.AddTag((uint)DITag.RtImagePlane);
            DicomTag = (uint)(DITag.RtImagePlane);
            ValueType = PmsValueType.String;
            LabelID = "string.annotation.rtimageplane";   
        }
    }
}
