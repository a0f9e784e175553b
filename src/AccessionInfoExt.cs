using System;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.InformationModels;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// This class is used to annotate the Accession Information of the DICOM images.
    /// </summary>
    public class AccessionInfoExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Storage is used to compare HF annotation that has been modified, created and layout from history file
        /// </summary>
        public const string EntryTagName = "AccessionInfoExt";

        #region Constructor
        /// <summary>
        /// Constructor of AccessionInfoExt calculator.
        /// </summary>
        public AccessionInfoExt()
        {
            // The following entries will be automatically parsed from any XML file that is used to construct annotations - i.e. PmsAnnotations.xml.
            AddTag(Constants.AccessionNumberTag);
            // No LabelID is set, so the accession number is shown without a label.
            DicomTag = Constants.AccessionNumberTag;
            ValueType = (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.ValueTypeLongString;
        }
        #endregion Constructor
    }
}
