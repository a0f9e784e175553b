/*
 * Configures a Number of Time Slots annotation on DicomValueCalculatorBase, which receives its tag
 * through the Tag property rather than AddTag and DicomTag; LabelID is left empty, so no label
 * text ID is supplied.
 */
using System;
using System.Xml.Serialization;
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.RenderAgent;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class NumberOfTimeSlotsExt : DicomValueCalculatorBase
    {
        // Tag name by MIP system to identify this Annotator.xml entry
        public const string EntryTagName = "NumberOfTimeSlotsExt";

        public NumberOfTimeSlotsExt()
        {
            Tag = DicomTags.NumberOfTimeSlots;
            ValueType = (int)ValueTypes.Decimal;
            LabelID = string.Empty;
        }

    }

}
