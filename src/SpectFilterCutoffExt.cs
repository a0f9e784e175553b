/*
 * Defines an annotation calculator that does not override Calculate. Its constructor registers one
 * attribute tag, gives the base the same tag, a decimal value type and a label key, and inherited
 * members handle the rest.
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
	///  Calculator for Filter CutOff Annotation.
	/// </summary>
	public class SpectFilterCutoffExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SpectFilterCutoffExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public SpectFilterCutoffExt()
		{
			// The tag passed to AddTag must be the same as DicomTag, so edit both values together.
			AddTag(0x70511026);

			base.DicomTag = 0x70511026;
			base.ValueType = ModelAttributeModifier.ValueEnumType.Decimal;
			base.LabelID = "string.annotation.Filter.CutOff";
		}
	}
}
