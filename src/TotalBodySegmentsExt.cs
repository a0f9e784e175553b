/*
 * Shows the value of one 16-bit unsigned attribute as annotation text. The value is read from the
 * image when given, or else from the data object streamed from the volume set, with the series
 * object passed along for the lookup. Calculate records the upper-cased modality, reads the number
 * with a found flag, and passes its decimal text through FormatOutput. A missing value or any
 * exception gives an empty string.
 */
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	using System;
	using Zentevik.PmsMip.Private.Interfaces.Utilities;
	using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
	using System.Text;

	/// <summary>
	/// Calculator for TotalBodySegments Annotation.
	/// </summary>
	public class TotalBodySegmentsExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "TotalBodySegmentsExt";

		/// <summary>
		/// The field initializer runs before the constructor body, so AddTag and DicomTag receive
		/// this tag. Calculate also reads through this field.
		/// </summary>
		uint dicomTag = 0x70511001;

		/// <summary>
		/// Constructor
		/// </summary>
		public TotalBodySegmentsExt()
		{
			AddTag(dicomTag);

			base.DicomTag = dicomTag;
			base.LabelID = "string.annotation.TotalBodySegments";
		}

		/// <summary>
		/// calculate the tag 0x70511001 : TotalBodySegmentsExt.
		/// </summary>
		/// <param name="image">image instance</param>
		/// <param name="parameters">addition parameters</param>
		/// <returns>put_string value</returns>
		public override object Calculate(IDataObject image, IDataObject presentationState, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume volume, object[] parameters)
		{
			StringBuilder returnValue = new StringBuilder();

			IDataObject dao = image;
			IHierarchicalDataObject seriesDataObject = null;


			if (image != null)
			{
				dao = image;
			}
			else if (volume != null)
			{

				if (volume.VolumeSet == null)
					return returnValue.ToString();

				//get the source image
				IVolumeSet volumeSet = volume.VolumeSet;
				IDataObjectStreamable fusionSourceDataObjectStreamable = volumeSet as IDataObjectStreamable;
				//streamable object, it must be image
				if (fusionSourceDataObjectStreamable != null)
				{
					dao = fusionSourceDataObjectStreamable.StreamToDataObject();
				}

				// dao started as the null image, so a set that does not stream leaves it null, and
				// the call returns an empty string.
				if (dao == null)
					return returnValue.ToString();

				// Unlike in the sibling calculators, this object is passed to the value lookup as
				// well as the modality lookup. If the first original image is not hierarchical, it
				// is null.
				seriesDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;

			}

			try
			{
				this.Modality = AnnoUtil.GetModality(dao, seriesDataObject).ToUpper();
			
				bool isValueExists = false;
				// The out flag, not the returned number, tells whether the attribute exists, so a
				// stored 0 is still shown.
				UInt16 value = AnnoUtil.GetUInt16Value(dao, seriesDataObject, dicomTag, out isValueExists);
				if (isValueExists)
				{
					// The number is written in plain decimal form; for example, 3 becomes "3"
					// before FormatOutput.
					returnValue.Append(FormatOutput(string.Format("{0}", value)));
				}
				else
				{
					return string.Empty;
				}

			}
			catch (Exception)
			{
				// With both image and volume null, dao stays null and reaches this try block. Any
				// exception raised there becomes an empty string.
				return string.Empty;
			}

			return returnValue.ToString();
		}
	}
}
