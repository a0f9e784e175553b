// A plain stand-in for the viewer host: its data loading. It reads an attribute listing that the user
// writes (the format is in README.md) into the stand-in's data objects. It is not the product.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zentevik.PmsMip.Private.Base.DataAccess.DataObject
{
    /// <summary>
    /// Reads an attribute listing. A line naming a kind (Patient, Study, Series, NMImage, NMFrame, ...)
    /// starts a new object: a child of the object before, or a sibling of the nearest object of the
    /// same kind in that chain. A line "(gggg,eeee) VR value" sets an attribute, several values split
    /// by a backslash. Under an SQ attribute, each "Item [type]" line indented deeper starts an item,
    /// and the lines indented deeper still are that item's attributes. "#" starts a comment line.
    /// </summary>
    public static class ListingLoader
    {
        /// <summary>Loads a listing file and returns its last object (the image).</summary>
        public static HierarchicalDataObject Load(string path)
        {
            return Parse(File.ReadAllLines(path));
        }

        /// <summary>Parses the lines of a listing and returns its last object.</summary>
        public static HierarchicalDataObject Parse(IEnumerable<string> lines)
        {
            HierarchicalDataObject current = null;
            var scopes = new Stack<Scope>();
            var sequences = new List<Sequence>();
            int number = 0;
            foreach (string line in lines)
            {
                number++;
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                int indent = line.Length - line.TrimStart().Length;
                while (scopes.Count > 1 && indent <= scopes.Peek().Indent)
                {
                    scopes.Pop();
                }

                if (text.StartsWith("(", StringComparison.Ordinal))
                {
                    if (current == null)
                    {
                        throw Error(number, "an attribute before any object");
                    }
                    SetAttribute(scopes.Peek(), text, indent, sequences, number);
                }
                else if (text == "Item" || text.StartsWith("Item ", StringComparison.Ordinal))
                {
                    Scope scope = scopes.Count > 0 ? scopes.Peek() : null;
                    if (scope == null || scope.Sequence == null || indent <= scope.Sequence.Indent)
                    {
                        throw Error(number, "an item outside a sequence");
                    }
                    var item = new HierarchicalDataObject(text.Length > 4 ? text.Substring(5).Trim() : "Item");
                    scope.Sequence.Items.Add(item);
                    scopes.Push(new Scope { Indent = indent, Target = item });
                }
                else
                {
                    var next = new HierarchicalDataObject(text);
                    HierarchicalDataObject sameKind = current;
                    while (sameKind != null && sameKind.Type != text)
                    {
                        sameKind = sameKind.Parent as HierarchicalDataObject;
                    }
                    HierarchicalDataObject parent = sameKind != null ? sameKind.Parent as HierarchicalDataObject : current;
                    if (parent != null)
                    {
                        parent.AddChild(next);
                    }
                    current = next;
                    scopes.Clear();
                    scopes.Push(new Scope { Indent = -1, Target = current });
                }
            }

            foreach (Sequence sequence in sequences)
            {
                sequence.Holder.SetAttribute(sequence.Tag, "SQ", sequence.Items.ToArray());
            }
            return current;
        }

        private static void SetAttribute(Scope scope, string text, int indent, List<Sequence> sequences, int number)
        {
            int close = text.IndexOf(')');
            string[] parts = close > 0 ? text.Substring(1, close - 1).Split(',') : new string[0];
            uint group, element;
            if (parts.Length != 2
                || !uint.TryParse(parts[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out group)
                || !uint.TryParse(parts[1].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out element))
            {
                throw Error(number, "a tag that is not (gggg,eeee)");
            }
            uint tag = (group << 16) | element;

            string rest = text.Substring(close + 1).TrimStart();
            string vr = rest.Length >= 2 ? rest.Substring(0, 2) : string.Empty;
            if (vr.Length != 2 || !char.IsUpper(vr[0]) || !char.IsUpper(vr[1]) || (rest.Length > 2 && rest[2] != ' '))
            {
                throw Error(number, "a missing value representation");
            }
            string value = rest.Length > 3 ? rest.Substring(3) : string.Empty;

            if (vr == "SQ")
            {
                var sequence = new Sequence { Holder = scope.Target, Tag = tag, Indent = indent };
                scope.Target.SetAttribute(tag, vr, new HierarchicalDataObject[0]);
                scope.Sequence = sequence;
                sequences.Add(sequence);
            }
            else
            {
                scope.Target.SetAttribute(tag, vr, AttributeValueParser.ParseValues(vr, value));
            }
        }

        private static FormatException Error(int line, string what)
        {
            return new FormatException(string.Format(CultureInfo.InvariantCulture, "Listing line {0}: {1}.", line, what));
        }

        private class Scope
        {
            public int Indent;
            public HierarchicalDataObject Target;
            public Sequence Sequence;
        }

        private class Sequence
        {
            public HierarchicalDataObject Holder;
            public uint Tag;
            public int Indent;
            public List<HierarchicalDataObject> Items = new List<HierarchicalDataObject>();
        }
    }
}
