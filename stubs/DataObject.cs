// A plain stand-in for the viewer host: the host's data objects (DICOM attributes in a patient/study/series/
// image/frame hierarchy, sequences of items), held in memory. It is not the product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>The value of an attribute: one or more elements.</summary>
    public interface IDataAttributeValue
    {
        int NrOfElements { get; }
    }

    /// <summary>The items of a sequence attribute.</summary>
    public interface IDataObjectArray : IDataAttributeValue
    {
        IDataObject get_Element(int index);
    }

    /// <summary>An attribute: its value and its stored representation.</summary>
    public interface IDataAttribute
    {
        IDataAttributeValue Value { get; }
        int DICOMRepresentation { get; }
    }

    /// <summary>A data object: a set of attributes of a kind.</summary>
    public interface IDataObject
    {
        IList Attributes { get; }
        string Type { get; }
        bool HasAttribute(uint tag);
        IDataAttribute GetAttribute(uint tag);
        IDataAttributeValue GetAttributeValue(uint tag);
        bool IsKindOfType(string typeName);
    }

    /// <summary>A data object in the patient/study/series/image/frame hierarchy.</summary>
    public interface IHierarchicalDataObject : IDataObject
    {
        IHierarchicalDataObject Parent { get; }
        IList Children { get; }
        int NumberOfChildren { get; }
    }

    /// <summary>Typed reads of an attribute of the object itself; null when it is absent or does not convert.</summary>
    public interface IDataObjectReadAccess
    {
        string[] GetString(uint tag);
        short[] GetInt16(uint tag);
        double[] GetDouble(uint tag);
        IDataObject[] GetDataObject(uint tag);
    }
}

namespace Zentevik.PmsMip.Private.Base.DataAccess.DataObject
{
    using Zentevik.PmsMip.Private.Base.Utilities.Dicom;

    /// <summary>An attribute value: an array of elements (strings, numbers or data objects).</summary>
    public class DataAttributeValue : IDataAttributeValue
    {
        public DataAttributeValue(Array values)
        {
            Values = values ?? new object[0];
        }

        public Array Values { get; private set; }

        public int NrOfElements
        {
            get { return Values.Length; }
        }

        /// <summary>The elements converted to T (invariant culture); null when one does not convert.</summary>
        public T[] ToArray<T>()
        {
            T[] result = new T[Values.Length];
            try
            {
                for (int i = 0; i < Values.Length; i++)
                {
                    object value = Values.GetValue(i);
                    if (typeof(T) == typeof(string))
                    {
                        result[i] = (T)(object)(value is IFormattable
                            ? ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(value));
                    }
                    else if (value is T)
                    {
                        result[i] = (T)value;
                    }
                    else
                    {
                        result[i] = (T)Convert.ChangeType(value is string ? ((string)value).Trim() : value,
                            typeof(T), CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return result;
        }

        public override string ToString()
        {
            string[] texts = ToArray<string>();
            return texts == null ? string.Empty : string.Join("\\", texts);
        }
    }

    /// <summary>The items of a sequence attribute.</summary>
    public class DataObjectArray : DataAttributeValue, IDataObjectArray
    {
        public DataObjectArray(IDataObject[] items) : base(items)
        {
        }

        public IDataObject this[int index]
        {
            get { return (IDataObject)Values.GetValue(index); }
        }

        public IDataObject get_Element(int index)
        {
            return this[index];
        }
    }

    /// <summary>An attribute: tag, value representation (VR), stored representation and value.</summary>
    public class DataAttribute : IDataAttribute
    {
        public DataAttribute(uint tag, string vr, int representation, IDataAttributeValue value)
        {
            Tag = tag;
            VR = vr;
            DICOMRepresentation = representation;
            Value = value;
        }

        public uint Tag { get; private set; }
        public string VR { get; private set; }
        public int DICOMRepresentation { get; private set; }
        public IDataAttributeValue Value { get; private set; }
    }

    /// <summary>
    /// An in-memory data object. Its type is a kind such as NMFrame; a kind ending in Image or Frame is
    /// also of the kind Image or Frame. Sequence items are data objects whose parent is the holder.
    /// </summary>
    public class HierarchicalDataObject : IHierarchicalDataObject, IDataObjectReadAccess
    {
        private readonly List<DataAttribute> attributes = new List<DataAttribute>();
        private readonly ArrayList children = new ArrayList();

        public HierarchicalDataObject(string type)
        {
            Type = type;
        }

        public string Type { get; private set; }

        public IHierarchicalDataObject Parent { get; private set; }

        public IList Attributes
        {
            get { return attributes; }
        }

        public IList Children
        {
            get { return children; }
        }

        public int NumberOfChildren
        {
            get { return children.Count; }
        }

        /// <summary>Adds a child object to the hierarchy.</summary>
        public void AddChild(HierarchicalDataObject child)
        {
            child.Parent = this;
            children.Add(child);
        }

        /// <summary>Sets an attribute, replacing one with the same tag; items of a sequence get this object as parent.</summary>
        public void SetAttribute(uint tag, string vr, Array values)
        {
            int representation = Representation.FromVR(vr);
            IDataAttributeValue value;
            if (representation == Representation.Sequence)
            {
                IDataObject[] items = new IDataObject[values.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    HierarchicalDataObject item = (HierarchicalDataObject)values.GetValue(i);
                    item.Parent = this;
                    items[i] = item;
                }
                value = new DataObjectArray(items);
            }
            else
            {
                value = new DataAttributeValue(values);
            }
            var attribute = new DataAttribute(tag, vr, representation, value);
            int index = attributes.FindIndex(a => a.Tag == tag);
            if (index < 0)
            {
                attributes.Add(attribute);
            }
            else
            {
                attributes[index] = attribute;
            }
        }

        public bool HasAttribute(uint tag)
        {
            return GetAttribute(tag) != null;
        }

        public IDataAttribute GetAttribute(uint tag)
        {
            return attributes.Find(a => a.Tag == tag);
        }

        public IDataAttributeValue GetAttributeValue(uint tag)
        {
            IDataAttribute attribute = GetAttribute(tag);
            return attribute == null ? null : attribute.Value;
        }

        public bool IsKindOfType(string typeName)
        {
            return Type == typeName
                || (typeName == "Image" && Type.EndsWith("Image", StringComparison.Ordinal))
                || (typeName == "Frame" && Type.EndsWith("Frame", StringComparison.Ordinal));
        }

        /// <summary>The attribute's elements converted to T, or null when absent, empty or not convertible.</summary>
        public T[] Get<T>(uint tag)
        {
            DataAttributeValue value = GetAttributeValue(tag) as DataAttributeValue;
            if (value == null || value.NrOfElements == 0)
            {
                return null;
            }
            return value.ToArray<T>();
        }

        /// <summary>The values as text; a sequence gives one text, that of its items' attribute values.</summary>
        public string[] GetString(uint tag)
        {
            IDataObjectArray sequence = GetAttributeValue(tag) as IDataObjectArray;
            if (sequence != null && sequence.NrOfElements > 0)
            {
                return new[] { Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetStringRepresentationOfValue(sequence) };
            }
            return Get<string>(tag);
        }

        public short[] GetInt16(uint tag)
        {
            return Get<short>(tag);
        }

        public double[] GetDouble(uint tag)
        {
            return Get<double>(tag);
        }

        public IDataObject[] GetDataObject(uint tag)
        {
            return Get<IDataObject>(tag);
        }

        public override string ToString()
        {
            return Type;
        }
    }
}
