/*
 * Produces the annotation text for the chemical shift sequence of one image or volume. The
 * constructor marks the calculator as reading that tag as a sequence with a label key. Calculate
 * resolves a data object, reads the value through AnnoUtil and passes it through FormatOutput.
 * Every failure path, from a missing volume set to an exception, returns an empty string, so the
 * result is never null.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.RennoZo.InformationModels.Nm;
    using System.Text;

    /// <summary>
    /// Class for fetching Chemical Shift Sequence
    /// </summary>
    public class ChemicalShiftSequenceExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// name 
        /// </summary>
        public const string EntryTagName = "ChemicalShiftSequenceExt";

        /// <summary>
        /// Constructor
        /// </summary>
        public ChemicalShiftSequenceExt()
        {
            // Tag, value type and label key are set together here, while Calculate below reads the
            // same ChemicalShiftSequence tag directly rather than through DicomTag.
            AddTag(DataElementTags.ChemicalShiftSequence);
            DicomTag = DataElementTags.ChemicalShiftSequence;
            ValueType = (int)CalculatorValueType.Sequence;
            LabelID = "string.annotation.chemicalshiftsequence";
        }

        /// <summary>
        /// This method return the image Chemical Shift Sequence
        /// </summary>
        /// <param name="image">Image to get Chemical Shift Sequence from</param>
        /// <param name="presentationState">
        ///  Not used.
        /// </param>
        /// <param name="volume">
        /// Volume to get Chemical Shift Sequence from.
        /// </param>
        /// <param name="parameters">
        ///  Not used.
        ///</param>
        /// <returns>Formatted Chemical Shift Sequence value</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            string val = string.Empty;
            StringBuilder chemicalShiftText = new StringBuilder();

            // Starts as the image, so when both image and volume are null the null object reaches
            // the try block, where any exception becomes an empty string.
            IDataObject dataObject = image;

            IHierarchicalDataObject hierarchicalDataObject = null;

            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return val;
                }

                IVolumeSet volSet = volume.VolumeSet;
                // Only a volume set that can stream itself to a data object supplies one;
                // otherwise dataObject stays null, because the image was null, and the check below
                // returns empty.
                var volSetStreamable = volSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetStreamable != null)
                {
                    dataObject = volSetStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return val;
                }
                // The first original image of the first volume is the hierarchical fallback that
                // AnnoUtil gets alongside the streamed object.
                hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try
            {
                Modality = AnnoUtil.GetModality(dataObject, hierarchicalDataObject).ToUpper();
                val = AnnoUtil.GetDicomValueAsString(dataObject, hierarchicalDataObject, DataElementTags.ChemicalShiftSequence);
                if (string.IsNullOrEmpty(val))
                {
                    return string.Empty;
                }
                chemicalShiftText.Append(FormatOutput(val));
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
            return chemicalShiftText.ToString();
        }
    }
}
