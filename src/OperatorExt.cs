/*
 * Shows the Operators' Name value through the tag-driven behaviour of AnnotatorCalculatorBase,
 * which this class only configures and does not override.
 */
using System;
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Public.Interfaces.Viewing.RenderAgent;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators 
{
    public class OperatorExt : AnnotatorCalculatorBase 
    {
        // Tag name by MIP system to identify this Annotator.xml entry
        public const string EntryTagName = "OperatorExt";

        // DICOM (0008,1070) Operators' Name
        private const uint OperatorsNameTag = 0x00081070;

        // Private fields
        int dicomValuesIndex = 0;
        string[] dicomValues = new string[1];

        /// <summary>
        /// The PatientName value type matches the DICOM person-name (PN) representation that
        /// Operators' Name shares with Patient's Name.
        /// </summary>
        public OperatorExt()
        {
            AddTag(OperatorsNameTag);
            DicomTag = OperatorsNameTag;
            ValueType = (int)ValueTypes.PatientName;
        }

    }

}
