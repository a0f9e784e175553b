using DITag = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.DITag;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    //--------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// RotationDirectionExt: calculator for Gantry or Detector Rotation Direction
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //--------------------------------------------------------------------------------------------------------------
    public class RotationDirectionExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        // Type        : Constant
        // Scope       : Public
        //-----------------------------------------------------------------------------------------------
        public const string EntryTagName = "RotationDirectionExt";

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// RotationDirectionExt
        /// </summary>
        // Output          : RotationDirectionExt new instance
        // Type            : Constructor
        // Scope           : Public
        //-----------------------------------------------------------------------------------------------
        public RotationDirectionExt()
        {           
            // The base class reads this tag and formats it as a string with the given label;
            // this class only configures it.
            this.AddTag((uint)(DITag.RotationDirection));
            DicomTag    = (uint)(DITag.RotationDirection);
            // The string value type is passed to the base formatter as is, as for the other text
            // tags.
            ValueType   = PmsValueType.String;
            LabelID     = "string.annotation.RotationDirection";                      
        }

    }
}
