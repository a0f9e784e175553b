/*
 * Finds one attribute anywhere among nested data objects and shows it as annotation text. The
 * source is the image if given, otherwise the data object streamed from the volume set, and a
 * missing source returns an empty string. Calculate records the upper-cased modality, collects the
 * nested objects that the search utility gathers for the tag, formats the attribute from the first
 * collected object that actually has it, and passes the text through FormatOutput. A missing
 * attribute and any exception both give an empty string.
 */
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	using System;
	using System.Collections.Generic;
	using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
	using Zentevik.PmsMip.Private.Interfaces.Utilities;
	using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
	using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
	using System.Text;

	/// <summary>
	/// Calculator for StartAngle Annotation.
	/// </summary>
	public class StartAngleExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "StartAngleExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public StartAngleExt()
		{
			AddTag(0x00540200);

			// Calculate searches for this tag by a literal, not by DicomTag, so change both
			// together.
			base.DicomTag = 0x00540200;
			base.ValueType = ModelAttributeModifier.ValueEnumType.Decimal;
			base.LabelID = "string.annotation.StartAngle";
		}

		/// <summary>
		/// calculate the tag 0x00540200 : StartAngleExt.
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

				// dao began as the null image, so a non-streamable set leaves it null and the call
				// ends with an empty string.
				if (dao == null)
					return returnValue.ToString();

				// This object feeds only the modality lookup. The value itself is searched for in
				// dao alone.
				seriesDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;

			}
			
			try
			{
				// Modality is stored before the search, so it updates even when no value is found.
				this.Modality = AnnoUtil.GetModality(dao, seriesDataObject).ToUpper();

				string retVal = string.Empty;

				List<IDataObject> nestedNodes = new List<IDataObject>();
				// The search fills the supplied list in place, so the list must exist before the
				// call.
				Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.FindTagInNestedDataObjects(dao, 0x00540200, nestedNodes);

				if (nestedNodes != null && nestedNodes.Count > 0)
				{
					foreach (var dataObject in nestedNodes)
					{
						// Collected nodes may lack the attribute, so each one is checked and the
						// first match wins. For example, if the second of three nodes has it, its
						// text is used and the loop stops.
						if (dataObject.HasAttribute(0x00540200))
						{
							// The default attribute format produces the text, which then goes
							// through FormatOutput below.
							retVal = AttributeFormatter.GetTextForAttribute(dataObject, 0x00540200, Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters.AttributeFormat.Default);
							break;
						}
					}
				}

				if (string.IsNullOrEmpty(retVal))
				{
					return string.Empty;
				}

				returnValue.Append(this.FormatOutput(retVal));
			}
			catch (Exception)
			{
				// A null dao, which occurs when neither image nor volume is given, ends up here
				// along with any other exception.
				return string.Empty;
			}

			return returnValue.ToString();
		}
	}
}
