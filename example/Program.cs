// The start: a short program that plays the viewer host's part and no more. It loads the attribute
// listings, creates the calculators named on the command line, calls Calculate and prints the text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.RennoZo.Viewing.Annotators;

namespace Annotate
{
    /// <summary>
    /// Usage: Annotate [--volume] [--anonymized] LISTING[+PRESENTATIONSTATE] ... -- CALCULATOR[:PARAMETER,...] ...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Contains("--colorscale"))
            {
                return ShowColorScale();
            }
            int separator = Array.IndexOf(args, "--");
            if (separator < 0 || separator == args.Length - 1)
            {
                Console.Error.WriteLine("Usage: Annotate [--volume] [--anonymized] LISTING[+PRESENTATIONSTATE] ... -- CALCULATOR[:PARAMETER,...] ...");
                return 2;
            }

            string[] options = args.Take(separator).ToArray();
            bool asVolume = options.Contains("--volume");
            bool anonymized = options.Contains("--anonymized");
            string[] listings = options.Where(o => !o.StartsWith("--", StringComparison.Ordinal)).ToArray();

            var images = new IDataObject[listings.Length];
            var presentationStates = new IDataObject[listings.Length];
            var volumes = new IVolume[listings.Length];
            for (int i = 0; i < listings.Length; i++)
            {
                string[] files = listings[i].Split('+');
                images[i] = ListingLoader.Load(files[0]);
                presentationStates[i] = files.Length > 1 ? ListingLoader.Load(files[1]) : null;
                if (asVolume)
                {
                    volumes[i] = new Volume(new[] { images[i] });
                    images[i] = null;
                }
            }

            foreach (string call in args.Skip(separator + 1))
            {
                string[] parts = call.Split(new[] { ':' }, 2);
                object[] parameters = parts.Length > 1 ? parts[1].Split(',') : null;
                object calculator = Create(parts[0]);
                if (calculator == null)
                {
                    Console.Error.WriteLine("No calculator named " + parts[0]);
                    return 1;
                }
                SetAnonymized(calculator, anonymized);
                Console.WriteLine("{0}: {1}", parts[0], Show(Calculate(calculator, images, presentationStates, volumes, parameters)));
            }
            return 0;
        }

        /// <summary>Asks the colour-scale annotator for its default control model and prints its attributes.</summary>
        public static int ShowColorScale()
        {
            IDataObject model = new NexStarColorScaleAnnotator().DefaultControlModel;
            Console.WriteLine(model.Type);
            foreach (DataAttribute attribute in model.Attributes)
            {
                Console.WriteLine("({0:X4},{1:X4}) {2} {3}", attribute.Tag >> 16, attribute.Tag & 0xFFFF, attribute.VR,
                    AttributeFormatter.GetTextForAttribute(model, attribute.Tag, AttributeFormat.Text));
            }
            return 0;
        }

        /// <summary>Creates the calculator of that class name or EntryTagName.</summary>
        public static object Create(string name)
        {
            foreach (Type type in typeof(AnnotatorCalculatorBase).Assembly.GetTypes())
            {
                if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null
                    || !(typeof(CalculatorBase).IsAssignableFrom(type) || typeof(IAnnotationCalculator).IsAssignableFrom(type)))
                {
                    continue;
                }
                FieldInfo entry = type.GetField("EntryTagName", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (type.Name == name || (entry != null && (string)entry.GetValue(null) == name))
                {
                    return Activator.CreateInstance(type);
                }
            }
            return null;
        }

        /// <summary>Sets Anonymized on the calculator, and on any property that hides it.</summary>
        public static void SetAnonymized(object calculator, bool anonymized)
        {
            for (Type type = calculator.GetType(); type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty("Anonymized", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(calculator, anonymized);
                }
            }
        }

        /// <summary>One viewport calls the single form, several the array form.</summary>
        public static object Calculate(object calculator, IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            var old = calculator as IAnnotationCalculator;
            if (old != null)
            {
                // The host hands an older calculator its annotator before it calculates.
                old.Annotator = new Annotator();
                return images.Length == 1
                    ? old.Calculate(images[0], presentationStates[0], parameters)
                    : old.Calculate(images, presentationStates, parameters);
            }
            var current = (CalculatorBase)calculator;
            return images.Length == 1
                ? current.Calculate(images[0], presentationStates[0], volumes[0], parameters)
                : current.Calculate(images, presentationStates, volumes, parameters);
        }

        /// <summary>The text of a result, "(null)" for null; the texts of an array split by " | ".</summary>
        public static string Show(object result)
        {
            var many = result as object[];
            if (many != null)
            {
                return string.Join(" | ", many.Select(Show));
            }
            return result == null ? "(null)" : "\"" + result + "\"";
        }
    }
}
