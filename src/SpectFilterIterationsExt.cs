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
	///  Calculator for Filter Iterations Annotation.
	/// </summary>
	public class SpectFilterIterationsExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SpectFilterIterationsExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public SpectFilterIterationsExt()
		{
			// Filter iterations are configured as an Int value; reading and formatting are left
			// entirely to the base class.
			AddTag(0x70511028);

			base.DicomTag = 0x70511028;
			base.ValueType = ModelAttributeModifier.ValueEnumType.Int;
			base.LabelID = "string.annotation.Filter.Iterations";	
		}
	}
}
