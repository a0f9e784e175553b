using System;
using System.Globalization;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Base.Utilities.Dicom;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.RennoZo.InformationModels.Preferences;

namespace Zentevik.RennoZo.Viewing.Utils
{
    /// <summary>
    /// Converts pixel values of an image between the unit they are stored in (Units (0054,1001), after
    /// the rescale) and the unit the user prefers to see, and names that unit.
    /// </summary>
    /// <remarks>
    /// Activity concentrations (BQML) are shown as SUV, as an activity concentration in the preferred
    /// unit family (kBq/ml or nCi/ml) or as stored, depending on the preferred value category. Values
    /// in g/ml (GML) are SUV already and are labelled SUV when preferred. NM images without Units are
    /// counts. Every other unit is shown as stored with its display name.
    /// </remarks>
    public static class ValueUnitAnnotationUtil
    {
        #region Public Methods

        /// <summary>
        /// Converts a value in the image's stored unit (after the rescale) into the preferred unit.
        /// </summary>
        /// <param name="value">value in the stored unit, e.g. Bq/ml</param>
        /// <param name="image">image (or frame) the value belongs to; null leaves the value as it is</param>
        /// <param name="units">the preferred unit system; null shows values as stored</param>
        /// <param name="unit">receives the display name of the unit, e.g. "SUV" or "kBq/ml"</param>
        /// <returns>the value in the preferred unit</returns>
        public static double GetValueInPrefUnitForImageDisplay(double value, IDataObject image, PreferredPetUnitSystem units, ref string unit)
        {
            return GetValueInPrefUnitForImageDisplay(value, image, units, ref unit, false, false);
        }

        /// <summary>
        /// Converts a value between the image's stored unit and the preferred unit.
        /// </summary>
        /// <param name="value">the value to convert</param>
        /// <param name="image">image (or frame) the value belongs to; null leaves the value as it is</param>
        /// <param name="units">the preferred unit system; null shows values as stored</param>
        /// <param name="unit">receives the display name of the preferred unit</param>
        /// <param name="valueIsStoredPixel">true when the stored side is a raw pixel value, to which
        /// Rescale Slope (0028,1053) and Intercept (0028,1052) apply</param>
        /// <param name="toStoredValue">true to convert a value in the preferred unit back to the stored
        /// side; false to convert a stored value into the preferred unit</param>
        /// <returns>the converted value</returns>
        public static double GetValueInPrefUnitForImageDisplay(double value, IDataObject image, PreferredPetUnitSystem units, ref string unit, bool valueIsStoredPixel, bool toStoredValue)
        {
            double slope = 1.0;
            double intercept = 0.0;
            if (valueIsStoredPixel && image != null)
            {
                slope = ReadDouble(image, RescaleSlopeTag, 1.0);
                intercept = ReadDouble(image, RescaleInterceptTag, 0.0);
                if (slope == 0.0)
                {
                    slope = 1.0;
                }
            }

            string displayUnit;
            double factor = GetDisplayFactor(image, units, out displayUnit);
            unit = displayUnit;

            if (toStoredValue)
            {
                return ((value / factor) - intercept) / slope;
            }

            return ((value * slope) + intercept) * factor;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The factor that turns a value in the stored unit into the preferred unit, and the name of the
        /// preferred unit.
        /// </summary>
        private static double GetDisplayFactor(IDataObject image, PreferredPetUnitSystem units, out string displayUnit)
        {
            displayUnit = string.Empty;
            if (image == null)
            {
                return 1.0;
            }

            string storedUnit = ReadString(image, UnitsTag);
            if (string.IsNullOrEmpty(storedUnit))
            {
                // NM pixel values are counts when the image names no unit.
                if (IsNuclearMedicine(image))
                {
                    displayUnit = PixelUtil.TranslateUnit("CNTS");
                }

                return 1.0;
            }

            storedUnit = storedUnit.ToUpperInvariant();
            if (storedUnit == "GML")
            {
                displayUnit = (units != null && units.DisplayGMLAsSUV) ? SuvUnit : PixelUtil.TranslateUnit(storedUnit);
                return 1.0;
            }

            if (storedUnit == "BQML" && units != null)
            {
                string category = (units.PrefIntensityUnitCategory ?? string.Empty).Trim().ToUpperInvariant();
                if (category.StartsWith("SUV", StringComparison.Ordinal))
                {
                    string suvUnit;
                    double suvFactor = GetSuvFactor(image, units.PrefSUVMethod, out suvUnit);
                    if (!double.IsNaN(suvFactor))
                    {
                        displayUnit = suvUnit;
                        return suvFactor;
                    }

                    // Without weight or dose there is no SUV: the concentration is shown instead.
                    return GetActivityFactor(units.PrefActivityUnitFlavor, out displayUnit);
                }

                if (category.StartsWith("ACT", StringComparison.Ordinal) || category.StartsWith("CONC", StringComparison.Ordinal))
                {
                    return GetActivityFactor(units.PrefActivityUnitFlavor, out displayUnit);
                }
            }

            displayUnit = PixelUtil.TranslateUnit(storedUnit);
            return 1.0;
        }

        /// <summary>
        /// Bq/ml to the concentration unit of the preferred activity unit family: nCi/ml for curie units
        /// (1 nCi = 37 Bq), kBq/ml otherwise.
        /// </summary>
        private static double GetActivityFactor(string activityUnitFlavor, out string displayUnit)
        {
            if (activityUnitFlavor != null && activityUnitFlavor.IndexOf("Ci", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                displayUnit = "nCi/ml";
                return 1.0 / BecquerelPerNanoCurie;
            }

            displayUnit = "kBq/ml";
            return 1.0 / 1000.0;
        }

        /// <summary>
        /// The factor from Bq/ml to SUV: normaliser / decay-corrected injected dose. BW uses the body
        /// weight in g (SUV in g/ml); BSA the DuBois body surface area, with the concentration in kBq/ml
        /// and the dose in MBq (SUVbsa in m2/l); LBM the James lean body mass in g. NaN when the patient
        /// weight (0010,1030) or the Radionuclide Total Dose (0018,1074) is missing, or the method needs
        /// the Patient's Size (0010,1020) and it is missing.
        /// </summary>
        private static double GetSuvFactor(IDataObject image, string method, out string suvUnit)
        {
            suvUnit = SuvUnit;
            double weight = ReadDouble(image, PatientWeightTag, 0.0);
            IDataObject radiopharmaceutical = DAIUtil.GetDataObjectValue(DAIUtil.FindTagInHierarchy(image, RadiopharmaceuticalInformationSequenceTag), RadiopharmaceuticalInformationSequenceTag, null);
            double dose = ReadDouble(radiopharmaceutical, RadionuclideTotalDoseTag, 0.0);
            if (weight <= 0.0 || dose <= 0.0)
            {
                return double.NaN;
            }

            double decayedDose = dose * GetDecayFactor(image, radiopharmaceutical);
            double heightCm = ReadDouble(image, PatientSizeTag, 0.0) * 100.0;
            switch ((method ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "BSA":
                    if (heightCm <= 0.0)
                    {
                        return double.NaN;
                    }

                    suvUnit = "SUVbsa";
                    double bsa = 0.007184 * Math.Pow(weight, 0.425) * Math.Pow(heightCm, 0.725);
                    return bsa * 1000.0 / decayedDose;

                case "LBM":
                    if (heightCm <= 0.0)
                    {
                        return double.NaN;
                    }

                    string sex = ReadString(image, PatientSexTag);
                    double ratio = weight / heightCm;
                    double leanBodyMass = "F".Equals(sex, StringComparison.OrdinalIgnoreCase)
                        ? (1.07 * weight) - (148.0 * ratio * ratio)
                        : (1.10 * weight) - (128.0 * ratio * ratio);
                    if (leanBodyMass <= 0.0)
                    {
                        return double.NaN;
                    }

                    suvUnit = "SUVlbm";
                    return leanBodyMass * 1000.0 / decayedDose;

                default:
                    return weight * 1000.0 / decayedDose;
            }
        }

        /// <summary>
        /// The fraction of the injected dose left at the time the values are decay corrected to: 1 for
        /// Decay Correction (0054,1102) ADMIN, else decayed from the Radiopharmaceutical Start DateTime
        /// (0018,1078) or Time (0018,1072) with the Radionuclide Half Life (0018,1075) to the series start
        /// (START, the default) or to the image's acquisition (NONE). 1 when a time is missing.
        /// </summary>
        private static double GetDecayFactor(IDataObject image, IDataObject radiopharmaceutical)
        {
            double halfLife = ReadDouble(radiopharmaceutical, RadionuclideHalfLifeTag, 0.0);
            string correction = (ReadString(image, DecayCorrectionTag) ?? "START").ToUpperInvariant();
            if (halfLife <= 0.0 || correction == "ADMIN")
            {
                return 1.0;
            }

            DateTime reference = DateTime.MinValue;
            bool referenceHasDate = false;
            if (correction == "NONE")
            {
                reference = Combine(ReadString(image, AcquisitionDateTag), ReadString(image, AcquisitionTimeTag), out referenceHasDate);
            }

            if (reference == DateTime.MinValue)
            {
                reference = Combine(ReadString(image, SeriesDateTag), ReadString(image, SeriesTimeTag), out referenceHasDate);
            }

            if (reference == DateTime.MinValue)
            {
                return 1.0;
            }

            DateTime injection = DateTimeFormatter.DicomDateTimeToDateTime(DAIUtil.GetStringValue(radiopharmaceutical, RadiopharmaceuticalStartDateTimeTag));
            bool sameDayAssumed = false;
            if (injection != DateTime.MinValue && !referenceHasDate)
            {
                // Only the time of day of the reference is known: the injection is placed on its day.
                injection = reference.Date + injection.TimeOfDay;
                sameDayAssumed = true;
            }
            else if (injection == DateTime.MinValue)
            {
                TimeSpan? injectionTime = ParseTime(DAIUtil.GetStringValue(radiopharmaceutical, RadiopharmaceuticalStartTimeTag));
                if (!injectionTime.HasValue)
                {
                    return 1.0;
                }

                injection = reference.Date + injectionTime.Value;
                sameDayAssumed = true;
            }

            double seconds = (reference - injection).TotalSeconds;
            if (sameDayAssumed && seconds < 0.0)
            {
                // An injection before midnight and a scan after it.
                seconds += 24.0 * 3600.0;
            }

            return Math.Exp(-Math.Log(2.0) * seconds / halfLife);
        }

        /// <summary>
        /// A DICOM date (DA) and time (TM) as one DateTime; the time alone (on day one of 2000) when the
        /// date is missing; DateTime.MinValue when the time is missing.
        /// </summary>
        private static DateTime Combine(string date, string time, out bool hasDate)
        {
            hasDate = false;
            TimeSpan? timeOfDay = ParseTime(time);
            if (!timeOfDay.HasValue)
            {
                return DateTime.MinValue;
            }

            DateTime day = DateTimeFormatter.DicomDateToDateTime(date);
            hasDate = day != DateTime.MinValue;
            if (!hasDate)
            {
                day = new DateTime(2000, 1, 1);
            }

            return day.Date + timeOfDay.Value;
        }

        /// <summary>
        /// A DICOM time (HHMMSS.FFFFFF, parts from the right optional, colons allowed) as a time of day.
        /// </summary>
        private static TimeSpan? ParseTime(string time)
        {
            if (string.IsNullOrEmpty(time))
            {
                return null;
            }

            string text = time.Trim().Replace(":", string.Empty);
            int hours, minutes = 0;
            double seconds = 0.0;
            if (text.Length < 2 || !int.TryParse(text.Substring(0, 2), NumberStyles.None, CultureInfo.InvariantCulture, out hours))
            {
                return null;
            }

            if (text.Length >= 4 && !int.TryParse(text.Substring(2, 2), NumberStyles.None, CultureInfo.InvariantCulture, out minutes))
            {
                return null;
            }

            if (text.Length > 4 && !double.TryParse(text.Substring(4), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out seconds))
            {
                return null;
            }

            if (hours > 23 || minutes > 59 || seconds >= 61.0)
            {
                return null;
            }

            return new TimeSpan(hours, minutes, 0) + TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// True for NM images and frames, by kind or by the Modality (0008,0060) up the hierarchy.
        /// </summary>
        private static bool IsNuclearMedicine(IDataObject image)
        {
            if (image.IsKindOfType("NMFrame") || image.IsKindOfType("NMNormalisedFrame") || image.IsKindOfType("NMImage"))
            {
                return true;
            }

            string modality = ReadString(image, ModalityTag);
            return modality != null && modality.Equals("NM", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A text attribute found up the hierarchy, trimmed; null when absent.
        /// </summary>
        private static string ReadString(IDataObject dataObject, uint tag)
        {
            string value = DAIUtil.GetStringValue(DAIUtil.FindTagInHierarchy(dataObject, tag), tag);
            return value == null ? null : value.Trim();
        }

        /// <summary>
        /// A numeric attribute found up the hierarchy, or the default.
        /// </summary>
        private static double ReadDouble(IDataObject dataObject, uint tag, double defaultValue)
        {
            bool found = false;
            double value = DAIUtil.GetDoubleValue(DAIUtil.FindTagInHierarchy(dataObject, tag), tag, ref found);
            return found ? value : defaultValue;
        }

        #endregion

        #region Constants

        private const string SuvUnit = "SUV";
        private const double BecquerelPerNanoCurie = 37.0;
        private const uint SeriesDateTag = 0x00080021;
        private const uint AcquisitionDateTag = 0x00080022;
        private const uint SeriesTimeTag = 0x00080031;
        private const uint AcquisitionTimeTag = 0x00080032;
        private const uint ModalityTag = 0x00080060;
        private const uint PatientSexTag = 0x00100040;
        private const uint PatientSizeTag = 0x00101020;
        private const uint PatientWeightTag = 0x00101030;
        private const uint RadiopharmaceuticalStartTimeTag = 0x00181072;
        private const uint RadionuclideTotalDoseTag = 0x00181074;
        private const uint RadionuclideHalfLifeTag = 0x00181075;
        private const uint RadiopharmaceuticalStartDateTimeTag = 0x00181078;
        private const uint RescaleInterceptTag = 0x00281052;
        private const uint RescaleSlopeTag = 0x00281053;
        private const uint RadiopharmaceuticalInformationSequenceTag = 0x00540016;
        private const uint UnitsTag = 0x00541001;
        private const uint DecayCorrectionTag = 0x00541102;

        #endregion
    }
}
