/*
 * Annotation calculator for the contrast/bolus agent, configured only through its constructor.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.RennoZo.InformationModels.Nm;

    /// <summary>
    /// Class for fetching Contrast/Bolus Agent
    /// </summary>
    public class ContrastExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// name 
        /// </summary>
        public const string EntryTagName = "ContrastExt";

        /// <summary>
        /// Constructor
        /// </summary>
        public ContrastExt()
        {
            // The tag, string value type and label key set here are all it defines; it has no
            // Calculate override, so its text comes from AnnotatorCalculatorBase.
            AddTag(DataElementTags.ContrastBolusAgent);
            DicomTag = DataElementTags.ContrastBolusAgent;
            ValueType = (int)CalculatorValueType.String;
            LabelID = "string.annotation.imageinformation.calculator.contrast";
        }
    }
}
