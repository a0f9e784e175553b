/*
 * Annotation calculator for the collimator/grid name, configured entirely in its constructor with
 * no Calculate of its own.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.RennoZo.InformationModels.Nm;

    /// <summary>
    /// Class for fetching Collimator/Grid Name
    /// </summary>
    public class CollimatorGridNameExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// name 
        /// </summary>
        public const string EntryTagName = "CollimatorGridNameExt";

        /// <summary>
        /// Constructor
        /// </summary>
        public CollimatorGridNameExt()
        {
            // Tag, string value type and label key are the only settings; its text comes from
            // whatever the inherited AnnotatorCalculatorBase does with them.
            AddTag(DataElementTags.CollimatorGridName);
            DicomTag = DataElementTags.CollimatorGridName;
            ValueType = (int)CalculatorValueType.String;
            LabelID = "string.annotation.CollimatorGridName";
        }
    }
}
