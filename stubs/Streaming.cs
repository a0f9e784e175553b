// A plain stand-in for the viewer host: its data dictionary, the reading of a data object from XML, the deep
// copy of data objects, the parsing of attribute values from text and the formatting of attribute values as
// display text. The XML form is defined here, not taken from the product. It is not the product.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Base.Utilities.Dicom;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.PmsMip.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>Knowledge about attributes: here only their value representation (VR).</summary>
    public interface IDataDictionary
    {
        string Name { get; }

        /// <summary>The VR of the tag (two letters), or null when the dictionary does not know the tag.</summary>
        string GetVR(uint tag);
    }

    /// <summary>A dictionary filled by the host with Add.</summary>
    public class DataDictionary : IDataDictionary
    {
        private readonly Dictionary<uint, string> vrs = new Dictionary<uint, string>();

        public DataDictionary(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Add(uint tag, string vr)
        {
            vrs[tag] = vr;
        }

        public string GetVR(uint tag)
        {
            string vr;
            return vrs.TryGetValue(tag, out vr) ? vr : null;
        }
    }
}

namespace Zentevik.PmsMip.Public.Viewing.Foundation.Utilities
{
    public static class ViewingDictionaryUtil
    {
        private static readonly DataDictionary viewingDictionary = new DataDictionary("Viewing");

        /// <summary>The dictionary of the viewing data objects (empty until the host adds entries).</summary>
        public static IDataDictionary ViewingDictionary
        {
            get { return viewingDictionary; }
        }
    }
}

namespace Zentevik.PmsMip.Private.Base.DataAccess.DataObject
{
    /// <summary>
    /// Turns the text of an attribute value into the typed array a data object stores. The text holds the values
    /// separated by backslashes (none for LT, ST, UT and UR, whose single value may contain one). The element type
    /// follows the stored representation of the VR (<see cref="Representation.FromVR"/>): SS short, US ushort,
    /// SL and IS int, UL uint, FL, FD and DS double (invariant culture), any other VR string. Empty text gives no
    /// value. Strings lose trailing blanks (DICOM padding); numbers are trimmed. SQ has no text form.
    /// </summary>
    public static class AttributeValueParser
    {
        public static Array ParseValues(string vr, string text)
        {
            if (vr == "SQ")
            {
                throw new ArgumentException("A sequence (SQ) has items, not a text value.", "vr");
            }
            string[] parts = string.IsNullOrEmpty(text) ? new string[0]
                : (vr == "LT" || vr == "ST" || vr == "UT" || vr == "UR") ? new[] { text } : text.Split('\\');
            switch (Representation.FromVR(vr))
            {
                case Representation.Int16:
                    return Convert(parts, vr, s => short.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture));
                case Representation.UInt16:
                    return Convert(parts, vr, s => ushort.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture));
                case Representation.Int32:
                    return Convert(parts, vr, s => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture));
                case Representation.UInt32:
                    return Convert(parts, vr, s => uint.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture));
                case Representation.Float:
                    return Convert(parts, vr, s => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
                default:
                    return parts.Select(s => s.TrimEnd(' ', '\0')).ToArray();
            }
        }

        private static T[] Convert<T>(string[] parts, string vr, Func<string, T> parse)
        {
            T[] values = new T[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                try
                {
                    values[i] = parse(parts[i].Trim());
                }
                catch (Exception e)
                {
                    if (e is FormatException || e is OverflowException)
                    {
                        throw new FormatException("'" + parts[i] + "' is no " + vr + " value.", e);
                    }
                    throw;
                }
            }
            return values;
        }
    }
}

namespace Zentevik.PmsMip.Private.Base.Utilities.DataAccess
{
    /// <summary>
    /// Reads a data object from this host's XML form:
    /// <code>
    /// &lt;DataObject Type="ColorScaleControlModel"&gt;
    ///   &lt;Attribute Tag="(0028,1050)" VR="DS"&gt;40\80&lt;/Attribute&gt;
    ///   &lt;Attribute Tag="(0054,0300)" VR="SQ"&gt;
    ///     &lt;Item Type="Code"&gt;
    ///       &lt;Attribute Tag="(0008,0104)" VR="LO"&gt;Tc-99m&lt;/Attribute&gt;
    ///     &lt;/Item&gt;
    ///   &lt;/Attribute&gt;
    ///   &lt;DataObject Type="..."&gt;...&lt;/DataObject&gt;
    /// &lt;/DataObject&gt;
    /// </code>
    /// The root element is DataObject; Type is its kind (default "DataObject"). Each Attribute has a Tag written
    /// "(gggg,eeee)" (or as 8 hex digits, with or without 0x) and a VR; without VR the dictionary's VR is used and a
    /// tag it does not know is an error. The element text is the value, several values separated by a backslash,
    /// parsed by <see cref="AttributeValueParser.ParseValues"/>; an empty element has no value. An SQ attribute
    /// holds Item elements, each a data object of its own (Type default "Item") with Attribute children (and
    /// nested sequences). A DataObject element inside a DataObject is a child in the hierarchy. Other elements,
    /// comments and an optional Name attribute (for the reader's eye) are ignored.
    /// </summary>
    public static class StreamerUtil
    {
        /// <summary>The data object of the stream, or null when there is no stream. Malformed content throws.</summary>
        public static IDataObject ReadDataObjectFromXMLStream(Stream stream, IDataDictionary dictionary)
        {
            if (stream == null)
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            XmlElement root = document.DocumentElement;
            if (root == null || root.Name != "DataObject")
            {
                throw new FormatException("The root element must be DataObject.");
            }
            return ReadObject(root, "DataObject", dictionary);
        }

        /// <summary>The tag of "(gggg,eeee)", "ggggeeee" or "0xggggeeee".</summary>
        public static uint ParseTag(string text)
        {
            string digits = (text ?? string.Empty).Trim();
            if (digits.StartsWith("(", StringComparison.Ordinal) && digits.EndsWith(")", StringComparison.Ordinal))
            {
                digits = digits.Substring(1, digits.Length - 2).Replace(",", string.Empty).Replace(" ", string.Empty);
            }
            else if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                digits = digits.Substring(2);
            }
            uint tag;
            if (digits.Length != 8 || !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out tag))
            {
                throw new FormatException("'" + text + "' is no tag; write (gggg,eeee).");
            }
            return tag;
        }

        private static HierarchicalDataObject ReadObject(XmlElement element, string defaultType, IDataDictionary dictionary)
        {
            string type = element.GetAttribute("Type");
            HierarchicalDataObject dataObject = new HierarchicalDataObject(type.Length == 0 ? defaultType : type);
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "Attribute")
                {
                    ReadAttribute(dataObject, child, dictionary);
                }
                else if (child.Name == "DataObject")
                {
                    dataObject.AddChild(ReadObject(child, "DataObject", dictionary));
                }
            }
            return dataObject;
        }

        private static void ReadAttribute(HierarchicalDataObject dataObject, XmlElement element, IDataDictionary dictionary)
        {
            uint tag = ParseTag(element.GetAttribute("Tag"));
            string vr = element.GetAttribute("VR").Trim().ToUpperInvariant();
            if (vr.Length == 0)
            {
                vr = dictionary == null ? null : dictionary.GetVR(tag);
                if (vr == null)
                {
                    throw new FormatException("The attribute " + element.GetAttribute("Tag") + " has no VR.");
                }
            }
            if (vr == "SQ")
            {
                HierarchicalDataObject[] items = element.ChildNodes.OfType<XmlElement>()
                    .Where(e => e.Name == "Item")
                    .Select(e => ReadObject(e, "Item", dictionary))
                    .ToArray();
                dataObject.SetAttribute(tag, vr, items);
            }
            else
            {
                dataObject.SetAttribute(tag, vr, AttributeValueParser.ParseValues(vr, element.InnerText));
            }
        }
    }

    /// <summary>Copies of data objects.</summary>
    public static class DataItemsFactoryUtil
    {
        /// <summary>
        /// A deep copy of the object: its attributes, its sequence items and its children in the hierarchy, all new
        /// objects, so changing the copy leaves the source alone. The copy becomes a child of the parent when that
        /// is a HierarchicalDataObject. Null for a null source. Attributes must be the host's DataAttribute.
        /// </summary>
        public static IDataObject CopyDataObject(IDataObject source, IDataDictionary dictionary, object parent)
        {
            if (source == null)
            {
                return null;
            }
            HierarchicalDataObject copy = Copy(source);
            HierarchicalDataObject parentObject = parent as HierarchicalDataObject;
            if (parentObject != null)
            {
                parentObject.AddChild(copy);
            }
            return copy;
        }

        private static HierarchicalDataObject Copy(IDataObject source)
        {
            HierarchicalDataObject copy = new HierarchicalDataObject(source.Type);
            foreach (object item in source.Attributes)
            {
                DataAttribute attribute = item as DataAttribute;
                if (attribute == null)
                {
                    throw new NotSupportedException("Only DataAttribute attributes can be copied.");
                }
                IDataObjectArray sequence = attribute.Value as IDataObjectArray;
                DataAttributeValue value = attribute.Value as DataAttributeValue;
                if (sequence != null)
                {
                    HierarchicalDataObject[] items = new HierarchicalDataObject[sequence.NrOfElements];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = Copy(sequence.get_Element(i));
                    }
                    copy.SetAttribute(attribute.Tag, attribute.VR, items);
                }
                else
                {
                    copy.SetAttribute(attribute.Tag, attribute.VR, value == null ? new string[0] : (Array)value.Values.Clone());
                }
            }
            IHierarchicalDataObject hierarchical = source as IHierarchicalDataObject;
            if (hierarchical != null && hierarchical.Children != null)
            {
                foreach (object child in hierarchical.Children)
                {
                    IDataObject childObject = child as IDataObject;
                    if (childObject != null)
                    {
                        copy.AddChild(Copy(childObject));
                    }
                }
            }
            return copy;
        }
    }
}

namespace Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters
{
    using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;

    /// <summary>How an attribute is shown. The stand-in shows all three alike.</summary>
    public enum AttributeFormat
    {
        Default,
        Text,
        DOWN
    }

    /// <summary>
    /// The display text of attribute values: DA, TM and DT through DateTimeFormatter (harmonized forms; a value
    /// that is no valid date or time is shown as stored), PN as "Family, Given Middle" (first non-empty
    /// component group), numbers in the invariant culture, other strings trimmed; several values joined with a
    /// backslash; a sequence as the values of its items' attributes, joined the same way.
    /// </summary>
    public static class AttributeFormatter
    {
        /// <summary>The text of the attribute of the object itself; empty when the object does not hold it.</summary>
        public static string GetTextForAttribute(IDataObject dataObject, uint tag, AttributeFormat format)
        {
            IDataAttribute attribute = dataObject == null ? null : dataObject.GetAttribute(tag);
            if (attribute == null)
            {
                return string.Empty;
            }
            DataAttribute known = attribute as DataAttribute;
            return Format(attribute.Value, known == null ? null : known.VR);
        }

        /// <summary>The text of a value; vr is the VR packed by AttributeInfoUtil.GetStoredVRInformation (−1 or 0 when unknown).</summary>
        public static string GetTextForAttributeValue(uint tag, IDataAttributeValue value, int characterSet, int vr, AttributeFormat format)
        {
            return Format(value, UnpackVR(vr));
        }

        /// <summary>The two letters of a VR packed as (first &lt;&lt; 8) | second; null when it is no VR.</summary>
        public static string UnpackVR(int vr)
        {
            char first = (char)((vr >> 8) & 0xFF);
            char second = (char)(vr & 0xFF);
            return vr > 0 && vr <= 0xFFFF && char.IsLetter(first) && char.IsLetter(second) ? new string(new[] { first, second }) : null;
        }

        private static string Format(IDataAttributeValue value, string vr)
        {
            if (value == null)
            {
                return string.Empty;
            }
            IDataObjectArray sequence = value as IDataObjectArray;
            if (sequence != null)
            {
                List<string> texts = new List<string>();
                for (int i = 0; i < sequence.NrOfElements; i++)
                {
                    IDataObject item = sequence.get_Element(i);
                    if (item == null)
                    {
                        continue;
                    }
                    foreach (object attribute in item.Attributes)
                    {
                        IDataAttribute itemAttribute = attribute as IDataAttribute;
                        DataAttribute known = attribute as DataAttribute;
                        string text = itemAttribute == null ? string.Empty : Format(itemAttribute.Value, known == null ? null : known.VR);
                        if (text.Length > 0)
                        {
                            texts.Add(text);
                        }
                    }
                }
                return string.Join("\\", texts);
            }
            DataAttributeValue values = value as DataAttributeValue;
            if (values == null)
            {
                return DAIUtil.GetStringRepresentationOfValue(value) ?? string.Empty;
            }
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < values.NrOfElements; i++)
            {
                if (i > 0)
                {
                    result.Append('\\');
                }
                result.Append(FormatElement(values.Values.GetValue(i), vr));
            }
            return result.ToString();
        }

        private static string FormatElement(object element, string vr)
        {
            if (element == null)
            {
                return string.Empty;
            }
            IFormattable number = element as IFormattable;
            if (!(element is string))
            {
                return number != null ? number.ToString(null, CultureInfo.InvariantCulture) : element.ToString();
            }
            string text = ((string)element).Trim();
            string formatted = null;
            switch (vr)
            {
                case "DA":
                    formatted = DateTimeFormatter.DicomDateToString(text, true);
                    break;
                case "TM":
                    formatted = DateTimeFormatter.DicomTimeToString(text, true);
                    break;
                case "DT":
                    formatted = DateTimeFormatter.DicomDateTimeToString(text);
                    break;
                case "PN":
                    formatted = FormatPersonName(text);
                    break;
            }
            return string.IsNullOrEmpty(formatted) ? text : formatted;
        }

        /// <summary>"Family^Given^Middle^Prefix^Suffix" as "Family, Prefix Given Middle, Suffix" (empty parts left out).</summary>
        private static string FormatPersonName(string text)
        {
            string group = text.Split('=').Select(g => g.Trim()).FirstOrDefault(g => g.Trim('^', ' ').Length > 0);
            if (group == null)
            {
                return string.Empty;
            }
            string[] parts = group.Split('^').Select(p => p.Trim()).ToArray();
            Func<int, string> part = i => i < parts.Length ? parts[i] : string.Empty;
            string given = string.Join(" ", new[] { part(3), part(1), part(2) }.Where(p => p.Length > 0));
            List<string> pieces = new List<string>();
            if (part(0).Length > 0)
            {
                pieces.Add(part(0));
            }
            if (given.Length > 0)
            {
                pieces.Add(given);
            }
            if (part(4).Length > 0)
            {
                pieces.Add(part(4));
            }
            return string.Join(", ", pieces);
        }
    }
}
