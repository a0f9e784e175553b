using Zentevik.PmsMip.Private.Base.Utilities.Logging;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// The logging events for Annotators.
    /// </summary>
    public sealed class LogEvent : BaseLogEvent
    {
        /// <summary>
        /// Starting OID to be used for NM annotator logging
        /// </summary>
        private const int OID = 700211;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public LogEvent()
        {
        }

        #endregion

        #region Static members

        /// <summary>
        /// Failure Event.
        /// </summary>
        internal static BaseLogEvent FAILURE = new LogEvent().Init(OID, LogLevel.ERROR, "FAILURE");

        #endregion
    }
}
