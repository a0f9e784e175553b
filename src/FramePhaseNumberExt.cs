using System;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating phase numbering.
    /// </summary>
    public class FramePhaseNumberExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "FramePhaseNumberExt";

        /// <summary>
        /// Constructor
        /// </summary>
        public FramePhaseNumberExt()
        {
            // The tag is both registered for lookup and set as the value tag, so the two must stay
            // identical.
            this.AddTag(0x200110D3);
            this.DicomTag = 0x200110D3;
            this.ValueType = MipAttributeValueType.SIGNED_LONG;

            // Unlike the sibling numbering calculators, this one carries a phase-number label.
            this.LabelID = "string.annotation.phasenumber";
        }
    }
}
