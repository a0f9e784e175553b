using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.RennoZo.Viewing.Utils;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// This class is used to annotate the nm acquisition date calculator data.
    /// </summary>
    public class NMAcquisitionDateCalculator : DateCalculatorBase
    {
        #region Constructor
        /// <summary>
        /// Constructor of NMAcquisitionDateCalculator calculator.
        /// </summary>
        public NMAcquisitionDateCalculator() : base(new NMAcquisitionDateTimeCalculator())
        {
            // The acquisition date is shown in the harmonised date format.
            UseHarmonizedDateFormat = true;
        }
        #endregion Constructor
        
    }
}
