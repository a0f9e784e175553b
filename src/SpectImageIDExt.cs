/*
 * Defines an annotation calculator that does not override Calculate. Its constructor registers one
 * attribute tag, gives the base the same tag, the AE value type and a label key, and inherited
 * members handle everything else.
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
	///  Calculator for Image ID Annotation.
	/// </summary>
	public class SpectImageIDExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SpectImageIDExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public SpectImageIDExt()
		{
			// AddTag and DicomTag receive one shared tag value, so edit both together.
			AddTag(0x00540400);

			base.DicomTag = 0x00540400;
			base.ValueType = ModelAttributeModifier.ValueEnumType.AE;
			base.LabelID = "string.annotation.ImageId";
		}
	}
}
