/*
 * An annotator calculator that shows a single DICOM attribute as a floating-point value under a
 * localized label, configured entirely in its constructor.
 */
using System.Windows.Forms;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.Utilities.Data;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Class to display the number of averages()
    /// </summary>
    public class NumberOfAveragesExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "NumberOfAveragesExt";

        #region Public Methods
        /// <summary>
        /// Initialize
        /// </summary>
        public NumberOfAveragesExt()
        {
            // The same tag is both registered through AddTag and set as DicomTag, and its value is
            // read as a float.
            AddTag(0x00180083u);
            DicomTag = 0x00180083u;
            ValueType = PmsValueType.Float;
            LabelID = "string.annotation.numberofaverages";
        }
        #endregion
    }
}
