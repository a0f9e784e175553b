using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	using System;
	using System.Collections.Generic;
	using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
	using System.Text;
	using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
	using Zentevik.PmsMip.Private.Interfaces.Utilities;
	using Zentevik.PmsMip.Private.Interfaces.Viewing;
	using Zentevik.PmsMip.Private.Viewing.Utilities.Data;

	/// <summary>
	/// Calculator for StudyDate value.
	/// </summary>
	public class NMStudyDateCalculator : Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator.DateCalculatorBase
	{
		/// <summary>
		/// The shared date-time calculator supplies tags 0x00080020 and 0x00080030 as the date and
		/// time sources.
		/// </summary>
		public NMStudyDateCalculator()
			: base(new NMStudyDateTimeCalculator())
		{
			// This sets a static flag, so every date calculator shares the harmonized format from
			// this point on.
			DateCalculatorBase.UseHarmonizedDateFormat = true;
		}
	}

	/// <summary>
	/// Calculator for NM's StudyDate annotation.
	/// </summary>
	public class NMStudyDateExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "NMStudyDateExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public NMStudyDateExt()
		{
			AddTag(0x00080020);

			base.DicomTag = 0x00080020;
			base.LabelID = "string.annotation.StudyDate";
		}

		/// <summary>
		/// calculate the annotation
		/// </summary>
		/// <param name="image">image instance</param>
		/// <param name="parameters">addition parameters</param>
		/// <returns>put_string value</returns>
		public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
		{
			StringBuilder returnValue = new StringBuilder();

			IDataObject displayingDao = null;
			IHierarchicalDataObject seriesDataObject = null;

			if (image != null)
			{
				displayingDao = image;
			}
			else if (volume != null)
			{
				IVolumeSet volumeSet = volume.VolumeSet;
				IDataObjectStreamable fusionSourceDataObjectStreamable = volumeSet as IDataObjectStreamable;
				//streamable object, it must be image
				if (fusionSourceDataObjectStreamable != null)
				{
					displayingDao = fusionSourceDataObjectStreamable.StreamToDataObject();
				}

				// The series object from the original images replaces any streamed data object, so
				// the streamed one is never used here.
				seriesDataObject = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
				displayingDao = seriesDataObject;
			}

			try
			{
				NMStudyDateCalculator calculator = new NMStudyDateCalculator();

				// A study object is walked down two levels through the first child each time, so
				// both levels must have children.
				if (displayingDao.IsKindOfType("Study"))
				{
					displayingDao = ((IHierarchicalDataObject)(displayingDao)).Children[0] as IDataObject;
					displayingDao = ((IHierarchicalDataObject)(displayingDao)).Children[0] as IDataObject;
				}

				Modality = AnnoUtil.GetModality(displayingDao, seriesDataObject);
				// A null result leaves the text empty rather than failing.
				object studyDate = calculator.Calculate(displayingDao, presentationState, volume, parameters);
				if (studyDate != null)
					returnValue.Append(studyDate.ToString());
			}
			catch
			{
				return string.Empty;
			}
			return returnValue.ToString();
		}
	}


	/// <summary>
	/// A calculator class for Study date time.
	/// </summary>
	public class NMStudyDateTimeCalculator : Zentevik.PmsMip.Private.Viewing.Utilities.Data.DateTimeCalculatorBase
	{
		/// <summary>
		/// The list of instance level date attributes for the Study DateTime calculator.
		/// </summary>
		private static readonly IList<uint> instanceLevelDateAttributes;

		/// <summary>
		/// The list of instance level time attributes for the Study DateTime calculator.
		/// </summary>
		private static readonly IList<uint> instanceLevelTimeAttributes;

		/// <summary>
		/// The ident string for Study DateTime calculator.
		/// </summary>
		private static readonly string ident;

		/// <summary>
		/// Gets the name of the calculator
		/// </summary>
		public override string Ident
		{
			get { return ident; }
		}

		/// <summary>
		/// Gets the list of instance level date attributes to calculate date.
		/// </summary>
		protected override IList<uint> InstanceLevelDateAttributes
		{
			get
			{
				return instanceLevelDateAttributes;
			}
		}

		/// <summary>
		/// Gets the list of instance level time attributes to calculate time.
		/// </summary>
		protected override IList<uint> InstanceLevelTimeAttributes
		{
			get
			{
				return instanceLevelTimeAttributes;
			}
		}
		/// <summary>
		/// Lists are wrapped read-only because the same static instances are handed out to every
		/// calculator instance.
		/// </summary>
		static NMStudyDateTimeCalculator()
		{
			List<uint> instanceDateList = new List<uint>();
			instanceDateList.Add(0x00080020);
			instanceLevelDateAttributes = instanceDateList.AsReadOnly();

			List<uint> instanceTimeList = new List<uint>();
			instanceTimeList.Add(0x00080030);
			instanceLevelTimeAttributes = instanceTimeList.AsReadOnly();

			ident = "calculator.studydatetime";
		}

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public NMStudyDateTimeCalculator()
			: base()
		{
		}

	}
}
