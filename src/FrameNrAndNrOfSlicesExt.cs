using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating frame numbering
    /// with number of slices.
    /// </summary>
    public class FrameNrAndNrOfSlicesExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "FrameNrAndNrOfSlicesExt";

        private FrameNumberExt frameNumberCalculator;
        private NumberOfSlicesExt numberOfSlicesCalculator;

        /// <summary>
        /// FrameNrAndNrOfSlicesExt
        /// </summary>
        public FrameNrAndNrOfSlicesExt()
        {
            // Both parts reuse the standalone calculators, so the frame and slice values are read
            // and formatted exactly as those calculators do on their own.
            this.frameNumberCalculator = new FrameNumberExt();
            this.numberOfSlicesCalculator = new NumberOfSlicesExt();
            // Suppressed so that the count after the slash carries no label text and reads like "3
            // / 64".
            this.numberOfSlicesCalculator.IncludeHeader = false;
        }

        /// <summary>
        /// Calculate frame number for output tag
        /// </summary>
        /// <param name="image">image</param>
        /// <param name="presentationState">presentationState</param>
        /// <param name="volume">volume</param>
        /// <param name="parameters">parameters</param>
        /// <returns>Frame number with slices</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            // The casts assume both inner calculators return strings; a non-string result throws
            // here.
            string frameNum = (string)this.frameNumberCalculator.Calculate(image, presentationState, volume, parameters);
            string numOfSlices = (string)this.numberOfSlicesCalculator.Calculate(image, presentationState, volume, parameters);

            // A null part is formatted as empty text, giving for example " / 64" when the frame
            // number is missing.
            return string.Format("{0} / {1}", frameNum, numOfSlices);
        }
    }
}
