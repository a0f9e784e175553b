/*
 * Shows the current zoom factor of a volume view as "label: value" text, and lets the user change
 * it through an editor made of a label and a numeric box. The viewer model is found through the
 * ImageInfo2DAnnotator's container, and the zoom is read from the presentation state at the
 * geometry pin and selected point. The editor is seeded by CalculateEditorAnnotationValues. When
 * the user edits it, NotifyAnnotationValueChanged calls SetZoomFactor. SetZoomFactor divides the
 * extents or view distances of the geometry behind every pin by the ratio of new to current zoom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Mathematical;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo;
using Zentevik.RennoZo.Viewing.Utils;
using Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess;


namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Zoom Factor annotator.
    /// </summary>
    public class ZoomFactorExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "ZoomFactorExt";
        /// <summary>
        /// Resource id used both for the annotation label and for the editor label; only Calculate
        /// falls back to the literal "Zoom" when the lookup yields null or empty.
        /// </summary>
        private const string zoomTextId = "string.interaction.petobliquezoom";

        /// <summary>
        /// Calculate the zoom factor
        /// </summary>
        /// <param name="image">the data object</param>
        /// <param name="presentationState">the presentation state data object</param>
        /// <param name="volume">the volume</param>
        /// <param name="parameters">The optional parameters - not used</param>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder stringBuilder = new StringBuilder();

            string annotationMsg = TextManager.Instance.GetText(zoomTextId);

            if (string.IsNullOrEmpty(annotationMsg))
            {
                annotationMsg = "Zoom";
            }

            // Returns null, not an empty string, when the annotator, viewer model or presentation
            // state cannot be resolved, so these cases differ from "no text".
            ImageInfo2DAnnotator imageInfo2DAnnotator = this.Annotator as ImageInfo2DAnnotator;

            if (imageInfo2DAnnotator == null)
            {
                return null;
            }

            ViewerModel model = ViewerModel.GetViewerModel(imageInfo2DAnnotator.Container as IInitialize);

            if (model == null)
            {
                return null;
            }

            PresentationStateModel pStateModel = model.DataViewsModel.PresentationState(NmViewGeometryUtil.GetGeometryPin(model), model.SelectedPoint);

            if (pStateModel == null)
            {
                return null;
            }

            // With an image, nothing is appended, so the result is an empty string whether or not
            // a scene exists; only the volume path can produce text.
            if (image != null)
            {
                if (pStateModel.Scene == null)
                {
                    return string.Empty;
                }
            }
            else if (volume != null)
            {
                double zf = GetZoomFactor(model);

                if (!double.IsNaN(zf))
                {
                    // Three decimals are always shown, for example a zoom of 1.5 gives "Zoom:
                    // 1.500"; a NaN zoom (no scene) leaves the result empty.
                    stringBuilder.AppendFormat(@"{0}: {1:0.000}", annotationMsg, zf);
                }
            }

            return stringBuilder.ToString();
        }

        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            //
            // The moderator is not used for NM to determine if multiple tiles are shown
            // Multiple tiles are determined by the length of the images array
            //
            MultiDataViews = (images.Length > 1);

            // Stays null when the chosen index is not below images.Length, for example index 3
            // with two images, and that null is what the method returns.
            object[] values = null;
            int index = 0;
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // The last parameter selects the tile, for example { "a", "1" } picks the
                    // second image. A non-string or non-numeric value makes the cast or the parse
                    // throw, and the index falls back to 0.
                    index = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    index = 0;
                }
            }

            // presentationStates and volumes are indexed with the same i, so they must be at least
            // as long as images up to the chosen index.
            for (int i = 0; i < images.Length; i++)
            {
                if (i == index)
                {
                    values = new object[1];
                    values[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
                    break;
                }
            }

            return values;
        }

        /// <summary>
        /// Create editor
        /// </summary>
        /// <param name="model">the model</param>
        /// <param name="initialValues">the initial values</param>
        /// <param name="font">the font</param>
        public override IInteractiveAnnotationView CreateEditor(IInteractiveAnnotationModel model, object[] initialValues, Font font)
        {
            // These are the minimum and maximum values for the "zoom factor" input.

            ITextManager textManager = DisplayEnvironment.Instance.TextManager;

            const double zoomFactorMin = 0.05;
            const double zoomFactorMax = 20.0;

            IList<EditorElement> elements = new List<EditorElement>(2);
            EditorElement labelElement = new EditorElement(typeof(PmsLabel), "Zoom Factor Label", textManager.GetText(zoomTextId));
            // The initial value comes from CalculateEditorAnnotationValues; when that returned
            // null the box starts with an empty string.
            EditorElement rangeElement = new EditorElement(typeof(PmsNumericUpDown), "Zoom Factor Box", initialValues != null ? initialValues[0] : "", null, zoomFactorMin, zoomFactorMax, 3, Convert.ToDecimal(0.05));
            elements.Add(labelElement);
            elements.Add(rangeElement);

            return new AnnotationEntryEditor(model, elements, font);
        }

        /// <summary>
        /// Calculate values to initilize the zoom factor editor
        /// </summary>
        /// <param name="model">the annotation model</param>
        /// <returns>the array of values to initialize with, or null when not supported</returns>
        public override object[] CalculateEditorAnnotationValues(IInteractiveAnnotationModel model)
        {
            // Null is returned both when no viewer model is found and when the zoom is NaN, so the
            // editor then gets no initial value.
            object[] values = null;

            ViewerModel viewerModel = GetViewerModel(model);

            if (viewerModel == null)
            {
                return null;
            }
            //
            // Get zoom factor
            //
            double zoomFactor = GetZoomFactor(viewerModel);

            if (!double.IsNaN(zoomFactor))
            {
                values = new object[] { zoomFactor };
            }

            return values;
        }

        /// <summary>
        /// Handle the notification that the zoom factor value changed
        /// </summary>
        /// <param name="sender">Sender of the event, should be an AnnotationEntryEditor</param>
        /// <param name="value">the zoom factor value</param>
        public override void NotifyAnnotationValueChanged(object sender, object value)
        {
            IInteractiveAnnotationModel model = ((IInteractiveAnnotationView)sender).Model;

            SetZoomFactor(model, Convert.ToDouble(value));
        }


        /// <summary>
        /// Get the zoom factor, or NaN when not applicable
        /// </summary>
        private double GetZoomFactor(ViewerModel model)
        {
            // NaN is the "not applicable" marker returned when there is no presentation state or
            // scene; GetVolumeZoomPan fills it through the ref argument. The panning vector it
            // also fills is discarded.
            double zoomFactor = double.NaN;
            Vector3d panningFactor = new Vector3d();
            PresentationStateModel pStateModel = model.DataViewsModel.PresentationState(model.GetGeometryPin(), model.SelectedPoint);
            if (pStateModel != null && pStateModel.Scene != null)
            {
                NmViewGeometryUtil.GetVolumeZoomPan(model, ref zoomFactor, ref panningFactor);
            }
            return zoomFactor;
        }

        /// <summary>
        /// Set the zoom factor
        /// </summary>
        /// <param name="model">the annotation model</param>
        /// <param name="value">the value</param>
        private void SetZoomFactor(IInteractiveAnnotationModel model, double value)
        {
            // No value or less than or equal to 0
            if (model == null || value <= 0)
            {
                return;
            }

            ViewerModel viewerModel = GetViewerModel(model);

            double existingZoomFactor = GetZoomFactor(viewerModel);
            // The ratio is the new zoom over the current one, for example current 2.0 and new 3.0
            // give 1.5, so a frame extent of 300 by 300 becomes 200 by 200. With a NaN current
            // zoom the ratio stays 1 and the geometries are rewritten unchanged.
            double zoomRatio = 1;
            if (!double.IsNaN(existingZoomFactor))
            {
                zoomRatio = value / existingZoomFactor;
            }

            PresentationStateModel[] states = GetPresentationStates(viewerModel);

            int statesLength = states.Length;
            // These arrays keep each geometry's values from before the change; each slot is only
            // read back within the same loop iteration.
            SceneModel[] scenes = new SceneModel[statesLength];
            ViewGeometryModel[] geometries = new ViewGeometryModel[statesLength];
            double[] viewDistances = new double[statesLength];
            Range[] ranges = new Range[statesLength];
            Size2d[] extents = new Size2d[statesLength];
            if (states != null)
            {
                for (int i=0; i< statesLength; i++)
                {
                    scenes[i] = states[i] != null ? states[i].Scene : null;
                    geometries[i] = scenes[i] != null ? scenes[i].ViewGeometry : null;
                    // Only frame, cone and ribbon geometries are rescaled; a null state or scene,
                    // or any other geometry type, is skipped.
                    if (geometries[i] is FrameGeometryModel)
                    {
                        FrameGeometryModel fgeom = geometries[i] as FrameGeometryModel;
                        extents[i] = fgeom.Extent;
                        fgeom.Extent = extents[i] / zoomRatio;
                    }
                    else if (geometries[i] is ConeGeometryModel)
                    {
                        ConeGeometryModel cgeom = geometries[i] as ConeGeometryModel;
                        viewDistances[i] = cgeom.ViewDistance;
                        Range slabRange = cgeom.SlabLowerUpper;
                        // The slab bounds are kept as offsets from the absolute view distance so
                        // the slab moves with the eye. For example, distance 100 with slab 90..110
                        // gives offsets -10 and +10; at ratio 2 the distance becomes 50 and the
                        // new range is built from 60 and 40.
                        double lowerSlab = slabRange.Lower - Math.Abs(cgeom.ViewDistance);
                        double upperSlab = slabRange.Upper - Math.Abs(cgeom.ViewDistance);
                        double vd = viewDistances[i] / zoomRatio;
                        Range newSlabRange = new Range(new double[] { Math.Abs(vd) + upperSlab, Math.Abs(vd) + lowerSlab });
                        
                        // The slab and view distance are both assigned inside one
                        // BeginUpdate/EndUpdate pair.
                        cgeom.BeginUpdate();
                        cgeom.SlabLowerUpper = newSlabRange;
                        cgeom.ViewDistance = vd;
                        cgeom.EndUpdate();
                    }
                    else if (geometries[i] is RibbonGeometryModel)
                    {
                        RibbonGeometryModel rgeom = geometries[i] as RibbonGeometryModel;
                        ranges[i] = rgeom.YExtent;
                        // The viewDistances slot is reused here to hold the ribbon's original
                        // XExtent.
                        viewDistances[i] = rgeom.XExtent;
                        rgeom.BeginUpdate();
                        rgeom.XExtent = viewDistances[i] / zoomRatio;
                        // The Y extent shrinks around its own centre, for example length 200
                        // centred at 0 becomes length 100 centred at 0 at ratio 2.
                        rgeom.YExtent = Range.FromLengthAndCenter(ranges[i].Length / zoomRatio, ranges[i].Center);
                        rgeom.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the model's annotator is not an ImageInfo2DAnnotator; the model itself
        /// must not be null.
        /// </summary>
        private ViewerModel GetViewerModel(IInteractiveAnnotationModel model)
        {
            ImageInfo2DAnnotator imageInfo2DAnnotator = model.Annotator as ImageInfo2DAnnotator;

            if (imageInfo2DAnnotator == null)
            {
                return null;
            }

            return ViewerModel.GetViewerModel(imageInfo2DAnnotator.Container as IInitialize);
        }

        private PresentationStateModel[] GetPresentationStates(ViewerModel viewerModel)
        {
            // One state is built per pin at the selected point; a pin with no state gives a null
            // entry, which the loop above leaves as it is.
            string[] pins = viewerModel.DataViewsModel.Pins;

            // States follow the order of Pins, so SetZoomFactor rescales the view behind every
            // pin, not only the pin used to read the current zoom.
            PresentationStateModel [] states = new PresentationStateModel[pins.Length];
            IPoint point = viewerModel.SelectedPoint;
            for (int i = 0; i < pins.Length; i++)
            {
                states[i] = viewerModel.DataViewsModel.PresentationState(pins[i], point);
            }
            return states;
        }
    }
}
