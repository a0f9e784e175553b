using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	/// <summary>
	/// Calculator for SpatialResolution Annotation.
	/// </summary>
	public class SpatialResolutionExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SpatialResolutionExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public SpatialResolutionExt()
		{
			// Decimal value with no Calculate override, so the base class reads and formats the
			// tag.
			AddTag(0x00181050);

			base.DicomTag = 0x00181050;
			base.ValueType = ModelAttributeModifier.ValueEnumType.Decimal;
			base.LabelID = "string.annotation.spatialresolution";
		}
	}
}
