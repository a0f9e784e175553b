// An example program that plays the viewer host's part and no more. It loads the attribute
// listings, creates the calculators named on the command line, calls Calculate and prints the text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.RennoZo.Viewing.Annotators;
using Forms = System.Windows.Forms;

namespace Annotate
{
    /// <summary>
    /// Usage: Annotate [--volume] [--anonymized] [--edit=VALUE,...] LISTING[+PRESENTATIONSTATE] ... -- CALCULATOR[:PARAMETER,...] ...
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
                Console.Error.WriteLine("Usage: Annotate [--volume] [--anonymized] [--edit=VALUE,...] LISTING[+PRESENTATIONSTATE] ... -- CALCULATOR[:PARAMETER,...] ...");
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
            ImageInfo2DAnnotator annotator = presentationStates.Any(p => p != null) ? ShowInViewer(presentationStates, volumes) : null;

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
                if (annotator != null && calculator is CalculatorBase)
                {
                    ((CalculatorBase)calculator).Annotator = annotator;
                }
                Console.WriteLine("{0}: {1}", parts[0], Show(Calculate(calculator, images, presentationStates, volumes, parameters)));
            }
            string edit = options.FirstOrDefault(o => o.StartsWith("--edit=", StringComparison.Ordinal));
            return edit == null ? 0 : Edit(args[separator + 1], edit.Substring(7).Split(','), images, presentationStates, volumes, annotator);
        }

        /// <summary>
        /// The viewer that shows the viewports: a HostViewer whose ViewerModel holds the presentation state of viewport i
        /// under the pin of <see cref="Pin"/>, with the volumes attached and the render-mode actions (plain, .underlay,
        /// .overlay) enabled; the annotator drawing in it is returned.
        /// </summary>
        public static ImageInfo2DAnnotator ShowInViewer(IDataObject[] presentationStates, IVolume[] volumes)
        {
            var viewer = new HostViewer();
            var viewerModel = new ViewerModel(viewer);
            for (int i = 0; i < presentationStates.Length; i++)
            {
                viewerModel.DataViewsModel.SetPresentationState(Pin(i), presentationStates[i]);
            }
            viewer.SetAttachment("Volumes", volumes.Where(v => v != null).ToArray());
            foreach (string action in new[] { "action.view.projection.maximumintensity", "action.view.shadedopacityblend", "action.view.opacityblend", "action.view.isosurface" })
            {
                foreach (string suffix in new[] { "", ".underlay", ".overlay" })
                {
                    viewer.GuiModels.Add(new Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action(action + suffix));
                }
            }
            return new ImageInfo2DAnnotator(viewer);
        }

        /// <summary>The pin of viewport i's data view: UNDERLYING, SUPERIMPOSED, then DATAVIEW2, DATAVIEW3, ...</summary>
        public static string Pin(int viewport)
        {
            return viewport == 0 ? "UNDERLYING" : viewport == 1 ? "SUPERIMPOSED" : "DATAVIEW" + viewport;
        }

        /// <summary>
        /// --edit=VALUE,...: the host's part of the interactive protocol for the first calculator named, on viewport 0.
        /// It builds the interactive annotation model, calls CalculateEditorAnnotationValues and CreateEditor, shows
        /// the editor Form (a display is needed: xvfb-run), forwards its ValueChanged to NotifyAnnotationValueChanged,
        /// sets the editor's boxes (or its combo box) in order to the values, and prints each value the editor
        /// reports, each presentation-state attribute the model wrote, and the calculator's text afterwards.
        /// </summary>
        public static int Edit(string call, string[] values, IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, ImageInfo2DAnnotator annotator)
        {
            string[] parts = call.Split(new[] { ':' }, 2);
            var calculator = Create(parts[0]) as InteractiveCalculatorBase;
            var presentationState = presentationStates[0] as HierarchicalDataObject;
            if (calculator == null || presentationState == null)
            {
                Console.Error.WriteLine("--edit needs an interactive calculator and a presentation state for the first viewport");
                return 1;
            }
            calculator.Annotator = annotator;
            var model = new InteractiveAnnotationModel
            {
                Annotator = annotator, Images = images, PresentationStates = presentationStates, Volumes = volumes,
                Viewer = (HostViewer)annotator.Container, InteractiveIndex = 0, DataViewPin = Pin(0),
                Parameters = parts.Length > 1 ? parts[1].Split(',') : null
            };
            object[] initialValues = calculator.CalculateEditorAnnotationValues(model);
            Console.WriteLine("Editor values: {0}", initialValues == null ? "(null)" : Show(initialValues));
            var view = calculator.CreateEditor(model, initialValues, new System.Drawing.Font("Arial", 9f));
            var form = view as Forms.Form;
            if (form == null)
            {
                Console.WriteLine("No editor");
                return 1;
            }
            view.ValueChanged += (sender, value) =>
            {
                Console.WriteLine("ValueChanged: {0}", Show(value));
                calculator.NotifyAnnotationValueChanged(sender, value);
            };
            Dictionary<uint, string> before = presentationState.Attributes.Cast<DataAttribute>().ToDictionary(a => a.Tag, a => a.Value.ToString());
            form.Show();
            Forms.Application.DoEvents();
            List<Forms.Control> boxes = form.Controls[0].Controls.Cast<Forms.Control>().Where(c => c is Forms.NumericUpDown || c is Forms.ComboBox).ToList();
            for (int i = 0; i < values.Length && i < boxes.Count; i++)
            {
                var box = boxes[i] as Forms.NumericUpDown;
                if (box != null)
                {
                    // As a user's typing, a value outside the box's range is clamped into it.
                    box.Value = Math.Min(Math.Max(decimal.Parse(values[i], System.Globalization.CultureInfo.InvariantCulture), box.Minimum), box.Maximum);
                }
                else
                {
                    ((Forms.ComboBox)boxes[i]).SelectedItem = values[i];
                }
                Forms.Application.DoEvents();
            }
            foreach (DataAttribute attribute in presentationState.Attributes)
            {
                string old;
                if (!before.TryGetValue(attribute.Tag, out old) || old != attribute.Value.ToString())
                {
                    Console.WriteLine("Presentation state ({0:X4},{1:X4}) {2}: {3} -> {4}", attribute.Tag >> 16, attribute.Tag & 0xFFFF, attribute.VR, old ?? "(none)", attribute.Value);
                }
            }
            Console.WriteLine("{0}: {1}", parts[0], Show(Calculate(calculator, images, presentationStates, volumes, model.Parameters)));
            form.Close();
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
