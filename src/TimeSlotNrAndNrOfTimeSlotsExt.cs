using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	using System;
	using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
	using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
	using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
	using Zentevik.PmsMip.Public.Viewing.Foundation.Types;
	using Zentevik.PmsMip.Private.Interfaces;
	using Zentevik.PmsMip.Private.Interfaces.Utilities;
	using Zentevik.PmsMip.Private.Interfaces.Applications;
	using Zentevik.PmsMip.Private.Viewing.ResourceManager;
	using Zentevik.PmsMip.Private.Interfaces.Viewing;

	/// <summary>
	///  Calculator for the frame time slot number and number of time slots Annotation.
	/// </summary>
	public class TimeSlotNrAndNrOfTimeSlotsExt : DicomValueCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "TimeSlotNrAndNrOfTimeSlotExt";

		/// <summary>
		/// Instance variable of type FrameTimeSlotNumberExt for calculating frametimeslot number.
		/// </summary>
		private FrameTimeSlotNumberExt frameTimeSlotNumberCalculator;

		/// <summary>
		/// Instance variable of type NumberOfTimeSlotsExt for calculating number of timeslots.
		/// </summary>
		private NumberOfTimeSlotsExt numberOfTimeSlotsCalculator;

		/// <summary>
		/// constructor.
		/// </summary>
		public TimeSlotNrAndNrOfTimeSlotsExt()
		{
			// Built once per instance and reused for every calculation through this combined
			// calculator.
			this.frameTimeSlotNumberCalculator = new FrameTimeSlotNumberExt();
			this.numberOfTimeSlotsCalculator = new NumberOfTimeSlotsExt();
		}

		/// <summary>
		/// calculates the annotation
		/// </summary>
		/// <param name="image">image instance</param>
		/// <param name="parameters">addition parameters</param>
		/// <returns>put_string value</returns>
		public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
		{
			string frameTimeSlot = (string)(this.frameTimeSlotNumberCalculator.Calculate(image, presentationState, volume, parameters));

			string numberOfSlots = (string)(this.numberOfTimeSlotsCalculator.Calculate(image, presentationState, volume, parameters));
			
			// Both parts must be present; for example slot 3 of 8 shows "3 / 8", and if either is
			// missing the result is empty.
			if (!String.IsNullOrEmpty(frameTimeSlot) && !String.IsNullOrEmpty(numberOfSlots))
			{
				return String.Format("{0} / {1}", frameTimeSlot, numberOfSlots);
			}

			return string.Empty;
		}
	}
}
