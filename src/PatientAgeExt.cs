/*
 * Builds the patient age text for image annotations. The single-view Calculate picks a source
 * object: the image if there is one, otherwise the volume set streamed into a data object. It
 * records that object's modality in shared state. It then either reformats the stored age string
 * or, when no age is stored, derives one from the acquisition and birth dates. The multi-view
 * Calculate runs the single-view one for each view, copies the modality after each call, and
 * merges the ages into one entry when there is more than one view.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Base.Utilities.Dicom;
using Zentevik.PmsMip.Private.Base.Utilities.Logging;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Calculates and format Patient age tag
    /// </summary>
    public class PatientAgeExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Declared with new, so it hides the base class EntryTagName.
        /// </summary>
        public new const string EntryTagName = "PatientAgeExt";
        /// <summary>
        /// Written by each single-view Calculate that gets as far as the modality lookup. A call
        /// that returns earlier, such as an anonymized one or one with no source object, leaves the
        /// previous call's modality in place.
        /// </summary>
        private string dicomModality = string.Empty;
        /// <summary>
        /// Reallocated on every multi-view call, with one modality per view, in view order.
        /// </summary>
        private string[] modalities;

        /// <summary>
        /// Constructor of PatientAgeExt
        /// </summary>
        public PatientAgeExt() :
            base()
        {
            AddTag(DicomTags.PatientAge);
        }

        /// <summary>
        /// Returns the value for display.
        /// </summary>
        /// <param name="image">Current image data object</param>
        /// <param name="presentationState">Current presentation state data object</param>
        /// <param name="volume">Current volume</param>
        /// <param name="parameters">Calculation parameters</param>
        /// <returns>PatientAge value. Or null if unavailable for the specified image and presentation state.</returns>
        public override object Calculate(
            IDataObject image,
            IDataObject presentationState,
            IVolume volume,
            object[] parameters)
        {
            // Stays empty on the anonymized path and on the date path when a birth date or either
            // date string is missing, so those cases return an empty string rather than null.
            StringBuilder sb = new StringBuilder();

            // Anonymized data yields an empty string and leaves DicomModality untouched.
            if (Anonymized)
            {
                return sb.ToString();
            }

            IDataObject dataObject = null;
            IHierarchicalDataObject hierarchicalDataObject = null;
            // A non-null image always wins over the volume.
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                // A null or non-streamable volume set leaves dataObject null, which ends at the
                // null return further down.
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStreamable = volumeSet as
                    IDataObjectStreamable;
                if (dataObjectStreamable != null)
                {
                    dataObject = dataObjectStreamable.StreamToDataObject();
                }

                // The first original image of the first volume serves as the hierarchy used to
                // look up the modality; a null or non-streamable set gives no object.
                if (dataObject != null)
                {
                    hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0]
                        as IHierarchicalDataObject;
                }
            }

            // With no source object the method returns null.
            if (dataObject != null)
            {
                try
                {
                    // The modality is upper-cased. If GetModality returned null, ToUpper would
                    // throw and the catch would turn that into a null result.
                    DicomModality = AnnoUtil.GetModality(
                        dataObject,
                        hierarchicalDataObject).ToUpper();

                    IDataObject displayElement = AnnoUtil.FindTagAnywhere(
                                dataObject,
                                DicomTags.PatientAge);
                    // A found element that holds no PatientAge value is handled the same way as no
                    // element at all.
                    IDataAttributeValue attributeValue = displayElement != null
                        ? displayElement.GetAttributeValue(DicomTags.PatientAge)
                        : null;
                    // With no stored age, the age is derived from the acquisition date (0x00080022)
                    // and the birth date instead.
                    if (displayElement == null || attributeValue == null)
                    {
                        string acquisitionDate = string.Empty;
                        string birthdate = string.Empty;
                        IDataObject acquisitionDateElement = AnnoUtil.FindTagAnywhere(
                            dataObject,
                            0x00080022u);

                        if (acquisitionDateElement != null)
                        {
                            // The isNull flag is shared by both date reads below. Emptiness is
                            // judged afterwards with IsNullOrEmpty instead of this flag.
                            bool isNull = false;
                            acquisitionDate = DAIUtil.GetStringValue(
                                acquisitionDateElement,
                                0x00080022u,
                                ref isNull);
                            IDataObject displayElementBirthday = AnnoUtil.FindTagAnywhere(
                                dataObject,
                                DicomTags.PatientBirthday);
                            // Without a birth-date element nothing is appended, so the result is
                            // an empty string.
                            if (displayElementBirthday != null)
                            {
                                birthdate = DAIUtil.GetStringValue(
                                    displayElementBirthday,
                                    DicomTags.PatientBirthday,
                                    ref isNull);
                                // Both date strings must be non-empty before any parsing starts.
                                if (!string.IsNullOrEmpty(acquisitionDate)
                                    && !string.IsNullOrEmpty(birthdate))
                                {
                                    DateTime dtAcquisitionDate = DateTimeFormatter.DicomDateToDateTime(
                                        acquisitionDate);
                                    DateTime dtBirthDate = DateTimeFormatter.DicomDateToDateTime(
                                        birthdate);
                                    // Dates are in DICOM DA form, which is YYYYMMDD. The whole-day
                                    // difference drives the unit choice below.
                                    TimeSpan tsSpan = dtAcquisitionDate - dtBirthDate;

                                    // Years use 365-day blocks and ignore leap days. For example,
                                    // 800 days gives 800 / 365 = 2, so "2 y". Exactly 365 days
                                    // falls through to months and gives "12 m".
                                    if (tsSpan.Days > 365)
                                    {
                                        sb.AppendFormat(
                                            "{0} y",
                                            tsSpan.Days / 365);
                                    }
                                    else if (tsSpan.Days > 30)
                                    {
                                        // From 31 to 365 days the result is in 30-day months. For
                                        // example, 45 days gives "1 m".
                                        sb.AppendFormat(
                                            "{0} m",
                                            tsSpan.Days / 30);
                                    }
                                    else
                                    {
                                        // 30 days or fewer is shown in days. A negative span,
                                        // where acquisition comes before birth, also lands here,
                                        // for example "-3 d".
                                        sb.AppendFormat("{0} d", tsSpan.Days);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A missing acquisition date yields null. A missing birth date instead
                            // yields an empty string.
                            return null;
                        }
                    }
                    else
                    {
                        bool isNull = false;
                        string patientAge = string.Empty;
                        int age;
                        string ageFormat = "y";
                        string ageStr = string.Empty;
                        // The stored value is expected in DICOM AS form: digits followed by a unit
                        // letter.
                        patientAge = DAIUtil.GetStringValue(displayElement, DicomTags.PatientAge, ref isNull);
                        char[] patientAgeChars = patientAge.ToCharArray();
                        // The index i is declared outside the loop so that, after the loop, it
                        // marks the first non-digit and serves as the split point.
                        int i=0;
                        for (; i < patientAgeChars.Length; i++)
                        {
                            if (!Char.IsDigit(patientAgeChars[i])) { break; }
                        }
                        // For example, "045Y" stops at i = 3. That gives ageStr "045" and
                        // ageFormat "Y", and the output is "45 Y". The stored unit letter is kept
                        // as is, upper case included.
                        ageStr = patientAge.Substring(0, i);
                        ageFormat = patientAge.Substring(i, patientAge.Length - i);
                        // A value with no leading digits leaves ageStr empty. Convert then throws,
                        // and the catch returns null.
                        age = Convert.ToInt32(ageStr);
                        sb.AppendFormat("{0} {1}", age, ageFormat);
                    }
                }
                catch (Exception)
                {
                    // Any failure during lookup, parsing or formatting yields null, not an empty
                    // string.
                    return null;
                }
            } 
            else
            {
                return null;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Calculates a set of values for multiple views
        /// </summary>
        /// <param name="images">Array of current image data objects</param>
        /// <param name="presentationStates">Array of current presentation state data objects</param>
        /// <param name="volumes">Array of volumes</param>
        /// <param name="parameters">Calculation parameters</param>
        /// <returns>patientAge value. Or null if unavailable for the specified image and presentation state.</returns>
        public override object[] Calculate(
            IDataObject[] images,
            IDataObject[] presentationStates,
            IVolume[] volumes,
            object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            // Set before any per-view call. More than one image switches on the merged,
            // single-entry output below.
            MultiDataViews = images.Length > 1;
            // presentationStates and volumes are indexed with the same i, so each must be at least
            // as long as images.
            this.modalities = new string[images.Length];
            string[] patientAges = new string[images.Length];
            // A value of -1 means no usable index was passed. index itself falls back to 0.
            int primaryIndex = -1;
            int index = 0;

            if (parameters != null)
            {
                if (parameters.Length > 0)
                {
                    try
                    {
                        // The last parameter must be a string holding an integer. For parameters
                        // {"x", "1"}, both index and primaryIndex become 1. A non-string or
                        // unparsable value is caught, leaving index 0 and primaryIndex -1.
                        index = Int32.Parse((string)parameters[parameters.Length - 1]);
                        primaryIndex = index;
                    }
                    catch
                    {
                        //Ignoring casting error for integral types
                        index = 0;
                    }
                }
            }

            for (int i = 0; i < images.Length; i++)
            {
                patientAges[i] = (string)Calculate(
                    images[i],
                    presentationStates[i],
                    volumes[i],
                    parameters);

                // Copied right after each call, because the next call overwrites DicomModality.
                this.modalities[i] = this.DicomModality;
            }

            if (MultiDataViews)
            {
                object[] output = new object[1];

                // Only the first two views are compared. With three views, a match between views 0
                // and 1 returns view 0's age and ignores view 2.
                if (!string.IsNullOrEmpty(patientAges[0])
                    && !string.IsNullOrEmpty(patientAges[1]))
                {
                    // The comparison ignores case, so "45 Y" and "45 y" are treated as the same
                    // age.
                    if (patientAges[0].ToUpper().Equals(patientAges[1].ToUpper()))
                    {
                        output[0] = patientAges[0];
                        return output;
                    }

                    // When the first two ages differ, a parsed index inside the view count selects
                    // a single view's age.
                    if (primaryIndex != -1
                        && primaryIndex < images.Length)
                    {
                        output[0] = patientAges[primaryIndex];
                        return output;
                    }

                    // Otherwise every view is listed. With headers this reads, for example, "MR:
                    // 45 Y ; CT: 46 y", with the separator only between entries.
                    for (int i = 0; i < images.Length; i++)
                    {
                        if (IncludeHeader)
                        {
                            sb.AppendFormat("{0}: {1}", this.modalities[i], patientAges[i]);
                        }
                        else
                        {
                            sb.AppendFormat("{0}", patientAges[i]);
                        }

                        if (i + 1 < images.Length)
                        {
                            sb.AppendFormat((" ; "));
                        }
                    }

                    output[0] = sb.ToString();
                    return output;
                }

                // Reached when either of the first two ages is empty: the parsed view, else view 0.
                output[0] = patientAges[index];
                return output;
            }

            // With one view this is a one-element array. With zero images it is an empty array.
            return patientAges;
        }

        #region Properties

        /// <summary>
        ///  Gets or sets the DICOM modality of the last calculated data object
        /// </summary>
        private string DicomModality
        {
            get { return dicomModality; }
            set { dicomModality = value; }
        }

        /// <summary>
        /// Gets the modalities
        /// </summary>
        private string[] Modalities
        {
            get { return this.modalities; }
        }
        #endregion  // Private Properties
    }
}
