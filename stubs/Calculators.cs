// A plain stand-in for the viewer host: the calculator base classes of the image-information annotator
// (plain, interactive, date and time calculators), the interactive annotation model and view contracts,
// the older three-argument calculator interface and the colour-scale annotator base. It is not the product.
using System;
using System.Collections.Generic;
using System.Drawing;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Base.Utilities.Dicom;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Viewing.Utilities.Data;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation
{
    /// <summary>The older calculator contract: no volume, and the annotator can only be set.</summary>
    public interface IAnnotationCalculator
    {
        IAnnotator Annotator { set; }
        object Calculate(IDataObject image, IDataObject presentationState, object[] parameters);
        object Calculate(IDataObject[] images, IDataObject[] presentationStates, object[] parameters);
    }
}

namespace Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation
{
    /// <summary>Raised by an interactive annotation editor when the user changes a value.</summary>
    public delegate void ValueChangedEventHandler(object sender, object value);

    /// <summary>What an interactive annotation edits: the data views of a viewer.</summary>
    public interface IInteractiveAnnotationModel
    {
        IAnnotator Annotator { get; }
        IDataObject[] Images { get; }
        IDataObject[] PresentationStates { get; }
        IVolume[] Volumes { get; }
        IViewerInteraction Viewer { get; }
    }

    /// <summary>The editor of an interactive annotation.</summary>
    public interface IInteractiveAnnotationView
    {
        IInteractiveAnnotationModel Model { get; }
        event ValueChangedEventHandler ValueChanged;
    }

    /// <summary>
    /// A model filled by the host. <see cref="InteractiveIndex"/> selects the data view being edited (an index into
    /// Images, PresentationStates and Volumes); <see cref="DataViewPin"/> names that data view.
    /// </summary>
    public class InteractiveAnnotationModel : IInteractiveAnnotationModel
    {
        public IAnnotator Annotator { get; set; }
        public IDataObject[] Images { get; set; }
        public IDataObject[] PresentationStates { get; set; }
        public IVolume[] Volumes { get; set; }
        public IViewerInteraction Viewer { get; set; }
        public int InteractiveIndex { get; set; }
        public string DataViewPin { get; set; }
        public object[] Parameters { get; set; }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator
{
    /// <summary>The root of the annotation calculators.</summary>
    public abstract class CalculatorBase
    {
        /// <summary>The value types of PMS calculators, as stored representations.</summary>
        public static class PmsValueType
        {
            public const int Int = Representation.Int32;
            public const int Float = Representation.Float;
            public const int String = Representation.String;
        }

        /// <summary>
        /// DICOM tags by name. Standard attributes carry their standard tag; NumberOfPhases (read as the shown PET
        /// frame) and the names that are no standard attribute carry the (private) tag read at the same place by
        /// the parallel slice-number code.
        /// </summary>
        public enum DicomTagEnum : uint
        {
            ImageNumber = 0x00200013,
            EchoNumbers = 0x00180086,
            SliceLocation = 0x00201041,
            NumberOfPhases = 0x200110DD,
            SliceNumber = 0x00200013,
            NuclearMedicineGatePhaseNumber = 0x200110DC,
            SpectroscopyAcquisitionFrequencyUnit = 0x20051020,
            ReconstructionFrequencyUnit = 0x20011002
        }

        /// <summary>The annotator the calculator works for.</summary>
        public IAnnotator Annotator { get; set; }

        /// <summary>Whether the data is shown anonymized (patient-identifying values hidden).</summary>
        public bool Anonymized { get; set; }

        /// <summary>The first original image of the volume (or of the first volume of its set), else null.</summary>
        public static IDataObject GetFirstOriginalImage(IVolume volume)
        {
            if (volume == null)
            {
                return null;
            }
            IDataObject[] images = volume.OriginalImages;
            if (images != null && images.Length > 0)
            {
                return images[0];
            }
            IVolume[] volumes = volume.VolumeSet == null ? null : volume.VolumeSet.Volumes;
            if (volumes != null && volumes.Length > 0 && volumes[0] != null && !ReferenceEquals(volumes[0], volume))
            {
                images = volumes[0].OriginalImages;
                return images != null && images.Length > 0 ? images[0] : null;
            }
            return null;
        }

        /// <summary>The image itself, or the first original image of the volume when there is no image.</summary>
        public static IDataObject GetSourceImage(IDataObject image, IVolume volume)
        {
            return image ?? GetFirstOriginalImage(volume);
        }

        /// <summary>The annotation value of one data view; the base has none.</summary>
        public virtual object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            return null;
        }

        /// <summary>The annotation values of several data views: one per view, from the single-view Calculate.</summary>
        public virtual object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            int count = Math.Max(images == null ? 0 : images.Length, volumes == null ? 0 : volumes.Length);
            object[] result = new object[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = Calculate(
                    images != null && i < images.Length ? images[i] : null,
                    presentationStates != null && i < presentationStates.Length ? presentationStates[i] : null,
                    volumes != null && i < volumes.Length ? volumes[i] : null,
                    parameters);
            }
            return result;
        }
    }

    /// <summary>
    /// A calculator whose value can be edited. The protocol: values = CalculateEditorAnnotationValues(model);
    /// view = CreateEditor(model, values, font); each view.ValueChanged goes to NotifyAnnotationValueChanged.
    /// </summary>
    public abstract class InteractiveCalculatorBase : CalculatorBase
    {
        /// <summary>
        /// Set by the host to fill the model of SetInteractiveAnnotation (images, presentation states, volumes of
        /// the viewer's data views). Without it the model holds only the viewer, the annotator and the cell.
        /// </summary>
        public static Func<IViewerInteraction, int, object[], InteractiveAnnotationModel> InteractiveModelProvider { get; set; }

        /// <summary>Raised by the base NotifyAnnotationValueChanged, so that a host can follow edits.</summary>
        public event ValueChangedEventHandler AnnotationValueChanged;

        public abstract IInteractiveAnnotationView CreateEditor(IInteractiveAnnotationModel model, object[] initialValues, Font font);

        public abstract object[] CalculateEditorAnnotationValues(IInteractiveAnnotationModel model);

        public virtual void NotifyAnnotationValueChanged(object sender, object value)
        {
            ValueChangedEventHandler handler = AnnotationValueChanged;
            if (handler != null)
            {
                handler(sender, value);
            }
        }

        /// <summary>Builds the model of the viewer's cell and opens the editor on it (null when there is none).</summary>
        public virtual IInteractiveAnnotationView SetInteractiveAnnotation(IViewerInteraction viewer, int cell, object[] parameters, Font font)
        {
            Func<IViewerInteraction, int, object[], InteractiveAnnotationModel> provider = InteractiveModelProvider;
            InteractiveAnnotationModel model = provider == null ? null : provider(viewer, cell, parameters);
            if (model == null)
            {
                model = new InteractiveAnnotationModel { Viewer = viewer, InteractiveIndex = cell };
            }
            if (model.Annotator == null)
            {
                model.Annotator = Annotator;
            }
            if (model.Parameters == null)
            {
                model.Parameters = parameters;
            }
            return OpenEditor(model, font);
        }

        /// <summary>Runs the editor protocol on a model: initial values, editor, value notifications.</summary>
        public IInteractiveAnnotationView OpenEditor(IInteractiveAnnotationModel model, Font font)
        {
            object[] values = CalculateEditorAnnotationValues(model);
            IInteractiveAnnotationView view = CreateEditor(model, values, font);
            if (view != null)
            {
                view.ValueChanged += NotifyAnnotationValueChanged;
            }
            return view;
        }

        /// <summary>The index of the data view being edited; 0 for a model that does not name one.</summary>
        protected int GetInteractiveIndex(IInteractiveAnnotationModel model)
        {
            InteractiveAnnotationModel plain = model as InteractiveAnnotationModel;
            return plain == null || plain.InteractiveIndex < 0 ? 0 : plain.InteractiveIndex;
        }

        /// <summary>The pin of the data view being edited; null for a model that does not name one.</summary>
        protected string GetInteractiveDataViewPin(IInteractiveAnnotationModel model)
        {
            InteractiveAnnotationModel plain = model as InteractiveAnnotationModel;
            return plain == null ? null : plain.DataViewPin;
        }
    }

    /// <summary>Shows the date found by a date-time calculator; null when there is none.</summary>
    public abstract class DateCalculatorBase : CalculatorBase
    {
        private readonly DateTimeCalculatorBase dateTimeCalculator;

        protected DateCalculatorBase(DateTimeCalculatorBase dateTimeCalculator)
        {
            if (dateTimeCalculator == null)
            {
                throw new ArgumentNullException("dateTimeCalculator");
            }
            this.dateTimeCalculator = dateTimeCalculator;
        }

        /// <summary>ISO dates (yyyy-MM-dd) when set, else the current culture's short date. Shared by all date calculators.</summary>
        public static bool UseHarmonizedDateFormat { get; set; }

        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            return dateTimeCalculator.GetDate(GetSourceImage(image, volume), UseHarmonizedDateFormat);
        }
    }

    /// <summary>Shows the time found by a date-time calculator; null when there is none.</summary>
    public abstract class TimeCalculatorBase : CalculatorBase
    {
        private readonly DateTimeCalculatorBase dateTimeCalculator;

        protected TimeCalculatorBase(DateTimeCalculatorBase dateTimeCalculator)
        {
            if (dateTimeCalculator == null)
            {
                throw new ArgumentNullException("dateTimeCalculator");
            }
            this.dateTimeCalculator = dateTimeCalculator;
        }

        /// <summary>HH:mm:ss when set, else the current culture's long time. Shared by all time calculators.</summary>
        public static bool UseHarmonizedTimeFormat { get; set; }

        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            return dateTimeCalculator.GetTime(GetSourceImage(image, volume), UseHarmonizedTimeFormat);
        }
    }

    /// <summary>Value kinds of model attributes, as stored representations.</summary>
    public static class ModelAttributeModifier
    {
        public static class ValueEnumType
        {
            /// <summary>Application entity: a short string.</summary>
            public const int AE = Representation.String;
            public const int Decimal = Representation.Float;
            public const int Int = Representation.Int32;
            public const int UInt = Representation.UInt32;
            /// <summary>A pair of strings (for instance a code value and its meaning).</summary>
            public const int string_string = Representation.StringArray;
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Utilities.Data
{
    /// <summary>
    /// Finds a date and a time for an image: the first of the instance-level attributes that the subclass lists,
    /// looked for on the image and then up its hierarchy (the nearest level wins; within a level the list order).
    /// DA/TM values and DT values (their date or time part) are formatted with DateTimeFormatter.
    /// </summary>
    public abstract class DateTimeCalculatorBase
    {
        protected DateTimeCalculatorBase()
        {
        }

        public abstract string Ident { get; }

        protected abstract IList<uint> InstanceLevelDateAttributes { get; }

        protected abstract IList<uint> InstanceLevelTimeAttributes { get; }

        /// <summary>The formatted date, or null when no listed attribute holds a valid one.</summary>
        public string GetDate(IDataObject image, bool harmonized)
        {
            return Find(image, InstanceLevelDateAttributes, true, harmonized);
        }

        /// <summary>The formatted time, or null when no listed attribute holds a valid one.</summary>
        public string GetTime(IDataObject image, bool harmonized)
        {
            return Find(image, InstanceLevelTimeAttributes, false, harmonized);
        }

        private static string Find(IDataObject image, IList<uint> tags, bool date, bool harmonized)
        {
            if (tags == null)
            {
                return null;
            }
            for (IDataObject current = image; current != null; current = DataUtil.SafeGetParent(current))
            {
                foreach (uint tag in tags)
                {
                    if (!current.HasAttribute(tag))
                    {
                        continue;
                    }
                    string raw = DAIUtil.GetStringValue(current, tag);
                    DataAttribute attribute = current.GetAttribute(tag) as DataAttribute;
                    string text = Format(raw, attribute == null ? null : attribute.VR, date, harmonized);
                    if (!string.IsNullOrEmpty(text))
                    {
                        return text;
                    }
                }
            }
            return null;
        }

        private static string Format(string raw, string vr, bool date, bool harmonized)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }
            raw = raw.Trim();
            bool isDateTime = vr == "DT" || (vr == null && raw.Length > 8 && IsDigits(raw.Substring(0, 8)));
            if (!isDateTime)
            {
                return date ? DateTimeFormatter.DicomDateToString(raw, harmonized) : DateTimeFormatter.DicomTimeToString(raw, harmonized);
            }
            if (raw.Length < 8)
            {
                return null;
            }
            if (date)
            {
                return DateTimeFormatter.DicomDateToString(raw.Substring(0, 8), harmonized);
            }
            string time = raw.Substring(8);
            int offset = time.IndexOfAny(new[] { '+', '-' });
            if (offset >= 0)
            {
                time = time.Substring(0, offset);
            }
            return time.Length == 0 ? null : DateTimeFormatter.DicomTimeToString(time, harmonized);
        }

        private static bool IsDigits(string text)
        {
            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Annotators.ColorScale
{
    /// <summary>The colour-scale annotator; subclasses supply the default control model of the colour scale.</summary>
    public class ColorScaleAnnotator
    {
        /// <summary>The default control model, as the host asks for it.</summary>
        public IDataObject DefaultControlModel
        {
            get { return GetDefaultControlModel(); }
        }

        /// <summary>The base model is an empty colour-scale control model.</summary>
        protected virtual IDataObject GetDefaultControlModel()
        {
            return new HierarchicalDataObject("ColorScaleControlModel");
        }
    }
}
