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
	///  Calculator for Filter Order Annotation.
	/// </summary>
	public class SpectFilterOrderExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SpectFilterOrderExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public SpectFilterOrderExt()
		{
			// Filter order is configured as a Decimal value, not Int; reading and formatting are
			// left to the base class.
			AddTag(0x70511027);

			base.DicomTag = 0x70511027;
			base.ValueType = ModelAttributeModifier.ValueEnumType.Decimal;
			base.LabelID = "string.annotation.Filter.Order";		
		}
	}
}
