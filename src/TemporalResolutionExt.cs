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
	///  Calculator for Temporal Resolution Annotation.
	/// </summary>
	public class TemporalResolutionExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "TemporalResolutionExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public TemporalResolutionExt()
		{
			// Temporal resolution is configured as a Decimal value; reading and formatting are
			// left to the base class.
			AddTag(0x00200110);

			base.DicomTag = 0x00200110;
			base.ValueType = ModelAttributeModifier.ValueEnumType.Decimal;
			base.LabelID = "string.annotation.TemporalResolution";
		
		}
	}
}
