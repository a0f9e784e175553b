/*
 * Configures a decimal-valued annotation for Number of Slices, adding that tag through AddTag,
 * naming it as DicomTag and giving its label ID; no calculation is overridden, so reading and
 * formatting the value are left to AnnotatorCalculatorBase.
 */
using System;
using System.Xml.Serialization;
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.RenderAgent;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class NumberOfSlicesExt : AnnotatorCalculatorBase
    {
         // Tag name by MIP system to identify this Annotator.xml entry
        public const string EntryTagName = "NumberOfSlicesExt";

        public NumberOfSlicesExt()
        {
            AddTag(DicomTags.NumberOfSlices);
            DicomTag = DicomTags.NumberOfSlices;
            ValueType = (int)ValueTypes.Decimal;
            LabelID = "string.annotation.numberofslices";
        }
    }
}
