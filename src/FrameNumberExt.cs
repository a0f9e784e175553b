using System;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating frame numbering
    /// (temporal locations).
    /// </summary>
    public class FrameNumberExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "FrameNumberExt";

        /// <summary>
        /// FrameNumberExt
        /// </summary>
        public FrameNumberExt()
        {
            // Private attribute read as an unsigned long; the same tag is read directly as the
            // frame number in ImageCommentsExt and ImagePositionInfoExt.
            this.Tag = 0x2001107C;
            this.ValueType = MipAttributeValueType.UNSIGNED_LONG;

            // There is no special header.
            this.LabelID = string.Empty;
        }
    }
}
