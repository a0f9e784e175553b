namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Private.Viewing.Utilities.Data;
    using Zentevik.RennoZo.InformationModels.Nm;
    using System.Collections.Generic;

    /// <summary>
    /// Calculator for the acquisition date and time of an image
    /// </summary>
    public class NMAcquisitionDateTimeCalculator : DateTimeCalculatorBase
    {
        /// <summary>
        /// Instance level attributes holding the acquisition date
        /// </summary>
        private static readonly IList<uint> instanceLevelDateAttributes =
            new List<uint> { DataElementTags.AcquisitionDate, DataElementTags.AcquisitionDateTime }.AsReadOnly();

        /// <summary>
        /// Instance level attributes holding the acquisition time
        /// </summary>
        private static readonly IList<uint> instanceLevelTimeAttributes =
            new List<uint> { DataElementTags.AcquisitionTime, DataElementTags.AcquisitionDateTime }.AsReadOnly();

        /// <summary>
        /// Identifier of the calculator
        /// </summary>
        private static readonly string ident = "calculator.acqdatetime";

        /// <summary>
        /// Constructor
        /// </summary>
        public NMAcquisitionDateTimeCalculator()
        {
        }

        /// <summary>
        /// Gets the identifier of the calculator.
        /// </summary>
        public override string Ident
        {
            get { return ident; }
        }

        /// <summary>
        /// Gets the instance level date attributes.
        /// </summary>
        protected override IList<uint> InstanceLevelDateAttributes
        {
            get { return instanceLevelDateAttributes; }
        }

        /// <summary>
        /// Gets the instance level time attributes.
        /// </summary>
        protected override IList<uint> InstanceLevelTimeAttributes
        {
            get { return instanceLevelTimeAttributes; }
        }
    }
}
