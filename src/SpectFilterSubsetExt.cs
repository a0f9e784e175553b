/*
 * Defines an annotation calculator that does not override Calculate. Its constructor registers one
 * attribute tag, gives the base the same tag, an integer value type and a label key, and inherited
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
	///  Calculator for Filter Subset Annotation.
	/// </summary>
	public class SpectFilterSubsetExt : AnnotatorCalculatorBase
	{
		/// <summary>
		/// Represent XML element
		/// </summary>
		public const string EntryTagName = "SpectFilterSubsetExt";

		/// <summary>
		/// Constructor
		/// </summary>
		public SpectFilterSubsetExt()
		{
			// The tag here and in DicomTag must match. Note that the label key below uses a
			// different prefix from its sibling calculators.
			AddTag(0x70511029);

			base.DicomTag = 0x70511029;
			base.ValueType = ModelAttributeModifier.ValueEnumType.Int;
			base.LabelID = "string.pmsSpect.annotation.subset";		
		}
	}
}
