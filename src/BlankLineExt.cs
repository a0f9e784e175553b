namespace Zentevik.RennoZo.Viewing.Annotators
{
  using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
  using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
  using Zentevik.RennoZo.InformationModels.Nm;
  using System.Text;

  /// <summary>
  /// Blank line calculator
  /// </summary>
  public class BlankLineExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// The EntryTagName
        /// </summary>
        public const string EntryTagName = "BlankLineExt";

        /// <summary>
        /// The modalities
        /// </summary>
        private string[] modalities;
        /// <summary>
        /// The dicom modality
        /// </summary>
        private string dicomModality = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public BlankLineExt()
        {
            AddTag(0);
        }

        //CALLED for a single dataset

        /// <summary>
        /// Calculates the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="presentationState">The presentation state.</param>
        /// <param name="volume">The volume.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Returns the image blank String</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder blankString = new StringBuilder();
            // The single-dataset result is always one space, so the line keeps its height in the
            // overlay instead of collapsing.
            blankString.AppendFormat(" ");
            DicomModality = string.Empty;
            return blankString.ToString();
        }
        //Called for multiple datasets, calls Calculate for each one.

        /// <summary>
        /// This method return the imageInfoText
        /// </summary>
        /// <param name="images">images for the volumeset</param>
        /// <param name="presentationStates">presentationStates not for the volumeset</param>
        /// <param name="volumes">volumes of the volumeset</param>
        /// <param name="parameters">parameters</param>
        /// <returns>image information Text value</returns>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            MultiDataViews = images.Length > 1;
            //create a string for each dataset.
            modalities = new string[images.Length];
            string[] strings = new string[images.Length];
            // Stays -1 when no parameter is given or parsing fails, which tells the branches below
            // that no dataset was named.
            int serveID = -1;
            int viewingdataset = 0;

            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    viewingdataset = int.Parse((string)parameters[parameters.Length - 1]);
                    serveID = viewingdataset;
                }
                catch
                {
                    viewingdataset = 0;
                }
            }
            for (int i = 0; i < images.Length; ++i)
            {
                // Both lookups are needed per dataset because the single-dataset call resets
                // DicomModality as a side effect.
                strings[i] = (string)this.Calculate(images[i], presentationStates[i], volumes[i], parameters);
                modalities[i] = DicomModality;

            }

            object[] values = new object[1];
            if (MultiDataViews)
            {
                // Only the first two datasets are compared; with more than two, the others are
                // ignored in this check.
                if (!string.IsNullOrEmpty(strings[0]) && !string.IsNullOrEmpty(strings[1]))
                {
                    // Identical text for both datasets is shown once rather than repeated per
                    // dataset.
                    if (strings[0].ToUpper().Equals(strings[1].ToUpper()))
                    {
                        values[0] = strings[0];
                        return values;
                    }
                    else// we will show the one that is being served, not the others
                    {                       
                        // A served index outside the dataset range falls through to the combined
                        // line below.
                        if (serveID != -1 && serveID < images.Length)
                        {
                            values[0] = strings[serveID];
                            return values;
                        }
                        // With n datasets this builds 2n-1 spaces, for example three spaces for
                        // two datasets.
                        StringBuilder sbb = new StringBuilder();
                        for (int i = 0; i < images.Length; ++i)
                        {
                            sbb.AppendFormat(" ");
                            if (i + 1 < images.Length)
                            {
                                sbb.AppendFormat(" ");
                            }
                        }
                        values[0] = sbb.ToString();
                        return values;
                    }
                }
                else
                {
                    // Reached only when one of the first two strings is empty; serveID of -1 here
                    // indexes out of range and throws.
                    values[0] = strings[serveID];
                }
            }
            else
            {
                // A single dataset always gets one space, whatever the parameters.
                values[0] = " ";
            }
            return values;

        }

        /// <summary>
        /// Gets the modalities.
        /// </summary>
        /// <value>The modalities.</value>
        private string[] Modalities
        {
            get
            {
                return modalities;
            }
        }

        /// <summary>
        /// Gets or sets the dicom modality.
        /// </summary>
        /// <value>The dicom modality.</value>
        private string DicomModality
        {
            get
            {
                return dicomModality;
            }
            set
            {
                dicomModality = value;
            }
        }
    }


    /// <summary>
    /// Empty line calculator. Always return a white space string to be used
    /// as an empty line in the Annotation.
    /// </summary>
    public class BlankLine : Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation.IAnnotationCalculator
    {
        #region Fields (1)
        /// <summary>
        /// Annotator flag
        /// </summary>
        private bool annotatorSet = false;

        #endregion Fields (1)
        #region Properties (1)

        /// <summary>
        /// Gets or sets a value indicating whether the annotator property is set or not
        /// </summary>
        public Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation.IAnnotator Annotator
        {
            // Only the fact that an annotator was assigned is kept; the value itself is discarded
            // and there is no getter.
            set { this.annotatorSet = true; }
        }

        #endregion Properties (1)

        #region Methods (3)

        // Public Methods (3) 

        /// <summary>
        /// empty cal method
        /// </summary>
        /// <param name="image">image</param>
        /// <param name="presentationState">presentationState</param>
        /// <param name="parameters">parameters</param>
        /// <returns>image information text string</returns>
        public object Calculate(IDataObject image, IDataObject presentationState, object[] parameters)
        {
            StringBuilder imageInfoText = new StringBuilder();
            // Before an annotator is set, the result is an empty string rather than a blank line.
            if (annotatorSet)
            {
                imageInfoText.AppendFormat(" ");
            }          
            return imageInfoText.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlankLine"/> class.
        /// </summary>
        public BlankLine()
        {
        }

        /// <summary>
        /// Calcullate image properties
        /// </summary>
        /// <param name="images">images to be annotated</param>
        /// <param name="presentationStates">presentation state list</param>
        /// <param name="parameters">exstra parameters</param>
        /// <returns>calculater result</returns>
        public object Calculate(IDataObject[] images, IDataObject[] presentationStates, object[] parameters)
        {
            StringBuilder imageInfoText = new StringBuilder();
            string[] imageInfoTextArray = new string[images.Length];
            if (annotatorSet)
            {
                int serveID = 0;
                if (parameters != null && parameters.Length > 0)
                {
                    try
                    {
                        serveID = int.Parse((string)parameters[parameters.Length - 1]);
                    }
                    catch
                    {
                        serveID = 0;
                    }
                }
                // Only the served dataset adds a space, so the result is one space or, when the
                // index matches no dataset, empty.
                for (int i = 0; i < images.Length; ++i)
                {
                    if (serveID == i)
                    {
                        // The per-dataset result is stored but never returned; the method returns
                        // only the built text.
                        imageInfoTextArray[0] = this.Calculate(images[i], presentationStates[i], parameters) as string;
                        imageInfoText.AppendFormat(" ");
                    }
                }
            }
            return imageInfoText.ToString();
        }

        #endregion Methods
    }
}
