using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Zentevik.PmsMip.Private.Base.Utilities.Brokering;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.Interfaces;
using System.Text;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Interfaces.Applications.Framework;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
using System.Drawing;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// This class manages the calculation of the NM-specific annotations.
    /// If a new annotation is to be added to the NM solution, create a new class, and populate it as per
    /// this class.  Do not forget to add the new line to the Annotations.xml file.
    /// </summary>
    public abstract class AnnotatorCalculatorBase : InteractiveCalculatorBase
    {
        #region Protected Static Members

        /// <summary>
        /// This manager handles the global preferences.
        /// </summary>
        protected static IGlobalPreferences globalPreferenceManager;

        /// <summary>
        /// This manager handles the PET preferences.
        /// </summary>
        protected static IPETPreferences petPreferenceManager;

        #endregion

        #region Private Members

        /// <summary>
        /// This is the list of tags that have be updated by this class.
        /// </summary>
        private ArrayList tagsSupported = new ArrayList();

        /// <summary>
        /// This is the list of review objects supported by this class.
        /// </summary>
        protected ArrayList reviewObjsSupported = new ArrayList();

        /// <summary>
        /// Flag to determine if there is more than one image being displayed at one time.
        /// </summary>
        private bool multiDataViews;

        /// <summary>
        /// List to retain the modality of the images being displayed.
        /// </summary>
        private string[] modalities;

        /// <summary>
        /// This backing store is needed as a header added to all annotations
        /// when annotations are self drawn.  Its not picked up from the resources.
        /// </summary>
        string fallbackHeader = string.Empty;

        /// <summary>
        /// This property indicates whether the header information is to
        /// be added to the Annotation's view.
        /// </summary>
        private bool includeHeader = true;

        /// <summary>
        /// Variable to store the List of modalities for each annotation.
        /// </summary>
        private List<string> modalityList;

        /// <summary>
        /// DicomTag for DICOM Annotations.
        /// </summary>
        private uint dicomTag = 0;

        /// <summary>
        /// Variable to indicate the Type/Representation of the data.
        /// </summary>
        private int valueType;

        private Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action deIdentifyAction = null;
        private IApplicationContext appContext;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of AnnotatorCalculatorBase.
        /// </summary>
        public AnnotatorCalculatorBase()
        {
            // Every new calculator overwrites this static field, so all calculators share
            // whichever global preference manager was created last.
            globalPreferenceManager = Broker.CreateInstance("NMGlobalPreferenceManager", "DEFAULT") as IGlobalPreferences;
        }
        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Gets or sets De-Identify Action.
        /// </summary>
        public Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action DeIdentifyAction
        {
            get { return deIdentifyAction; }
            set { deIdentifyAction = value; }
        }

        /// <summary>
        /// This method checks to see if a tag is contained in the list
        /// of supported tags.
        /// </summary>
        /// <param name="tag">The DICOM tag in uint format.</param>
        /// <returns>A bool indicating whether the tag is contained in the list.</returns>
        public bool Contains(uint tag)
        {
            // Linear scan over the boxed uint entries; AddTag only ever stores uint, so the
            // unboxing in the loop holds.
            bool contains = false;
            foreach (uint supportedTag in tagsSupported)
            {
                // i.e. the Equals method takes strings and the
                // == method takes things like ints.
                if (supportedTag == tag)
                {
                    contains = true;
                    break;
                }
            }

            return contains;
        }


        /// <summary>
        /// This method determines if a review object is contained in the list
        /// of supported review object names.
        /// </summary>
        /// <param name="reviewObject">The required Review Object.</param>
        /// <returns>A bool indicating whether Review Object is contained in the list.</returns>
        public bool Contains(string reviewObject)
        {
            bool contains = false;
            foreach (string supportedReviewObject in reviewObjsSupported)
            {
                if (supportedReviewObject == reviewObject)
                {
                    contains = true;
                    break;
                }
            }

            return contains;
        }

        /// <summary>
        /// This method gets the primary tag for this annotation - i.e. the first one.
        /// </summary>
        /// <returns>The Primary DICOM tag.</returns>
        public uint PrimaryTag
        {
            get
            {
                // Returns 0 when no tag was added, so callers cannot tell "no tag" from a real tag
                // value of 0.
                if ((tagsSupported != null) && (tagsSupported.Count > 0))
                {
                    return (uint)tagsSupported[0];
                }

                return 0;
            }
        }
        /// <summary>
        /// Gets or sets the Dicom Tag for DICOM Annotations.
        /// </summary>
        public uint DicomTag
        {
            get
            {
                return dicomTag;
            }
            set
            {
                dicomTag = value;
            }
        }

        /// <summary>
        /// This method gets the primary supported Review Object for this annotation.
        /// </summary>
        /// <returns>Returns the Primary Review Object.</returns>
        public string PrimaryReviewObject
        {
            get
            {
                // Returns an empty string when no review object was added.
                if ((reviewObjsSupported != null) && (reviewObjsSupported.Count > 0))
                {
                    return (string)reviewObjsSupported[0];
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the flag that determines whether the header is to be added as part
        /// of the output of the annotation.  This is public as it is set dynamically from the software,
        /// and not via changes to the XML.
        /// </summary>
        public bool IncludeHeader
        {
            get
            {

                return includeHeader;
            }
            set
            {
                includeHeader = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method is mandatory to be overridden.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="initialValues">The initial values.</param>
        /// <param name="font">The font.</param>
        /// <returns>An editor with the default annotation as a view.</returns>
        public override IInteractiveAnnotationView CreateEditor(IInteractiveAnnotationModel model, object[] initialValues, Font font)
        {
            return null;
        }

        /// <summary>
        /// Notify comparison value changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="value">Value.</param>
        public override void NotifyAnnotationValueChanged(object sender, object value)
        {
            base.NotifyAnnotationValueChanged(sender, value);
        }

        /// <summary>
        /// Calculate edit annotation values.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <returns>Object array.</returns>
        public override object[] CalculateEditorAnnotationValues(IInteractiveAnnotationModel model)
        {
            return null;
        }

        /// <summary>
        /// Set an interactive annotation.
        /// </summary>
        /// <param name="viewer">Viewer.</param>
        /// <param name="cell">Cell.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="font">Font.</param>
        /// <returns>Annotation view.</returns>
        public override IInteractiveAnnotationView SetInteractiveAnnotation(IViewerInteraction viewer, int cell,
            object[] parameters, Font font)
        {
            return base.SetInteractiveAnnotation(viewer, cell, parameters, font);
        }

        /// <summary>
        /// This method returns the list of supported tags.
        /// </summary>
        /// <returns>The list of supported tags.</returns>
        public ArrayList GetSupportedTags()
        {
            return tagsSupported;
        }

        /// <summary>
        /// This method returns the list of supported Review Objects.
        /// </summary>
        /// <returns>The list of supported Review Objects.</returns>
        public ArrayList GetSupportedReviewObjects()
        {
            return reviewObjsSupported;
        }

        /// <summary>
        /// Gets or sets the annotation level that determines whether the annotation shall
        /// be visible or not.
        /// </summary>
        public int AnnotationLevel { get; set; }

        /// <summary>
        /// This method returns the list of allowed modalities.
        /// </summary>
        /// <returns>The list of supported modalities.</returns>
        public List<string> ModalityList
        {
            get
            {
                return modalityList;
            }
            set
            {
                modalityList = value;
            }
        }

        /// <summary>
        /// This is a format method that allows the annotation to be formatted based on
        /// the type of value returned is.  
        /// Note that only interactive annotations use this, and not the self drawn ones.
        /// </summary>
        /// <param name="obj">The value that will be formated either as a bool, string, or double.</param>
        /// <returns>Returns a formated string for interactive annotations.</returns>
        public virtual string FormatOutput(object obj)
        {
            return string.Empty;
        }
        #endregion

        #region ICalculator Interface Members

        /// <summary>
        /// This method uses the data object to retrieve the information required 
        /// to construct the output shown on the Display.
        /// </summary>
        /// <param name="image">The DICOM data object.</param>
        /// <param name="presentationState">The curved presentation state.</param>
        /// <param name="volume">The volume associated with the annotation.</param>
        /// <param name="parameters">The parameters as defined in the ANNOTATIONS.XML file</param>
        /// <returns>Returns a string representative of the requested parameter.</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            // Anonymised data never shows a value, whatever the tag.
            if (Anonymized)
            {
                return string.Empty;
            }

            IHierarchicalDataObject imageHierarchicalDataObject = null;
            string result = string.Empty;
            IDataObject resultDataObject = image;

            // The image takes precedence; the volume set is streamed only when no image is given.
            if (image != null)
            {
                resultDataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    // Null rather than empty tells the caller there was no data source at all.
                    return null;
                }

                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStream = volumeSet as IDataObjectStreamable;

                if (dataObjectStream != null)
                {
                    resultDataObject = dataObjectStream.StreamToDataObject();
                }

                if (resultDataObject == null)
                {
                    return null;
                }

                // Hierarchy lookups use the first original image of the first volume as
                // representative of the whole set.
                imageHierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try
            {

                // Modality is stored on the instance so the multi-view Calculate can read it
                // straight after each single-view call.
                Modality = AnnoUtil.GetModality(image, imageHierarchicalDataObject).ToUpper();

                bool gotTag = false;

                // A null ModalityList allows every modality; a modality outside the list falls
                // through and returns an empty string.
                if (ModalityList == null || (ModalityList != null && ModalityList.Contains(Modality)))
                {
                    CultureInfo culture = GetCultureInfo();

                    switch (valueType)
                    {
                        case (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.ValueTypeDecimalString:
                            double tempDouble = AnnoUtil.GetDoubleValue(resultDataObject, imageHierarchicalDataObject, DicomTag, out gotTag);

                            if (gotTag)
                            {
                                // "#.##" rounds to two decimals and drops trailing zeros: 12.345
                                // gives "12.35", 0.5 gives ".5", and 0 gives an empty string.
                                result = tempDouble.ToString("#.##", culture.NumberFormat);
                            }

                            break;

                        case (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.ValueTypeIntegerString:
                            int tempInt = AnnoUtil.GetInt32Value(resultDataObject, imageHierarchicalDataObject, DicomTag, out gotTag);

                            if (gotTag)
                            {
                                // "D" prints plain digits with no group separators, so 12345 stays
                                // "12345".
                                result = tempInt.ToString("D", culture.NumberFormat);
                            }

                            break;

                        case (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.ValueTypeLongString:
                            result = AnnoUtil.GetStringValue(resultDataObject, imageHierarchicalDataObject, DicomTag);
                            break;

                        case (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.ValueTypeStringArray:
                            string[] readStringArray = AnnoUtil.GetStringArrayValue(resultDataObject, imageHierarchicalDataObject, DicomTag, out gotTag);

                            if ((gotTag) && (readStringArray != null))
                            {
                                // Separating the values into their parts found to be non empty with spaces in between.
                                bool spaceNeeded = false;
                                // Empty parts are skipped and the rest joined by single spaces:
                                // {"A", "", "B"} gives "A B".
                                for (int index = 0; index < readStringArray.Length; index++)
                                {
                                    if (!string.IsNullOrEmpty(readStringArray[index]))
                                    {
                                        if (spaceNeeded)
                                        {
                                            result += ' ';
                                        }

                                        result += readStringArray[index];
                                        spaceNeeded = true;
                                    }
                                }
                            }

                            break;

                        case (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.ValueTypeUnsignedShort:
                            ushort tempUShort = AnnoUtil.GetUInt16Value(resultDataObject, imageHierarchicalDataObject, DicomTag, out gotTag);

                            if (gotTag)
                            {
                                result = tempUShort.ToString("D", culture.NumberFormat);
                            }

                            break;

                        case (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.ValueTypeUnsignedLong:
                            // Like the other branches: the data object first, then the volume's
                            // original image.
                            uint tempUInt = AnnoUtil.GetUInt32Value(resultDataObject, DicomTag, out gotTag);
                            if (!gotTag)
                            {
                                tempUInt = AnnoUtil.GetUInt32Value(imageHierarchicalDataObject, DicomTag, out gotTag);
                            }

                            if (gotTag)
                            {
                                result = tempUInt.ToString("D", culture.NumberFormat);
                            }

                            break;

                        case (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.ValueTypeShortStringArray:
                            result = AnnoUtil.GetDicomValueAsString(resultDataObject, imageHierarchicalDataObject, DicomTag);
                            break;

                        default:
                            result = AnnoUtil.GetDicomValueAsString(resultDataObject, imageHierarchicalDataObject, DicomTag);
                            break;
                    }

                    // result is a string, so the string overload is chosen, which adds the header;
                    // the object overload is reached only with a non-string argument.
                    return FormatOutput(result);
                }
            }
            catch
            {
                // Any read or format failure yields an empty annotation rather than an error.
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// This method uses the data objects to retrieve the information required 
        /// to construct the output shown on the Display.
        /// </summary>
        /// <param name="images">The DICOM data objects.</param>
        /// <param name="presentationStates">The curved presentation states.</param>
        /// <param name="volumes">The volumes associated with the annotation.</param>
        /// <param name="parameters">The parameters as defined in the ANNOTATIONS.XML file</param>
        /// <returns>Returns a string representative of the requested parameter.</returns>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            // More than one image means the modality prefix and the per-viewport selection below
            // apply.
            MultiDataViews = images.Length > 1 ? true : false;
            SingleOutput = false;
            modalities = new string[images.Length];
            StringBuilder studies = new StringBuilder();
            string[] studyStrings = new string[images.Length];
            object[] result = { string.Empty };
            int parameterValue = -1;

            // parameters[0] selects a viewport; a value that will not parse or is out of range
            // falls back to 0, and no parameter leaves -1, meaning none was requested.
            if ((parameters != null) && (parameters.Length > 0))
            {
                try
                {
                    parameterValue = Convert.ToInt32((string)parameters[0]);
                    if ((parameterValue < 0) || (parameterValue >= images.Length))
                    {
                        parameterValue = 0;
                    }
                }
                catch
                {
                    parameterValue = 0;
                }
            }

            for (int indexId = 0; indexId < images.Length; indexId++)
            {
                // Modality must be read right after each call, because the next call overwrites
                // it.
                studyStrings[indexId] = (string)Calculate(images[indexId], presentationStates[indexId], volumes[indexId], parameters);
                modalities[indexId] = this.Modality;
            }

            try
            {
                if (!MultiDataViews)
                {
                    result[0] = FormatResult(0, studyStrings[0]);
                }
                else
                {   // Must be multi-data views.
                    // Only the first two viewports are compared.
                    if (string.IsNullOrEmpty(studyStrings[0]) && string.IsNullOrEmpty(studyStrings[1]))
                    {
                        return result;
                    }

                    // The comparison ignores case, and two empty values count as equal.
                    if (StringsAreEqual(studyStrings[0], studyStrings[1]))
                    {
                        // They are the same, therefore show it only once.
                        SingleOutput = true;
                        // Only viewport 0, or a request naming no viewport, shows a shared value,
                        // so it is not repeated in every cell.
                        if (parameterValue <= 0)
                        {
                            result[0] = FormatResult(0, studyStrings[0]);
                        }   // We don't have to do anything.  It will be empty already.
                    }
                    else if (parameterValue != -1)
                    {   // It must be a single viewport annotation.
                        result[0] = FormatResult(parameterValue, studyStrings[parameterValue]);
                    }
                    else
                    {   // Show the annotation of the display's first cell content.
                        result[0] = FormatResult(0, studyStrings[0]);
                    }
                }
            }
            catch
            {
                // Do nothing.
            }

            return result;
        }

        #endregion ICalculator Interface Members

        #region Protected Members

        /// <summary>
        /// Gets or sets the Multiple Data Views flag property.
        /// </summary>
        protected bool MultiDataViews
        {
            get
            {
                return multiDataViews;
            }
            set
            {
                multiDataViews = value;
            }
        }

        /// <summary>
        /// This fallback header is required as self-drawn annotations do not have access
        /// to the TextManager to read from the resources.
        /// </summary>
        protected virtual string FallbackHeader
        {
            get
            {
                if (string.IsNullOrEmpty(fallbackHeader))
                {
                    // Use the type name of this calculator as the header.
                    string[] nameArray = this.GetType().ToString().Split('.');
                    // Falls back to the last segment of the type name, e.g. "AccessionInfoExt".
                    return (string)nameArray[nameArray.Length - 1].Clone();
                }
                else
                {
                    return fallbackHeader;
                }
            }
            set
            {
                fallbackHeader = value;
            }
        }

        /// <summary>
        /// This property retrieves the text from the resources of the MIP.
        /// </summary>
        protected virtual string Header
        {
            get
            {
                string header = string.Empty;

                if (!string.IsNullOrEmpty(LabelID))
                {
                    // Without a LabelID the header stays empty and values are shown with no label.
                    header = DisplayEnvironment.Instance.TextManager.GetText(LabelID);
                }

                return header;
            }
        }

        /// <summary>
        /// Gets or sets the Label ID
        /// </summary>
        protected virtual string LabelID { get; set; }

        /// <summary>
        /// Gets or sets the Modality.
        /// </summary>
        protected virtual string Modality { get; set; }

        /// <summary>
        /// Sets the value type.
        /// </summary>
        protected virtual int ValueType
        {
            set
            {
                valueType = value;
            }
        }

        /// <summary>
        /// Indicates whether a single output is being put out.
        /// </summary>
        protected virtual bool SingleOutput { get; set; }

        /// <summary>
        /// This method adds a DICOM tag to the list of supported
        /// tags.
        /// </summary>
        /// <param name="tag">The tag that the annotation is associated to.</param>
        protected void AddTag(uint tag)
        {
            tagsSupported.Add(tag);
        }

        /// <summary>
        /// This method adds a review object to the list of supported
        /// review objects.
        /// </summary>
        /// <param name="rwObj">The tag that the annotation is associated to.</param>
        protected void AddReviewObject(string rwObj)
        {
            reviewObjsSupported.Add(rwObj);
        }

        /// <summary>
        /// This method returns a string containing the result plus the Header (Display Text).
        /// </summary>
        /// <param name="result">The value returned from the DICOM tag.</param>
        /// <returns>A formated string.</returns>
        protected virtual string FormatOutput(string result)
        {
            if (IncludeHeader == false)
            {
                return result;
            }

            if (!string.IsNullOrEmpty(result))
            {
                // I'm opting to do this cloning long hand instead of using ToString(),
                // as we may want to change it to something else at a later date if we find
                // speed difference.
                string clonedHeader = string.IsNullOrEmpty(Header) ? string.Empty : string.Copy(Header);
                return FormatOutput(result, clonedHeader);
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// This is a method that returns a string containing the result appended to the Supplied header.
        /// </summary>
        /// <param name="result">The value of the DICOM tag.</param>
        /// <param name="header">The string found in the resources.</param>
        /// <returns>A formated string.</returns>
        protected virtual string FormatOutput(string result, string header)
        {
            if (string.IsNullOrEmpty(result) || string.IsNullOrEmpty(header))
            {
                return result;
            }

            string localHeader = string.Empty;

            // A trailing colon and spaces are trimmed before ": " is added, so "Duration: " and
            // "Duration" both give "Duration: 00:01:00".
            if (header.Contains(":"))
            {
                localHeader = header.TrimEnd(new char[] { ':', ' ' });
            }
            else
            {
                localHeader = header;
            }

            return string.Format("{0}: {1}", localHeader, result);
        }

        /// <summary>
        /// This is the formatting method for the string.  It prefixes the result
        /// with the modality when several different views are shown.
        /// </summary>
        /// <param name="index">Index to the modality list for multi viewports.</param>
        /// <param name="result">The value returned from the DICOM tag.</param>
        /// <returns>A formatted string.</returns>
        protected virtual string FormatResult(int index, string result)
        {
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }

            if (result.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            if (IncludeHeader)
            {
                // The modality prefix appears only when several views show differing values, e.g.
                // "PT: 12345".
                if (MultiDataViews && (!SingleOutput))
                {
                    sb.AppendFormat("{0}: ", modalities[index]);
                }

                sb.AppendFormat("{0}", result);
            }
            else
            {
                sb.AppendFormat("{0}", result);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Check if strings are equal.
        /// </summary>
        /// <param name="string1">String 1.</param>
        /// <param name="string2">String 2.</param>
        /// <returns>Returns true or false.</returns>
        protected virtual bool StringsAreEqual(string string1, string string2)
        {
            bool bStringsAreEqual = true;

            if (string.IsNullOrEmpty(string1) || string.IsNullOrEmpty(string2))
            {
                if (string.IsNullOrEmpty(string1) && string.IsNullOrEmpty(string2))
                {
                    bStringsAreEqual = true;
                }
                else
                {
                    bStringsAreEqual = false;
                }
            }
            else
            {
                bStringsAreEqual = string.Equals(string1, string2, StringComparison.OrdinalIgnoreCase);
            }

            return bStringsAreEqual;
        }

        /// <summary>
        /// Gets the culture information.
        /// </summary>
        /// <returns>Returns a CultureInfo object.</returns>
        protected virtual CultureInfo GetCultureInfo()
        {
            // Both branches return a culture equal to the thread's formatting culture, never the
            // UI culture on its own.
            CultureInfo cultureThread = Thread.CurrentThread.CurrentCulture;
            CultureInfo cultureUI = Thread.CurrentThread.CurrentUICulture;

            if (!cultureUI.Equals(cultureThread))
            {
                return cultureThread;
            }

            return cultureUI;
        }
        #endregion
    }
}
