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
			// Only tag and label are set here; the base class reads the value as an unsigned
			// integer and formats it.
			AddTag(0x70511006);

			base.DicomTag = 0x70511006;
			base.ValueType = ModelAttributeModifier.ValueEnumType.UInt;
			base.LabelID = "string.annotation.CurrentRotationNumber";
		}
	}
}
