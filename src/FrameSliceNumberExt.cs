using System;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating frame numbering
    /// (spatial locations)
    /// </summary>
    public class FrameSliceNumberExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "FrameSliceNumberExt";

        /// <summary>
        /// FrameSliceNumberExt
        /// </summary>
        public FrameSliceNumberExt()
        {
            // Read as a signed long; ImagePositionInfoExt reads the same tag as a one-based slice
            // index.
            this.Tag = 0x200110D7;
            this.ValueType = MipAttributeValueType.SIGNED_LONG;

            // There is no special header.
            this.LabelID = string.Empty;
        }
    }
}
