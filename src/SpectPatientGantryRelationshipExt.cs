/*
 * Turns the first formatted value of one attribute into annotation text. The value is read from
 * the image if one is given; otherwise it comes from the object that the volume's set streams to.
 * Calculate chooses that source, stores the upper-cased modality in the inherited Modality
 * property, and passes the first value through FormatOutput. A missing value or any exception
 * gives an empty string.
 */
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	using System;
	using System.Collections.Generic;
	using Zentevik.PmsMip.Private.Interfaces.Utilities;
	using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
	using System.Text;

	/// <summary>
	/// Calculator for SpectPatientGantryRelationship Annotation.
	/// </summary>
	public class SpectPatientGantryRelationshipExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SpectPatientGantryRelationshipExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public SpectPatientGantryRelationshipExt()
		{
			AddTag(0x00540414);

			base.DicomTag = 0x00540414;
			// No ValueType is assigned here, so this calculator keeps whatever the base holds.
			base.LabelID = "string.annotation.SpectPatientGantryRelationship";
		}

		/// <summary>
		/// calculate the annotation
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

				// dao still holds the null image at this point. It is therefore null exactly when
				// the set is not streamable, and such a set yields an empty string.
				if (dao == null)
					return returnValue.ToString();

				// Only the first original image of the first volume is used, and only for the
				// modality lookup. If that image is not hierarchical, the cast gives null.
				seriesDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;

			}

			try
			{
				// Modality is updated before the value is read, so it changes even when the call
				// later returns empty.
				this.Modality = AnnoUtil.GetModality(dao, seriesDataObject).ToUpper();

				string retVal = string.Empty;
				List<string> values = AnnoUtil.GetFormattedAttributeValue(dao, this.DicomTag);
				// When the list holds several values, only the first is shown. For example, a list
				// of two entries shows just the first.
				if (values.Count > 0)
				{
					retVal = values[0];
				}

				if (string.IsNullOrEmpty(retVal))
				{
					return string.Empty;
				}
				returnValue.Append(FormatOutput(retVal));
			}
			catch (Exception)
			{
				// With both image and volume null, dao stays null and reaches the try block. Any
				// exception raised there is turned into an empty string.
				return string.Empty;
			}

			return returnValue.ToString();

		}
	}
}
