/*
 * Static helpers that read values from the hierarchical data-object model so that annotations can
 * display them. They cover layer-visibility decisions for presentation states, patient, series and
 * modality lookups, modality-specific image numbers, radiopharmaceutical text, and typed tag
 * reads. Most typed readers share one search order: the holder that FindTagInHierarchy finds from
 * the first object, then the holder found from hdobj, then the nested objects that
 * FindTagInNestedDataObjects lists under each. The first readable value wins, and the present flag
 * tells a stored zero apart from a miss. The class has no mutable state.
 * GetFormattedAttributeValue chains the private collectors with the formatter and cuts the result
 * to MaxStringSize.
 */
using System;

using System.Collections.Generic;

using System.Collections;

using System.Globalization;

using System.Text;



using Zentevik.PmsMip.Public.Viewing.Foundation.Types;

using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric;


using Zentevik.PmsMip.Public.Base.Foundation.ToolKit.DataAccess;

using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;

using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;


using Zentevik.PmsMip.Private.Interfaces.DataAccess.Database;


using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;

using Zentevik.PmsMip.Public.Interfaces.Viewing;

using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;

using Zentevik.PmsMip.Public.Interfaces.Viewing.GuiModels;

using Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels;

using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;

using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;

using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;

using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;


using Zentevik.PmsMip.Private.Base.Utilities.Dicom;

using Zentevik.PmsMip.Private.Viewing.Utilities.Data;

using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo;

using Zentevik.PmsMip.Private.Viewing.ResourceManager;

using Zentevik.PmsMip.Private.Viewing.Display.Codec;

using Zentevik.PmsMip.Private.Viewing.Display.Pixmap;

using Zentevik.PmsMip.Private.Viewing.DisplayAdapter.Codec;


using Zentevik.PmsMip.Private.Viewing.Utilities;

using Action = Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action;



namespace Zentevik.RennoZo.Viewing.Annotators {
    public class AnnoUtil {

        /// <summary>
        /// Upper length for text from GetFormattedAttributeValue; a longer text is cut to 1023
        /// characters plus one ellipsis character, giving 1024 in total.
        /// </summary>
        private const int MaxStringSize = 1024;

        /// <summary>
        /// Returns true only when the first item of the sequence 0x00700402 has a 0x00700405 string
        /// equal to SUPERIMPOSED, compared after ToUpper, and its 0x00700403 float is zero. A
        /// missing or empty sequence, a null first item or a null layer type all give false.
        /// </summary>
        public static bool SkipThisOne(IDataObject presentationState) {


            bool skip = false;


            IDataObject[] refImages = DAIUtil.GetDataObjectArrayValue(presentationState, 0x00700402u);


            // Only the first referenced item is examined; any later items never affect the result.
            if (refImages != null && refImages.Length > 0) {


                IDataObject refImg = refImages[0];


                string layType = string.Empty;

                if (refImg != null) {

                    //visibility

                    layType = DAIUtil.GetStringValue(refImg, 0x00700405u);

                    if (layType != null) {

                        if (layType.ToUpper().Equals("SUPERIMPOSED")) {



                            float visibility = DAIUtil.GetSingleValue(refImg, 0x00700403u);



                            // Both tests check for zero, so 0.0 and -0.0 give skip = true. Any
                            // other value gives false, NaN included, because 0.0f != NaN is true.
                            skip = (0.0f != visibility && !visibility.Equals(0.0f)) ? false : true;
                        }
                    }
                }
            }

            return skip;

        }
        /// <summary>
        /// Finds the first presentation state whose first referenced item is SUPERIMPOSED and takes
        /// its 0x00700403 float as the transparency. It then writes skips in place: transparency 0
        /// skips only that state, transparency 1 skips every other state, and anything else skips
        /// none. skips must hold at least presentationStates.Length entries, because it is indexed
        /// without resizing.
        /// </summary>
        public static void CheckInVisible(IDataObject[] presentationStates, ref bool[] skips) {
            // The 0.5 default falls into the skip-none branch, so when no state is SUPERIMPOSED
            // every entry becomes false.
            float transparency = 0.5f;
            // Length is an index no loop position reaches, so while no superimposed state is
            // found, no position matches it.
            int superimposedIndex = presentationStates.Length;

            for (int i = 0; i < presentationStates.Length; i++) {
                IDataObject[] refImages = DAIUtil.GetDataObjectArrayValue(presentationStates[i], 0x00700402u);
                if (refImages != null && refImages.Length > 0) {
                    IDataObject refImg = refImages[0];
                    string layType = string.Empty;
                    if (refImg != null) {
                        //visibility
                        layType = DAIUtil.GetStringValue(refImg, 0x00700405u);
                        if (layType != null) {
                            if (layType.ToUpper().Equals("SUPERIMPOSED")) {

                                transparency = DAIUtil.GetSingleValue(refImg, 0x00700403u);
                                superimposedIndex = i;
                                // Only the first SUPERIMPOSED state counts; later superimposed
                                // states are not read.
                                break;
                            }
                        }
                    }
                }
            }

            // Example: three states with the superimposed one at index 1. Transparency 0 gives
            // {false, true, false}, transparency 1 gives {true, false, true}, and 0.4 gives
            // {false, false, false}.
            if (transparency == 0f || transparency.Equals(0.0f)) {
                for (int i = 0; i < presentationStates.Length; i++) {
                    skips[i] = i == superimposedIndex ? true : false;
                }
            }
            else if (transparency == 1f || transparency.Equals(1f)) {
                for (int i = 0; i < presentationStates.Length; i++) {
                    skips[i] = (i != superimposedIndex) ? true : false;
                }
            }
            else {
                for (int i = 0; i < presentationStates.Length; i++) {
                    skips[i] = false;
                }
            }
        }
        /// <summary>
        /// True means the first referenced item has a layer type other than
        /// SUPERIMPOSED. When the layer type is absent or null, the result is false.
        /// </summary>
        public static bool IsUnderlyingDataView(IDataObject presentationState) {

            // A missing or empty sequence, or a null first item, also leaves the result false.
            bool isUnderlying = false;

            IDataObject[] refImages = DAIUtil.GetDataObjectArrayValue(presentationState, 0x00700402u);


            if (refImages != null && refImages.Length > 0) {


                IDataObject refImg = refImages[0];


                string layType = string.Empty;

                if (refImg != null) {

                    //visibility

                    layType = DAIUtil.GetStringValue(refImg, 0x00700405u);

                    if (layType != null) {

                        if (!layType.ToUpper().Equals("SUPERIMPOSED")) {

                            isUnderlying = true;

                        }
                    }
                }
            }

            return isUnderlying;

        }
        /// <summary>
        /// Unlike the IDataObject overload, this one returns null, not an empty string, when hdobj
        /// is null or no Patient-level object is collected.
        /// </summary>
        public static string GetPatientName(IHierarchicalDataObject hdobj) {
            string patientName = null;
            if (null != hdobj) {
                // CollectFirst with ObjectTypeLevel.Patient gives the patient object related to
                // hdobj, and the PatientModel wrapper reads the name from it.
                IDataObject patObj = DataCollectUtil.CollectFirst(new IDataObject[] { hdobj }, ObjectTypeLevel.Patient);
                if (null != patObj) {
                    PatientModel patModel = DataObjectModelFactory.CreateInstance<PatientModel>(patObj);
                    patientName = patModel.PatientName;
                }
            }
            return patientName;
        }
        /// <summary>
        /// Same patient lookup as the overload above, but the default result is an empty string.
        /// </summary>
        public static string GetPatientName(IDataObject dataObject) {
            string patientName = string.Empty;
            if (null != dataObject) {
                IDataObject patObj = DataCollectUtil.CollectFirst(new IDataObject[] { dataObject }, ObjectTypeLevel.Patient);
                if (null != patObj) {
                    PatientModel patModel = DataObjectModelFactory.CreateInstance<PatientModel>(patObj);
                    patientName = patModel.PatientName;
                }
            }
            return patientName;
        }
        /// <summary>
        /// Same patient lookup as GetPatientName(IDataObject), returning the model's PatientID, or
        /// an empty string when no patient object is found.
        /// </summary>
        public static string GetPatientID(IDataObject dataObject) {
            string patid = string.Empty;
            if (null != dataObject) {
                IDataObject patObj = DataCollectUtil.CollectFirst(new IDataObject[] { dataObject }, ObjectTypeLevel.Patient);
                if (null != patObj) {
                    PatientModel patModel = DataObjectModelFactory.CreateInstance<PatientModel>(patObj);
                    patid = patModel.PatientID;
                }
            }
            return patid;
        }
        /// <summary>
        /// Reads Modality from the first Series-level object collected for hdobj; an empty string
        /// when hdobj is null or no series object is found.
        /// </summary>
        public static string GetModality(IHierarchicalDataObject hdobj) {
            string modality = string.Empty;
            if (null != hdobj) {
                IDataObject serObj = DataCollectUtil.CollectFirst(new IDataObject[] { hdobj }, ObjectTypeLevel.Series);
                if (null != serObj) {
                    SeriesModel serModel = DataObjectModelFactory.CreateInstance<SeriesModel>(serObj);
                    modality = serModel.Modality;
                }
            }
            return modality;
        }
        /// <summary>
        /// A non-hierarchical object becomes null through the as-cast, so the result is then an
        /// empty string.
        /// </summary>
        public static string GetModality(IDataObject obj) {
            IHierarchicalDataObject hdobj = obj as IHierarchicalDataObject;
            return AnnoUtil.GetModality(hdobj);
        }

        /// <summary>
        /// Falls back to the image when obj gives no modality or gives VOLUME, compared
        /// case-sensitively. Example: obj giving VOLUME is resolved by
        /// DataTypeUtil.GetModality(image), obj giving an empty string is resolved by the series
        /// lookup on image, and obj giving CT is returned as it is.
        /// </summary>
        public static string GetModality(IDataObject obj, IHierarchicalDataObject image) {



            string modal = AnnoUtil.GetModality(obj);

            if (string.IsNullOrEmpty(modal) || modal.Equals("VOLUME")) {

                // The outer test admits both the empty and the VOLUME case, so this inner test
                // picks which lookup to use for the image.
                if ("VOLUME".Equals(modal)) {


                    modal = DataTypeUtil.GetModality(image);
                }
                else {
                    modal = AnnoUtil.GetModality(image);
                }
            }

            return modal;
        }
        /// <summary>
        /// Picks the tag that carries the displayed image number according to modality. A null
        /// image, an unlisted modality, or a PET/PT image with isfused true gives 0.
        /// </summary>
        public static int GetImageNumber(IDataObject image, bool isfused = false) {

            string modality = GetModality(image);

            // An SCImage object is numbered as SC whatever modality its series reports.
            if (null != image && image.IsKindOfType("SCImage")) {

                modality = "SC";
            }

            bool found = false;

            int val = 0;

            if (null != image) {

                switch (modality) {
                    case "NM":
                        // Dynamic, gated and gated-tomo NM images read 0x200110D7, but only when
                        // 0x200110D9 or 0x200110D6 is present; otherwise they keep 0. Other NM
                        // images read 0x2001107C.
                        if (IsDynamicImageType(image) || IsGatedImageType(image) || IsGatedTomoImageType(image)) {

                            if (image.HasAttribute(0x200110D9u)) {

                                val = DAIUtil.GetUInt16Value(image, 0x200110D7u);

                            }
                            else if (image.HasAttribute(0x200110D6u)) {

                                val = DAIUtil.GetUInt16Value(image, 0x200110D7u);
                            }
                        }
                        else {
                            val = (int)DAIUtil.GetUInt32Value(image, 0x2001107Cu);
                        }
                        break;
                    //PET or PT, need check gate, frame and slices in one dimension
                    case "PET":
                    case "PT":
                        if (!isfused) {
                            // Dynamic or gated PT series read 0x200110DE when 0x200110DD or
                            // 0x200110DC is present. Other PT series read 0x00200013 and fall back
                            // to 0x2001107C only when that first read reports not found.
                            if (IsSeriesTypeDynamicOrGated(image)) {


                                if (image.HasAttribute(0x200110DDu)) {

                                    val = DAIUtil.GetUInt16Value(image, 0x200110DEu);

                                }
                                else if (image.HasAttribute(0x200110DCu)) {


                                    val = DAIUtil.GetUInt16Value(image, 0x200110DEu);
                                }
                            }
                            else {
                                // found is shared by the two reads: the first read sets it, and
                                // only a miss leads to the second read.
                                val = DAIUtil.GetInt32Value(image, 0x00200013u, ref found);
                                if (found == false) {
                                    val = (int)DAIUtil.GetUInt32Value(image, 0x2001107Cu, ref found);
                                }
                            }
                        }
                        break;
                    case "MR":
                        // MR numbering depends on the parent series: the parent's attributes are
                        // read directly, so the image must have a parent that the code can
                        // dereference.
                        IHierarchicalDataObject seriesHdObject = DataUtil.SafeGetParent(image);

                        int imageNumberSlices = 0;
                        int dimensionSlices = 0;

                        // Each count is read only when present; an absent count stays 0 and
                        // therefore counts as single-slice.
                        if (seriesHdObject.HasAttribute(0x20011014u)) {
                            imageNumberSlices = DAIUtil.GetInt32Value(seriesHdObject, 0x20011014u);
                        }

                        if (seriesHdObject.HasAttribute(0x20051020u)) {
                            dimensionSlices = DAIUtil.GetInt32Value(seriesHdObject, 0x20051020u);
                        }

                        // Example: a series with 0x20011014 = 1 and 0x20051020 = 12 takes
                        // ImagePlaneNumber; with both absent or at most 1, InstanceNumber is used.
                        if (imageNumberSlices > 1 || dimensionSlices > 1) {

                            MrImageModel imageModel = DataObjectModelFactory.CreateInstance<MrImageModel>(image);

                            if (null != imageModel) {

                                val = imageModel.ImagePlaneNumber;

                            }
                        }
                        else {


                            MrImageModel imageModel = DataObjectModelFactory.CreateInstance<MrImageModel>(image);

                            val = imageModel.InstanceNumber;
                        }
                        break;
                    // DX and CT read 0x00200013 first. The break inside the if ends the case as
                    // soon as that read succeeds, and otherwise 0x2001107C is read.
                    case "DX":
                    case "CT":
                        val = DAIUtil.GetInt32Value(image, 0x00200013u, ref found);
                        if (found) {
                            break;
                        }
                        else {
                            val = (int)DAIUtil.GetUInt32Value(image, 0x2001107Cu, ref found);

                        }
                        break;
                    case "SC":

                        // Multi-frame SC images take their number from 0x2001107C and others from
                        // 0x00200013. Each value is read from the holder that FindTagInHierarchy
                        // locates from the image.
                        if (AnnoUtil.IsMultiFramesImage(image)) {

                            IDataObject displayObj = DAIUtil.FindTagInHierarchy(image, 0x2001107Cu);

                            val = (int)DAIUtil.GetUInt32Value(displayObj, 0x2001107Cu);
                        }
                        else {
                            IDataObject displayObj = DAIUtil.FindTagInHierarchy(image, 0x00200013u);

                            val = DAIUtil.GetInt32Value(displayObj, 0x00200013u);
                        }
                        break;
                    default:
                        break;
                }
            }
            return val;
        }

        /// <summary>
        /// Same series lookup as GetModality(IHierarchicalDataObject), returning the model's
        /// SeriesType, or an empty string when no series object is found.
        /// </summary>
        public static string GetSeriesType(IHierarchicalDataObject hdobj) {

            string seriesType = string.Empty;
            if (null != hdobj) {
                IDataObject serObj = DataCollectUtil.CollectFirst(new IDataObject[] { hdobj }, ObjectTypeLevel.Series);
                if (null != serObj) {
                    SeriesModel serModel = DataObjectModelFactory.CreateInstance<SeriesModel>(serObj);
                    seriesType = serModel.SeriesType;
                }
            }
            return seriesType;

        }
        /// <summary>
        /// Walks the items of sequence 0x00540016 on the image-level object and stops at the first
        /// text it finds. For each item it tries the 0x00080104 string of any 0x00540300 element,
        /// then of any 0x00540304 element, then the item's own 0x00180031 string. No match, or any
        /// exception during the search, gives an empty string.
        /// </summary>
        public static string GetIsotope(IHierarchicalDataObject hdobj) {


            bool found = false;
            bool isotopeFound = false;
            try {
                // The object collected here is at Image level. The sequence is looked up on that
                // image object.
                IDataObject imageObj = DataCollectUtil.CollectFirst(new IDataObject[] { hdobj }, ObjectTypeLevel.Image);

                string radPharm = string.Empty;
                // found is reused by every later lookup, so after each call it reflects only that
                // call.
                IDataObject[] rps = DAIUtil.GetDataObjectArrayValue(imageObj, 0x00540016u, ref found);

                if (found && rps != null) {
                    for (int i = 0; !isotopeFound && i < rps.Length; i++) {
                        IDataObject[] rcs = DAIUtil.GetDataObjectArrayValue(rps[i], 0x00540300u, ref found);
                        if (found && rcs != null) {
                            for (int j = 0; !isotopeFound && j < rcs.Length; j++) {
                                radPharm = DAIUtil.GetStringValue(rcs[j], 0x00080104u, ref found);
                                if (found) {
                                    isotopeFound = true;
                                    break;
                                }
                            }
                        }
                        if (!isotopeFound) {
                            IDataObject[] racds = DAIUtil.GetDataObjectArrayValue(rps[i], 0x00540304u, ref found);
                            if (found && racds != null) {
                                for (int j = 0; !isotopeFound && j < racds.Length; j++) {
                                    radPharm = DAIUtil.GetStringValue(racds[j], 0x00080104u, ref found);
                                    if (found) {
                                        isotopeFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!isotopeFound) {
                            radPharm = DAIUtil.GetStringValue(rps[i], 0x00180031u, ref found);
                        }
                        // Here found holds the result of the last lookup made for this item, so a
                        // hit on 0x00180031 also ends the walk over items.
                        if (found) {
                            isotopeFound = true;
                            break;
                        }
                    }
                }
                if (isotopeFound) {
                    // Carets become spaces; for example a stored X^Y is returned as X Y.
                    return radPharm.Replace('^', ' ');
                }
            }
            catch (Exception) {
                return string.Empty;
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the 0x00181074 double from the first item of sequence 0x00540016 that holds it,
        /// and 0.0 when no item does.
        /// </summary>
        public static double GetTotalDose(IHierarchicalDataObject hdobj) {
            bool found = false;
            bool doseFound = false;
            double radioTotalDose = 0.0;
            try {
                IDataObject imageObj = DataCollectUtil.CollectFirst(new IDataObject[] { hdobj }, ObjectTypeLevel.Image);

                IDataObject[] rps = DAIUtil.GetDataObjectArrayValue(imageObj, 0x00540016u, ref found);

                if (found && rps != null) {
                    for (int i = 0; !doseFound && i < rps.Length; i++) {
                        radioTotalDose = DAIUtil.GetDoubleValue(rps[i], 0x00181074u, ref found);

                        if (found) {
                            doseFound = true;
                            break;
                        }
                    }
                }

                if (doseFound) {
                    return radioTotalDose;
                }

            }
            catch (Exception) {
                // The catch returns whatever radioTotalDose holds when the exception occurs, which
                // starts at 0.0.
                return radioTotalDose;
            }

            return radioTotalDose;

        }


        /// <summary>
        /// Takes the 0x00181072 string from the first item of sequence 0x00540016 that holds it and
        /// formats it with DateTimeFormatter.DicomTimeToString. No match or an exception gives an
        /// empty string.
        /// </summary>
        public static string GetDoseStartTime(IHierarchicalDataObject hdobj) {
            bool found = false;
            bool startTimeFound = false;
            StringBuilder builderStartTime = new StringBuilder();

            string radioStartTime = string.Empty;
            try {
                IDataObject imageObj = DataCollectUtil.CollectFirst(new IDataObject[] { hdobj }, ObjectTypeLevel.Image);

                radioStartTime = string.Empty;


                IDataObject[] rps = DAIUtil.GetDataObjectArrayValue(imageObj, 0x00540016u, ref found);

                if (found && rps != null) {
                    for (int i = 0; !startTimeFound && i < rps.Length; i++) {
                        radioStartTime = DAIUtil.GetStringValue(rps[i], 0x00181072u, ref found);
                        if (found) {

                            if (!String.IsNullOrEmpty(radioStartTime)) {
                                // A found but null or empty value leaves the builder empty, so the
                                // method still returns an empty string even though the search
                                // stops.
                                builderStartTime.AppendFormat("{0}", DateTimeFormatter.DicomTimeToString(radioStartTime, true));
                            }
                            startTimeFound = true;
                            break;
                        }
                        if (found) {

                            startTimeFound = true;
                            break;

                        }

                    }
                }

                if (startTimeFound) {
                    return builderStartTime.ToString();
                }

            }
            catch (Exception) {
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds one text per injection time found in the items of sequence 0x00540016. Each text
        /// is the formatted injection date-time followed by the delay from that injection to the
        /// acquisition start, as (hh:mm:ss). The acquisition start comes from 0x0008002A, or from
        /// the strings of 0x00080022 and 0x00080032 joined when 0x0008002A is absent. With no
        /// acquisition time the result is an empty array; an exception gives a one-element array
        /// holding null.
        /// </summary>
        public static string[] GetDoseDelayTime(IHierarchicalDataObject hdobj) {
            bool found = false;
            bool found1 = false;

            string acquisitionDateTime = string.Empty;
            System.DateTime startTime = new DateTime();
            ArrayList radioInjectionTimeVec = new ArrayList();
            ArrayList radioInjectionTextVec = new ArrayList();
            ArrayList delay_startList = new ArrayList();
            string radioInjectionTime = string.Empty;

            try {
                IDataObject imageObj = DataCollectUtil.CollectFirst(new IDataObject[] { hdobj }, ObjectTypeLevel.Image);

                radioInjectionTime = string.Empty;


                IDataObject[] rps = DAIUtil.GetDataObjectArrayValue(imageObj, 0x00540016u, ref found);

                // imageObj is dereferenced here, so a null from CollectFirst throws and ends in
                // the catch.
                if (!imageObj.HasAttribute(0x0008002Au)) {
                    if (imageObj.HasAttribute(0x00080022u) && imageObj.HasAttribute(0x00080032u)) {
                        string date = DAIUtil.GetStringRepresentationOfValue(imageObj, 0x00080022u);
                        string time = DAIUtil.GetStringRepresentationOfValue(imageObj, 0x00080032u);
                        acquisitionDateTime = date + time;
                    }
                }
                else {
                    acquisitionDateTime = DAIUtil.GetStringRepresentationOfValue(imageObj, 0x0008002Au);

                }

                if (!string.IsNullOrEmpty(acquisitionDateTime)) {
                    startTime = DateTimeFormatter.DicomDateTimeToDateTime(acquisitionDateTime);
                    // Setting found here lets the loop below run whenever an acquisition time was
                    // parsed, whatever the sequence lookup reported. The rps null check still
                    // guards the loop.
                    found = true;
                }

                if (found && rps != null) {
                    // Every item is visited. Each item with a non-empty 0x00181078 string adds its
                    // parsed date-time and its raw text at the same index, which the formatting
                    // loop relies on.
                    for (int i = 0; !found1 && i < rps.Length; i++) {
                        radioInjectionTime = DAIUtil.GetStringValue(rps[i], 0x00181078u, ref found);
                        if (found) {

                            if (!string.IsNullOrEmpty(radioInjectionTime)) {
                                radioInjectionTimeVec.Add(DateTimeFormatter.DicomDateTimeToDateTime(radioInjectionTime));
                                radioInjectionTextVec.Add(radioInjectionTime);
                            }
                        }
                    }
                }



                if (!string.IsNullOrEmpty(acquisitionDateTime)) {
                    for (int i = 0; i < radioInjectionTimeVec.Count; i++) {

                        StringBuilder infoSeriesInfo = new StringBuilder();

                        // Delay is acquisition start minus injection time; an injection after the
                        // acquisition gives a negative span.
                        TimeSpan delayTime = startTime - (DateTime)radioInjectionTimeVec[i];

                        // Each entry shows its own injection time with its own delay.
                        infoSeriesInfo.AppendFormat("{0}", DateTimeFormatter.DicomDateTimeToString((string)radioInjectionTextVec[i]));

                        int hours = 0;

                        // Whole days are folded into the hour field so that delays longer than 24
                        // hours show as total hours. Example: 1 day, 2 h, 5 min, 9 s is shown as
                        // (26:05:09).
                        if (delayTime.Days > 0) {

                            hours = delayTime.Days * 24;
                        }


                        infoSeriesInfo.AppendFormat(", ({0:00}:", delayTime.Hours + hours);
                        infoSeriesInfo.AppendFormat("{0:00}:", delayTime.Minutes);
                        infoSeriesInfo.AppendFormat("{0:00})", delayTime.Seconds);

                        delay_startList.Add(infoSeriesInfo.ToString());
                    }
                }

                // ToArray(typeof(string)) builds a real string[], so the as-cast keeps it rather
                // than yielding null.
                return delay_startList.ToArray(typeof(string)) as string[];

            }
            catch (Exception) {

                return new string[1];
            }

        }

        /// <summary>
        /// Returns the object that holds searchTag. It first tries whatever FindTagInHierarchy
        /// finds from dataObject. Otherwise, for a hierarchical object, it returns the first child
        /// that holds the tag according to DAIUtil.FindTag, or that has a sequence attribute with
        /// an element holding it. In the sequence case the child is returned, not the nested
        /// element. A null input, a non-hierarchical object or a null Children list gives null.
        /// </summary>
        public static IDataObject FindTagAnywhere(IDataObject dataObject, uint searchTag) {
            IDataAttribute attr = null;
            IDataObject childImage = null;

            if (null != dataObject) {
                childImage = DAIUtil.FindTagInHierarchy(dataObject, searchTag);
                if (null != childImage) {
                    return childImage;
                }

                IHierarchicalDataObject image = dataObject as IHierarchicalDataObject;

                if (null == image || null == image.Children) {
                    return null;
                }

                // Children are tried in their stored order, and the first match wins.
                foreach (IDataObject series in image.Children) {
                    // attr is reset for each child, so a hit in one child never carries over to
                    // the next.
                    attr = null;

                    childImage = DAIUtil.FindTag(series, searchTag);

                    if (null != childImage) {

                        return series;
                    }

                    IDataObjectArray childImageArray = null;
                    IDataObject childSeries = null;

                    IList seriesAttributes = series.Attributes;
                    foreach (IDataAttribute atr in seriesAttributes) {

                        // Only sequences, whose value is a nested object array, are searched.
                        if (atr.DICOMRepresentation == Representation.Sequence) {

                            childImageArray = atr.Value as IDataObjectArray;

                            if ((null != childImageArray) && (childImageArray.NrOfElements > 0)) {

                                for (int j = 0; j < childImageArray.NrOfElements; j++) {

                                    childSeries = childImageArray.get_Element(j);

                                    // This break leaves only the element loop; the attr check
                                    // below then leaves the attribute loop.
                                    if (childSeries.HasAttribute(searchTag)) {
                                        attr = childSeries.GetAttribute(searchTag);
                                        break;
                                    }

                                }
                            }
                        }
                        if (attr != null) {
                            break;
                        }

                    }
                    // A nested match whose attribute value is null does not count, and the search
                    // moves on to the next child.
                    if ((attr != null) && (attr.Value != null)) {
                        return series;
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Uses the two-step double lookup: the hierarchy of dataObject first, then the hierarchy
        /// of hdobj.
        /// </summary>
        public static double GetSliceThickness(IDataObject dataObject, IHierarchicalDataObject hdobj, out bool present) {

            uint searchTag = 0x00180050u;
            return GetDoubleValue(dataObject, hdobj, searchTag, out present);
        }


        /// <summary>
        /// Reads the tag from the holder that FindTagInHierarchy finds for dataObject; gives 0 with
        /// present false when no holder is found.
        /// </summary>
        public static ushort GetUInt16Value(IDataObject dataObject, uint tag, out bool present) {
            ushort result = 0;
            present = false;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {
                result = DAIUtil.GetUInt16Value(childObj, tag, ref present);
            }

            return result;

        }
        /// <summary>
        /// Four-step search that stops at the first readable value: the hierarchy of dataObject,
        /// the hierarchy of hdobj, nested objects under dataObject, then nested objects under
        /// hdobj. If every step misses, present is false and the last value read is returned.
        /// </summary>
        public static ushort GetUInt16Value(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag, out bool present) {
            ushort result = 0;
            present = false;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {
                result = DAIUtil.GetUInt16Value(childObj, tag, ref present);
            }

            //it is possible that the DataObject is not null but the value is invalid, thus we search the DataObject 
            if (present) {
                return result;
            }


            // The hierarchy step for hdobj is skipped when hdobj is null.
            if (hdobj != null) {
                childObj = DAIUtil.FindTagInHierarchy(hdobj, tag);
                if (childObj != null) {
                    result = DAIUtil.GetUInt16Value(childObj, tag, ref present);
                }
            }


            if (present) {
                return result;
            }


            // Nested holders are tried in the order FindTagInNestedDataObjects fills the list.
            List<IDataObject> foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(dataObject, tag, foundObject);

            if (foundObject != null && foundObject.Count > 0) {
                foreach (IDataObject obj in foundObject) {
                    result = DAIUtil.GetUInt16Value(obj, tag, ref present);
                    if (present) {
                        return result;
                    }
                }
            }

            foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(hdobj, tag, foundObject);

            if (foundObject != null && foundObject.Count > 0) {
                foreach (IDataObject obj in foundObject) {
                    result = DAIUtil.GetUInt16Value(obj, tag, ref present);
                    if (present) {
                        return result;
                    }
                }
            }



            return result;

        }
        /// <summary>
        /// Reads the tag as unsigned or signed 16-bit, according to its stored representation, and
        /// widens it to int so that both 65535 and -5 fit. Only the two hierarchies are searched,
        /// first that of dataObject and then that of hdobj; nested objects are not searched. Any
        /// other stored representation reads nothing and leaves present false.
        /// </summary>
        public static int GetUInt16OrInt16Value(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag, out bool present) {

            int result = 0;
            present = false;

            if (dataObject == null && hdobj == null) {
                return result;
            }

            IDataObject obj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (obj != null) {
                // A stored UInt16 or Int16 is read; any other representation reads nothing.
                int vr = Representation.GetStoredPMSRepresentation(obj, tag);

                switch (vr) {
                    case Representation.UInt16:
                        result = DAIUtil.GetUInt16Value(obj, tag, ref present);
                        break;

                    case Representation.Int16:
                        result = DAIUtil.GetInt16Value(obj, tag, ref present);
                        break;
                    default:
                        break;

                }
            }

            if ((present == false) && hdobj != null) {

                obj = DAIUtil.FindTagInHierarchy(hdobj, tag);
                if (obj != null) {
                    // Passing null for hdobj makes the recursive call read only obj's hierarchy,
                    // so the recursion stops after one level.
                    result = AnnoUtil.GetUInt16OrInt16Value(obj, null, tag, out present);
                }
            }


            return result;
        }
        /// <summary>
        /// Single-object signed 16-bit read through FindTagInHierarchy; gives 0 with present false
        /// on a miss.
        /// </summary>
        public static short GetInt16Value(IDataObject dataObject, uint tag, out bool present) {
            short result = 0;
            present = false;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {
                result = DAIUtil.GetInt16Value(childObj, tag, ref present);
            }

            return result;

        }
        /// <summary>
        /// Same four-step order as the UInt16 overload that takes hdobj, reading signed values
        /// instead.
        /// </summary>
        public static short GetInt16Value(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag, out bool present) {
            short result = 0;
            present = false;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {
                result = DAIUtil.GetInt16Value(childObj, tag, ref present);
            }

            //it is possible that the DataObject is not null but the value is invalid, thus we search the DataObject 
            if (present) {

                return result;
            }

            if (hdobj != null) {
                childObj = DAIUtil.FindTagInHierarchy(hdobj, tag);
                if (childObj != null) {
                    result = DAIUtil.GetInt16Value(childObj, tag, ref present);
                }
            }



            if (present) {
                return result;
            }


            List<IDataObject> foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(dataObject, tag, foundObject);

            if (foundObject != null && foundObject.Count > 0) {
                foreach (IDataObject obj in foundObject) {
                    result = DAIUtil.GetInt16Value(obj, tag, ref present);
                    if (present) {

                        return result;
                    }
                }
            }


            foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(hdobj, tag, foundObject);

            if (foundObject != null && foundObject.Count > 0) {
                foreach (IDataObject obj in foundObject) {
                    result = DAIUtil.GetInt16Value(obj, tag, ref present);
                    if (present) {

                        return result;
                    }
                }
            }



            return result;
        }

        /// <summary>
        /// Single-object Int32 read through FindTagInHierarchy; gives 0 with present false on a
        /// miss. NumberOfFrames and CountsAccumulated read each nested match through this method.
        /// </summary>
        public static int GetInt32Value(IDataObject dataObject, uint tag, out bool present) {
            int nRst = 0;
            present = false;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {
                nRst = DAIUtil.GetInt32Value(childObj, tag, ref present);
            }

            return nRst;
        }
        /// <summary>
        /// Two steps only, the hierarchy of dataObject and then that of hdobj. Unlike the 16-bit
        /// and Single readers, nested objects are not searched.
        /// </summary>
        public static int GetInt32Value(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag, out bool present) {
            int result = 0;
            present = false;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {
                result = DAIUtil.GetInt32Value(childObj, tag, ref present);
            }

            //it is possible that the DataObject is not null but the value is invalid, thus we search the DataObject 
            if (present == false) {

                if (null != hdobj) {

                    childObj = DAIUtil.FindTagInHierarchy(hdobj, tag);

                    if (childObj != null) {
                        result = DAIUtil.GetInt32Value(childObj, tag, ref present);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Single-object UInt32 read through FindTagInHierarchy; gives 0 with present false on a
        /// miss.
        /// </summary>
        public static uint GetUInt32Value(IDataObject dataObject, uint tag, out bool present) {
            uint nRst = 0;
            present = false;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {
                nRst = DAIUtil.GetUInt32Value(childObj, tag, ref present);
            }

            return nRst;
        }

        /// <summary>
        /// Single-object double read through FindTagInHierarchy; gives 0 with present false on a
        /// miss.
        /// </summary>
        public static double GetDoubleValue(IDataObject dataObject, uint tag, out bool present) {



            present = false;



            double result = 0;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {

                result = DAIUtil.GetDoubleValue(childObj, tag, ref present);
            }

            return result;

        }

        /// <summary>
        /// Two steps only, like the Int32 overload that takes hdobj; nested objects are not
        /// searched.
        /// </summary>
        public static double GetDoubleValue(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag, out bool present) {

            present = false;

            double result = 0;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {

                result = DAIUtil.GetDoubleValue(childObj, tag, ref present);
            }

            //it is possible that the DataObject is not null but the value is invalid, thus we search the DataObject 
            if (present == false) {

                if (null != hdobj) {

                    childObj = DAIUtil.FindTagInHierarchy(hdobj, tag);

                    if (childObj != null) {

                        result = DAIUtil.GetDoubleValue(childObj, tag, ref present);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same four-step order as the 16-bit readers, returning a float.
        /// </summary>
        public static float GetSingleValue(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag, out bool present) {
            float result = 0;
            present = false;

            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            if (childObj != null) {
                result = DAIUtil.GetSingleValue(childObj, tag, ref present);
            }

            //it is possible that the DataObject is not null but the value is invalid, thus we search the DataObject 
            if (present) {

                return result;
            }

            if (hdobj != null) {
                childObj = DAIUtil.FindTagInHierarchy(hdobj, tag);
                if (childObj != null) {
                    result = DAIUtil.GetSingleValue(childObj, tag, ref present);
                }
            }



            if (present) {
                return result;
            }


            // Reached only when neither hierarchy gave a readable value.
            List<IDataObject> foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(dataObject, tag, foundObject);

            if (foundObject != null && foundObject.Count > 0) {
                foreach (IDataObject obj in foundObject) {
                    result = DAIUtil.GetSingleValue(obj, tag, ref present);
                    if (present) {

                        return result;
                    }
                }
            }


            foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(hdobj, tag, foundObject);

            if (foundObject != null && foundObject.Count > 0) {
                foreach (IDataObject obj in foundObject) {
                    result = DAIUtil.GetSingleValue(obj, tag, ref present);
                    if (present) {

                        return result;
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Reads directly from dataObject without any hierarchy search. The object must implement
        /// IDataObjectReadAccess, or the cast throws. present becomes true for any non-null array,
        /// including an empty one.
        /// </summary>
        public static short[] GetInt16ArrayValue(IDataObject dataObject, uint tag, out bool present) {

            short[] result = null;
            present = false;

            if (dataObject != null) {

                IDataObjectReadAccess obj = (IDataObjectReadAccess)dataObject;

                result = obj.GetInt16(tag);

                if (null != result) {
                    present = true;

                }
            }

            return result;
        }

        /// <summary>
        /// Walks from dataObject up through its Parent links and returns the first element of the
        /// first non-empty string array found. The walk ends after an object of kind Patient or an
        /// object without a parent. A non-hierarchical dataObject fails the as-cast, so the loop
        /// never runs and null is returned.
        /// </summary>
        public static string GetStringValue(IDataObject dataObject, uint tag) {

            if (dataObject == null) {
                return null;
            }


            string result = null;
            bool found = false;

            IHierarchicalDataObject hdObj = dataObject as IHierarchicalDataObject;


            // Each pass reads the current object and then either stops on a hit or moves one level
            // up.
            while (!found && hdObj != null) {
                IDataObjectReadAccess obj = (IDataObjectReadAccess)hdObj;

                if (obj != null) {
                    string[] values = obj.GetString(tag);


                    if (null != values && 0 < values.Length) {
                        result = values[0];
                        found = true;
                    }

                    if (!found) {
                        if (hdObj != null && hdObj.Parent != null) {


                            // Patient is the highest level read: its own value is checked, but its
                            // parent is not.
                            if (!hdObj.IsKindOfType("Patient")) {
                                // A parent that is not hierarchical gives null through the
                                // as-cast, which ends the loop.
                                hdObj = hdObj.Parent as IHierarchicalDataObject;
                            }
                            else {
                                hdObj = null;
                            }
                        }
                        else {
                            hdObj = null;
                        }
                    }
                }
            }


            return result;
        }
        /// <summary>
        /// Same four-step order as the numeric readers, but a hit means a non-empty string, and
        /// each candidate holder is read with the upward-walking overload above. When every step
        /// misses, the result is whatever the last candidate produced, which may be null or empty.
        /// </summary>
        public static string GetStringValue(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag) {

            string result = string.Empty;


            if (dataObject != null) {
                IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
                if (childObj != null) {
                    result = GetStringValue(childObj, tag);
                }
            }

            if (!string.IsNullOrEmpty(result)) {
                return result;
            }

            if (hdobj != null) {
                IDataObject childObj = DAIUtil.FindTagInHierarchy(hdobj, tag);
                if (childObj != null) {
                    result = GetStringValue(childObj, tag);
                }
            }

            if (!string.IsNullOrEmpty(result)) {
                return result;
            }

            //Search at much deeper inside.
            List<IDataObject> foundObject = new List<IDataObject>();
            // Nested candidates are read in list order, and the first non-empty string wins.
            DAIUtil.FindTagInNestedDataObjects(dataObject, tag, foundObject);

            if (foundObject != null && foundObject.Count > 0) {
                foreach (IDataObject obj in foundObject) {
                    result = GetStringValue(obj, tag);
                    if (!string.IsNullOrEmpty(result)) {

                        return result;
                    }
                }
            }

            foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(hdobj, tag, foundObject);

            if (foundObject != null && foundObject.Count > 0) {
                foreach (IDataObject obj in foundObject) {
                    result = GetStringValue(obj, tag);
                    if (!string.IsNullOrEmpty(result)) {

                        return result;
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Returns the string form of the tag from the holder that FindTagInHierarchy finds from
        /// dataObject, or else from hdobj. Only when neither hierarchy holds the tag are nested
        /// objects searched. The string forms of every nested match under dataObject and under
        /// hdobj are then joined with no separator; for example, matches A and B give AB.
        /// </summary>
        public static string GetDicomValueAsString(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag) {
            string result = string.Empty;
            IDataObject obj = null;
            if (dataObject != null) {
                obj = DAIUtil.FindTagInHierarchy(dataObject, tag);
            }
            if ((obj == null) && (hdobj != null)) {
                obj = DAIUtil.FindTagInHierarchy(hdobj, tag);
            }
            if ((obj == null) && (dataObject != null)) {
                List<IDataObject> foundObject = new List<IDataObject>();
                DAIUtil.FindTagInNestedDataObjects(dataObject, tag, foundObject);
                if ((foundObject != null) && (foundObject.Count > 0)) {
                    foreach (IDataObject d in foundObject) {
                        result += DAIUtil.GetStringRepresentationOfValue(d, tag);
                    }
                }
            }
            if ((obj == null) && (hdobj != null)) {
                List<IDataObject> foundObject = new List<IDataObject>();
                DAIUtil.FindTagInNestedDataObjects(hdobj, tag, foundObject);
                if ((foundObject != null) && (foundObject.Count > 0)) {
                    foreach (IDataObject d in foundObject) {
                        result += DAIUtil.GetStringRepresentationOfValue(d, tag);
                    }
                }
            }

            // This is the path taken after a successful hierarchy lookup, since the nested
            // searches above run only when obj is null.
            if (string.IsNullOrEmpty(result) && (obj != null)) {
                result = DAIUtil.GetStringRepresentationOfValue(obj, tag);
            }
            return result;
        }

        /// <summary>
        /// Locates the holder with FindTagAnywhere, which may return a child of dataObject, and
        /// returns its string array. Gives null when dataObject is null or no holder is found.
        /// </summary>
        public static string[] GetStringArrayValue(IDataObject dataObject, uint tag) {
            bool found = false;
            string[] result = null;
            if (dataObject == null) {
                return result;
            }
            IDataObject childObj = FindTagAnywhere(dataObject, tag);
            if (childObj != null) {
                result = DAIUtil.GetStringArrayValue(childObj, tag, ref found);
            }


            return result;
        }


        /// <summary>
        /// Tries dataObject and then hdobj through FindTagAnywhere; present reports whether the
        /// returned array was read. Either argument may be null, because FindTagAnywhere returns
        /// null for a null input.
        /// </summary>
        public static string[] GetStringArrayValue(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag, out bool present) {
            present = false;

            string[] result = null;
            if (dataObject == null && hdobj == null) {
                return result;
            }

            IDataObject childObj = FindTagAnywhere(dataObject, tag);
            if (childObj != null) {
                result = DAIUtil.GetStringArrayValue(childObj, tag, ref present);
            }


            if (present) {
                return result;
            }


            childObj = FindTagAnywhere(hdobj, tag);
            if (childObj != null) {
                result = DAIUtil.GetStringArrayValue(childObj, tag, ref present);

            }


            return result;
        }


        /// <summary>
        /// Picks one holder: from dataObject's hierarchy, or from hdobj's hierarchy only when
        /// dataObject's yields none. It then reads that holder through
        /// GetStringArrayValue(IDataObject, uint), which runs FindTagAnywhere again from it. A
        /// holder whose read gives null does not lead on to hdobj.
        /// </summary>
        public static string[] GetStringArrayValue(IDataObject dataObject, IHierarchicalDataObject hdobj, uint tag) {

            string[] result = null;

            if (dataObject != null) {
                IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, tag);
                if (childObj != null) {
                    result = AnnoUtil.GetStringArrayValue(childObj, tag);
                }
                else if (hdobj != null) {
                    childObj = DAIUtil.FindTagInHierarchy(hdobj, tag);
                    if (childObj != null) {
                        result = AnnoUtil.GetStringArrayValue(childObj, tag);
                    }
                }
            }
            else if (hdobj != null) {
                IDataObject childObj = DAIUtil.FindTagInHierarchy(hdobj, tag);
                if (childObj != null) {
                    result = AnnoUtil.GetStringArrayValue(childObj, tag);
                }

            }


            return result;
        }

        /// <summary>
        /// Describes the slab of the presentation state's scene as display text. Frame geometries
        /// of type SINGLE or VALIDVIEW give localized labels. Other frame types and cone geometries
        /// give the SlabLowerUpper length followed by the localized short millimetre text; for
        /// example, 1234.5 shows as 1,234.5 in an English culture. No presentation state, no scene
        /// or another geometry type gives null.
        /// </summary>
        public static object GetSlabThickness(IDataObject presentationState) {
            object retVal = null;

            if (null != presentationState) {
                IDataObject scene = PresentationAspectUtil.GetScene(presentationState);
                if (null != scene) {

                    // The divisor is 1.0, so the length is shown unchanged.
                    double converter = 1.0;
                    string unit = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.unit.si.millimeter.short");
                    SceneModel sceneModel = DataObjectModelFactory.CreateInstance<SceneModel>(scene);
                    ViewGeometryModel vgm = sceneModel.ViewGeometry;

                    if (vgm is FrameGeometryModel) {

                        FrameGeometryModel fgm = vgm as FrameGeometryModel;
                        switch (fgm.Type) {
                            case FrameType.SINGLE:
                                retVal = string.Format("{0}", DisplayEnvironment.Instance.TextManager.GetText("string.view.projection.slab.single"));
                                break;
                            case FrameType.VALIDVIEW:
                                retVal = string.Format("{0}", DisplayEnvironment.Instance.TextManager.GetText("string.view.projection.slab.entirevolume"));
                                break;
                            default:
                                retVal = string.Format("{0:#,##0.##} {1}", fgm.SlabLowerUpper.Length / converter, unit);
                                break;
                        }
                    }
                    else if (vgm is ConeGeometryModel) {
                        ConeGeometryModel cgm = vgm as ConeGeometryModel;

                        retVal = string.Format("{0:#,##0.##} {1}", cgm.SlabLowerUpper.Length / converter, unit);
                    }
                }
            }

            return retVal;
        }
        /// <summary>
        /// True when the tag 0x00080008 has at least two values and the second equals PRIMARY after
        /// ToUpper. Fewer values, a missing tag or any exception give false.
        /// </summary>
        public static bool IsPrimaryImageType(IDataObject dataObject) {
            bool ret = false;

            try {
                IDataObject obj = DAIUtil.FindTagInHierarchy(dataObject, 0x00080008u);
                string[] valueString = AnnoUtil.GetStringArrayValue(obj, 0x00080008u);
                if ((valueString != null) && (valueString.Length >= 2) && valueString[1].ToUpper().Equals("PRIMARY")) {
                    ret = true;
                }
            }
            catch {
            }
            return ret;
        }


        /// <summary>
        /// True when any value of 0x00080008 equals typeString after only the value is upper-cased.
        /// typeString must therefore be given in upper case, as the Is...ImageType wrappers below
        /// do. Any exception is swallowed and gives false.
        /// </summary>
        public static bool HasImageType(IDataObject dataObject, string typeString) {
            bool ret = false;

            try {
                IDataObject obj = DAIUtil.FindTagInHierarchy(dataObject, 0x00080008u);
                string[] valueString = AnnoUtil.GetStringArrayValue(obj, 0x00080008u);

                if ((valueString != null) && valueString.Length > 0) {
                    foreach (string s in valueString) {
                        if (!String.IsNullOrEmpty(s) && s.ToUpper().Equals(typeString)) {
                            ret = true;
                            break;
                        }
                    }
                }
            }
            catch {
            }
            return ret;
        }
        public static bool IsStaticImageType(IDataObject dataObject) {
            return HasImageType(dataObject, "STATIC");
        }
        public static bool IsDynamicImageType(IDataObject dataObject) {
            return HasImageType(dataObject, "DYNAMIC");
        }
        public static bool IsWholebodyImageType(IDataObject dataObject) {
            return HasImageType(dataObject, "WHOLE BODY");
        }
        public static bool IsTomoImageType(IDataObject dataObject) {
            return HasImageType(dataObject, "TOMO");
        }
        /// <summary>
        /// Matching is on whole values: a value of GATED TOMO makes IsGatedTomoImageType true but
        /// not this one.
        /// </summary>
        public static bool IsGatedImageType(IDataObject dataObject) {
            return HasImageType(dataObject, "GATED");
        }
        public static bool IsGatedTomoImageType(IDataObject dataObject) {
            return HasImageType(dataObject, "GATED TOMO");
        }
        /// <summary>
        /// Convenience overload that discards the present flag.
        /// </summary>
        public static int NumberOfFrames(IDataObject dataObject) {
            bool temp = false;
            return NumberOfFrames(dataObject, out temp);
        }
        /// <summary>
        /// Nested holders of 0x00280008 are tried first, in list order, each through GetInt32Value.
        /// If none gives a readable value, the hierarchy holder found from the image is read as the
        /// last step.
        /// </summary>
        public static int NumberOfFrames(IDataObject image, out bool present) {

            uint searchTag = 0x00280008u;

            List<IDataObject> holders = new List<IDataObject>();

            DAIUtil.FindTagInNestedDataObjects(image, searchTag, holders);

            present = false;

            int nRst = 0;

            if (holders != null && holders.Count > 0) {



                foreach (IDataObject d in holders) {

                    nRst = GetInt32Value(d, searchTag, out present);

                    if (present) {
                        return nRst;
                    }
                }

            }


            // Unlike NumberOfFramesInRotation, this step also runs when nested holders exist but
            // none of them was readable.
            IDataObject holder = DAIUtil.FindTagInHierarchy(image, searchTag);

            if (holder != null) {


                nRst = DAIUtil.GetInt32Value(holder, searchTag, ref present);
            }

            return nRst;
        }

        public static ushort NumberOfFramesInRotation(IDataObject image) {
            bool found = false;
            return NumberOfFramesInRotation(image, out found);
        }
        /// <summary>
        /// The hierarchy fallback runs only when no nested holder exists at all. If holders exist
        /// but none is readable, the last value read is returned with present false.
        /// </summary>
        public static ushort NumberOfFramesInRotation(IDataObject image, out bool present) {
            uint searchTag = 0x00540053u;

            List<IDataObject> holders = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(image, searchTag, holders);
            present = false;
            ushort numRst = 0;



            if (holders != null && holders.Count > 0) {
                foreach (IDataObject d in holders) {
                    numRst = GetUInt16Value(d, searchTag, out present);
                    if (present) {
                        return numRst;
                    }
                }

            }
            else {
                IDataObject holder = DAIUtil.FindTagInHierarchy(image, searchTag);

                if (holder != null) {

                    numRst = GetUInt16Value(holder, searchTag, out present);
                    if (present) {
                        return numRst;
                    }
                }


            }

            return numRst;
        }



        /// <summary>
        /// Finds 0x200110D8 among nested holders first and, only when there are none, through the
        /// image's hierarchy; a miss gives 0.
        /// </summary>
        public static ushort AngularViewNumber(IDataObject image) {

            uint searchTag = 0x200110D8u;

            List<IDataObject> holders = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(image, searchTag, holders);

            bool present = false;
            ushort nRst = 0;



            // When nested holders exist and none is readable, 0 is returned and the hierarchy is
            // not searched.
            if (holders != null && holders.Count > 0) {
                foreach (IDataObject d in holders) {
                    nRst = GetUInt16Value(d, searchTag, out present);
                    if (present) {
                        return nRst;
                    }
                }
                if (present) return nRst;
                return 0;

            }
            else {
                IDataObject holder = DAIUtil.FindTagInHierarchy(image, searchTag);

                if (holder != null) {
                    nRst = GetUInt16Value(holder, searchTag, out present);
                    if (present) {
                        return nRst;
                    }
                }

            }
            return nRst;
        }


        /// <summary>
        /// For frames of kind NMNormalisedFrame or NMFrame, the parent is searched instead; such an
        /// image must be hierarchical because its Parent is read. The ushort from
        /// NumberOfFramesInRotation is widened to int.
        /// </summary>
        public static int GetDynamicSpectRotation(IDataObject image, out bool present) {

            present = false;

            IDataObject searchObj = image;
            if (image.IsKindOfType("NMNormalisedFrame") || image.IsKindOfType("NMFrame")) {
                searchObj = (image as IHierarchicalDataObject).Parent;
            }

            return NumberOfFramesInRotation(searchObj, out present);
        }

        /// <summary>
        /// Searches the parent of the image, so sibling images are searched too, and the first
        /// readable value wins. The hierarchy above the image is used only when the parent holds no
        /// nested match; modalities other than NM and PT give 0. The image must be hierarchical,
        /// because its Parent is dereferenced.
        /// </summary>
        public static int CountsAccumulated(IDataObject image, uint dicomTag, out bool present) {
            present = false;
            int nResult = 0;

            if (null == image) {
                return nResult;
            }

            // The modality comparison is case-insensitive on the value read, through ToUpper.
            if ((!AnnoUtil.GetModality(image).ToUpper().Equals("NM") && !AnnoUtil.GetModality(image).ToUpper().Equals("PT")) || null == image) {
                return nResult;
            }

            List<IDataObject> images = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects((image as IHierarchicalDataObject).Parent, dicomTag, images);

            if (images != null && images.Count > 0) {



                foreach (IDataObject d in images) {

                    nResult = GetInt32Value(d, dicomTag, out present);

                    if (present) {
                        return nResult;
                    }
                }
                if (present)
                    return nResult;
                return 0;
            }
            else {
                IDataObject childObj = DAIUtil.FindTagInHierarchy(image, dicomTag);
                if (childObj != null) {


                    nResult = GetInt32Value(childObj, dicomTag, out present);

                    if (present) {
                        return nResult;
                    }

                }

            }
            return nResult;
        }
        /// <summary>
        /// Formats the rows and columns tags as rows x cols; for example, 512 and 256 give 512 x
        /// 256. Gives null when no holder of the rows tag is found. Columns are searched from the
        /// rows holder, and when no columns holder is found that part shows as 0.
        /// </summary>
        public static string ImageSize(IDataObject dataObject) {
            uint tagRows = 0x00280010u;
            uint tagColumns = 0x00280011u;
            IDataObject childObj = DAIUtil.FindTagInHierarchy(dataObject, 0x00280010u);
            if (childObj != null) {
                bool present = false;
                ushort sRow = GetUInt16Value(childObj, tagRows, out present);
                ushort sCol = GetUInt16Value(childObj, tagColumns, out present);
                return sRow + " x " + sCol;
            }
            return null;
        }
        /// <summary>
        /// Decodes the frame's pixels, builds a pixel map and a histogram, and returns {maximum,
        /// minimum, mean, total}. The values are rescaled with slope and intercept and, for SUV
        /// images, multiplied by the SUV scale factor. Gives null when the codec returns no pixels
        /// or the statistics are not valid.
        /// </summary>
        public static float[] ImageStatics(IDataObject imageFrame) {

            PIIMCodec codec = new PIIMCodec(imageFrame);

            double imageOffset = 32768;
            // Signed 16-bit pixels are shifted by subtracting 32768 before the histogram is built;
            // other pixel layouts are passed through unchanged.
            bool shouldSubtractOffset = codec.SignedPixels && (codec.BitsAllocated == 16);
            double rescaleSlope = codec.RescaleSlope;
            double rescaleIntercept = codec.RescaleIntercept;

            System.Array pixels = codec.Pixels;
            System.Array displayPixels = codec.Pixels;

            if (null != pixels) {
                ushort[] ushortPixels = pixels as ushort[];
                if (shouldSubtractOffset) {
                    for (int i = 0; i < pixels.Length; i++) {
                        ushort val = ushortPixels[i];
                        ushortPixels[i] = (ushort)(val - imageOffset);
                    }
                    displayPixels = ushortPixels;
                }

                PixMap pixMap = new PixMap(codec.Size.Width, codec.Size.Height,
                    codec.BitsStored, codec.BitsAllocated, codec.SamplesPerPixel,
                    Zentevik.PmsMip.Private.Viewing.Display.Basic.Constants.SampleMode.MONOCHROME1, 1, 1, displayPixels);

                PixelHistogram pixelHistogram = new PixelHistogram(pixMap, false, false);

                PixelStatistics pixelStatistics = pixelHistogram.PixelStatistics;

                if (pixelStatistics.Valid == true) {
                    float[] stats = new float[4];

                    // First do rescale for pixel value, next pixel value times SUV scale factor
                    stats[0] = (float)(pixelStatistics.Maximum * rescaleSlope + rescaleIntercept);
                    stats[1] = (float)(pixelStatistics.Minimum * rescaleSlope + rescaleIntercept);
                    stats[2] = (float)(pixelStatistics.Mean * rescaleSlope + rescaleIntercept);
                    // Total sums every pixel, so the intercept is added once per pixel. For
                    // example, a total of 1000 over 4 pixels with slope 2 and intercept -10 gives
                    // 2000 - 40 = 1960.
                    stats[3] = (float)(pixelStatistics.Total * rescaleSlope + rescaleIntercept * displayPixels.Length);

                    PetUnits petUnits = default(PetUnits);
                    if (DataTypeUtil.IsSuvImage(imageFrame)) {
                        double factor = PresentationAspectUtil.GetSuvScaleFactor(imageFrame, ref petUnits);
                        // A NaN factor leaves all four rescaled values unchanged.
                        if (!double.IsNaN(factor)) {
                            stats[0] *= (float)factor;
                            stats[1] *= (float)factor;
                            stats[2] *= (float)factor;
                            stats[3] *= (float)factor;
                        }
                    }
                    return stats;
                }
            }

            return null;
        }


        /// <summary>
        /// True when the parent's Series Type (0054,1000) begins with "gated" or "dynamic",
        /// ignoring case; false when the parent has none.
        /// </summary>
        public static bool IsSeriesTypeDynamicOrGated(IDataObject image) {
            bool result = false;


            string seriesType = (DAIUtil.GetStringValue(DataUtil.SafeGetParent(image), 0x00541000u) ?? string.Empty).ToLower();

            if (seriesType.StartsWith("gated") || seriesType.StartsWith("dynamic")) {
                result = true;
            }

            return result;
        }
        /// <summary>
        /// De-identification counts as on only when the action exists and is active; null gives
        /// false.
        /// </summary>
        public static bool IsDeIdentified(Action action) {
            if (null == action) {
                return false;
            }
            return action.Active;
        }


        /// <summary>
        /// Follows the chain from the annotator as IImageInfo to its container as
        /// IViewerInteraction, then to the viewer model and the application context's GUI models,
        /// looking for the action named action.general.deidentify. A null or missing link gives
        /// false.
        /// </summary>
        public static bool IsDeIdentified(IAnnotator annotator) {
            IImageInfo imgInfo = annotator as IImageInfo;
            if (null != imgInfo) {
                IViewerInteraction vwrInterface = imgInfo.Container as IViewerInteraction;
                if (null != vwrInterface) {
                    ViewerModel viewerModel = ViewerModel.GetViewerModel((IInitialize)vwrInterface);
                    if (null != viewerModel) {
                        // This is a direct cast, so an application context that does not implement
                        // IGuiModelProvider throws instead of giving false.
                        IGuiModelProvider gmp = (IGuiModelProvider)viewerModel.ApplicationContext;
                        if (null != gmp) {
                            if (null != gmp.GuiModels && gmp.GuiModels.Contains("action.general.deidentify")) {
                                Action action = gmp.GuiModels["action.general.deidentify"] as Action;
                                return AnnoUtil.IsDeIdentified(action);
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the 0x00080016 string from the hierarchy exactly equals one of the four
        /// listed UID strings; a missing tag or any other value gives false.
        /// </summary>
        public static bool IsMultiFramesImage(IDataObject image) {

            bool isMultiFrames = false;

            IDataObject dataobj = DAIUtil.FindTagInHierarchy(image, 0x00080016u);
            if (dataobj != null) {
                string uId = DAIUtil.GetStringValue(dataobj, 0x00080016u);

                switch (uId) {
                    case "1.2.840.10008.5.1.4.1.1.7.1":
                    case "1.2.840.10008.5.1.4.1.1.7.2":
                    case "1.2.840.10008.5.1.4.1.1.7.3":
                    case "1.2.840.10008.5.1.4.1.1.7.4":
                        isMultiFrames = true;
                        break;

                    default:
                        break;
                }
            }


            return isMultiFrames;
        }
        /// <summary>
        /// Reads the start angle from the rotation information sequence attribute held by hdobj
        /// itself. Double.NegativeInfinity means that no sequence, or no item with a start angle,
        /// was found. hdobj must not be null, because its attributes are read directly.
        /// </summary>
        public static double GetStartAngle(IHierarchicalDataObject hdobj) {

            uint rotationInfoSequenceTag = 0x00540052u;

            uint startAngleTag = 0x00540200u;

            bool found = false;

            double angle = Double.NegativeInfinity;

            DAIUtil.FindTagInHierarchy(hdobj, rotationInfoSequenceTag);

            if (hdobj.HasAttribute(rotationInfoSequenceTag)) {


                IDataAttribute rotationInfoAttribute = hdobj.GetAttribute(rotationInfoSequenceTag);

                IDataObjectArray arrayObj = rotationInfoAttribute.Value as IDataObjectArray;

                if (arrayObj != null) {

                    // Items are scanned from the end, so the last item that holds a start angle
                    // wins.
                    for (int i = arrayObj.NrOfElements - 1; i >= 0; i--) {

                        if (arrayObj.get_Element(i).HasAttribute(startAngleTag)) {

                            angle = DAIUtil.GetDoubleValue(arrayObj.get_Element(i), (startAngleTag));

                            angle = DAIUtil.GetDoubleValue(arrayObj.get_Element(i), startAngleTag, ref found);
                            break;
                        }

                    }
                }
            }


            return angle;
        }

        /// <summary>
        /// Chooses how values are collected for each tag. The two tags 0x00181242 and 0x00540033 go
        /// through the multiphase helper. The four code-sequence tags yield at most one value: the
        /// 0x00080104 value of the first element of the first collected sequence. Every other tag
        /// uses CalculateDicomTagValue.
        /// </summary>
        private static List<IDataAttributeValue> GetAttributeValueFromDataObject(IDataObject dataObject, uint tag) {
            List<IDataAttributeValue> values = new List<IDataAttributeValue>();
            List<IDataAttributeValue> originalValues = new List<IDataAttributeValue>();


            switch (tag) {
                case 0x00181242u:
                case 0x00540033u:
                    values = CalculateDicomTagValueForMultiphaseData(dataObject, tag);
                    break;
                case 0x00540300u:
                    originalValues = CalculateDicomTagValue(dataObject, 0x00540300u);
                    // A null or empty first sequence adds nothing, so the list stays empty for
                    // that tag.
                    if (null != originalValues[0] && originalValues[0].NrOfElements > 0) {
                        values.Add((originalValues[0] as DataObjectArray)[0].GetAttributeValue(0x00080104u));
                    }
                    break;
                case 0x00540304u:
                    originalValues = CalculateDicomTagValue(dataObject, 0x00540304u);
                    if (null != originalValues[0] && originalValues[0].NrOfElements > 0) {
                        values.Add((originalValues[0] as DataObjectArray)[0].GetAttributeValue(0x00080104u));
                    }
                    break;
                case 0x00540414u:
                    originalValues = CalculateDicomTagValue(dataObject, 0x00540414u);
                    if (null != originalValues[0] && originalValues[0].NrOfElements > 0) {
                        values.Add((originalValues[0] as DataObjectArray)[0].GetAttributeValue(0x00080104u));
                    }
                    break;
                case 0x00540412u:
                    originalValues = CalculateDicomTagValue(dataObject, 0x00540412u);
                    if (null != originalValues[0] && originalValues[0].NrOfElements > 0) {
                        values.Add((originalValues[0] as DataObjectArray)[0].GetAttributeValue(0x00080104u));
                    }
                    break;
                default:
                    values = CalculateDicomTagValue(dataObject, tag);
                    break;
            }


            return values;
        }

        /// <summary>
        /// Collects the tag's value from every nested object that holds it. Only when the nested
        /// search lists no object does it fall back to a single hierarchy lookup, and it adds
        /// whatever that lookup returns.
        /// </summary>
        private static List<IDataAttributeValue> CalculateDicomTagValue(IDataObject localDataObject, uint tag) {
            List<IDataAttributeValue> result = new List<IDataAttributeValue>();
            List<IDataObject> foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(localDataObject, tag, foundObject);
            if (foundObject.Count > 0) {
                foreach (IDataObject d in foundObject) {
                    if (d.HasAttribute(tag)) {
                        result.Add(d.GetAttributeValue(tag));
                    }
                }

            }
            else {
                result.Add(DAIUtil.GetAttributeValueInHierarchy(localDataObject, tag));
            }



            return result;
        }

        /// <summary>
        /// Prefers nested matches whose Type is exactly PhaseInformation; if none qualifies, every
        /// nested match is used. For example, matches of types PhaseInformation and Frame give only
        /// the first one's value. With no nested match at all, one hierarchy lookup is used, as in
        /// CalculateDicomTagValue.
        /// </summary>
        private static List<IDataAttributeValue> CalculateDicomTagValueForMultiphaseData(IDataObject localDataObject, uint tag) {
            List<IDataAttributeValue> result = new List<IDataAttributeValue>();
            List<IDataObject> foundObject = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(localDataObject, tag, foundObject);
            if (foundObject.Count > 0) {
                foreach (IDataObject d in foundObject) {
                    if (d.HasAttribute(tag) && d.Type.Equals("PhaseInformation")) {
                        result.Add(d.GetAttributeValue(tag));
                    }
                }

                if (result.Count == 0) {
                    foreach (IDataObject d in foundObject) {
                        if (d.HasAttribute(tag)) {
                            result.Add(d.GetAttributeValue(tag));
                        }
                    }
                }
            }
            else {
                result.Add(DAIUtil.GetAttributeValueInHierarchy(localDataObject, tag));
            }
            return result;
        }
        /// <summary>
        /// Formats each collected value as display text in AttributeFormat.DOWN. The character set
        /// and VR come from the tag's hierarchy holder, and both stay -1 when no holder is found.
        /// One string is produced for each collected value, in collection order.
        /// </summary>
        public static List<string> GetFormattedAttributeValue(IDataObject dataObject, uint tag) {
            List<string> displayValueResults = new List<string>();
            List<IDataAttributeValue> dataObjectAttributeValuesList = null;
            dataObjectAttributeValuesList = GetAttributeValueFromDataObject(dataObject, tag);

            foreach (IDataAttributeValue item in dataObjectAttributeValuesList) {
                int charSet = -1;
                int vr = -1;
                // The holder lookup does not depend on item, so every value is formatted with the
                // same charSet and vr.
                IDataObject obj = DAIUtil.FindTagInHierarchy(dataObject, tag);
                if (obj != null) {
                    AttributeInfoUtil.GetStoredVRInformation(obj, tag, ref charSet, ref vr);
                }
                string formattedResult = AttributeFormatter.GetTextForAttributeValue(tag, item, charSet, vr, AttributeFormat.DOWN);

                // Example: a 2000-character text becomes its first 1023 characters plus one
                // ellipsis character, 1024 in all.
                if (formattedResult.Length > (AnnoUtil.MaxStringSize)) {
                    formattedResult = formattedResult.Substring(0, AnnoUtil.MaxStringSize - 1) + "\u2026";
                }
                displayValueResults.Add(formattedResult);
            }
            return displayValueResults;
        }
        /// <summary>
        /// Parses with the given exact formats under the invariant culture, allowing trailing white
        /// space. A failed parse leaves DateTime.MinValue, because TryParseExact sets its out value
        /// to MinValue on failure.
        /// </summary>
        private static DateTime Convert(string dicomDateTime, string[] fromFormat) {
            DateTime res = DateTime.MinValue;
            try {

                DateTime.TryParseExact(dicomDateTime, fromFormat, CultureInfo.InvariantCulture, DateTimeStyles.AllowTrailingWhite, out res);
            }
            catch (ArgumentException) {
                res = DateTime.MinValue;
            }

            return res;
        }

        /// <summary>
        /// Climbs Parent links from an Image or a Frame until an object of kind Series is reached.
        /// An object of any other kind, a null input or a null parent gives null. Example: a chain
        /// Frame, then Image, then Series returns the series.
        /// </summary>
        public static IDataObject GetSeriesDataObject(IDataObject dataObject) {


            if (null != dataObject) {
                if (dataObject.IsKindOfType("Series")) {
                    return dataObject;
                }
                else if (dataObject.IsKindOfType("Image")) {


                    // The object must be hierarchical, since the result of the as-cast is
                    // dereferenced.
                    IDataObject parent = (dataObject as IHierarchicalDataObject).Parent;

                    if (null == parent) {
                        return null;
                    }
                    else {

                        return GetSeriesDataObject(parent);
                    }
                }
                else if (dataObject.IsKindOfType("Frame")) {

                    IDataObject parent = (dataObject as IHierarchicalDataObject).Parent;

                    if (null == parent) {
                        return null;
                    }
                    else {

                        return GetSeriesDataObject(parent);
                    }
                }
                else {

                    return null;
                }
            }
            else {


                return null;
            }
        }
        /// <summary>
        /// True when FindTagInNestedDataObjects lists at least one object holding 0x00209111 under
        /// dataObject, and false otherwise.
        /// </summary>
        public static bool HasFrameContentSequence(IDataObject dataObject) {

            uint tag = 0x00209111u;

            List<IDataObject> fcsSeq = new List<IDataObject>();
            DAIUtil.FindTagInNestedDataObjects(dataObject as IHierarchicalDataObject, tag, fcsSeq);

            if (fcsSeq != null && fcsSeq.Count > 0) {


                tag = 0x00189220u;

                foreach (IDataObject fcs in fcsSeq) {



                    List<IDataObject> temp = new List<IDataObject>();

                    DAIUtil.FindTagInNestedDataObjects(fcs as IHierarchicalDataObject, tag, temp);

                    temp.Clear();
                }
                return true;
            }
            else {

                return false;
            }
        }


        public static string GetImageComments(IDataObject dataObject) {
            return string.Empty;
        }

        /// <summary>
        /// Needs at least two axes. It classifies them with PresentationAspectUtil.GetOrientation
        /// and treats HEADFIRST_SUPINE and FEETFIRST_PRONE as axial. A null or shorter array gives
        /// false.
        /// </summary>
        public static bool IsAxialPlane(Vector3d[] axes) {
            bool isAxial = false;

            if ((axes != null) && (axes.Length >= 2)) {
                ViewOrientation viewOrientation = PresentationAspectUtil.GetOrientation(axes);
                isAxial = (viewOrientation == ViewOrientation.HEADFIRST_SUPINE) || (viewOrientation == ViewOrientation.FEETFIRST_PRONE);
            }

            return isAxial;
        }
    }



}
