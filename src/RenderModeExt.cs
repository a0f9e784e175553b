/*
 * Produces the render-mode annotation text for a view, plus an editor that lets the user switch
 * render mode. The static constructor fills two maps keyed by visual model type: one maps to a
 * text key shown to the user, the other to the viewer action that selects that mode. Calculate and
 * CalculateEditorAnnotationValues look up the scene's visual type in the text map. CreateEditor
 * lists the texts of modes whose actions are enabled. When a text is picked,
 * NotifyAnnotationValueChanged maps it back to a type through TryGetValue, and SwitchTo fires the
 * matching action. Display text is always resolved through the current text manager, so the maps
 * hold keys rather than final strings.
 */
using System.Collections.Generic;
using System.Text;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;
using IHierarchicalDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
using IInitialize = Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC.IInitialize;
using IViewerInteraction = Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC.IViewerInteraction;
using ITextManager = Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.ITextManager;
using IGuiModelProvider = Zentevik.PmsMip.Public.Interfaces.Viewing.GuiModels.IGuiModelProvider;
using IVolume = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// RenderModeExt
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //----------------------------------------------------------------------------------------------
    public class RenderModeExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        // Type        : Constant
        // Scope       : Public
        //-----------------------------------------------------------------------------------------------
        public const string EntryTagName = "RenderModeExt";

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// RenderMode
        /// </summary>
        // Type        : Variable
        // Scope       : Private
        //-----------------------------------------------------------------------------------
        private static Dictionary<System.Type, string> possibleModes;
        /// <summary>
        /// Holds the same four types as possibleModes. SwitchTo indexes this map with a type that
        /// TryGetValue took from possibleModes, so a type added to one map must also be added to
        /// the other, or that lookup throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<System.Type, string> possibleActions;
        /// <summary>
        /// Text key for a mode that has no entry in either map; CreateEditor compares its resolved
        /// text with the current value to decide which choices to offer.
        /// </summary>
        private static string mprTag;
        /// <summary>
        /// Runs once, before the type is first used; the paired Add calls keep both maps' key sets
        /// equal, and Add throws if a type is added twice.
        /// </summary>
        static RenderModeExt() {
            mprTag = "string.tag.render.average.short";
            possibleModes = new Dictionary<System.Type, string>();
            possibleActions = new Dictionary<System.Type, string> ();
            possibleModes.Add (typeof(Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.MaximumIntensityProjectionModel), "string.tag.render.maximum.short");
            possibleActions.Add (typeof(Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.MaximumIntensityProjectionModel), "action.view.projection.maximumintensity");
            possibleModes.Add (typeof(Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.ShadedOpacityBlendModel), "string.tag.render.shadedopacityblend.short");
            possibleActions.Add (typeof(Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.ShadedOpacityBlendModel), "action.view.shadedopacityblend");
            possibleModes.Add (typeof(Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.OpacityBlendModel), "string.tag.render.opacityblend.short");
            possibleActions.Add (typeof(Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.OpacityBlendModel), "action.view.opacityblend");
            possibleModes.Add (typeof(Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.IsoSurfaceModel), "string.tag.render.iso.short");
            possibleActions.Add (typeof(Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.IsoSurfaceModel), "action.view.isosurface");
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Calculate method for RenderModeExt class
        /// </summary>
        // Output      : object
        // Scope       : public
        //-----------------------------------------------------------------------------------------------
        public override object Calculate(IDataObject dataObject, IDataObject presentationState, IVolume volume, params object[] parameters)
        {
            // Stays null when any input or lookup below is missing, and the format step then
            // writes it as an empty string.
            string value = null;
            StringBuilder result = new StringBuilder();

            IHierarchicalDataObject origImage = null;

            // Both a volume and a presentation state are needed to reach the scene; without
            // either, no mode text is produced, but the modality is still read below.
            if (volume != null && presentationState != null) {
                IDataObject scene = Zentevik.PmsMip.Private.Viewing.Utilities.PresentationAspectUtil.GetScene(presentationState);
                if (scene != null) {
                    ITextManager textManager = DisplayEnvironment.Instance.TextManager;
                    SceneModel sceneModel = DataObjectModelFactory.CreateInstance<SceneModel>(scene);
                    VisualModel visual = sceneModel.Visual;
                    string key;
                    // The lookup uses the exact runtime type of the visual, so a subclass of a
                    // mapped model finds no entry and yields no text.
                    if (possibleModes.TryGetValue(visual.GetType(), out key)) {
                        value = textManager.GetText(key);
                    }
                }
            }
            if (volume != null) {
                // The ?. guards only a null VolumeSet; the first original image of the first
                // volume is passed along with dataObject when the modality is read.
                origImage = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            // Get Modality
            Modality = AnnoUtil.GetModality(dataObject, origImage).ToUpper();			
            // The modality prefix appears only when several views are shown, headers are on and a
            // mode text was found; MultiDataViews is set by the array overload before it calls
            // this one. Example: modality "ct" becomes "CT", giving "CT: " followed by the mode
            // text.
            if (this.MultiDataViews && this.IncludeHeader && value != null) {
                result.AppendFormat("{0}: {1}", Modality, value);
            } else {
                // AppendFormat writes a null argument as nothing, so an unmapped visual returns
                // "".
                result.AppendFormat("{0}", value);
            }
            return result.ToString();
        }

        /// <summary>
        /// Calculates only the view whose index is parsed from the last parameter and returns it as
        /// a one-element array, or null when the index is outside 0..images.Length-1.
        /// presentationStates and volumes must be at least as long as images. Example: three images
        /// with last parameter "2" give view 2's text.
        /// </summary>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, params object[] parameters) {
            MultiDataViews = images.Length > 1;
            object[] resultArr = null;
            int indexOfInterest = 0;
            if (parameters != null && parameters.Length > 0) {
                try {
                    // The last parameter must be a string holding an integer; a non-string
                    // (InvalidCastException) or non-numeric value falls back to view 0.
                    indexOfInterest = int.Parse((string)parameters[parameters.Length-1]);
                }
                catch {
                    indexOfInterest = 0;
                }
            }
            
            for (int i = 0; i < images.Length; i++) {
                if (i == indexOfInterest) {
                    resultArr = new object[1];
                    resultArr[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }                
            }	
            return resultArr;
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// CreateEditor: create a new InteractiveAnnotationEditor based on the specified model
        /// </summary>
        // Input           : IInteractiveAnnotationModel
        // Output          : IInteractiveAnnotationView
        // Scope           : Public
        //-----------------------------------------------------------------------------------------------
        public override IInteractiveAnnotationView CreateEditor(IInteractiveAnnotationModel model, object[] initialValues, System.Drawing.Font font)
        {
            List<string> strings = new List<string>(possibleModes.Values.Count);
            // No initial values (a visual that is not in the map) give no initial value.
            string initialValue = initialValues != null ? initialValues[0] as string : null;
            string mpr = DisplayEnvironment.Instance.TextManager.GetText(RenderModeExt.mprTag);
            // Each type supplies its action key and text key from the two maps, so a mode whose
            // action is missing or disabled in the viewer is left out of the choices.
            foreach(System.Type type in possibleModes.Keys) {
                this.AddActionIfEnabled(model.Viewer, strings, possibleActions[type], possibleModes[type]);
            }
            // String == compares by value, and a null initialValue never equals a resolved text;
            // when it matches, every other mode is dropped, so the combo box cannot switch away.
            if (mpr == initialValue) {
                // In MPR mode, only the text associated with initialValue is used
                strings.Clear();
                strings.Add(mpr);
            }
            else {
                // Otherwise the mpr text is kept out of the choices; List.Remove does nothing when
                // the text is absent.
                strings.Remove(mpr);
            }
          
            // The combo box starts on the first initial value, or on "" when there are none; its
            // items are the collected texts.
            EditorElement renderModeElement = new EditorElement(typeof(PmsComboBox), "renderModeComboBox", (initialValues != null) ? initialValues[0] : "", strings.ToArray());
            IList<EditorElement> editorElementEntries = new List<EditorElement>(1);
            editorElementEntries.Add(renderModeElement);
            
            return new AnnotationEntryEditor(model, editorElementEntries, font);
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// CalculateEditorAnnotationValues: the render mode text of the interactive data view
        /// </summary>
        // Input           : IInteractiveAnnotationModel
        // Output          : object[]
        // Scope           : Public
        //-----------------------------------------------------------------------------------------------
        public override object[] CalculateEditorAnnotationValues(IInteractiveAnnotationModel model)
        {
            ITextManager textManager = DisplayEnvironment.Instance.TextManager;
            // GetInteractiveIndex picks which view's presentation state supplies the scene.
            int index = GetInteractiveIndex(model);
            object[] values = null;
            IDataObject scene = Zentevik.PmsMip.Private.Viewing.Utilities.PresentationAspectUtil.GetScene(model.PresentationStates[index]);
            if (scene != null) {
                SceneModel sceneModel = DataObjectModelFactory.CreateInstance<SceneModel>(scene);
                string key;
                // Returns null, not an empty array, when there is no scene or the visual type is
                // unmapped.
                if (possibleModes.TryGetValue(sceneModel.Visual.GetType(), out key)) {
                    values = new object[1];
                    values[0] = textManager.GetText(key);
                }
            }
            return values;
        }

        #region ForwardToActionCommands
        /// <summary>
        /// Adds a mode's display text only when the viewer exposes GUI models and the model named
        /// actionIdent is an enabled Action; a viewer that is not an IGuiModelProvider, or a model
        /// of another type, adds nothing.
        /// </summary>
        private void AddActionIfEnabled(IViewerInteraction viewer, List<string> strings, string actionIdent, string textIdent) {
            if (actionIdent != null) {
                IGuiModelProvider provider = (viewer as IGuiModelProvider);
                if (provider != null) {
                    Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action action = provider.GuiModels[actionIdent] as Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action;
                    if (action != null && action.Enabled) {
                        strings.Add(DisplayEnvironment.Instance.TextManager.GetText(textIdent));
                    }
                }
            }
        }

        /// <summary>
        /// Fires the chosen mode's action on the viewer model. The pin picks a variant:
        /// "UNDERLYING" turns "action.view.isosurface" into "action.view.isosurface.underlay",
        /// "SUPERIMPOSED" appends ".overlay", and any other pin uses the plain action.
        /// </summary>
        private void SwitchTo(IInitialize viewer, System.Type type, string pin) {
            string actionIdent = possibleActions[type];
            if (!string.IsNullOrEmpty(actionIdent)) {
                ViewerModel model = ViewerModel.GetViewerModel(viewer);
                if (pin == "UNDERLYING") {
                    actionIdent += ".underlay";
                } else if (pin == "SUPERIMPOSED") {
                    actionIdent += ".overlay";
                }
                model.ActivateAction(actionIdent);
            }
        }
        
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// NotifyAnnotationValueChanged
        /// </summary>
        //-----------------------------------------------------------------------------------
        public override void NotifyAnnotationValueChanged(object sender, object value)
        {
            IInteractiveAnnotationModel model = ((IInteractiveAnnotationView)sender).Model;
            
            System.Type type = null;
            string pin = GetInteractiveDataViewPin(model);
            
            // The value is cast to string; text that matches no mode's resolved text leaves the
            // viewer unchanged.
            if (TryGetValue((string)value, out type)) {
                this.SwitchTo(model.Viewer as IInitialize, type, pin);
            }
        }

        /// <summary>
        /// Reverse lookup from display text to visual type. Each key is resolved with the current
        /// text manager and compared ordinally, so case must match exactly, and the first match in
        /// the dictionary's enumeration wins.
        /// </summary>
        private static bool TryGetValue(string text, out System.Type type) {
            ITextManager textManager = DisplayEnvironment.Instance.TextManager;
            bool result = false;
            type = null;
            foreach (KeyValuePair<System.Type, string> pair in possibleModes) {
                string candidate = textManager.GetText(pair.Value);
                if (System.String.CompareOrdinal(candidate, text) == 0) {
                    result = true;
                    type = pair.Key;
                    break;
                }
            }
            return result;
        }
        #endregion // ForwardToActionCommands
    }
}
