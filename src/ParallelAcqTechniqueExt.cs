/*
 * Configures a string annotation for Parallel Acquisition Technique by adding that tag through
 * AddTag, naming it as DicomTag and giving its label ID; no Calculate override exists, so
 * AnnotatorCalculatorBase reads and formats the value.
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
    public class ParallelAcqTechniqueExt : AnnotatorCalculatorBase 
    {
        // Tag name by MIP system to identify this Annotator.xml entry
        public const string EntryTagName = "ParallelAcqTechniqueExt";

        public ParallelAcqTechniqueExt() {
            AddTag(DicomTags.ParallelAcquisitionTechnique);
            DicomTag = DicomTags.ParallelAcquisitionTechnique;
            ValueType = (int)ValueTypes.String;
            LabelID = "string.annotation.ParallelAcquisitionTechnique";
        }
    }
}
