using System;
using System.Drawing;
using System.Text;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// This class calculates the ISO Surface threshold.  The ISO Surface
    /// threshold will only be displayed if MPR is on.
    /// </summary>
    public class IsoSurfaceThresholdExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "IsoSurfaceThresholdExt";

        /// <summary>
        /// Resource key used both for the overlay label and for the editor label, so both read the
        /// same text.
        /// </summary>
        private const string ThresholdTag = "string.tag.isosurface.threshold.long";
        private string[] modalities;

        #region Inherited Methods

        /// <summary>
        /// Calculator the ISO Threshold for the ISO Surface visual.
        /// </summary>
        /// <param name="dataObject">data object</param>
        /// <param name="presentationState">presentation state object</param>
        /// <param name="volume">volume object</param>
        /// <param name="parameters">parameters</param>
        /// <returns>string containing the ISO Surface threshold.</returns>
        public override object Calculate(IDataObject dataObject, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder builder = new StringBuilder();
            string annotationValue = string.Empty;
            IHierarchicalDataObject firstFrame = null;

            // NaN means no iso-surface visual is present; the annotation then stays empty.
            double threshold = GetIsoThreshold(presentationState);
            if (!double.IsNaN(threshold))
            {
                Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.ITextManager textManager = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager;
                string thresholdLabel = textManager.GetText(ThresholdTag);
                if (!string.IsNullOrEmpty(thresholdLabel))
                {
                    // Example: label "Threshold" and value 120 give "Threshold: 120"; without a
                    // label only "120" is shown.
                    annotationValue = string.Format("{0}: {1}", thresholdLabel, threshold);
                }
                else
                {
                    annotationValue = string.Format("{0}", threshold);
                }
            }

            // The volume lookup below only sets Modality; the returned text depends on the
            // threshold alone.
            if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return builder.ToString();
                }

                // The Annotator infrastructure tries to get the distance measure value not once
                // but two times: first to have the estimated value and second to get the measure
                // from Calibration APP (this is done to have the same annotation value in case
                // of SHARED annotation) thus StreamDataObject is called twice on data streamer.
                // IDataObject returned by first call to StreamToDataObject is used here while
                // second call returns a null IDataObject, so a null keeps the object passed in.
                IVolumeSet volumeSet = volume.VolumeSet;

                Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable volSetDataObjectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetDataObjectStreamable != null)
                {
                    dataObject = volSetDataObjectStreamable.StreamToDataObject() ?? dataObject;
                }

                // An unstreamable set with a null input object stops here with an empty string,
                // not the threshold text.
                if (dataObject == null)
                {
                    return builder.ToString();
                }

                // Assumes at least one volume with one original image; an empty set throws, since
                // nothing here catches.
                firstFrame = volume.VolumeSet.Volumes[0].OriginalImages[0]
                     as IHierarchicalDataObject;
            }

            // Throws if dataObject is null and no volume was given, because nothing here guards
            // it.
            Modality = AnnoUtil.GetModality(dataObject, firstFrame).ToUpper();
            builder.AppendFormat("{0}", annotationValue);

            // The builder copy is discarded; annotationValue is the result.
            return annotationValue;
        }


        /// <summary>
        /// Creates an editatble entry to be displayed in the Annotation Dialog.
        /// </summary>
        /// <param name="model">Interactive Annotation Model</param>
        /// <param name="initialValues">Array of default values</param>
        /// <param name="font">Font to be used on entry</param>
        /// <returns>IInteractiveAnnotationView instance.</returns>
        public override IInteractiveAnnotationView CreateEditor(IInteractiveAnnotationModel model, object[] initialValues, Font font)
        {
            Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.ITextManager textManager = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager;
            EditorElement isothresholdLabel = new EditorElement(typeof(PmsLabel), "isoThresholdLabel", textManager.GetText(ThresholdTag));
            // The spin box is bounded to 0 through 65536; initialValues[0] is read without a
            // length check, so an empty array throws.
            EditorElement isothresholdNumericBox = new EditorElement(
                typeof(PmsNumericUpDown), "isoThresholdNumericBox", (initialValues != null) ? initialValues[0] : "", null, 0, 65536);

            // Capacity 1 is only a starting size; the list grows to hold both elements.
            System.Collections.Generic.IList<EditorElement> elements = new System.Collections.Generic.List<EditorElement>(1);
            elements.Add(isothresholdLabel);
            elements.Add(isothresholdNumericBox);

            return new AnnotationEntryEditor(model, elements, font);
        }

        /// <summary>
        /// Provides the real annotation values based on the specified editor.
        /// </summary>
        /// <param name="model">interactive annotation model</param>
        /// <returns>Array containing the committable annotation values.</returns>
        public override object[] CalculateEditorAnnotationValues(IInteractiveAnnotationModel model)
        {
            Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.ITextManager textManager = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager;

            object[] values = null;
            // Reads from the presentation state at the interactive index so the editor starts from
            // the same visual the overlay reports.
            double threshold = GetIsoThreshold(model.PresentationStates[GetInteractiveIndex(model)]);
            if (!double.IsNaN(threshold))
            {
                // A null return tells the caller there is no iso-surface to edit.
                values = new object[] { threshold };
            }
            return values;
        }

        /// <summary>
        /// Notfies the model of a changed value.
        /// </summary>
        /// <param name="sender">interactive annotation view</param>
        /// <param name="value">current NumericUpDown value</param>
        public override void NotifyAnnotationValueChanged(object sender, object value)
        {
            IInteractiveAnnotationView view = (IInteractiveAnnotationView)sender;
            IInteractiveAnnotationModel model = view.Model;

            SetIsoThreshold(model.PresentationStates[GetInteractiveIndex(model)], Convert.ToDouble(value));
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns NaN when the state, its scene or an iso-surface visual is missing.
        /// </summary>
        private double GetIsoThreshold(IDataObject presentationState)
        {
            double threshold = double.NaN;
            if (presentationState != null)
            {
                Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.PresentationStateModel presentationModel
                    = Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.DataObjectModelFactory.
                        CreateInstance<Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.PresentationStateModel>(presentationState);
                if (presentationModel != null && presentationModel.Scene != null)
                {
                    Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.IsoSurfaceModel iso = presentationModel.Scene.Visual
                        as Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.IsoSurfaceModel;
                    if (iso != null)
                    {
                        threshold = iso.Threshold;
                    }
                }
            }
            return threshold;
        }

        /// <summary>
        /// No-op under the same conditions that make GetIsoThreshold return NaN.
        /// </summary>
        private void SetIsoThreshold(IDataObject presentationState, double value)
        {
            if (presentationState != null)
            {
                Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.PresentationStateModel presentationModel
                    = Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.DataObjectModelFactory.
                        CreateInstance<Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.PresentationStateModel>(presentationState);
                if (presentationModel != null && presentationModel.Scene != null)
                {
                    Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.IsoSurfaceModel iso = presentationModel.Scene.Visual
                        as Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.IsoSurfaceModel;
                    if (iso != null)
                    {
                        iso.Threshold = value;
                    }
                }
            }
        }
        #endregion
    }
}
