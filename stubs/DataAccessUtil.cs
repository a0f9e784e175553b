// A plain stand-in for the viewer host: the host's lookups and typed reads of data object attributes,
// its stored representations and its DICOM date, time and attribute formatting. It is not the product.
using System;
using System.Collections.Generic;
using System.Globalization;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.PmsMip.Private.Base.Utilities.Dicom
{
    /// <summary>
    /// The stored representations: the one code space into which every value-type name maps.
    /// </summary>
    public static class Representation
    {
        public const int Int16 = 1;
        public const int UInt16 = 3;
        public const int Int32 = 5;
        public const int UInt32 = 7;
        public const int Float = 13;
        public const int String = 15;
        public const int StringArray = 16;
        public const int Sequence = 17;
        public const int ShortStringArray = 18;
        public const int StringDoubleArrayCouple = 19;

        /// <summary>The stored representation of a value representation (VR).</summary>
        public static int FromVR(string vr)
        {
            switch (vr)
            {
                case "SS": return Int16;
                case "US": return UInt16;
                case "SL":
                case "IS": return Int32;
                case "UL": return UInt32;
                case "FL":
                case "FD":
                case "DS": return Float;
                case "SQ": return Sequence;
                default: return String;
            }
        }

        public static int GetStoredPMSRepresentation(IDataObject dataObject, uint tag)
        {
            IDataAttribute attribute = dataObject == null ? null : dataObject.GetAttribute(tag);
            return attribute == null ? 0 : attribute.DICOMRepresentation;
        }
    }

    public static class AttributeInfoUtil
    {
        /// <summary>The VR is given as its two letters packed into an int; the character set is the default (0).</summary>
        public static void GetStoredVRInformation(IDataObject dataObject, uint tag, ref int characterSet, ref int vr)
        {
            DataAttribute attribute = dataObject == null ? null : dataObject.GetAttribute(tag) as DataAttribute;
            if (attribute != null && attribute.VR != null && attribute.VR.Length == 2)
            {
                characterSet = 0;
                vr = (attribute.VR[0] << 8) | attribute.VR[1];
            }
        }
    }

    /// <summary>DICOM DA (YYYYMMDD), TM (HHMMSS.FFFFFF) and DT values to DateTime and text.</summary>
    public static class DateTimeFormatter
    {
        private static readonly string[] DateFormats = { "yyyyMMdd", "yyyy.MM.dd" };
        private static readonly string[] TimeFormats = { "HHmmss.FFFFFF", "HHmmss", "HHmm", "HH", "HH:mm:ss.FFFFFF", "HH:mm:ss", "HH:mm" };
        private static readonly string[] DateTimeFormats = { "yyyyMMddHHmmss.FFFFFF", "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHH", "yyyyMMdd" };

        public static DateTime DicomDateToDateTime(string dicomDate)
        {
            return Parse(dicomDate, DateFormats);
        }

        public static DateTime DicomDateTimeToDateTime(string dicomDateTime)
        {
            string text = dicomDateTime == null ? null : dicomDateTime.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                // An offset from UTC (&ZZXX) is dropped: the time is shown as it was recorded.
                int offset = text.IndexOfAny(new[] { '+', '-' });
                if (offset > 0)
                {
                    text = text.Substring(0, offset);
                }
            }
            return Parse(text, DateTimeFormats);
        }

        /// <summary>The date as text: ISO (yyyy-MM-dd) when harmonized, else the current culture's short date; empty when not a date.</summary>
        public static string DicomDateToString(string dicomDate, bool harmonized)
        {
            DateTime date = DicomDateToDateTime(dicomDate);
            return date == DateTime.MinValue ? string.Empty : date.ToString(harmonized ? "yyyy-MM-dd" : "d", CultureInfo.CurrentCulture);
        }

        /// <summary>The time as text: HH:mm:ss when harmonized, else the current culture's long time; empty when not a time.</summary>
        public static string DicomTimeToString(string dicomTime, bool harmonized)
        {
            DateTime time = Parse(dicomTime, TimeFormats);
            return time == DateTime.MinValue ? string.Empty : time.ToString(harmonized ? "HH:mm:ss" : "T", CultureInfo.CurrentCulture);
        }

        /// <summary>The date and time as text, in the harmonized forms; empty when not a date-time.</summary>
        public static string DicomDateTimeToString(string dicomDateTime)
        {
            DateTime dateTime = DicomDateTimeToDateTime(dicomDateTime);
            return dateTime == DateTime.MinValue ? string.Empty : dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static DateTime Parse(string text, string[] formats)
        {
            DateTime result;
            if (text != null && DateTime.TryParseExact(text.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return DateTime.MinValue;
        }
    }
}

namespace Zentevik.PmsMip.Private.Base.Utilities.DataAccess
{
    using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;

    /// <summary>Lookups of attributes in a data object, up its hierarchy and down its sequence items, and typed reads.</summary>
    public static class DAIUtil
    {
        /// <summary>The object itself when it holds the tag, else null.</summary>
        public static IDataObject FindTag(IDataObject dataObject, uint tag)
        {
            return dataObject != null && dataObject.HasAttribute(tag) ? dataObject : null;
        }

        /// <summary>The first of the object and its parents that holds the tag, else null.</summary>
        public static IDataObject FindTagInHierarchy(IDataObject dataObject, uint tag)
        {
            for (IDataObject current = dataObject; current != null; current = (current as IHierarchicalDataObject)?.Parent)
            {
                if (current.HasAttribute(tag))
                {
                    return current;
                }
            }
            return null;
        }

        public static IDataAttributeValue GetAttributeValueInHierarchy(IDataObject dataObject, uint tag)
        {
            IDataObject holder = FindTagInHierarchy(dataObject, tag);
            return holder == null ? null : holder.GetAttributeValue(tag);
        }

        /// <summary>Adds the object itself, when it holds the tag, and every sequence item below it that holds the tag.</summary>
        public static void FindTagInNestedDataObjects(IDataObject dataObject, uint tag, List<IDataObject> found)
        {
            if (dataObject == null)
            {
                return;
            }
            if (dataObject.HasAttribute(tag))
            {
                found.Add(dataObject);
            }
            foreach (IDataAttribute attribute in dataObject.Attributes)
            {
                IDataObjectArray items = attribute.Value as IDataObjectArray;
                for (int i = 0; items != null && i < items.NrOfElements; i++)
                {
                    FindTagInNestedDataObjects(items.get_Element(i), tag, found);
                }
            }
        }

        private static T[] Read<T>(IDataObject dataObject, uint tag)
        {
            DataAttributeValue value = dataObject == null ? null : dataObject.GetAttributeValue(tag) as DataAttributeValue;
            return value == null || value.NrOfElements == 0 ? null : value.ToArray<T>();
        }

        private static T ReadFirst<T>(IDataObject dataObject, uint tag, T defaultValue, ref bool found)
        {
            T[] values = Read<T>(dataObject, tag);
            found = values != null;
            return found ? values[0] : defaultValue;
        }

        public static string GetStringValue(IDataObject dataObject, uint tag)
        {
            bool found = false;
            return GetStringValue(dataObject, tag, ref found);
        }

        public static string GetStringValue(IDataObject dataObject, uint tag, ref bool found)
        {
            return ReadFirst<string>(dataObject, tag, null, ref found);
        }

        public static string[] GetStringArrayValue(IDataObject dataObject, uint tag)
        {
            return Read<string>(dataObject, tag);
        }

        public static string[] GetStringArrayValue(IDataObject dataObject, uint tag, ref bool found)
        {
            string[] values = Read<string>(dataObject, tag);
            found = values != null;
            return values;
        }

        public static short GetInt16Value(IDataObject dataObject, uint tag, ref bool found)
        {
            return ReadFirst<short>(dataObject, tag, 0, ref found);
        }

        public static ushort GetUInt16Value(IDataObject dataObject, uint tag)
        {
            bool found = false;
            return GetUInt16Value(dataObject, tag, ref found);
        }

        public static ushort GetUInt16Value(IDataObject dataObject, uint tag, ref bool found)
        {
            return ReadFirst<ushort>(dataObject, tag, 0, ref found);
        }

        public static ushort[] GetUInt16ArrayValue(IDataObject dataObject, uint tag)
        {
            return Read<ushort>(dataObject, tag);
        }

        public static int GetInt32Value(IDataObject dataObject, uint tag)
        {
            bool found = false;
            return GetInt32Value(dataObject, tag, ref found);
        }

        public static int GetInt32Value(IDataObject dataObject, uint tag, ref bool found)
        {
            return ReadFirst<int>(dataObject, tag, 0, ref found);
        }

        public static int[] GetInt32ArrayValue(IDataObject dataObject, uint tag)
        {
            return Read<int>(dataObject, tag);
        }

        public static int[] GetInt32ArrayValue(IDataObject dataObject, uint tag, ref bool found)
        {
            int[] values = Read<int>(dataObject, tag);
            found = values != null;
            return values;
        }

        public static uint GetUInt32Value(IDataObject dataObject, uint tag)
        {
            bool found = false;
            return GetUInt32Value(dataObject, tag, ref found);
        }

        public static uint GetUInt32Value(IDataObject dataObject, uint tag, ref bool found)
        {
            return ReadFirst<uint>(dataObject, tag, 0, ref found);
        }

        public static float GetSingleValue(IDataObject dataObject, uint tag)
        {
            bool found = false;
            return GetSingleValue(dataObject, tag, ref found);
        }

        public static float GetSingleValue(IDataObject dataObject, uint tag, ref bool found)
        {
            return ReadFirst<float>(dataObject, tag, 0, ref found);
        }

        public static double GetDoubleValue(IDataObject dataObject, uint tag)
        {
            bool found = false;
            return GetDoubleValue(dataObject, tag, ref found);
        }

        public static double GetDoubleValue(IDataObject dataObject, uint tag, ref bool found)
        {
            return ReadFirst<double>(dataObject, tag, 0, ref found);
        }

        public static double[] GetDoubleArrayValue(IDataObject dataObject, uint tag)
        {
            return Read<double>(dataObject, tag);
        }

        public static double[] GetDoubleArrayValue(IDataObject dataObject, uint tag, ref bool found)
        {
            double[] values = Read<double>(dataObject, tag);
            found = values != null;
            return values;
        }

        /// <summary>The first item of a sequence attribute, or the given default.</summary>
        public static IDataObject GetDataObjectValue(IDataObject dataObject, uint tag, IDataObject defaultValue)
        {
            bool found = false;
            IDataObject item = GetDataObjectValue(dataObject, tag, ref found);
            return found ? item : defaultValue;
        }

        public static IDataObject GetDataObjectValue(IDataObject dataObject, uint tag, ref bool found)
        {
            return ReadFirst<IDataObject>(dataObject, tag, null, ref found);
        }

        public static IDataObject[] GetDataObjectArrayValue(IDataObject dataObject, uint tag)
        {
            return Read<IDataObject>(dataObject, tag);
        }

        public static IDataObject[] GetDataObjectArrayValue(IDataObject dataObject, uint tag, ref bool found)
        {
            IDataObject[] values = Read<IDataObject>(dataObject, tag);
            found = values != null;
            return values;
        }

        /// <summary>The elements of a value as text, separated by a backslash.</summary>
        public static string GetStringRepresentationOfValue(IDataAttributeValue value)
        {
            // A sequence shows the values of its items' attributes, not the items' kinds.
            if (value is IDataObjectArray)
            {
                return AttributeFormatter.GetTextForAttributeValue(0, value, -1, -1, AttributeFormat.Default);
            }
            return value == null ? null : value.ToString();
        }

        public static string GetStringRepresentationOfValue(IDataObject dataObject, uint tag)
        {
            return GetStringRepresentationOfValue(dataObject == null ? null : dataObject.GetAttributeValue(tag));
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Utilities.Data
{
    public static class DataUtil
    {
        public static IHierarchicalDataObject SafeGetParent(IDataObject dataObject)
        {
            IHierarchicalDataObject hierarchical = dataObject as IHierarchicalDataObject;
            return hierarchical == null ? null : hierarchical.Parent;
        }
    }
}

namespace Zentevik.PmsMip.Public.Base.Foundation.ToolKit.DataAccess
{
    using Zentevik.PmsMip.Private.Interfaces.DataAccess.Database;

    public static class DataCollectUtil
    {
        /// <summary>The first object of the level found walking up from each root.</summary>
        public static IDataObject CollectFirst(IDataObject[] roots, ObjectTypeLevel level)
        {
            foreach (IDataObject root in roots)
            {
                for (IDataObject current = root; current != null; current = (current as IHierarchicalDataObject)?.Parent)
                {
                    if (current.IsKindOfType(level.ToString()))
                    {
                        return current;
                    }
                }
            }
            return null;
        }
    }
}

namespace Zentevik.PmsMip.Private.Interfaces.DataAccess.Database
{
    public enum ObjectTypeLevel
    {
        Patient,
        Study,
        Series,
        Image
    }
}
