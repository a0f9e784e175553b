using Zentevik.EvvaVex.Private.Viewing.Annotators.ImageInfo.Calculator;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	using System;
	using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Public.Viewing.Foundation.Utilities.Formatters;
	using Zentevik.EvvaVex.Public.Viewing.Foundation.Types;
	using Zentevik.EvvaVex.Private.Interfaces;
	using Zentevik.EvvaVex.Private.Interfaces.Utilities;
	using Zentevik.EvvaVex.Private.Interfaces.Applications;
	using Zentevik.EvvaVex.Private.Viewing.ResourceManager;
	using Zentevik.EvvaVex.Private.Interfaces.Viewing;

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
			// Image ID is configured with the AE value type; reading and formatting are left
			// entirely to the base class.
			AddTag(0x00540400);

			base.DicomTag = 0x00540400;
			base.ValueType = ModelAttributeModifier.ValueEnumType.AE;
			base.LabelID = "string.annotation.ImageId";
		}
	}
}
