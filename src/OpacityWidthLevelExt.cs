/*
 * Shows and edits the opacity map width and level of a presentation state's visual. The getters
 * and setters reach the opacity map through a PresentationStateModel when the scene visual is a
 * ShadedOpacityBlendModel or an OpacityBlendModel, and NaN marks a value that could not be read.
 * Calculate formats the values with localized short labels, adding a modality prefix when several
 * views are shown. CreateEditor, CalculateEditorAnnotationValues and NotifyAnnotationValueChanged
 * form the interactive round trip. Initial values flow into two numeric boxes, and box edits are
 * written back, matched by the shared box-name constants.
 */
using System;
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using System.Text;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using System.Drawing;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using System.Collections.Generic;
using Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Interfaces.Utilities;

namespace Zentevik.RennoZo.Viewing.Annotators 
{
    public class OpacityWidthLevelExt : AnnotatorCalculatorBase 
    {
        // Tag name by MIP system to identify this Annotator.xml entry
        public const string EntryTagName = "OpacityWidthLevelExt";

        /// <summary>
        /// Short-label text IDs used both in the annotation text and in the editor; the literals OL
        /// and OW apply only when the text manager returns null.
        /// </summary>
        private const string levelTag = "string.tag.opacitymap.level.short";
        private const string widthTag = "string.tag.opacitymap.width.short";
        /// <summary>
        /// Editor box names; NotifyAnnotationValueChanged compares the identifier it receives
        /// against these to decide whether width or level is written.
        /// </summary>
        private const string levelBoxName = "opacityLevelLabel";
        private const string widthBoxName = "opacityWidthLabel";

        public override object Calculate(IDataObject dataObject, IDataObject presentationState, IVolume volume, object[] parameters) 
        {
            StringBuilder buf = new StringBuilder();
            object opacityWidthLevel = null;
            IHierarchicalDataObject volumedataObj = null;

            // NaN from either getter means that value could not be read, and that part is left out
            // of the text.
            double level = GetOpacityLevel(presentationState);
            double width = GetOpacityWidth(presentationState);

            if (!Double.IsNaN(level))
            {
                string levelLabel = DisplayEnvironment.Instance.TextManager.GetText(levelTag);
                if (levelLabel == null)
                {
                    levelLabel = "OL";
                }

                // Level is rounded to a whole number, e.g. 40.6 becomes "OL:41".
                opacityWidthLevel = string.Format("{0}:{1:0}", levelLabel, level);
            }

            if (!Double.IsNaN(width))
            {
                string widthLabel = DisplayEnvironment.Instance.TextManager.GetText(widthTag);
                if (widthLabel == null)
                {
                    widthLabel = "OW";
                }

                // Width is placed in front of the level text, e.g. "OW:400 OL:41"; if level was
                // NaN the null argument formats as empty, leaving "OW:400 " with a trailing space.
                opacityWidthLevel = string.Format("{1}:{2:0} {0}", opacityWidthLevel, widthLabel, width);
            }

            // In the volume path the data object used for modality is replaced by the streamed
            // volume set when it is streamable. A missing volume set or a null data object returns
            // an empty string, discarding the opacity text already built.
            if (volume != null)
            {
                if (volume.VolumeSet == null) 
                {
                    return buf.ToString();
                }
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStreamable = volumeSet as IDataObjectStreamable;
                if (dataObjectStreamable != null) 
                {
                    // This is used by late bind volume sets, which we will need to 
                    // convert back into a data object to get modality and iod names.
                    dataObject = dataObjectStreamable.StreamToDataObject();
                }
                if (dataObject == null) 
                {
                    return buf.ToString();
                }
                volumedataObj = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            //Get the modality from the dataObject 
            string modality = AnnoUtil.GetModality(dataObject,volumedataObj).ToUpper();
            //If multiple views are shown then Use the Modality based Annotator 
            if (MultiDataViews && IncludeHeader && opacityWidthLevel != null)
                buf.AppendFormat("{0}: ", modality);
            // With several views, IncludeHeader set and some opacity text, a modality prefix
            // precedes this, e.g. "PT: OW:400 OL:41"; a null value appends nothing, so with no
            // readable opacity values the result is empty.
            buf.AppendFormat("{0}", opacityWidthLevel);
            return buf.ToString();
        }

        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            //If we are rendering multiple data sets, Modality will be tagged with its abreviation
            MultiDataViews = (images.Length > 1);
            
            object[] annoValues = null;
            
            // Interactive index
            int interactiveIndex = 0;
            // The last parameter is the interactive index and anything unparsable falls back to 0;
            // MultiDataViews, set just above, is read by the single-image Calculate for the
            // modality prefix.
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    interactiveIndex = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    interactiveIndex = 0;
                }
            }

            // Only the interactive data set is evaluated, into a one-element array; an index
            // beyond the image count leaves the result null.
            for(int i=0; i<images.Length; ++i)
            {
                // Only run the one that is needed
                if( i == interactiveIndex)
                {
                    // Create it as a one point data
                    annoValues = new object[1];
                    annoValues[0] = Calculate(images[i],
                        presentationStates[i],volumes[i],
                        parameters);
                }
            }
            return annoValues;
        }

        /// <summary>
        /// Builds four editor elements: a width label and box, then a level label and box.
        /// initialValues follows the order produced by CalculateEditorAnnotationValues, with width
        /// at index 0 and level at index 1. With null initial values, both boxes start as empty
        /// strings.
        /// </summary>
        public override IInteractiveAnnotationView CreateEditor(IInteractiveAnnotationModel model, object[] initialValues, Font font)
        {
            ITextManager tm = DisplayEnvironment.Instance.TextManager;

            EditorElement widthLabel = new EditorElement(typeof(PmsLabel), levelBoxName, tm.GetText(widthTag));
            EditorElement widthBox = new EditorElement(typeof(PmsNumericUpDown), widthBoxName, (initialValues != null) ? initialValues[0] : "",null, 0, 65536, 0, 5);

            EditorElement levelLabel = new EditorElement(typeof(PmsLabel), widthBoxName, tm.GetText(levelTag));
            EditorElement levelBox = new EditorElement(typeof(PmsNumericUpDown), levelBoxName, (initialValues != null) ? initialValues[1] : "",null, 0, 65536, 0, 5);

            IList<EditorElement> elements = new List<EditorElement>(1);
            elements.Add(widthLabel);
            elements.Add(widthBox);
            elements.Add(levelLabel);
            elements.Add(levelBox);
            return new DoubleAnnotationEntryEditor(model, elements, font);
        }

        /// <summary>
        /// Returns {width, level} for the interactive presentation state, or null when the level
        /// cannot be read, so the editor then starts with empty boxes.
        /// </summary>
        public override object[] CalculateEditorAnnotationValues(IInteractiveAnnotationModel model)
        {
            object[] values = null;
            double ol = GetOpacityLevel(model.PresentationStates[GetInteractiveIndex(model)]);
            double ow = GetOpacityWidth(model.PresentationStates[GetInteractiveIndex(model)]);
            if (!Double.IsNaN(ol)) 
            {
                values = new object[] { ow, ol };
            }

            return values;
        }

        /// <summary>
        /// Expects value as a two-element array of a boxed decimal and a box name; the (decimal)
        /// unboxing throws InvalidCastException for any other boxed type, and a name matching
        /// neither box is ignored.
        /// </summary>
        public override void NotifyAnnotationValueChanged(object sender, object value)
        {
            IInteractiveAnnotationModel model = ((IInteractiveAnnotationView)sender).Model;
            object[] tmp = value as object[];

            if (tmp != null && tmp.Length == 2)
            {
                double dataValue = Convert.ToDouble((decimal)tmp[0]);
                string identifier = tmp[1] as string;
                if (identifier != null)
                {
                    if (identifier == widthBoxName)
                    {
                        // Writes into the interactive presentation state's visual, e.g. 350
                        // entered in the width box sets OpacityMap.Width to 350.0.
                        SetOpacityWidth(model.PresentationStates[GetInteractiveIndex(model)], dataValue);
                    }
                    else if (identifier == levelBoxName)
                    {
                        SetOpacityLevel(model.PresentationStates[GetInteractiveIndex(model)], dataValue);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the level from the scene visual of a PresentationStateModel wrapping the
        /// presentation state. NaN is returned when the state, model, scene or visual is null, or
        /// when the visual is neither blend type. If both casts match, the OpacityBlendModel value,
        /// checked second, is the one returned.
        /// </summary>
        private double GetOpacityLevel(IDataObject presentationState)
        {
            double oLevel = Double.NaN;
            if (presentationState != null)
            {
                var pModel = DataObjectModelFactory.CreateInstance<PresentationStateModel>(presentationState);
                if (pModel != null && pModel.Scene != null)
                {
                    var visModel = pModel.Scene.Visual;
                    if (visModel != null)
                    {
                        var shadedBlendModel = visModel as ShadedOpacityBlendModel;
                        if (shadedBlendModel != null)
                        {
                            oLevel = shadedBlendModel.OpacityMap.Level;
                        }
                        var blendModel = visModel as OpacityBlendModel;
                        if (blendModel != null)
                        {
                            oLevel = blendModel.OpacityMap.Level;
                        }
                    }
                }
            }
            return oLevel;
        }

        /// <summary>
        /// Writes the level into whichever blend model types the visual matches, and changes
        /// nothing when the presentation state, model, scene or visual is missing.
        /// </summary>
        private void SetOpacityLevel(IDataObject presentationState, double value)
        {
            if (presentationState != null)
            {
                var pModel = DataObjectModelFactory.CreateInstance<PresentationStateModel>(presentationState);
                if (pModel != null && pModel.Scene != null)
                {
                    var visModel = pModel.Scene.Visual;
                    if (visModel != null)
                    {
                        var shadedBlendModel = visModel as ShadedOpacityBlendModel;
                        if (shadedBlendModel != null)
                        {
                            shadedBlendModel.OpacityMap.Level = value;
                        }
                        var blendModel = visModel as OpacityBlendModel;
                        if (blendModel != null)
                        {
                            blendModel.OpacityMap.Level = value;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads the width the same way GetOpacityLevel reads the level, returning NaN when no
        /// blend model is found.
        /// </summary>
        private double GetOpacityWidth(IDataObject presentationState)
        {
            double oWidth = Double.NaN;
            if (presentationState != null)
            {
                var pModel = DataObjectModelFactory.CreateInstance<PresentationStateModel>(presentationState);
                if (pModel != null && pModel.Scene != null)
                {
                    var visModel = pModel.Scene.Visual;
                    if (visModel != null)
                    {
                        var shadedBlendModel = visModel as ShadedOpacityBlendModel;
                        if (shadedBlendModel != null)
                        {
                            oWidth = shadedBlendModel.OpacityMap.Width;
                        }
                        var blendModel = visModel as OpacityBlendModel;
                        if (blendModel != null)
                        {
                            oWidth = blendModel.OpacityMap.Width;
                        }
                        if (visModel.HasOpacityMap)
                        {
                            return oWidth;
                        }
                    }
                }
            }
            return oWidth;
        }

        /// <summary>
        /// Write counterpart of GetOpacityWidth; nothing changes when the presentation state,
        /// model, scene or visual is missing.
        /// </summary>
        private void SetOpacityWidth(IDataObject presentationState, double value)
        {
            if (presentationState != null)
            {
                var pModel = DataObjectModelFactory.CreateInstance<PresentationStateModel>(presentationState);
                if (pModel != null && pModel.Scene != null)
                {
                    var visModel = pModel.Scene.Visual;
                    if (visModel != null)
                    {
                        var shadedBlendModel = visModel as ShadedOpacityBlendModel;
                        if (shadedBlendModel != null)
                        {
                            shadedBlendModel.OpacityMap.Width = value;
                        }
                        var blendModel = visModel as OpacityBlendModel;
                        if (blendModel != null)
                        {
                            blendModel.OpacityMap.Width = value;
                        }
                    }
                }
            }
        }
    }
}
