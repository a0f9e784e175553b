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
            // The base class shows this tag with value type 15 under the rtimageplane label.
            this.AddTag((uint)DITag.RtImagePlane);
            DicomTag = (uint)(DITag.RtImagePlane);
            ValueType = 15;
            LabelID = "string.annotation.rtimageplane";   
        }
    }
}
