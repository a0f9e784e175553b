/*
 * Configures an annotator for the institution name purely through base-class settings. The class
 * has no Calculate of its own.
 */
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class InstitutionNameExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "InstitutionNameExt";

        private string[] dicomValues = new string[1];
        private int dicomValuesIndex = 0;

        /// <summary>
        /// constructor
        /// </summary>
        public InstitutionNameExt()
            : base()
        {
            // The same tag is both registered and set as DicomTag, and String is the value kind,
            // so the base class drives the output from these settings.
            AddTag(Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags.DicomTags.InstitutionName);
            DicomTag = Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags.DicomTags.InstitutionName;
            this.ValueType = Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation.AnnotationValueType.String;
        }
    }
}
