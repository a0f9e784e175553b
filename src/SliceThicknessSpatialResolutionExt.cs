using System;
using Zentevik.PmsMip.Private.Interfaces;
using Zentevik.PmsMip.Private.Interfaces.Applications;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Interfaces.Viewing;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using System.Text;
namespace Zentevik.RennoZo.Viewing.Annotators
{
	/// <summary>
	/// Calculator for SliceThicknessSpatialResolution Annotation
	/// </summary>
	public class SliceThicknessSpatialResolutionExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SliceThicknessSpatialResolutionExt";

		#region Calculator members

		/// <summary>
		/// calculate the slice thickness and spatial resolution text
		/// </summary>
		/// <param name="image">image instance</param>
		/// <param name="parameters">addition parameters</param>
		/// <returns>slice thickness and spatial resolution text</returns>
		public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
		{
			// Built up piece by piece; an empty result at the end is turned into null rather than
			// returned as an empty string.
			StringBuilder returnValue = new StringBuilder();

			// Left at 1, so the division below leaves the slice thickness value unchanged.
			double conversionFactor = 1;
			// Packed group and element numbers, 0x0018 and 0x0050; the spatial resolution tag
			// below is 0x0018 and 0x1050.
			const uint SliceThickness = 0x180050;
			const uint SpatialResolution = 0x181050;
			// Falls back to "mm" when the text manager has no localized unit text.
			string unit = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.unit.si.millimeter.short");
			if (string.IsNullOrEmpty(unit))
			{
				unit = "mm";
			}

			IDataObject dao = image;
			IHierarchicalDataObject seriesDataObject = null;

			string SWHeader = string.Empty;
			string SResHeader = string.Empty;
			if (IncludeHeader)
			{
				SWHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.slicethickness");
				// Only a null lookup falls back; an empty header text from the text manager is
				// kept and shown as empty.
				if (SWHeader == null)
				{
					SWHeader = "SW: ";
				}
				SResHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.spatialresolution");
				if (SResHeader == null)
				{
					SResHeader = "Res: ";
				}
			}

			// Cleared only on the volume path, which reads slice thickness from the presentation
			// state instead of the image record.
			bool readFromImage = true; //true: load from dataobject, false: loaded from IGenericDataObject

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

				if (dao == null)
					return returnValue.ToString();

				// Assumes the volume set has at least one volume with at least one original image;
				// an empty set throws outside the try block.
				seriesDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
				readFromImage = false;
			}


			try
			{
				string modality = AnnoUtil.GetModality(dao, seriesDataObject).ToUpper();
				// sliceThicknessWritten records that a slice thickness was written, so the " / "
				// separator goes in only between two values.
				bool sliceThicknessWritten = false;
				bool found = false;
				if (readFromImage)
				{
					double valueSW = AnnoUtil.GetDoubleValue(dao, seriesDataObject, SliceThickness, out found);
					if (found)
					{
						valueSW = valueSW / conversionFactor;
						returnValue.AppendFormat("{0}{1:F2} {2}", SWHeader, valueSW, unit);
						sliceThicknessWritten = true;
					}
				}
				else
				{
					//for image volume set case: take the info from presentation state
					object reconSliceThickness = AnnoUtil.GetSlabThickness(presentationState);
					if (reconSliceThickness != null)
					{
						returnValue.AppendFormat("{0}{1}", SWHeader, reconSliceThickness);
						sliceThicknessWritten = true;
					}
				}

				found = false;
				double valueSRes = AnnoUtil.GetDoubleValue(dao, seriesDataObject, SpatialResolution, out found);
				if (found)
				{
					if (sliceThicknessWritten)
					{
						returnValue.AppendFormat(" / ");
					}
					returnValue.AppendFormat("{0}{1:F2} {2}", SResHeader, valueSRes, unit);
				}

				string retVal = returnValue.ToString();
				if (string.IsNullOrEmpty(retVal))
				{
					return null;
				}

				// With several views each text is prefixed by its modality when headers are on,
				// for example "NM: SW: 4.42 mm".
				if (this.MultiDataViews)
				{
					returnValue = new StringBuilder();
					if (IncludeHeader)
						returnValue.AppendFormat("{0}: ", modality);

					returnValue.AppendFormat("{0}", retVal);
				}
			}
			catch (Exception)
			{
				return null;
			}
			return returnValue.ToString();
		}

		/// <summary>
		/// Gets the annotations text of multiple images based on the supplied dataObject, parent
		/// dataObject, pixelAligned Volume.
		/// </summary>
		/// <param name="images">
		/// Data Object whose text annotations are to be calculated and returned.
		/// </param>
		/// <param name="presentationStates">
		/// The presentation state corresponding to the image.
		/// </param>
		/// <param name="volumes">
		/// The volume corresponding to the image.
		/// </param>
		/// <param name="parameters">
		/// parameters
		/// </param>
		/// <returns>
		/// Returns an object that will be used to display annotation text.
		/// </returns>
		public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
		{
			// Set before the loop so the single-image Calculate below sees whether several views
			// are shown.
			this.MultiDataViews = (images.Length > 1) ? true : false;

			object[] annotationStrings = null;

			int indexOfActiveView = 0;

			if (parameters != null && parameters.Length > 0)
			{
				try
				{
					// The last parameter holds the active view index as a string; a missing or
					// non-numeric value falls back to view 0.
					indexOfActiveView = int.Parse((string)parameters[parameters.Length - 1]);
				}
				catch
				{
					indexOfActiveView = 0;
				}
			}

			for (int i = 0; i < images.Length; ++i)
			{
				// Only the active view is calculated; the result stays null when the index is
				// outside the images array.
				if (i != indexOfActiveView)
				{
					continue;
				}

				annotationStrings = new object[1];

				// presentationStates and volumes must be at least as long as images.
				annotationStrings[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);

			}

			return annotationStrings;
		}
		#endregion
	}

}
