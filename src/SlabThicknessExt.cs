/*
 * Shows and edits the slab thickness of a volume view as an annotation. Calculate returns text
 * only when given a volume and no image. In that case it streams the volume set, sets Modality
 * from the source image, and writes the optional prefix followed by the thickness read from the
 * presentation state. For editing, CalculateEditorAnnotationValues reads the current thickness
 * from the scene's view geometry. CreateEditor builds a label, a numeric box and a unit label
 * bounded by the viewer's minimal thickness and 200. NotifyAnnotationValueChanged writes the
 * edited value back into the frame geometry, keeping the slab's centre.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Mathematical;

using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;

using Zentevik.PmsMip.Public.Interfaces.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.RennoZo.Viewing.Utils;
using Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class SlabThicknessExt : AnnotatorCalculatorBase
    {
        #region ConstructorsAPI

        public const string EntryTagName = "SlabThicknessExt";

        public SlabThicknessExt() : base()
        {
            // Registers 0x00189104 with the base class through AddTag.
            AddTag(0x00189104u);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Bounds for the editor's numeric box. CreateEditor overwrites both on each call, so the
        /// initial maximum of 10000 is replaced by 200 before any editor uses it.
        /// </summary>
        private double minimumValue;
        private double maximumValue = 10000;

        #endregion

        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder sb = new StringBuilder();

            IDataObject dataObject = image;
            bool active = true;

            string prefix = string.Empty;
            // The prefix is looked up only when the base class asks for a header. A null lookup
            // falls back to "SW: ", while an empty one stays empty.
            if (IncludeHeader)
            {
                prefix = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.slicethickness");

                if (prefix == null)
                {
                    prefix = "SW: ";
                }
            }

            // With an image the method returns null, so thickness text comes only from the volume
            // path.
            if (image != null)
            {
                dataObject = image;
                return null;
            }
            else if (volume != null)
            {
                // The early exits on this path return an empty string instead of null.
                if (volume.VolumeSet == null)
                {
                    return sb.ToString();
                }
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStreamable = volumeSet as IDataObjectStreamable;
                if (dataObjectStreamable != null)
                {
                    dataObject = dataObjectStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return sb.ToString();
                }

                IDataObject firstOriginalImage = volume.VolumeSet.Volumes[0].OriginalImages[0];

                // active is cleared only on this path. When both image and volume are null, it
                // stays true and the method returns null inside the try after setting Modality.
                active = false;
            }

            try
            {
                IDataObject sourceImage = CalculatorBase.GetSourceImage(image, volume);
                Modality = AnnoUtil.GetModality(sourceImage).ToUpper();

                if (active)
                {
                    return null;
                }

                // Example: with the default prefix and a thickness object that formats as 5, the
                // text is "SW: 5"; the object is formatted by its own ToString.
                object slabThickness =AnnoUtil.GetSlabThickness(presentationState);
                sb.AppendFormat("{0}{1}", prefix, slabThickness);
            }

            catch (Exception)
            {
                // Exceptions give null, not an empty string.
                return null;
            }

            return sb.ToString();
        }

        /// <summary>
        /// No editor is built when the first initial value is positive infinity, which
        /// GetSlabThickness reports for NoLocalization frames. That value is unboxed to double, so
        /// it must be a boxed double.
        /// </summary>
        public override IInteractiveAnnotationView CreateEditor(IInteractiveAnnotationModel model, object[] initialValues, Font font)
        {
            if (initialValues != null && Double.IsPositiveInfinity((double)initialValues[0]))
            {
                return null;
            }

            // The lower bound depends on the viewer, passed as IAttachmentContainer, and the
            // as-cast gives null when the viewer is not one. The upper bound is fixed at 200.
            minimumValue = NmViewGeometryUtil.GetMinimalSlabThickness(model.Viewer as IAttachmentContainer);
            maximumValue = 200;

            ITextManager textManager = DisplayEnvironment.Instance.TextManager;
            EditorElement displayLabel = new EditorElement(typeof(PmsLabel), "slabThicknessFrontLabel", textManager.GetText("string.tag.slab.thickness.long"));

            EditorElement unitLabel = new EditorElement(typeof(PmsLabel), "slabThicknessEndLabel", textManager.GetText("string.unit.si.millimeter.short"));

            // The numeric box receives the initial thickness, or NaN when there are no initial
            // values, together with the minimum and maximum just computed.
            EditorElement editorArea = new EditorElement(typeof(PmsNumericUpDown), "slabThicknessNumericBox", (initialValues != null ? initialValues[0] : Double.NaN), null, minimumValue, maximumValue, 1, new decimal(1));


            // Elements are added as front label, numeric box and end label, and handed to the
            // editor in that order.
            IList<EditorElement> elementList = new List<EditorElement>(1);
            elementList.Add(displayLabel);
            elementList.Add(editorArea);
            elementList.Add(unitLabel);

            return new AnnotationEntryEditor(model, elementList, font);
        }

        public override void NotifyAnnotationValueChanged(object sender, object value)
        {
            IInteractiveAnnotationModel model = ((IInteractiveAnnotationView)sender).Model;
            ViewerModel viewerModel = ViewerModel.GetViewerModel(model.Viewer as IInitialize);
            SetSlabThickness(viewerModel, System.Convert.ToDouble(value));
        }

        public override object[] CalculateEditorAnnotationValues(IInteractiveAnnotationModel model)
        {
            // Reads the thickness from the presentation state at the model's interactive index.
            // NaN yields null, so no initial value is offered, while 0 and positive infinity are
            // passed through.
            int interactiveIndex = GetInteractiveIndex(model);

            object[] returnValue = null;
            double slabThickness = GetSlabThickness(model.PresentationStates[interactiveIndex]);

            if (!double.IsNaN(slabThickness))
            {
                returnValue = new object[] { slabThickness };
            }

            return returnValue;
        }

        /// <summary>
        /// Maps the scene's view geometry to a thickness: axial frames give 0 and NoLocalization
        /// frames give positive infinity. Other frame types, cone geometry and ribbon geometry give
        /// their slab range length. A missing state or scene, or any other geometry, gives NaN.
        /// </summary>
        private double GetSlabThickness(IDataObject presentationState)
        {
            double slabThickness = Double.NaN;

            if (presentationState != null)
            {
                IDataObject scene = PresentationAspectUtil.GetScene(presentationState);

                if (scene != null)
                {
                    SceneModel sceneModel = DataObjectModelFactory.CreateInstance<SceneModel>(scene);

                    ViewGeometryModel viewGeometryModel = sceneModel.ViewGeometry;
                    if (viewGeometryModel is FrameGeometryModel)
                    {
                        FrameGeometryModel geometryModel = viewGeometryModel as FrameGeometryModel;
                        switch (geometryModel.Type)
                        {
                            case FrameType.Axial:
                                slabThickness = 0.0;
                                break;

                            case FrameType.NoLocalization:
                                slabThickness = Double.PositiveInfinity;
                                break;

                            // Projection shares the default branch, so every frame type other than
                            // Axial and NoLocalization uses the slab range length.
                            case FrameType.Projection:
                            default:
                                Range range = geometryModel.SlabLowerUpper;
                                slabThickness = range.Length;
                                break;
                        }
                    }
                    else if (viewGeometryModel is ConeGeometryModel)
                    {
                        ConeGeometryModel geometryModel = viewGeometryModel as ConeGeometryModel;
                        Range range = geometryModel.SlabLowerUpper;
                        slabThickness = range.Length;
                    }
                    else if (viewGeometryModel is RibbonGeometryModel)
                    {
                        RibbonGeometryModel geometryModel = viewGeometryModel as RibbonGeometryModel;
                        slabThickness = geometryModel.SlabLowerUpper.Length;
                    }
                }
            }

            return slabThickness;
        }

        /// <summary>
        /// The presentation state is chosen by the viewer's geometry pin and selected point. Only
        /// frame geometry is written; cone or ribbon views, NaN and positive infinity leave the
        /// slab unchanged.
        /// </summary>
        private void SetSlabThickness(ViewerModel viewerModel, double value)
        {
            if (viewerModel != null)
            {
                PresentationStateModel presentationState = viewerModel.DataViewsModel.PresentationState(NmViewGeometryUtil.GetGeometryPin(viewerModel), viewerModel.SelectedPoint);
                FrameGeometryModel frameGeometryModel = presentationState.Scene.ViewGeometry as FrameGeometryModel;
                if ((frameGeometryModel != null) && (!double.IsNaN(value)) && (!double.IsPositiveInfinity(value)))
                {
                    Range slabLowerUpper = frameGeometryModel.SlabLowerUpper;
                    // The new range keeps the old centre and takes the edited value as its length,
                    // so the slab grows or shrinks about that centre.
                    frameGeometryModel.SlabLowerUpper = Range.FromLengthAndCenter(value, slabLowerUpper.Center);
                }
            }
        }
        
    }
}
