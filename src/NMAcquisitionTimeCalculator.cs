using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.RennoZo.Viewing.Utils;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// This class is used to annotate the nm acquisition time calculator data.
    /// </summary>
    public class NMAcquisitionTimeCalculator : TimeCalculatorBase
    {
        #region Constructor
        /// <summary>
        /// Constructor of NMAcquisitionTimeCalculator calculator.
        /// </summary>
        public NMAcquisitionTimeCalculator() : base(new NMAcquisitionDateTimeCalculator())
        {
            // The acquisition time is shown in the harmonised time format.
            UseHarmonizedTimeFormat = true;
        }
        #endregion Constructor
    }
}
