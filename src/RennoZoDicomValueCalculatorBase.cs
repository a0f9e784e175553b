namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Private.Interfaces.Utilities;
    using Zentevik.PmsMip.Private.Viewing.ResourceManager;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using System;

    /// <summary>
    /// Base class for Dicom tag value annotation calculators. Used to display a string in the form of
    /// the label (dicom tag name) = attribute value. Newly added calculator should implement this base
    /// class with setting Tag and LabelID in constructor.
    /// Example: To display the Dicom tag 0008 0070, a calculator class like the following is needed:
    /// <code>
    ///     class ManufacturerExt : DicomValueCalculatorBase
    ///     {
    ///     #region CONSTRUCTORS
    ///         public ManufacturerExt()
    ///         {
    ///             this.Tag = DataElementTags.Manufacturer;
    ///             this.LabelID = "string.annotation.manufacturer";
    ///         }
    ///     #endregion Constructors
    ///     }
    /// </code>
    /// </summary>
    public class DicomValueCalculatorBase : AnnotatorCalculatorBase
    {
        /// <summary>
        /// The tag
        /// </summary>
        private uint tag;

        /// <summary>
        /// The label identifier
        /// </summary>
        private string labelID;
        /// <summary>
        /// The value type
        /// </summary>
        private int valueType;

        #region CONSTRUCTORS

        
        /// <summary>
        /// Initializes a new instance of the <see cref="DicomValueCalculatorBase" /> class.
        /// </summary>
        protected DicomValueCalculatorBase()
        {
        } 
        #endregion Constructors

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>The tag.</value>
        protected uint Tag
        {
            set
            {
                this.tag = value;

                // Setting the tag also registers it, so subclasses must set Tag rather than call
                // AddTag separately.
                AddTag(this.tag);
            }
        }

        #region PROPERTIES

        /// <summary>
        /// Gets or sets the label identifier.
        /// </summary>
        /// <value>The label identifier.</value>
        protected override string LabelID
        {
            // These setters keep the label and type in private fields, which Calculate reads
            // instead of the base class values.
            set { this.labelID = value; }
        }

        /// <summary>
        /// Gets or sets the type of the value.
        /// </summary>
        /// <value>The type of the value.</value>
        protected override int ValueType
        {
            set { this.valueType = value; }
        }
        #endregion Parameters

        #region METHODS
        /// <summary>
        /// Calculate a dicom tag value.
        /// </summary>
        /// <param name="image">
        /// IDataObject to get dicom tag value from.
        /// </param>
        /// <param name="presentationState">
        /// Not used.
        /// </param>
        /// <param name="volume">
        /// used if image is null.
        /// </param>
        /// <param name="parameters"> Not used </param>
        /// <returns>
        /// Label + tag value string or tag value without label if labelID is not set
        /// </returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            IDataObject dataObject = image;

            IHierarchicalDataObject hierarchicalDataObject = null;

            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return null;
                }

                IVolumeSet volSet = volume.VolumeSet;
                var volSetStreamable = volSet as IDataObjectStreamable;
                if (volSetStreamable != null)
                {
                    dataObject = volSetStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return null;
                }
                hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try
            {
                bool isValid;
                string val = string.Empty;

                // The AttributeName, Attribute and AttributeText types, and any unlisted type,
                // leave the value empty, so only the label is shown.
                switch (this.valueType) {
                    case (int)CalculatorValueType.Float:
                        double fValue = AnnoUtil.GetDoubleValue(dataObject, hierarchicalDataObject, this.tag, out isValid);
                        // Numbers use the current culture, so 1.5 may appear as "1,5".
                        val = isValid ? fValue.ToString() : string.Empty;
                        break;

                    case (int)CalculatorValueType.Int32:
                        Int32 iValue = AnnoUtil.GetInt32Value(dataObject, hierarchicalDataObject, this.tag, out isValid);
                        val = isValid ? iValue.ToString() : string.Empty;
                        break;

                    case (int)CalculatorValueType.String: 
                        val = AnnoUtil.GetStringValue(dataObject, hierarchicalDataObject, this.tag);
                        break;

                    case (int)CalculatorValueType.Uint16: 
                        UInt16 ushortValue = AnnoUtil.GetUInt16Value(dataObject, hierarchicalDataObject, this.tag, out isValid);
                        val = isValid ? ushortValue.ToString() : string.Empty;
                        break;

                    case (int)CalculatorValueType.Uint32:
                        // Like the other cases: the data object first, then the volume's original
                        // image.
                        UInt32 uiValue = AnnoUtil.GetUInt32Value(dataObject, this.tag, out isValid);
                        if (!isValid)
                        {
                            uiValue = AnnoUtil.GetUInt32Value(hierarchicalDataObject, this.tag, out isValid);
                        }
                        val = isValid ? uiValue.ToString() : string.Empty;
                        break;

                    case (int)CalculatorValueType.AttributeName:
                        break;

                    case (int)CalculatorValueType.Attribute:
                        break;

                    case (int)CalculatorValueType.AttributeText:
                        break;
                }
                string lbl = DisplayEnvironment.Instance.TextManager.GetText(this.labelID);
                // Only a null label omits the prefix; an empty label gives "=value". A missing
                // value still shows the label, for example "Contrast=".
                if (lbl != null)
                {
                    return String.Format("{0}={1}", lbl, val);
                }
                else
                {
                    return val;
                }
            }
            catch (System.Exception) 
            {
                return string.Empty;         
            }
        }

        /// <summary>
        /// This method return the calculated annotated content for the dataset
        /// being served.
        /// </summary>
        /// <param name="images">images for the volumeset</param>
        /// <param name="presentationStates">presentationStates not for the volumeset</param>
        /// <param name="volumes">volumes of the volumeset</param>
        /// <param name="parameters">
        /// array of parameters passed to the annotation calculator.
        /// The last value is an integer to determine which dataset is being served.
        /// </param>
        /// <returns>Annotated content.</returns>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            MultiDataViews = images.Length > 1;
            object[] results = null;
            int serveID = 0;
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // The last parameter names the served dataset; a bad or missing value falls
                    // back to dataset 0.
                    serveID = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    serveID = 0;
                }
            }

            // Only the served dataset is calculated; an out-of-range index returns null, and a
            // shorter presentationStates or volumes array throws.
            for (int i = 0; i < images.Length; ++i)
            {
                if (serveID == i)
                {
                    results = new object[1];
                    results[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }

            }
            return results;
        }
        #endregion
    }
}
