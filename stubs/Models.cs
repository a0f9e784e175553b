// A plain stand-in for the viewer host: the data-object models (patient, series, MR image, presentation state,
// scene with its view geometry and visual), the viewer model with its data views and GUI actions, the viewer
// and application-context contracts (with small concrete implementations a host can fill), the annotator
// classes and the presentation-aspect utilities. It is not the product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Applications.Framework;
using Zentevik.PmsMip.Private.Viewing.Display;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.DataAccess;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Interfaces.Viewing.GuiModels;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Utilities;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Mathematical;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using GuiAction = Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action;

namespace Zentevik.PmsMip.Public.Interfaces.DataAccess
{
    /// <summary>A cell of a viewer (column X, row Y); the host compares points with Equals.</summary>
    public interface IPoint
    {
        int X { get; }
        int Y { get; }
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.Viewing
{
    /// <summary>The units of PET pixel values (the DICOM Units (0054,1001) codes).</summary>
    public enum PetUnits
    {
        Unknown = 0,
        BQML = 1,
        GML = 2,
        CNTS = 3
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC
{
    /// <summary>A viewer component as the host initializes it; the key of its ViewerModel.</summary>
    public interface IInitialize
    {
    }

    /// <summary>A viewer the user interacts with.</summary>
    public interface IViewerInteraction
    {
    }

    /// <summary>The interaction state of a viewer: the pins of the data views interactions act on.</summary>
    public interface IInteractionManager
    {
        string[] InteractivePins { get; }
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.Utilities
{
    /// <summary>Something other objects can be attached to by name (a viewer holds e.g. its volumes).</summary>
    public interface IAttachmentContainer
    {
        /// <summary>The object attached under the name; null when there is none.</summary>
        object GetAttachment(string name);
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.GuiModels
{
    /// <summary>Something that offers GUI models (actions) by ident.</summary>
    public interface IGuiModelProvider
    {
        GuiModelCollection GuiModels { get; }
    }

    /// <summary>GUI models by ident; the indexer gives null for an ident that is not there.</summary>
    public class GuiModelCollection
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>(StringComparer.Ordinal);

        public bool Contains(string ident)
        {
            return ident != null && items.ContainsKey(ident);
        }

        /// <summary>The GUI model of the ident; setting null removes it.</summary>
        public object this[string ident]
        {
            get
            {
                object item;
                return ident != null && items.TryGetValue(ident, out item) ? item : null;
            }

            set
            {
                if (value == null)
                {
                    items.Remove(ident);
                }
                else
                {
                    items[ident] = value;
                }
            }
        }

        /// <summary>Adds (or replaces) an action under its ident.</summary>
        public void Add(GuiAction action)
        {
            this[action.Ident] = action;
        }

        public string[] Idents
        {
            get { return new List<string>(items.Keys).ToArray(); }
        }
    }
}

namespace Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels
{
    /// <summary>A GUI action: enabled when the user may trigger it, active while its state is on.</summary>
    public class Action
    {
        public Action(string ident)
        {
            Ident = ident;
            Enabled = true;
        }

        public string Ident { get; private set; }

        public bool Active { get; set; }

        public bool Enabled { get; set; }

        /// <summary>Raised by Activate.</summary>
        public event EventHandler Activated;

        /// <summary>Triggers the action: it becomes active and Activated is raised.</summary>
        public void Activate()
        {
            Active = true;
            EventHandler handler = Activated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation
{
    /// <summary>An annotator: what draws the annotation texts of a viewer.</summary>
    public interface IAnnotator
    {
    }
}

namespace Zentevik.PmsMip.Private.Interfaces.Applications.Framework
{
    /// <summary>The context of an application: its services.</summary>
    public interface IApplicationContext
    {
        IVolumeContext VolumeContext { get; }
    }

    /// <summary>Something that knows its application context.</summary>
    public interface IGetApplicationContext
    {
        IApplicationContext ApplicationContext { get; }
    }

    /// <summary>The volume services of an application.</summary>
    public interface IVolumeContext
    {
        IRegistrationService RegistrationService { get; }
    }

    /// <summary>Registrations between frames of reference.</summary>
    public interface IRegistrationService
    {
        /// <summary>The transformation from one frame of reference to another; null when none is known.</summary>
        ITransformation GetTransformation(string fromFrameOfReferenceUid, string toFrameOfReferenceUid);
    }

    /// <summary>An application context a host fills: volume services and GUI models (e.g. the de-identify action).</summary>
    public class HostApplicationContext : IApplicationContext, IGuiModelProvider
    {
        public HostApplicationContext()
        {
            GuiModels = new GuiModelCollection();
            VolumeContext = new HostVolumeContext();
        }

        public IVolumeContext VolumeContext { get; set; }

        public GuiModelCollection GuiModels { get; private set; }
    }

    /// <summary>Volume services a host fills.</summary>
    public class HostVolumeContext : IVolumeContext
    {
        public HostVolumeContext()
        {
            RegistrationService = new HostRegistrationService();
        }

        public IRegistrationService RegistrationService { get; set; }
    }

    /// <summary>
    /// Registrations set by the host. A frame of reference maps to itself by the identity; a registration set
    /// one way is also found the other way (inverted).
    /// </summary>
    public class HostRegistrationService : IRegistrationService
    {
        private readonly Dictionary<string, TransformationMatrix3d> registrations = new Dictionary<string, TransformationMatrix3d>();

        /// <summary>Sets the matrix mapping points of one frame of reference into another.</summary>
        public void SetTransformation(string fromFrameOfReferenceUid, string toFrameOfReferenceUid, TransformationMatrix3d matrix)
        {
            registrations[Key(fromFrameOfReferenceUid, toFrameOfReferenceUid)] = matrix;
        }

        public ITransformation GetTransformation(string fromFrameOfReferenceUid, string toFrameOfReferenceUid)
        {
            if (string.IsNullOrEmpty(fromFrameOfReferenceUid) || string.IsNullOrEmpty(toFrameOfReferenceUid))
            {
                return null;
            }
            if (fromFrameOfReferenceUid == toFrameOfReferenceUid)
            {
                return new Transformation(TransformationMatrix3d.Identity);
            }
            TransformationMatrix3d matrix;
            if (registrations.TryGetValue(Key(fromFrameOfReferenceUid, toFrameOfReferenceUid), out matrix))
            {
                return new Transformation(matrix);
            }
            if (registrations.TryGetValue(Key(toFrameOfReferenceUid, fromFrameOfReferenceUid), out matrix))
            {
                TransformationMatrix3d inverse = matrix.Inverse();
                return inverse == null ? null : new Transformation(inverse);
            }
            return null;
        }

        private static string Key(string from, string to)
        {
            return from + "|" + to;
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Utilities
{
    /// <summary>An annotator of a viewer; its container is the viewer it draws in.</summary>
    public class Annotator : IAnnotator
    {
        public Annotator()
        {
        }

        public Annotator(object container)
        {
            Container = container;
        }

        public object Container { get; set; }
    }

    /// <summary>
    /// A viewer a host fills: the interactive pins, GUI models (actions), application context and attachments
    /// (NmViewGeometryUtil reads the attachment "Volumes": an IVolume or IVolume[]). Make a ViewerModel for it
    /// to give it data views.
    /// </summary>
    public class HostViewer : IInitialize, IViewerInteraction, IInteractionManager, IGuiModelProvider, IGetApplicationContext, IAttachmentContainer
    {
        private readonly Dictionary<string, object> attachments = new Dictionary<string, object>(StringComparer.Ordinal);

        public HostViewer()
        {
            GuiModels = new GuiModelCollection();
        }

        public string[] InteractivePins { get; set; }

        public GuiModelCollection GuiModels { get; private set; }

        public IApplicationContext ApplicationContext { get; set; }

        public object GetAttachment(string name)
        {
            object value;
            return name != null && attachments.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Attaches an object under the name; null removes it.</summary>
        public void SetAttachment(string name, object value)
        {
            if (value == null)
            {
                attachments.Remove(name);
            }
            else
            {
                attachments[name] = value;
            }
        }
    }

    /// <summary>The scene of a presentation state, view orientations and SUV scaling.</summary>
    public static class PresentationAspectUtil
    {
        private const uint UnitsTag = 0x00541001;
        private const uint PatientWeightTag = 0x00101030;
        private const uint RadiopharmaceuticalInformationSequenceTag = 0x00540016;
        private const uint RadionuclideTotalDoseTag = 0x00181074;
        private const uint RadionuclideHalfLifeTag = 0x00181075;
        private const uint RadiopharmaceuticalStartTimeTag = 0x00181072;
        private const uint RadiopharmaceuticalStartDateTimeTag = 0x00181078;
        private const uint DecayCorrectionTag = 0x00541102;
        private const uint SeriesTimeTag = 0x00080031;
        private const uint AcquisitionTimeTag = 0x00080032;

        /// <summary>Cosine of the largest angle (1 degree) between an axis and a patient axis that still counts as that axis.</summary>
        private static readonly double AxisTolerance = Math.Cos(Math.PI / 180.0);

        /// <summary>
        /// The data object holding the scene of a presentation state: the presentation state itself when it
        /// carries any scene attribute (see DataObjectModelFactory), else null (a plain 2D presentation state).
        /// </summary>
        public static IDataObject GetScene(IDataObject presentationState)
        {
            if (presentationState == null)
            {
                return null;
            }
            foreach (uint tag in DataObjectModelFactory.SceneTags)
            {
                if (presentationState.HasAttribute(tag))
                {
                    return presentationState;
                }
            }
            return null;
        }

        /// <summary>
        /// The orientation of a view from its x and y axes (patient coordinates LPS): one of the four axial
        /// orientations when the normal lies along Z and the axes along X and Y (see ViewOrientation), CORONAL
        /// or SAGITTAL when the normal lies along Y or X, else OBLIQUE. Axes count within 1 degree.
        /// </summary>
        public static ViewOrientation GetOrientation(Vector3d[] axes)
        {
            if (axes == null || axes.Length < 2)
            {
                return ViewOrientation.OBLIQUE;
            }
            Vector3d x = axes[0].Normalized();
            Vector3d y = axes[1].Normalized();
            Vector3d normal = x.Cross(y).Normalized();
            if (Math.Abs(normal.Z) >= AxisTolerance)
            {
                int xSign = AxisSign(x.X);
                int ySign = AxisSign(y.Y);
                if (xSign == 1 && ySign == 1)
                {
                    return ViewOrientation.HEADFIRST_SUPINE;
                }
                if (xSign == -1 && ySign == 1)
                {
                    return ViewOrientation.FEETFIRST_SUPINE;
                }
                if (xSign == -1 && ySign == -1)
                {
                    return ViewOrientation.HEADFIRST_PRONE;
                }
                if (xSign == 1 && ySign == -1)
                {
                    return ViewOrientation.FEETFIRST_PRONE;
                }
                return ViewOrientation.OBLIQUE;
            }
            if (Math.Abs(normal.Y) >= AxisTolerance)
            {
                return ViewOrientation.CORONAL;
            }
            if (Math.Abs(normal.X) >= AxisTolerance)
            {
                return ViewOrientation.SAGITTAL;
            }
            return ViewOrientation.OBLIQUE;
        }

        /// <summary>
        /// The factor that turns Bq/ml pixel values into SUV body weight (g/ml): weight (g) / injected dose
        /// decayed to the series start. Read (up the hierarchy): Units (0054,1001) — GML gives 1, anything but
        /// BQML gives NaN —, Patient's Weight (0010,1030) kg, the first Radiopharmaceutical Information Sequence
        /// (0054,0016) item's Radionuclide Total Dose (0018,1074) Bq, Half Life (0018,1075) s and Start Time
        /// (0018,1072) (or the time of Start DateTime (0018,1078)), Decay Correction (0054,1102) — ADMIN needs no
        /// decay — and Series Time (0008,0031), else Acquisition Time (0008,0032); a start after the series time
        /// counts as the day before. NaN when a value is missing; units becomes GML when a factor is given.
        /// </summary>
        public static double GetSuvScaleFactor(IDataObject imageFrame, ref PetUnits units)
        {
            if (imageFrame == null)
            {
                return double.NaN;
            }
            string unitText = Code(DAIUtil.GetStringValue(DAIUtil.FindTagInHierarchy(imageFrame, UnitsTag), UnitsTag));
            if (unitText == "GML")
            {
                units = PetUnits.GML;
                return 1.0;
            }
            if (unitText != null && unitText != "BQML")
            {
                return double.NaN;
            }

            double weight = DAIUtil.GetDoubleValue(DAIUtil.FindTagInHierarchy(imageFrame, PatientWeightTag), PatientWeightTag);
            IDataObject item = DAIUtil.GetDataObjectValue(
                DAIUtil.FindTagInHierarchy(imageFrame, RadiopharmaceuticalInformationSequenceTag), RadiopharmaceuticalInformationSequenceTag, null);
            if (!(weight > 0.0) || item == null)
            {
                return double.NaN;
            }
            double dose = DAIUtil.GetDoubleValue(item, RadionuclideTotalDoseTag);
            if (!(dose > 0.0))
            {
                return double.NaN;
            }

            string decayCorrection = Code(DAIUtil.GetStringValue(DAIUtil.FindTagInHierarchy(imageFrame, DecayCorrectionTag), DecayCorrectionTag));
            if (decayCorrection != "ADMIN")
            {
                double halfLife = DAIUtil.GetDoubleValue(item, RadionuclideHalfLifeTag);
                string startDateTime = DAIUtil.GetStringValue(item, RadiopharmaceuticalStartDateTimeTag);
                double start = startDateTime != null && startDateTime.Trim().Length > 8
                    ? TimeOfDay(startDateTime.Trim().Substring(8))
                    : TimeOfDay(DAIUtil.GetStringValue(item, RadiopharmaceuticalStartTimeTag));
                double reference = TimeOfDay(DAIUtil.GetStringValue(DAIUtil.FindTagInHierarchy(imageFrame, SeriesTimeTag), SeriesTimeTag));
                if (double.IsNaN(reference))
                {
                    reference = TimeOfDay(DAIUtil.GetStringValue(DAIUtil.FindTagInHierarchy(imageFrame, AcquisitionTimeTag), AcquisitionTimeTag));
                }
                if (!(halfLife > 0.0) || double.IsNaN(start) || double.IsNaN(reference))
                {
                    return double.NaN;
                }
                double elapsed = reference - start;
                if (elapsed < 0.0)
                {
                    elapsed += 24.0 * 3600.0;
                }
                dose *= Math.Pow(2.0, -elapsed / halfLife);
            }
            units = PetUnits.GML;
            return weight * 1000.0 / dose;
        }

        private static int AxisSign(double component)
        {
            if (component >= AxisTolerance)
            {
                return 1;
            }
            return component <= -AxisTolerance ? -1 : 0;
        }

        private static string Code(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value.Trim().ToUpperInvariant();
        }

        /// <summary>Seconds since midnight of a DICOM TM (HHMMSS.FFFFFF, or HH:MM:SS); NaN when not a time.</summary>
        private static double TimeOfDay(string time)
        {
            if (string.IsNullOrEmpty(time))
            {
                return double.NaN;
            }
            string text = time.Trim().Replace(":", string.Empty);
            int dot = text.IndexOf('.');
            string whole = dot >= 0 ? text.Substring(0, dot) : text;
            if (whole.Length < 2 || whole.Length % 2 != 0 || whole.Length > 6)
            {
                return double.NaN;
            }
            double seconds = 0.0;
            double[] units = { 3600.0, 60.0, 1.0 };
            for (int i = 0; i < whole.Length / 2; i++)
            {
                int part;
                if (!int.TryParse(whole.Substring(i * 2, 2), NumberStyles.None, CultureInfo.InvariantCulture, out part))
                {
                    return double.NaN;
                }
                seconds += part * units[i];
            }
            double fraction;
            if (dot >= 0 && whole.Length == 6
                && double.TryParse("0" + text.Substring(dot), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out fraction))
            {
                seconds += fraction;
            }
            return seconds;
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo
{
    /// <summary>An image-information annotator: its container is the viewer it draws in.</summary>
    public interface IImageInfo
    {
        object Container { get; }
    }

    /// <summary>The image-information annotator of 2D viewers.</summary>
    public class ImageInfo2DAnnotator : Annotator, IImageInfo
    {
        public ImageInfo2DAnnotator()
        {
        }

        public ImageInfo2DAnnotator(object container)
            : base(container)
        {
        }
    }
}

namespace Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models
{
    /// <summary>
    /// Makes the models of data objects. A data object always gives the same model instance of a type (kept
    /// while the data object lives), and models are live views of their data object's attributes: a read
    /// reads the attributes, a write (an editor setting zoom, window, slab, opacity, threshold, render mode)
    /// writes them back — into the object itself when it is a HierarchicalDataObject, else into a store kept
    /// with the object — so the next read, by any model of that object, sees it.
    /// <para>Models made here: PatientModel, SeriesModel, MrImageModel, PresentationStateModel, SceneModel.
    /// The scene of a presentation state is the presentation state itself (PresentationAspectUtil.GetScene)
    /// as soon as it carries one of the scene attributes (the (2001,90xx) private tags below).</para>
    /// <list type="table">
    /// <listheader><term>Attribute</term><description>Model value</description></listheader>
    /// <item><term>(0010,0020) LO, (0010,0010) PN</term><description>PatientModel.PatientID, .PatientName (null when absent).</description></item>
    /// <item><term>(0008,0060) CS</term><description>SeriesModel.Modality ("" when absent).</description></item>
    /// <item><term>(0054,1000) CS, else (2001,106E)</term><description>SeriesModel.SeriesType: the first value, e.g. STATIC, DYNAMIC, GATED (null when absent).</description></item>
    /// <item><term>(0020,0013) IS</term><description>MrImageModel.InstanceNumber (0 when absent).</description></item>
    /// <item><term>(2001,100A) IS</term><description>MrImageModel.ImagePlaneNumber; when absent, the 1-based place of the image's plane among the distinct planes of its series (by position along the normal), 0 when that is unknown.</description></item>
    /// <item><term>(0028,1050) DS, (0028,1051) DS</term><description>PresentationStateModel.VoiGlTrafos: one LinearVoiGlTrafoModel (WindowCenter, WindowWidth) per value pair, read from the presentation state or else the first Softcopy VOI LUT Sequence (0028,3110) item holding both; a VOI LUT Function (0028,1056) other than LINEAR/LINEAR_EXACT gives plain (non-linear) VoiGlTrafoModels; empty list when absent.</description></item>
    /// <item><term>(2001,9000) CS Scene Visual</term><description>SceneModel.Visual: MIP, MINIP, AVERAGE, SUMMED, OPACITYBLEND, SHADEDOPACITYBLEND, ISOSURFACE give the model of that name; absent or other gives a plain VisualModel.</description></item>
    /// <item><term>(2001,9001) CS View Geometry Type</term><description>SceneModel.ViewGeometry: FRAME (default), CONE or RIBBON.</description></item>
    /// <item><term>(2001,9002) CS Frame Type</term><description>FrameGeometryModel.Type: a FrameType name (any case; FUSION = FrameTypeFusion); default Projection.</description></item>
    /// <item><term>(2001,9003) FD Slab Lower\Upper (mm)</term><description>SlabLowerUpper of every geometry; one value is a thickness centred on 0 (frame, ribbon) or on |ViewDistance| (cone); absent gives a zero-length slab there.</description></item>
    /// <item><term>(2001,9004) FD Projection Plane Origin (x\y\z mm)</term><description>FrameGeometryModel.ProjectionPlane origin; default (0,0,0).</description></item>
    /// <item><term>(2001,9005) FD View Axes (6 direction cosines, as (0020,0037))</term><description>ViewGeometryModel.Axes (x, y, x cross y), ProjectionPlane axes and ViewDirection (= x cross y); default axial (1,0,0)\(0,1,0).</description></item>
    /// <item><term>(0070,0103) FL Presentation Pixel Magnification Ratio</term><description>ViewGeometryModel.Magnification, the zoom factor (default 1): FrameGeometryModel.Extent = ReferenceExtent / zoom, RibbonGeometryModel.XExtent = ReferenceExtent.Width / zoom and YExtent length = ReferenceExtent.Height / zoom, ConeGeometryModel.ViewDistance = ReferenceViewDistance / zoom; setting these sets the zoom.</description></item>
    /// <item><term>(2001,9006) FD Reference Extent (width\height mm)</term><description>The visible area at zoom 1 of frame and ribbon geometries; one value is a square; default 500\500.</description></item>
    /// <item><term>(2001,9007) FD Reference View Distance (mm)</term><description>The cone view distance at zoom 1; default 1000.</description></item>
    /// <item><term>(2001,9008) FD Ribbon Y Centre (mm)</term><description>RibbonGeometryModel.YExtent centre; default 0.</description></item>
    /// <item><term>(2001,9010) FD, (2001,9011) FD</term><description>Opacity window width and level: OpacityMapModel.Width, .Level of (Shaded)OpacityBlendModel; default 1000 and 500.</description></item>
    /// <item><term>(2001,9012) FD</term><description>IsoSurfaceModel.Threshold; default 0.</description></item>
    /// </list>
    /// </summary>
    public static class DataObjectModelFactory
    {
        public const uint PatientIdTag = 0x00100020;
        public const uint PatientNameTag = 0x00100010;
        public const uint ModalityTag = 0x00080060;
        public const uint SeriesTypeTag = 0x00541000;
        public const uint PrivateSeriesTypeTag = 0x2001106E;
        public const uint InstanceNumberTag = 0x00200013;
        public const uint ImagePlaneNumberTag = 0x2001100A;
        public const uint WindowCenterTag = 0x00281050;
        public const uint WindowWidthTag = 0x00281051;
        public const uint VoiLutFunctionTag = 0x00281056;
        public const uint SoftcopyVoiLutSequenceTag = 0x00283110;
        public const uint MagnificationRatioTag = 0x00700103;
        public const uint SceneVisualTag = 0x20019000;
        public const uint ViewGeometryTypeTag = 0x20019001;
        public const uint FrameTypeTag = 0x20019002;
        public const uint SlabLowerUpperTag = 0x20019003;
        public const uint ProjectionPlaneOriginTag = 0x20019004;
        public const uint ViewAxesTag = 0x20019005;
        public const uint ReferenceExtentTag = 0x20019006;
        public const uint ReferenceViewDistanceTag = 0x20019007;
        public const uint RibbonYCenterTag = 0x20019008;
        public const uint OpacityWindowWidthTag = 0x20019010;
        public const uint OpacityWindowLevelTag = 0x20019011;
        public const uint IsoSurfaceThresholdTag = 0x20019012;

        /// <summary>The attributes whose presence makes a presentation state hold a scene.</summary>
        public static readonly uint[] SceneTags =
        {
            SceneVisualTag, ViewGeometryTypeTag, FrameTypeTag, SlabLowerUpperTag, ProjectionPlaneOriginTag, ViewAxesTag,
            ReferenceExtentTag, ReferenceViewDistanceTag, RibbonYCenterTag, OpacityWindowWidthTag, OpacityWindowLevelTag,
            IsoSurfaceThresholdTag
        };

        private static readonly ConditionalWeakTable<IDataObject, ModelStore> Stores = new ConditionalWeakTable<IDataObject, ModelStore>();

        private static readonly Dictionary<Type, Func<ModelStore, object>> Factories = new Dictionary<Type, Func<ModelStore, object>>
        {
            { typeof(PatientModel), store => store.GetModel(s => new PatientModel(s)) },
            { typeof(SeriesModel), store => store.GetModel(s => new SeriesModel(s)) },
            { typeof(MrImageModel), store => store.GetModel(s => new MrImageModel(s)) },
            { typeof(PresentationStateModel), store => store.GetModel(s => new PresentationStateModel(s)) },
            { typeof(SceneModel), store => store.GetModel(s => new SceneModel(s)) }
        };

        /// <summary>The model of type T of the data object (the same instance every time); default(T) for null.</summary>
        public static T CreateInstance<T>(IDataObject dataObject)
        {
            if (dataObject == null)
            {
                return default(T);
            }
            Func<ModelStore, object> factory;
            if (!Factories.TryGetValue(typeof(T), out factory))
            {
                throw new NotSupportedException("No data object model of type " + typeof(T).FullName + ".");
            }
            return (T)factory(GetStore(dataObject));
        }

        internal static ModelStore GetStore(IDataObject dataObject)
        {
            return Stores.GetValue(dataObject, d => new ModelStore(d));
        }
    }

    /// <summary>The models of one data object and its attribute reads and writes.</summary>
    internal sealed class ModelStore
    {
        private readonly Dictionary<Type, object> models = new Dictionary<Type, object>();
        private readonly Dictionary<uint, Array> heldValues = new Dictionary<uint, Array>();

        internal ModelStore(IDataObject dataObject)
        {
            DataObject = dataObject;
        }

        internal IDataObject DataObject { get; private set; }

        internal T GetModel<T>(Func<ModelStore, T> create) where T : class
        {
            lock (models)
            {
                object model;
                if (!models.TryGetValue(typeof(T), out model))
                {
                    model = create(this);
                    models.Add(typeof(T), model);
                }
                return (T)model;
            }
        }

        /// <summary>The values as text (a value holding backslashes is split); null when absent or empty.</summary>
        internal string[] ReadStrings(uint tag)
        {
            Array held = Held(tag);
            string[] values = held != null ? new DataAttributeValue(held).ToArray<string>() : DAIUtil.GetStringArrayValue(DataObject, tag);
            if (values == null)
            {
                return null;
            }
            List<string> parts = new List<string>();
            foreach (string value in values)
            {
                if (value != null)
                {
                    parts.AddRange(value.Split('\\'));
                }
            }
            return parts.Count == 0 ? null : parts.ToArray();
        }

        /// <summary>The values as numbers; null when absent, empty or not numeric.</summary>
        internal double[] ReadDoubles(uint tag)
        {
            Array held = Held(tag);
            double[] values = held != null ? new DataAttributeValue(held).ToArray<double>() : DAIUtil.GetDoubleArrayValue(DataObject, tag);
            if (values != null && values.Length > 0)
            {
                return values;
            }
            string[] texts = ReadStrings(tag);
            if (texts == null)
            {
                return null;
            }
            values = new double[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                if (!double.TryParse(texts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return null;
                }
            }
            return values;
        }

        internal double ReadDouble(uint tag, double defaultValue)
        {
            double[] values = ReadDoubles(tag);
            return values != null && values.Length > 0 && !double.IsNaN(values[0]) ? values[0] : defaultValue;
        }

        /// <summary>The first value, trimmed and upper case; null when absent or empty.</summary>
        internal string ReadCode(uint tag)
        {
            string[] values = ReadStrings(tag);
            string code = values == null ? null : values[0].Trim();
            return string.IsNullOrEmpty(code) ? null : code.ToUpperInvariant();
        }

        internal void Write(uint tag, string vr, Array values)
        {
            HierarchicalDataObject writable = DataObject as HierarchicalDataObject;
            if (writable != null)
            {
                writable.SetAttribute(tag, vr, values);
                return;
            }
            lock (heldValues)
            {
                heldValues[tag] = values;
            }
        }

        internal void WriteDoubles(uint tag, string vr, params double[] values)
        {
            Write(tag, vr, values);
        }

        private Array Held(uint tag)
        {
            lock (heldValues)
            {
                Array values;
                return heldValues.TryGetValue(tag, out values) && values.Length > 0 ? values : null;
            }
        }
    }

    /// <summary>The root of the data-object models: a live view of one data object.</summary>
    public abstract class DataObjectModel
    {
        internal DataObjectModel(ModelStore store)
        {
            Store = store;
        }

        public IDataObject DataObject
        {
            get { return Store.DataObject; }
        }

        internal ModelStore Store { get; private set; }

        internal string ReadFirstString(uint tag)
        {
            string[] values = Store.ReadStrings(tag);
            return values == null ? null : values[0].Trim();
        }
    }

    /// <summary>The patient.</summary>
    public class PatientModel : DataObjectModel
    {
        internal PatientModel(ModelStore store)
            : base(store)
        {
        }

        public string PatientID
        {
            get { return ReadFirstString(DataObjectModelFactory.PatientIdTag); }
        }

        public string PatientName
        {
            get { return ReadFirstString(DataObjectModelFactory.PatientNameTag); }
        }
    }

    /// <summary>The series.</summary>
    public class SeriesModel : DataObjectModel
    {
        internal SeriesModel(ModelStore store)
            : base(store)
        {
        }

        public string Modality
        {
            get { return ReadFirstString(DataObjectModelFactory.ModalityTag) ?? string.Empty; }
        }

        /// <summary>The first value of Series Type (0054,1000), else of the private (2001,106E); null when neither.</summary>
        public string SeriesType
        {
            get
            {
                string type = ReadFirstString(DataObjectModelFactory.SeriesTypeTag);
                if (string.IsNullOrEmpty(type))
                {
                    type = ReadFirstString(DataObjectModelFactory.PrivateSeriesTypeTag);
                }
                return string.IsNullOrEmpty(type) ? null : type;
            }
        }
    }

    /// <summary>An MR image.</summary>
    public class MrImageModel : DataObjectModel
    {
        private const double PlaneTolerance = 0.01;

        internal MrImageModel(ModelStore store)
            : base(store)
        {
        }

        public int InstanceNumber
        {
            get { return (int)Math.Round(Store.ReadDouble(DataObjectModelFactory.InstanceNumberTag, 0.0)); }
        }

        /// <summary>
        /// The image plane number (2001,100A); when absent, the 1-based place of the image's plane among the
        /// distinct planes of the images of its parent with the same orientation, counted along the normal;
        /// 0 when the image has no position or parent.
        /// </summary>
        public int ImagePlaneNumber
        {
            get
            {
                double stored = Store.ReadDouble(DataObjectModelFactory.ImagePlaneNumberTag, double.NaN);
                if (!double.IsNaN(stored))
                {
                    return (int)Math.Round(stored);
                }
                IHierarchicalDataObject image = DataObject as IHierarchicalDataObject;
                if (image == null || image.Parent == null || image.Parent.Children == null)
                {
                    return 0;
                }
                Vector3d[] axes = ViewGeometryUtil.GetImageOrientation(image);
                Vector3d normal = axes[0].Cross(axes[1]).Normalized();
                double own = PlaneDistance(image, normal);
                if (double.IsNaN(own))
                {
                    return 0;
                }
                List<double> planes = new List<double>();
                foreach (object child in image.Parent.Children)
                {
                    IDataObject sibling = child as IDataObject;
                    if (sibling == null || !sibling.IsKindOfType("Image"))
                    {
                        continue;
                    }
                    Vector3d[] siblingAxes = ViewGeometryUtil.GetImageOrientation(sibling);
                    double distance = PlaneDistance(sibling, normal);
                    if (!double.IsNaN(distance) && siblingAxes[0].Cross(siblingAxes[1]).IsParallel(normal)
                        && !planes.Exists(d => Math.Abs(d - distance) < PlaneTolerance))
                    {
                        planes.Add(distance);
                    }
                }
                return 1 + planes.FindAll(d => d < own - PlaneTolerance).Count;
            }
        }

        private static double PlaneDistance(IDataObject image, Vector3d normal)
        {
            Point3d position = ViewGeometryUtil.GetImagePosition(image);
            return (position - new Point3d(0.0, 0.0, 0.0)).Dot(normal);
        }
    }

    /// <summary>A presentation state: its VOI transformations and its scene.</summary>
    public class PresentationStateModel : DataObjectModel
    {
        private readonly List<VoiGlTrafoModel> trafos = new List<VoiGlTrafoModel>();

        internal PresentationStateModel(ModelStore store)
            : base(store)
        {
        }

        /// <summary>The scene (null for a presentation state without one).</summary>
        public SceneModel Scene
        {
            get
            {
                IDataObject scene = PresentationAspectUtil.GetScene(DataObject);
                return scene == null ? null : DataObjectModelFactory.CreateInstance<SceneModel>(scene);
            }
        }

        /// <summary>The VOI transformations, one per window centre/width pair; empty when there is none.</summary>
        public IList<VoiGlTrafoModel> VoiGlTrafos
        {
            get
            {
                ModelStore holder = FindVoiHolder();
                int count = 0;
                bool linear = true;
                if (holder != null)
                {
                    count = Math.Min(holder.ReadDoubles(DataObjectModelFactory.WindowCenterTag).Length, holder.ReadDoubles(DataObjectModelFactory.WindowWidthTag).Length);
                    string function = holder.ReadCode(DataObjectModelFactory.VoiLutFunctionTag);
                    linear = function == null || function == "LINEAR" || function == "LINEAR_EXACT";
                }
                lock (trafos)
                {
                    for (int i = 0; i < count; i++)
                    {
                        bool reusable = i < trafos.Count && ReferenceEquals(trafos[i].Store, holder) && (trafos[i] is LinearVoiGlTrafoModel) == linear;
                        if (!reusable)
                        {
                            VoiGlTrafoModel trafo = linear ? new LinearVoiGlTrafoModel(holder, i) : new VoiGlTrafoModel(holder, i);
                            if (i < trafos.Count)
                            {
                                trafos[i] = trafo;
                            }
                            else
                            {
                                trafos.Add(trafo);
                            }
                        }
                    }
                    return trafos.GetRange(0, count).AsReadOnly();
                }
            }
        }

        private ModelStore FindVoiHolder()
        {
            if (HasWindow(Store))
            {
                return Store;
            }
            IDataObject[] items = DAIUtil.GetDataObjectArrayValue(DataObject, DataObjectModelFactory.SoftcopyVoiLutSequenceTag);
            if (items != null)
            {
                foreach (IDataObject item in items)
                {
                    if (item != null)
                    {
                        ModelStore itemStore = DataObjectModelFactory.GetStore(item);
                        if (HasWindow(itemStore))
                        {
                            return itemStore;
                        }
                    }
                }
            }
            return null;
        }

        private static bool HasWindow(ModelStore store)
        {
            return store.ReadDoubles(DataObjectModelFactory.WindowCenterTag) != null && store.ReadDoubles(DataObjectModelFactory.WindowWidthTag) != null;
        }
    }

    /// <summary>A VOI (value of interest to grey level) transformation; the plain one is not linear.</summary>
    public class VoiGlTrafoModel : DataObjectModel
    {
        internal VoiGlTrafoModel(ModelStore store, int index)
            : base(store)
        {
            Index = index;
        }

        /// <summary>The place of this transformation's values in the window attributes.</summary>
        public int Index { get; private set; }
    }

    /// <summary>A linear VOI transformation: window centre and width.</summary>
    public class LinearVoiGlTrafoModel : VoiGlTrafoModel
    {
        internal LinearVoiGlTrafoModel(ModelStore store, int index)
            : base(store, index)
        {
        }

        public double WindowCenter
        {
            get { return Read(DataObjectModelFactory.WindowCenterTag); }
            set { Write(DataObjectModelFactory.WindowCenterTag, value); }
        }

        public double WindowWidth
        {
            get { return Read(DataObjectModelFactory.WindowWidthTag); }
            set { Write(DataObjectModelFactory.WindowWidthTag, value); }
        }

        private double Read(uint tag)
        {
            double[] values = Store.ReadDoubles(tag);
            return values != null && Index < values.Length ? values[Index] : double.NaN;
        }

        private void Write(uint tag, double value)
        {
            double[] values = Store.ReadDoubles(tag) ?? new double[0];
            if (values.Length <= Index)
            {
                Array.Resize(ref values, Index + 1);
            }
            values[Index] = value;
            Store.Write(tag, "DS", values);
        }
    }

    /// <summary>The kinds of frame geometry.</summary>
    public enum FrameType
    {
        SINGLE = 0,
        VALIDVIEW = 1,
        Axial = 2,
        Projection = 3,
        NoLocalization = 4,
        Mip3D = 5,
        FrameTypeFusion = 6
    }

    /// <summary>A scene: how a volume is looked at (view geometry) and rendered (visual).</summary>
    public class SceneModel : DataObjectModel
    {
        internal SceneModel(ModelStore store)
            : base(store)
        {
        }

        /// <summary>The view geometry: frame, cone or ribbon by the View Geometry Type (2001,9001).</summary>
        public ViewGeometryModel ViewGeometry
        {
            get
            {
                switch (Store.ReadCode(DataObjectModelFactory.ViewGeometryTypeTag))
                {
                    case "CONE":
                        return Store.GetModel(s => new ConeGeometryModel(s));
                    case "RIBBON":
                        return Store.GetModel(s => new RibbonGeometryModel(s));
                    default:
                        return Store.GetModel(s => new FrameGeometryModel(s));
                }
            }
        }

        /// <summary>The visual by the Scene Visual code (2001,9000); a plain VisualModel when none is known.</summary>
        public VisualModel Visual
        {
            get
            {
                switch (VisualCode)
                {
                    case "MIP":
                        return Store.GetModel(s => new MaximumIntensityProjectionModel(s));
                    case "MINIP":
                        return Store.GetModel(s => new MinimumIntensityProjectionModel(s));
                    case "AVERAGE":
                        return Store.GetModel(s => new AverageIntensityProjectionModel(s));
                    case "SUMMED":
                        return Store.GetModel(s => new SummedIntensityModel(s));
                    case "OPACITYBLEND":
                        return Store.GetModel(s => new OpacityBlendModel(s));
                    case "SHADEDOPACITYBLEND":
                        return Store.GetModel(s => new ShadedOpacityBlendModel(s));
                    case "ISOSURFACE":
                        return Store.GetModel(s => new IsoSurfaceModel(s));
                    default:
                        return Store.GetModel(s => new VisualModel(s));
                }
            }
        }

        /// <summary>The Scene Visual code (upper case); setting it switches the render mode.</summary>
        public string VisualCode
        {
            get { return Store.ReadCode(DataObjectModelFactory.SceneVisualTag); }
            set { Store.Write(DataObjectModelFactory.SceneVisualTag, "CS", string.IsNullOrEmpty(value) ? new string[0] : new[] { value.Trim().ToUpperInvariant() }); }
        }
    }

    /// <summary>How a scene is looked at. Changes raise Changed, once per BeginUpdate/EndUpdate bracket.</summary>
    public class ViewGeometryModel : DataObjectModel
    {
        private int updateDepth;
        private bool changedInUpdate;

        internal ViewGeometryModel(ModelStore store)
            : base(store)
        {
        }

        public event EventHandler Changed;

        /// <summary>The view's x axis, y axis and viewing direction (x cross y), from the View Axes (2001,9005).</summary>
        public Vector3d[] Axes
        {
            get
            {
                double[] values = Store.ReadDoubles(DataObjectModelFactory.ViewAxesTag);
                Vector3d x = new Vector3d(1.0, 0.0, 0.0);
                Vector3d y = new Vector3d(0.0, 1.0, 0.0);
                if (values != null && values.Length >= 6)
                {
                    x = new Vector3d(values[0], values[1], values[2]).Normalized();
                    y = new Vector3d(values[3], values[4], values[5]).Normalized();
                }
                return new Vector3d[] { x, y, x.Cross(y).Normalized() };
            }
        }

        /// <summary>The zoom factor: the Presentation Pixel Magnification Ratio (0070,0103); 1 when absent or not positive.</summary>
        public double Magnification
        {
            get
            {
                double ratio = Store.ReadDouble(DataObjectModelFactory.MagnificationRatioTag, 1.0);
                return ratio > 0.0 && !double.IsInfinity(ratio) ? ratio : 1.0;
            }

            set
            {
                if (value > 0.0 && !double.IsInfinity(value))
                {
                    Store.WriteDoubles(DataObjectModelFactory.MagnificationRatioTag, "FL", value);
                    NotifyChanged();
                }
            }
        }

        public void BeginUpdate()
        {
            updateDepth++;
        }

        public void EndUpdate()
        {
            if (updateDepth > 0)
            {
                updateDepth--;
            }
            if (updateDepth == 0 && changedInUpdate)
            {
                changedInUpdate = false;
                RaiseChanged();
            }
        }

        internal void NotifyChanged()
        {
            if (updateDepth > 0)
            {
                changedInUpdate = true;
            }
            else
            {
                RaiseChanged();
            }
        }

        /// <summary>The Slab Lower\Upper (2001,9003); one value is a thickness centred on the given centre.</summary>
        internal Range ReadSlab(double defaultCenter)
        {
            double[] values = Store.ReadDoubles(DataObjectModelFactory.SlabLowerUpperTag);
            if (values != null && values.Length >= 2)
            {
                return new Range(values[0], values[1]);
            }
            if (values != null && values.Length == 1)
            {
                return Range.FromLengthAndCenter(values[0], defaultCenter);
            }
            return new Range(defaultCenter, defaultCenter);
        }

        internal void WriteSlab(Range slab)
        {
            if (slab != null)
            {
                Store.WriteDoubles(DataObjectModelFactory.SlabLowerUpperTag, "FD", slab.Lower, slab.Upper);
                NotifyChanged();
            }
        }

        /// <summary>The Reference Extent (2001,9006): the visible area at zoom 1; default 500 x 500 mm.</summary>
        internal Size2d ReadReferenceExtent()
        {
            double[] values = Store.ReadDoubles(DataObjectModelFactory.ReferenceExtentTag);
            if (values != null && values.Length >= 2 && values[0] > 0.0 && values[1] > 0.0)
            {
                return new Size2d(values[0], values[1]);
            }
            if (values != null && values.Length == 1 && values[0] > 0.0)
            {
                return new Size2d(values[0], values[0]);
            }
            return new Size2d(500.0, 500.0);
        }

        private void RaiseChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A planar view: a projection plane looked at along its normal, with a slab around it.</summary>
    public class FrameGeometryModel : ViewGeometryModel
    {
        internal FrameGeometryModel(ModelStore store)
            : base(store)
        {
        }

        public FrameType Type
        {
            get
            {
                string code = Store.ReadCode(DataObjectModelFactory.FrameTypeTag);
                if (code == "FUSION")
                {
                    return FrameType.FrameTypeFusion;
                }
                FrameType type;
                if (code != null && Enum.TryParse(code, true, out type) && Enum.IsDefined(typeof(FrameType), type))
                {
                    return type;
                }
                return FrameType.Projection;
            }
        }

        /// <summary>The plane through the Projection Plane Origin (2001,9004) spanned by the view's x and y axes.</summary>
        public Plane3d ProjectionPlane
        {
            get
            {
                double[] origin = Store.ReadDoubles(DataObjectModelFactory.ProjectionPlaneOriginTag);
                Point3d point = origin != null && origin.Length >= 3 ? new Point3d(origin[0], origin[1], origin[2]) : new Point3d(0.0, 0.0, 0.0);
                Vector3d[] axes = Axes;
                return new Plane3d(point, axes[0], axes[1]);
            }
        }

        public Vector3d ViewDirection
        {
            get { return Axes[2]; }
        }

        /// <summary>The slab along the view direction, relative to the projection plane (mm).</summary>
        public Range SlabLowerUpper
        {
            get { return ReadSlab(0.0); }
            set { WriteSlab(value); }
        }

        /// <summary>The visible area (mm): ReferenceExtent / Magnification; setting it sets the magnification.</summary>
        public Size2d Extent
        {
            get { return ReferenceExtent / Magnification; }

            set
            {
                if (value.Width > 0.0)
                {
                    Magnification = ReferenceExtent.Width / value.Width;
                }
            }
        }

        /// <summary>The visible area at zoom 1 (Reference Extent (2001,9006)).</summary>
        public Size2d ReferenceExtent
        {
            get { return ReadReferenceExtent(); }
        }
    }

    /// <summary>A perspective view from an eye at a view distance, with a slab along the viewing rays.</summary>
    public class ConeGeometryModel : ViewGeometryModel
    {
        internal ConeGeometryModel(ModelStore store)
            : base(store)
        {
        }

        /// <summary>The slab as distances from the eye (mm).</summary>
        public Range SlabLowerUpper
        {
            get { return ReadSlab(Math.Abs(ViewDistance)); }
            set { WriteSlab(value); }
        }

        /// <summary>The eye distance: ReferenceViewDistance / Magnification; setting it sets the magnification.</summary>
        public double ViewDistance
        {
            get { return ReferenceViewDistance / Magnification; }

            set
            {
                if (value != 0.0)
                {
                    Magnification = Math.Abs(ReferenceViewDistance / value);
                }
            }
        }

        /// <summary>The eye distance at zoom 1 (Reference View Distance (2001,9007)); default 1000 mm.</summary>
        public double ReferenceViewDistance
        {
            get
            {
                double distance = Store.ReadDouble(DataObjectModelFactory.ReferenceViewDistanceTag, 1000.0);
                return distance != 0.0 ? distance : 1000.0;
            }
        }
    }

    /// <summary>A curved (ribbon) view: an x extent along the curve and a y range across it.</summary>
    public class RibbonGeometryModel : ViewGeometryModel
    {
        internal RibbonGeometryModel(ModelStore store)
            : base(store)
        {
        }

        public Range SlabLowerUpper
        {
            get { return ReadSlab(0.0); }
        }

        /// <summary>The length shown along the ribbon: ReferenceExtent.Width / Magnification.</summary>
        public double XExtent
        {
            get { return ReferenceExtent.Width / Magnification; }

            set
            {
                if (value > 0.0)
                {
                    Magnification = ReferenceExtent.Width / value;
                }
            }
        }

        /// <summary>The range shown across the ribbon: length ReferenceExtent.Height / Magnification about the Ribbon Y Centre (2001,9008).</summary>
        public Range YExtent
        {
            get
            {
                double center = Store.ReadDouble(DataObjectModelFactory.RibbonYCenterTag, 0.0);
                return Range.FromLengthAndCenter(ReferenceExtent.Height / Magnification, center);
            }

            set
            {
                if (value != null && value.Length > 0.0)
                {
                    BeginUpdate();
                    Store.WriteDoubles(DataObjectModelFactory.RibbonYCenterTag, "FD", value.Center);
                    Magnification = ReferenceExtent.Height / value.Length;
                    EndUpdate();
                }
            }
        }

        public Size2d ReferenceExtent
        {
            get { return ReadReferenceExtent(); }
        }
    }

    /// <summary>How a scene is rendered; the plain visual has no render mode of its own.</summary>
    public class VisualModel : DataObjectModel
    {
        internal VisualModel(ModelStore store)
            : base(store)
        {
        }

        public virtual bool HasOpacityMap
        {
            get { return false; }
        }
    }

    public class MaximumIntensityProjectionModel : VisualModel
    {
        internal MaximumIntensityProjectionModel(ModelStore store)
            : base(store)
        {
        }
    }

    public class MinimumIntensityProjectionModel : VisualModel
    {
        internal MinimumIntensityProjectionModel(ModelStore store)
            : base(store)
        {
        }
    }

    public class AverageIntensityProjectionModel : VisualModel
    {
        internal AverageIntensityProjectionModel(ModelStore store)
            : base(store)
        {
        }
    }

    public class SummedIntensityModel : VisualModel
    {
        internal SummedIntensityModel(ModelStore store)
            : base(store)
        {
        }
    }

    /// <summary>Volume rendering that blends samples by an opacity map.</summary>
    public class OpacityBlendModel : VisualModel
    {
        internal OpacityBlendModel(ModelStore store)
            : base(store)
        {
        }

        public override bool HasOpacityMap
        {
            get { return true; }
        }

        public OpacityMapModel OpacityMap
        {
            get { return Store.GetModel(s => new OpacityMapModel(s)); }
        }
    }

    /// <summary>Opacity blending with shading.</summary>
    public class ShadedOpacityBlendModel : OpacityBlendModel
    {
        internal ShadedOpacityBlendModel(ModelStore store)
            : base(store)
        {
        }
    }

    /// <summary>Renders the surface where the values cross a threshold.</summary>
    public class IsoSurfaceModel : VisualModel
    {
        internal IsoSurfaceModel(ModelStore store)
            : base(store)
        {
        }

        public double Threshold
        {
            get { return Store.ReadDouble(DataObjectModelFactory.IsoSurfaceThresholdTag, 0.0); }
            set { Store.WriteDoubles(DataObjectModelFactory.IsoSurfaceThresholdTag, "FD", value); }
        }
    }

    /// <summary>The opacity window: values from Level - Width/2 to Level + Width/2 ramp from transparent to opaque.</summary>
    public class OpacityMapModel : DataObjectModel
    {
        internal OpacityMapModel(ModelStore store)
            : base(store)
        {
        }

        public double Width
        {
            get { return Store.ReadDouble(DataObjectModelFactory.OpacityWindowWidthTag, 1000.0); }
            set { Store.WriteDoubles(DataObjectModelFactory.OpacityWindowWidthTag, "FD", value); }
        }

        public double Level
        {
            get { return Store.ReadDouble(DataObjectModelFactory.OpacityWindowLevelTag, 500.0); }
            set { Store.WriteDoubles(DataObjectModelFactory.OpacityWindowLevelTag, "FD", value); }
        }
    }

    /// <summary>
    /// The data views of a viewer: a presentation state per pin (e.g. UNDERLYING, SUPERIMPOSED), optionally
    /// per cell (IPoint). The host sets them with SetPresentationState.
    /// </summary>
    public class DataViewsModel
    {
        private readonly List<string> pins = new List<string>();
        private readonly List<Entry> entries = new List<Entry>();

        /// <summary>The pins, in the order they were first given a presentation state.</summary>
        public string[] Pins
        {
            get { return pins.ToArray(); }
        }

        /// <summary>Sets the presentation state of a pin for every cell that has none of its own.</summary>
        public void SetPresentationState(string pin, IDataObject presentationState)
        {
            SetPresentationState(pin, null, presentationState);
        }

        /// <summary>Sets the presentation state of a pin in one cell (point null: every cell without its own).</summary>
        public void SetPresentationState(string pin, IPoint point, IDataObject presentationState)
        {
            if (pin == null)
            {
                throw new ArgumentNullException("pin");
            }
            entries.RemoveAll(e => e.Pin == pin && Equals(e.Point, point));
            if (presentationState != null)
            {
                entries.Add(new Entry { Pin = pin, Point = point, PresentationState = presentationState });
                if (!pins.Contains(pin))
                {
                    pins.Add(pin);
                }
            }
        }

        /// <summary>The presentation state model of the pin in the cell; null when the pin has none there.</summary>
        public PresentationStateModel PresentationState(string pin, IPoint point)
        {
            if (pin == null)
            {
                return null;
            }
            Entry entry = entries.Find(e => e.Pin == pin && point != null && point.Equals(e.Point))
                ?? entries.Find(e => e.Pin == pin && e.Point == null);
            return entry == null ? null : DataObjectModelFactory.CreateInstance<PresentationStateModel>(entry.PresentationState);
        }

        private class Entry
        {
            public string Pin;
            public IPoint Point;
            public IDataObject PresentationState;
        }
    }

    /// <summary>
    /// The model of a viewer: its data views, selected cell, frame of reference, application context and GUI
    /// actions. Making one registers it as the model of its viewer (GetViewerModel).
    /// </summary>
    public class ViewerModel
    {
        private const string UnderlayPin = "UNDERLYING";
        private const string OverlayPin = "SUPERIMPOSED";

        /// <summary>The render-mode actions and the Scene Visual code each switches to.</summary>
        private static readonly Dictionary<string, string> RenderModeActions = new Dictionary<string, string>
        {
            { "action.view.projection.maximumintensity", "MIP" },
            { "action.view.opacityblend", "OPACITYBLEND" },
            { "action.view.shadedopacityblend", "SHADEDOPACITYBLEND" },
            { "action.view.isosurface", "ISOSURFACE" }
        };

        private static readonly ConditionalWeakTable<IInitialize, ViewerModel> Models = new ConditionalWeakTable<IInitialize, ViewerModel>();

        private object applicationContext;

        public ViewerModel(IInitialize viewer)
        {
            if (viewer == null)
            {
                throw new ArgumentNullException("viewer");
            }
            Viewer = viewer;
            DataViewsModel = new DataViewsModel();
            lock (Models)
            {
                Models.Remove(viewer);
                Models.Add(viewer, this);
            }
        }

        /// <summary>The model of the viewer; null when the viewer is null or has none.</summary>
        public static ViewerModel GetViewerModel(IInitialize viewer)
        {
            ViewerModel model;
            return viewer != null && Models.TryGetValue(viewer, out model) ? model : null;
        }

        public object Viewer { get; private set; }

        /// <summary>The application context: the one set, else the viewer's own (IGetApplicationContext).</summary>
        public object ApplicationContext
        {
            get
            {
                if (applicationContext != null)
                {
                    return applicationContext;
                }
                IGetApplicationContext owner = Viewer as IGetApplicationContext;
                return owner == null ? null : owner.ApplicationContext;
            }

            set
            {
                applicationContext = value;
            }
        }

        public DataViewsModel DataViewsModel { get; private set; }

        public IPoint SelectedPoint { get; set; }

        public string FrameOfReferenceUid { get; set; }

        /// <summary>The pin whose presentation state carries the view geometry, when the host fixes one.</summary>
        public string GeometryPin { get; set; }

        /// <summary>The geometry pin: the one set, else UNDERLYING when there is such a data view, else the first pin.</summary>
        public string GetGeometryPin()
        {
            if (!string.IsNullOrEmpty(GeometryPin))
            {
                return GeometryPin;
            }
            string[] pins = DataViewsModel.Pins;
            if (Array.IndexOf(pins, UnderlayPin) >= 0)
            {
                return UnderlayPin;
            }
            return pins.Length > 0 ? pins[0] : null;
        }

        /// <summary>
        /// Triggers the action of the ident found in the viewer's, else the application context's, GUI models,
        /// when it is there and enabled. A render-mode action (maximum intensity projection, opacity blend,
        /// shaded opacity blend, iso surface) also switches the scene visual of the selected cell's data views:
        /// with the suffix ".underlay" the UNDERLYING one, with ".overlay" the SUPERIMPOSED one, else all; the
        /// other render-mode actions of that suffix become inactive.
        /// </summary>
        public void ActivateAction(string actionIdent)
        {
            GuiAction action = FindAction(actionIdent);
            if (action == null || !action.Enabled)
            {
                return;
            }
            action.Activate();

            string suffix = string.Empty;
            string pin = null;
            string baseIdent;
            if (actionIdent.EndsWith(".underlay", StringComparison.Ordinal))
            {
                suffix = ".underlay";
                pin = UnderlayPin;
            }
            else if (actionIdent.EndsWith(".overlay", StringComparison.Ordinal))
            {
                suffix = ".overlay";
                pin = OverlayPin;
            }
            baseIdent = actionIdent.Substring(0, actionIdent.Length - suffix.Length);

            string code;
            if (!RenderModeActions.TryGetValue(baseIdent, out code))
            {
                return;
            }
            foreach (string other in RenderModeActions.Keys)
            {
                GuiAction otherAction = other == baseIdent ? null : FindAction(other + suffix);
                if (otherAction != null)
                {
                    otherAction.Active = false;
                }
            }
            foreach (string target in pin != null ? new[] { pin } : DataViewsModel.Pins)
            {
                PresentationStateModel presentationState = DataViewsModel.PresentationState(target, SelectedPoint);
                SceneModel scene = presentationState == null ? null : presentationState.Scene;
                if (scene != null)
                {
                    scene.VisualCode = code;
                }
            }
        }

        private GuiAction FindAction(string actionIdent)
        {
            if (string.IsNullOrEmpty(actionIdent))
            {
                return null;
            }
            IGuiModelProvider viewerModels = Viewer as IGuiModelProvider;
            GuiAction action = viewerModels == null || viewerModels.GuiModels == null ? null : viewerModels.GuiModels[actionIdent] as GuiAction;
            if (action == null)
            {
                IGuiModelProvider contextModels = ApplicationContext as IGuiModelProvider;
                action = contextModels == null || contextModels.GuiModels == null ? null : contextModels.GuiModels[actionIdent] as GuiAction;
            }
            return action;
        }
    }
}
