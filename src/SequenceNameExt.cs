using DITag = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.DITag;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    //--------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// SequenceNameExt: calculator for SequenceName
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //--------------------------------------------------------------------------------------------------------------
    public class SequenceNameExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "SequenceNameExt";
        
        public SequenceNameExt()
        {
            // The base class shows the sequence name as a string under the sequencename
            // label.
            this.AddTag((uint)DITag.SequenceName);
            DicomTag = (uint)(DITag.SequenceName);
            ValueType = PmsValueType.String;
            LabelID = "string.annotation.sequencename";
        }
    }
}
