/*
 * Defines an annotation calculator that does not override Calculate. Its constructor registers one
 * attribute tag, gives the base the same tag, an unsigned integer value type and a label key, and
 * inherited members do the rest.
 */
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	using System;
	using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
	using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
	using Zentevik.PmsMip.Public.Viewing.Foundation.Types;
	using Zentevik.PmsMip.Private.Interfaces;
	using Zentevik.PmsMip.Private.Interfaces.Utilities;
	using Zentevik.PmsMip.Private.Interfaces.Applications;
	using Zentevik.PmsMip.Private.Viewing.ResourceManager;
	using Zentevik.PmsMip.Private.Interfaces.Viewing;

	/// <summary>
	///  Calculator for CurrentRotationNumber Annotation.
	/// </summary>
	public class SpectCurrentRotationNumberExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SpectCurrentRotationNumberExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public SpectCurrentRotationNumberExt()
		{
			// AddTag and DicomTag receive the same tag value, so change both together or the
			// registered tag and the base tag will differ.
			AddTag(0x70511006);

			base.DicomTag = 0x70511006;
			base.ValueType = ModelAttributeModifier.ValueEnumType.UInt;
			base.LabelID = "string.annotation.CurrentRotationNumber";
		}
	}
}
