using System;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating time slot numbering
    /// (time locations)
    /// </summary>
    public class FrameTimeSlotNumberExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "FrameTimeSlotNumberExt";

        /// <summary>
        /// FrameTimeSlotNumberExt
        /// </summary>
        public FrameTimeSlotNumberExt()
        {
            // This same tag is also read as the second bin number in FrameSliceNrAndNrOfSlicesExt.
            this.Tag = 0x200110D6;
            this.ValueType = MipAttributeValueType.SIGNED_LONG;

            // There is no special header.
            this.LabelID = string.Empty;
        }
    }
}
