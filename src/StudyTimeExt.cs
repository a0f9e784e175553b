using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
	using System.Text;
	using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
	using Zentevik.PmsMip.Private.Interfaces.Utilities;
	using Zentevik.PmsMip.Private.Interfaces.Viewing;
	using Zentevik.PmsMip.Private.Viewing.Utilities.Data;

	/// <summary>
	/// Calculator for StudyTime value.
	/// </summary>
	public class NMStudyTimeCalculator : Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator.TimeCalculatorBase
	{
		public NMStudyTimeCalculator()
			: base(new NMStudyDateTimeCalculator())
		{
			// This sets a static flag, so every time calculator shares the harmonized format from
			// this point on.
			TimeCalculatorBase.UseHarmonizedTimeFormat = true;
		}
	}

	/// <summary>
	/// Calculator for NM's StudyTime annotation.
	/// </summary>
	public class NMStudyTimeExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "NMStudyTimeExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public NMStudyTimeExt()
		{
			AddTag(0x00080030);

			base.DicomTag = 0x00080030;
			base.LabelID = "string.annotation.StudyTime";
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

				// The series object stands in when the set streams no object.
				IHierarchicalDataObject seriesDataObject = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
				displayingDao = displayingDao ?? seriesDataObject;
			}

			try
			{
				NMStudyTimeCalculator calculator = new NMStudyTimeCalculator();

				// A null object throws here, and the catch returns an empty string.
				if (displayingDao.IsKindOfType("Study"))
				{
					displayingDao = ((IHierarchicalDataObject)(displayingDao)).Children[0] as IDataObject;
					displayingDao = ((IHierarchicalDataObject)(displayingDao)).Children[0] as IDataObject;
				}

				Modality = AnnoUtil.GetModality(displayingDao, null);
				object studyTime = calculator.Calculate(displayingDao, presentationState, volume, parameters);
				if (studyTime != null)
					returnValue.Append(studyTime.ToString());
			}
			catch
			{
				return string.Empty;
			}
			return returnValue.ToString();
		}
	}
}
