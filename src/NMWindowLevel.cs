/*
 * Produces the window annotation text for PET, NM and other greyscale images, and drives an inline
 * editor that changes the window. Calculate reads the first VOI transform of a presentation state
 * and formats it either as lower/upper levels or as width/level. GetLevelType makes that choice
 * per modality from global preferences. PET and NM frame values are converted into preferred
 * display units through a static PreferredPetUnitSystem that all instances share.
 * CalculateEditorAnnotationValues supplies width and level to CreateEditor, which builds two
 * labelled numeric boxes. Edits return through NotifyAnnotationValueChanged, which dispatches on
 * the box name to SetLevelAndWidth, and that method writes width and center back into the
 * transform.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using Zentevik.PmsMip.Private.Base.Utilities.Brokering;
using Zentevik.PmsMip.Private.Interfaces;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.DisplayAdapter.Tool;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Private.Viewing.Utilities.Data;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Mathematical;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.RennoZo.Interfaces;
using Zentevik.RennoZo.InformationModels;
using Zentevik.RennoZo.InformationModels.Preferences;
using Zentevik.RennoZo.Viewing.Utils;
namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Nm Window Level Annotation class.
    /// </summary>
    public class NMWindowLevel : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Runs once, before the type is first used and after the static field initializers, so the
        /// preference values read here replace the defaults of ULscaleFactor, LLscaleFactor and
        /// prefPetUnitSystem. The scale factors are parsed with the invariant culture, so a stored
        /// "1.5" reads as one and a half under any locale. Convert.ToBoolean accepts "True" or
        /// "false" in any letter case. Later calls consult both preference managers again.
        /// </summary>
        static NMWindowLevel()
        {
            globalPreferenceManager = Broker.CreateInstance("NMGlobalPreferenceManager", "DEFAULT") as IGlobalPreferences;
            petPreferenceManager = Broker.CreateInstanceFromCache("PetPreferenceManager", "Pet") as IPETPreferences;
            prefPetUnitSystem = new PreferredPetUnitSystem();
            prefPetUnitSystem.DisplayGMLAsSUV = Convert.ToBoolean(petPreferenceManager.GetString("Viewing.Units", "DisplayGMLAsSUV"));
            prefPetUnitSystem.PrefIntensityUnitCategory = petPreferenceManager.GetString("Windowing.PETDisplayValues", "PET_DisplayValue");
            prefPetUnitSystem.PrefActivityUnitFlavor = globalPreferenceManager.ActivityUnits.ToString();
            prefPetUnitSystem.PrefSUVMethod = petPreferenceManager.GetString("ROI", "SUVCalculationMethod");
            ULscaleFactor = Convert.ToDouble(petPreferenceManager.GetString("Windowing.UL_LL_Scaling", "UL_ScaleFactor"), CultureInfo.InvariantCulture);
            LLscaleFactor = Convert.ToDouble(petPreferenceManager.GetString("Windowing.UL_LL_Scaling", "LL_ScaleFactor"), CultureInfo.InvariantCulture);
        }

        public NMWindowLevel()
        {
        }

        /// <summary>
        /// <see cref="Zentevik.PmsMip.Private.Viewing.Annotators.AnnotatorCalculatorBase.Calculate(Zentevik.PmsMip.Private.Interfaces.DataAccess.DataObject.IDataObject,Zentevik.PmsMip.Private.Interfaces.DataAccess.DataObject.IDataObject,Zentevik.PmsMip.Private.Interfaces.Viewing.Volume.IVolume,object[])"/>.
        /// </summary>
        public override object Calculate(IDataObject image, IDataObject presentationState, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume volume, object[] parameters)
        {
            // Without a presentation state there is no window to show, so the result is null
            // rather than empty text.
            if (presentationState == null)
            {
                return null;
            }

            // A volume view may pass no image, in which case the first original image of the
            // volume is used for the modality and unit checks. If the volume has none, image stays
            // null, GetLevelType falls back to width/level, and the plain text form without units
            // is produced.
            if (image == null)
            {
                if (volume != null)
                {
                    var originalImages = volume.OriginalImages;
                    if ((originalImages != null) && (0 < originalImages.Length))
                    {
                        image = originalImages[0];
                    }
                }
            }

            var levelType = GetLevelType(image);

            string level = null;
            LinearVoiGlTrafoModel linearVoiGl = null;
            // Only the first VOI transform is read, and only if it is linear. Any other kind
            // leaves linearVoiGl null, and the method then returns null.
            var model = DataObjectModelFactory.CreateInstance<PresentationStateModel>(presentationState);
            if (model != null)
            {
                var modelLists = model.VoiGlTrafos;
                if ((modelLists != null) && (modelLists.Count > 0))
                {
                    linearVoiGl = modelLists[0] as LinearVoiGlTrafoModel;
                }
            }

            // This check runs before the colour test, so a dynamic linear VOI yields this fixed
            // marker string even for colour images. GetLevelAndWidth and SetLevelAndWidth stop at
            // the same condition.
            if (PresentationTools.HasDynamicLinearVoi(presentationState))
            {
                return "DynamicLinearVoi";
            }

            // Colour images carry no window, so they get an empty string, which is distinct from
            // the null returned when no linear transform exists.
            if (DataTypeUtil.IsColorImage(image))
            {
                return string.Empty;
            }
            else
            {
                if (linearVoiGl != null)
                {
                    var windowLevel = linearVoiGl.WindowCenter;
                    var windowWidth = linearVoiGl.WindowWidth;
                    var unit = string.Empty;

                    // Lower and upper levels are the center minus and plus half the width: center
                    // 40 and width 400 give LL -160 and UL 240.
                    if (levelType == PreferencesConstants.Windowing.WindowingModelValues.UpperLowerLevel)
                    {
                        var lowerLevelActualValue = (windowLevel - (windowWidth / 2f));
                        var upperLevelActualValue = (windowLevel + (windowWidth / 2f));

                        // GetLevelType returns width/level for a null image, so this branch is
                        // reached only with an image. The check guards the calls on it.
                        if (image != null)
                        {
                            if (image.IsKindOfType("PETImage"))
                            {
                                // PrefSUVMethod is re-read on every call, so the shared unit
                                // system follows the current SUV preference rather than the value
                                // read at type initialization.
                                prefPetUnitSystem.PrefSUVMethod = petPreferenceManager.GetString("ROI", "SUVCalculationMethod");
                                // Both conversions share one unit variable passed by ref, and the
                                // unit left after them selects the format below.
                                var convertedLowerLevel = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(lowerLevelActualValue, image, prefPetUnitSystem, ref unit);
                                var convertedUpperLevel = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(upperLevelActualValue, image, prefPetUnitSystem, ref unit);
                                // Counts are shown as whole numbers without a unit. The long cast
                                // truncates toward zero, so -160.7 shows as -160. SUVbsa, matched
                                // case-insensitively, gets four decimals and any other unit gets
                                // two, both prefixed by the unit name.
                                if (PixelUtil.TranslateUnit("CNTS").Equals(unit, StringComparison.Ordinal))
                                {
                                    level = string.Format("LL:{0} UL:{1}", (long)convertedLowerLevel, (long)convertedUpperLevel);
                                }
                                else if (unit.ToLower() == "suvbsa")
                                {
                                    level = string.Format("{0} LL:{1:F4} UL:{2:F4}", unit, convertedLowerLevel, convertedUpperLevel);
                                }
                                else
                                {
                                    level = string.Format("{0} LL:{1:F2} UL:{2:F2}", unit, convertedLowerLevel, convertedUpperLevel);
                                }
                            }
                            else if (image.IsKindOfType("NMFrame") || image.IsKindOfType("NMNormalisedFrame"))
                            {
                                // NM frames show the unit but truncate both levels to whole
                                // numbers, unlike the two-decimal width/level form used for them
                                // below.
                                var ll = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(lowerLevelActualValue, image, prefPetUnitSystem, ref unit);
                                var ul = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(upperLevelActualValue, image, prefPetUnitSystem, ref unit);
                                level = string.Format("{0} LL:{1} UL:{2}", unit, (long)ll, (long)ul);
                            }
                            else
                            {
                                // Images of any other kind show the transform values truncated to
                                // whole numbers, with no unit conversion.
                                level = string.Format("LL:{0} UL:{1}", (long)lowerLevelActualValue, (long)upperLevelActualValue);
                            }
                        }
                    }
                    else
                    {
                        // Width goes through the same value conversion as the center, and the
                        // shared unit then chooses between whole-number counts and two decimals.
                        if (image != null && image.IsKindOfType("PETImage"))
                        {
                            prefPetUnitSystem.PrefSUVMethod = petPreferenceManager.GetString("ROI", "SUVCalculationMethod");
                            var convertedWidth = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(windowWidth, image, prefPetUnitSystem, ref unit);
                            var convertedLevel = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(windowLevel, image, prefPetUnitSystem, ref unit);
                            if (PixelUtil.TranslateUnit("CNTS").Equals(unit, StringComparison.Ordinal))
                            {
                                level = string.Format("Width:{0} Level:{1}", (long)convertedWidth, (long)convertedLevel);
                            }
                            else
                            {
                                level = string.Format("{0} Width:{1:F2} Level:{2:F2}", unit, convertedWidth, convertedLevel);
                            }
                        }
                        else if (image != null && (image.IsKindOfType("NMFrame") || image.IsKindOfType("NMNormalisedFrame")))
                        {
                            var convertedWidth = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(windowWidth, image, prefPetUnitSystem, ref unit);
                            var convertedLevel = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(windowLevel, image, prefPetUnitSystem, ref unit);

                            level = string.Format("{0} Width:{1:F2} Level:{2:F2}", unit, convertedWidth, convertedLevel);
                        }
                        else
                        {
                            // This covers every image that is neither PET nor NM frame, including
                            // a null image. Width and level are truncated, so width 400.6 and
                            // center 40.2 give "Width:400 Level:40".
                            level = string.Format("Width:{0} Level:{1}", (long)windowWidth, (long)windowLevel);
                        }
                    }
                }
            }

            // Null when there is no linear VOI transform.
            return level;
        }

        /// <summary>
        /// <see cref="Zentevik.PmsMip.Private.Viewing.Annotators.AnnotatorCalculatorBase.Calculate(Zentevik.PmsMip.Private.Interfaces.DataAccess.DataObject.IDataObject[],Zentevik.PmsMip.Private.Interfaces.DataAccess.DataObject.IDataObject[],Zentevik.PmsMip.Private.Interfaces.Viewing.Volume.IVolume[],object[])"/>.
        /// </summary>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume[] volumes, object[] parameters)
        {
            // Joins the per-image texts of a layout into one string. The returned array always has
            // exactly one element, which may be empty.
            var calculatedValue = new StringBuilder();

            // One optional argument giving the image numbers for which the value
            // must be obtained
            int[] imageNumbers = null;

            // Each parameter must be a string holding an integer index. A non-string fails the
            // cast, and int.Parse throws on text that is not an integer.
            if (parameters != null)
            {
                imageNumbers = new int[parameters.Length];
                for (var i = 0; i < parameters.Length; i++)
                {
                    imageNumbers[i] = int.Parse((string)parameters[i]);
                }
            }
            else
            {
                // Without parameters every position is used. The count comes from images when the
                // first image is present, otherwise from volumes.
                var count = (images.Length > 0) && (images[0] != null) ? images.Length : volumes.Length;
                imageNumbers = new int[count];
                for (var i = 0; i < count; i++)
                {
                    imageNumbers[i] = i;
                }
            }

            for (var i = 0; i < imageNumbers.Length; i++)
            {
                // The parameters array is also passed on to the single-image Calculate, which does
                // not read it.
                var imageNumber = imageNumbers[i];

                // Image numbers beyond the image array, and entries without text, are skipped
                // with their separator.
                var text = imageNumber < images.Length ? Calculate(images[imageNumber], presentationStates[imageNumber], volumes[imageNumber], parameters) as string : null;

                // A separator goes only between non-empty texts: texts "A", "", "B" give "A / B",
                // and an empty first text adds nothing.
                if (calculatedValue.Length > 0 && !string.IsNullOrEmpty(text))
                {
                    calculatedValue.Append(" / ");
                }

                calculatedValue.Append(text);
            }

            return new[] { calculatedValue.ToString() };
        }

        /// <summary>
        /// The new modifier hides any inherited Anonymized, so only callers typed as NMWindowLevel
        /// see this version. It always reads false and ignores assignments.
        /// </summary>
        public new bool Anonymized
        {
            get { return false; }
            set { }
        }
        #region IInteractiveAnnotationCalculator Members

        /// <summary>
        /// <see cref="Zentevik.PmsMip.Private.Viewing.Annotators.AnnotatorCalculatorBase.Create(IInteractiveAnnotationModel, object[], Font)"/>.
        /// </summary>
        public override IInteractiveAnnotationView CreateEditor(IInteractiveAnnotationModel model,
            object[] initialValues, Font font)
        {
            // Width and level are both required, in the order CalculateEditorAnnotationValues
            // returns them: index 0 is width and index 1 is level. Each must be a boxed double
            // because of the casts below.
            if ((null == initialValues) || (initialValues.Length < 2))
            {
                return null;
            }

            // Only layouts with one or two images can be edited.
            if (null != model && null != model.Images)
            {
                if (model.Images.Length > 2 || model.Images.Length == 0)
                {
                    return null; // cannot edit annotation if there are more than two images on layout or there are no images
                }
            }

            // The same interactive index selects the image, the volume and the presentation state
            // in every editor method here.
            var imgIndex = GetInteractiveIndex(model);
            var image = model.Images[imgIndex];
            Range minmaxImageInfo;
            // For a volume view the value domain comes from the volume, otherwise from the image.
            // Both paths apply the LL and UL scale factors read in the static constructor.
            if (image == null)
            {
                var originalImages = model.Volumes[imgIndex].OriginalImages;
                if ((originalImages != null) && (0 < originalImages.Length))
                {
                    image = originalImages[0];
                }

                minmaxImageInfo = NmViewerUtil.GetImageValueDomain(((Annotator)Annotator).Container as Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC.IInitialize, model.Volumes[imgIndex], LLscaleFactor, ULscaleFactor);
            }
            else
            {
                minmaxImageInfo = NmViewerUtil.GetImageValueDomain(((Annotator)Annotator).Container as Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC.IInitialize, model.Images[imgIndex], LLscaleFactor, ULscaleFactor);
            }

            // Uses the same modality-based choice as Calculate, so the editor shows the same pair
            // of values as the annotation text.
            var levelType = GetLevelType(image);
            var width = (double)initialValues[0];
            var level = (double)initialValues[1];

            double firstValue = 0;
            double secondMinValue = 0;
            double secondMaxValue = 0;
            double firstMinValue, firstMaxValue, secondValue, increment;
            string firstLabelName, secondLabelName, firstBoxName, secondBoxName;
            int digitDisplay;

            var tm = DisplayEnvironment.Instance.TextManager;

            // For center 40 and width 400, the lower box starts at -160 and the upper box at 240,
            // both converted to the display unit and both bounded by the image value domain
            // converted the same way.
            if (levelType == PreferencesConstants.Windowing.WindowingModelValues.UpperLowerLevel)
            {
                var lowerLevelActualValue = (level - (width / 2f));
                var upperLevelActualValue = (level + (width / 2f));
                var unit = string.Empty;

                prefPetUnitSystem.PrefSUVMethod = petPreferenceManager.GetString("ROI", "SUVCalculationMethod");
                var lls = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(lowerLevelActualValue, image, prefPetUnitSystem, ref unit);
                var uls = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(upperLevelActualValue, image, prefPetUnitSystem, ref unit);

                // The converted domain is stored in instance fields, replacing their defaults, and
                // becomes the range of both boxes.
                maximumUpperLowerValue = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(minmaxImageInfo.Upper, image, prefPetUnitSystem, ref unit);
                minimumUpperLowerValue = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(minmaxImageInfo.Lower, image, prefPetUnitSystem, ref unit);

                firstValue = lls;
                firstMinValue = minimumUpperLowerValue;
                firstMaxValue = maximumUpperLowerValue;
                firstLabelName = tm.GetText(lowerLevelTag);
                firstBoxName = lowerLevelBoxName;
                secondValue = uls;

                secondMinValue = minimumUpperLowerValue;
                secondMaxValue = maximumUpperLowerValue;
                secondLabelName = tm.GetText(upperLevelTag);
                secondBoxName = upperLevelBoxName;
                digitDisplay = upperLowerDigitDisplay;
                increment = upperLowerIncrement;

                // The unit decides the box names, digit count and increment. "SUV" is matched
                // exactly and the other SUV variants case-insensitively. Only the first label gets
                // the unit prefix. The box names chosen here must match those dispatched in
                // SetLevelAndWidth, because edits are reported by box name.
                if (unit == "SUV")
                {
                    firstBoxName = suvLowerLevelBoxName;
                    secondBoxName = suvUpperLevelBoxName;
                    digitDisplay = suvDigitDisplay;
                    increment = suvIncrement;
                    firstLabelName = tm.GetText(suvTag) + " " + firstLabelName;
                }
                else if (unit.ToLower() == "suvbsa")
                {
                    firstBoxName = suvbsaLowerLevelBoxName;
                    secondBoxName = suvbsaUpperLevelBoxName;
                    digitDisplay = suvbsaDisplay;
                    increment = suvbsaIncrement;
                    firstLabelName = unit + " " + firstLabelName;
                }
                else if (unit.ToLower() == "suvlbm")
                {
                    firstBoxName = suvlbmLowerLevelBoxName;
                    secondBoxName = suvlbmUpperLevelBoxName;
                    digitDisplay = suvlbmDisplay;
                    increment = suvlbmIncrement;
                    firstLabelName = unit + " " + firstLabelName;
                }
                else if (unit.ToLower() == "suvbmi")
                {
                    firstBoxName = suvbmiLowerLevelBoxName;
                    secondBoxName = suvbmiUpperLevelBoxName;
                    digitDisplay = suvbmiDisplay;
                    increment = suvbmiIncrement;
                    firstLabelName = unit + " " + firstLabelName;
                }
                else if (image.IsKindOfType("NMFrame") || image.IsKindOfType("NMNormalisedFrame"))
                {
                    firstBoxName = suvNormalizedLowerLevelBoxName;
                    secondBoxName = suvNormalizedUpperLevelBoxName;
                    digitDisplay = suvNormalizedDigitDisplay;
                    increment = normalizedIncrement;
                    firstMinValue = 0;
                    firstMaxValue = maximumNormalizedValue;
                    secondMinValue = 0;
                    secondMaxValue = maximumNormalizedValue;
                }
            }
            else
            {
                // Width/level boxes use the fixed instance ranges: width from 1 upward and level
                // over the 32-bit signed range, with literal labels rather than text-manager
                // lookups.
                firstValue = width;
                firstMinValue = minimumWidthValue;
                firstMaxValue = maximumWidthValue;
                firstLabelName = "Width";
                firstBoxName = windowWidthBoxName;
                secondValue = level;
                secondMinValue = minimumLevelValue;
                secondMaxValue = maximumLevelValue;
                secondLabelName = "Level";
                secondBoxName = windowLevelBoxName;
                digitDisplay = levelWidthDigitDisplay;
                increment = levelWidthIncrement;
            }

            // The elements are added in the order first label, first box, second label, second
            // box. NotifyAnnotationValueChanged later writes the lower level to FirstEditor and
            // the upper level to SecondEditor.
            var firstLabel = new EditorElement(typeof(PmsLabel), "LowerLevel/WidthFrontLabel", firstLabelName);
            var firstNumBox = new EditorElement(typeof(PmsNumericUpDown), firstBoxName, firstValue, null, firstMinValue, firstMaxValue, digitDisplay, Convert.ToDecimal(increment));

            var secondLabel = new EditorElement(typeof(PmsLabel), "UpperLevel/LevelFrontLabel", secondLabelName);
            var secondNumBox = new EditorElement(typeof(PmsNumericUpDown), secondBoxName, secondValue, null, secondMinValue, secondMaxValue, digitDisplay, Convert.ToDecimal(increment));

            IList<EditorElement> elementList = new List<EditorElement>(1);
            elementList.Add(firstLabel);
            elementList.Add(firstNumBox);
            elementList.Add(secondLabel);
            elementList.Add(secondNumBox);
            return new DoubleAnnotationEntryEditor(model, elementList, font);
        }

        /// <summary>
        /// <see cref="Zentevik.PmsMip.Private.Viewing.Annotators.AnnotatorCalculatorBase.NotifyAnnotationValueChanged"/>.
        /// </summary>
        public override void NotifyAnnotationValueChanged(object sender, object value)
        {
            var aView = sender as IInteractiveAnnotationView;
            var model = aView.Model;
            var newValue = value as object[];
            // A change arrives as a pair: the new box value as a decimal and the name of the box
            // that changed. Any other shape is ignored.
            if (newValue != null && newValue.Length == 2)
            {
                var editorChange = SetLevelAndWidth(model, Convert.ToDouble((decimal)newValue[0]), (string)newValue[1]);
                var doubleEditor = sender as DoubleAnnotationEntryEditor;

                // SetLevelAndWidth returns KeepValue when an edit would make the lower level reach
                // or pass the upper, and in that case the window is left unchanged. Both boxes are
                // then reset from the stored center and width, converted to the display unit,
                // which undoes the rejected entry on screen.
                if (editorChange == (int)EditorChanges.KeepValue)
                {
                    var imgIndex = GetInteractiveIndex(model);
                    // GetLevelAndWidth returns width at index 0 and center at index 1.
                    var levelAndWidth = GetLevelAndWidth(model.PresentationStates[imgIndex]);
                    var level = levelAndWidth[1];
                    var width = levelAndWidth[0];

                    var lowerLevelActualValue = (level - (width / 2f));
                    var upperLevelActualValue = (level + (width / 2f));

                    var unit = string.Empty;
                    prefPetUnitSystem.PrefSUVMethod = petPreferenceManager.GetString("ROI", "SUVCalculationMethod");
                    var image = model.Images[imgIndex];
                    // Uses the same volume fallback as Calculate, so the conversion sees the same
                    // image type as the editor did.
                    if (image == null)
                    {
                        var originalImages = model.Volumes[imgIndex].OriginalImages;
                        if ((originalImages != null) && (0 < originalImages.Length))
                        {
                            image = originalImages[0];
                        }
                    }
                    var lls = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(lowerLevelActualValue, image, prefPetUnitSystem, ref unit);
                    var uls = ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(upperLevelActualValue, image, prefPetUnitSystem, ref unit);

                    var firstNum = doubleEditor.FirstEditor;
                    firstNum.Value = Convert.ToDecimal(lls);

                    var secondNum = doubleEditor.SecondEditor;
                    secondNum.Value = Convert.ToDecimal(uls);
                }
            }
        }

        /// <summary>
        /// <see cref="AnnotatorCalculatorBase.CalculateEditorAnnotationValues"/>.
        /// </summary>
        public override object[] CalculateEditorAnnotationValues(IInteractiveAnnotationModel model)
        {
            var imgIndex = GetInteractiveIndex(model);
            object[] levelsContainer = null;

            var levelAndWidth = GetLevelAndWidth(model.PresentationStates[imgIndex]);

            // Null when there is no linear transform or when a dynamic VOI is present. Otherwise
            // the result is width then level, the order CreateEditor reads.
            if (levelAndWidth != null && levelAndWidth.Length > 1)
            {
                levelsContainer = new object[] { levelAndWidth[0], levelAndWidth[1] };
            }

            return levelsContainer;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns {width, center} from the first VOI transform. The result is null when the state
        /// is null, uses a dynamic linear VOI, or has no linear first transform.
        /// </summary>
        private double[] GetLevelAndWidth(IDataObject presentationState)
        {
            if (presentationState == null)
            {
                return null;
            }

            LinearVoiGlTrafoModel linearVoiGlPresentationState = null;
            var model = DataObjectModelFactory.CreateInstance<PresentationStateModel>(presentationState);
            if (model != null)
            {
                var modelLists = model.VoiGlTrafos;
                if ((modelLists != null) && (modelLists.Count > 0))
                {
                    linearVoiGlPresentationState = modelLists[0] as LinearVoiGlTrafoModel;
                }
            }

            if (PresentationTools.HasDynamicLinearVoi(presentationState))
            {
                return null;
            }

            if (linearVoiGlPresentationState != null)
            {
                var windowWidth = linearVoiGlPresentationState.WindowWidth;
                var windowLevel = linearVoiGlPresentationState.WindowCenter;

                return new[] { windowWidth, windowLevel };
            }

            return null;
        }

        /// <summary>
        /// Chooses upper/lower or width/level display per modality from the global preferences. A
        /// null image, or one with no Image-kind ancestor, gives width/level.
        /// </summary>
        private PreferencesConstants.Windowing.WindowingModelValues GetLevelType(IDataObject image)
        {
            var type = PreferencesConstants.Windowing.WindowingModelValues.WidthLevel;

            //Exception for MIP images not having image objects as part of displayn images of annotation
            //so updated the code to find image object type from displayed models refering root
            if ((image != null) && (!image.IsKindOfType("Image")))
            {
                // Non-image objects are walked up their parent chain to the nearest Image-kind
                // object. Only the local parameter changes, not the caller's reference.
                while ((image != null) && (!image.IsKindOfType("Image")))
                {
                    image = ((IHierarchicalDataObject)image).Parent;
                }
            }

            if (image != null)
            {
                // Checks run in the order CT, PET, MR, NM, and anything else uses the Other
                // preference.
                if (image.IsKindOfType("CTImage"))
                {
                    type = globalPreferenceManager.CT_WindowingModel;
                }
                else if (image.IsKindOfType("PETImage"))
                {
                    type = globalPreferenceManager.PET_WindowingModel;
                }
                else if (image.IsKindOfType("MRImage"))
                {
                    type = globalPreferenceManager.MR_WindowingModel;
                }
                else if (image.IsKindOfType("NMImage"))
                {
                    type = globalPreferenceManager.NM_WindowingModel;
                }
                else
                {
                    type = globalPreferenceManager.Other_WindowingModel;
                }
            }

            return type;
        }

        /// <summary>
        /// This method is used to set the window level and width
        /// </summary>
        /// <param name="model">model on which editor interacts</param>
        /// <param name="value">new value of the window level or width</param>
        /// <param name="fieldToBeChanged">UL LL or LW/LC</param>
        private int SetLevelAndWidth(IInteractiveAnnotationModel model, double value, string fieldToBeChanged)
        {
            // Returns 0, the value of NoChange, when there is no model.
            if (model == null)
            {
                return 0;
            }

            var toBeEditorChange = (int)EditorChanges.NoChange;

            var imgIndex = GetInteractiveIndex(model);

            var presentationState = model.PresentationStates[imgIndex];

            var image = model.Images[imgIndex];
            if (image == null)
            {
                var originalImages = model.Volumes[imgIndex].OriginalImages;
                if ((originalImages != null) && (0 < originalImages.Length))
                {
                    image = originalImages[0];
                }
            }
            LinearVoiGlTrafoModel linearVoiGlPresentationState = null;
            var presentationStateModel = DataObjectModelFactory.CreateInstance<PresentationStateModel>(presentationState);
            if (presentationStateModel != null)
            {
                var modelLists = presentationStateModel.VoiGlTrafos;
                if ((modelLists != null) && (modelLists.Count > 0))
                {
                    linearVoiGlPresentationState = modelLists[0] as LinearVoiGlTrafoModel;
                }
            }

            // With a dynamic linear VOI nothing is written and NoChange is returned.
            if (PresentationTools.HasDynamicLinearVoi(presentationState))
            {
                return toBeEditorChange;
            }

            if (linearVoiGlPresentationState != null)
            {
                // Each lower/upper box pair goes to the same routine, with the pair's names passed
                // so that it can tell which end changed. The width and level boxes, further down,
                // are written directly without range checks.
                if ((fieldToBeChanged == upperLevelBoxName) || (fieldToBeChanged == lowerLevelBoxName))
                {
                    toBeEditorChange = SetWidthAndCenterFromUpperLower(linearVoiGlPresentationState, image, value, lowerLevelBoxName, upperLevelBoxName, fieldToBeChanged);
                }
                else if (fieldToBeChanged == suvLowerLevelBoxName || fieldToBeChanged == suvUpperLevelBoxName)
                {
                    toBeEditorChange = SetWidthAndCenterFromUpperLower(linearVoiGlPresentationState, image, value, suvLowerLevelBoxName, suvUpperLevelBoxName, fieldToBeChanged);
                }
                else if (fieldToBeChanged == suvbsaLowerLevelBoxName || fieldToBeChanged == suvbsaUpperLevelBoxName)
                {
                    toBeEditorChange = SetWidthAndCenterFromUpperLower(linearVoiGlPresentationState, image, value, suvbsaLowerLevelBoxName, suvbsaUpperLevelBoxName, fieldToBeChanged);
                }
                else if (fieldToBeChanged == suvNormalizedLowerLevelBoxName || fieldToBeChanged == suvNormalizedUpperLevelBoxName)
                {
                    toBeEditorChange = SetWidthAndCenterFromUpperLower(linearVoiGlPresentationState, image, value, suvNormalizedLowerLevelBoxName, suvNormalizedUpperLevelBoxName, fieldToBeChanged);
                }
                else if (fieldToBeChanged == suvlbmLowerLevelBoxName || fieldToBeChanged == suvlbmUpperLevelBoxName)
                {
                    toBeEditorChange = SetWidthAndCenterFromUpperLower(linearVoiGlPresentationState, image, value, suvlbmLowerLevelBoxName, suvlbmUpperLevelBoxName, fieldToBeChanged);
                }
                else if (fieldToBeChanged == suvbmiLowerLevelBoxName || fieldToBeChanged == suvbmiUpperLevelBoxName)
                {
                    toBeEditorChange = SetWidthAndCenterFromUpperLower(linearVoiGlPresentationState, image, value, suvbmiLowerLevelBoxName, suvbmiUpperLevelBoxName, fieldToBeChanged);
                }
                else if (fieldToBeChanged == windowLevelBoxName)
                {
                    linearVoiGlPresentationState.WindowCenter = value;
                }
                else if (fieldToBeChanged == windowWidthBoxName)
                {
                    linearVoiGlPresentationState.WindowWidth = value;
                }
            }

            return toBeEditorChange;
        }

        /// <summary>
        /// This method is used to set the center and width based on the upper and lower levels.
        /// </summary>
        /// <param name="linearVoi">LinearVoiGlTrafo</param>
        /// <param name="imageFrame">ImageFrame</param>
        /// <param name="value">value</param>
        /// <param name="lowerBoxName">lowerBoxName</param>
        /// <param name="upperBoxName">upperBoxName</param>
        /// <param name="fieldToBeChanged">Field Name which needs to be change</param>
        private int SetWidthAndCenterFromUpperLower(LinearVoiGlTrafoModel linearVoi, IDataObject imageFrame, double value, string lowerBoxName, string upperBoxName, string fieldToBeChanged)
        {
            // The edited end is taken from value after conversion with two extra flag arguments,
            // and the other end is recomputed from the current center and width. For example, if
            // the conversion leaves values unchanged, center 40, width 400 and a new upper level
            // of 300 give lower -160, width 460 and center 70.
            var toBeEditorChange = (int)EditorChanges.NoChange;
            var unit = string.Empty;
            var level = linearVoi.WindowCenter;
            var width = linearVoi.WindowWidth;
            var upperLevelActualValue = !(fieldToBeChanged == upperBoxName) ? (level + (width / 2f)) : ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(value, imageFrame, prefPetUnitSystem, ref unit, false, true);
            var lowerLevelActualValue = !(fieldToBeChanged == lowerBoxName) ? (level - (width / 2f)) : ValueUnitAnnotationUtil.GetValueInPrefUnitForImageDisplay(value, imageFrame, prefPetUnitSystem, ref unit, false, true);

            // An edit that makes the lower level reach or pass the upper is rejected with
            // KeepValue and leaves the transform untouched. Because equal levels are rejected too,
            // this path never sets a zero or negative width.
            if ((lowerLevelActualValue >= upperLevelActualValue) && (fieldToBeChanged == lowerBoxName))
            {
                toBeEditorChange = (int)EditorChanges.KeepValue;
                return toBeEditorChange;
            }

            if ((upperLevelActualValue <= lowerLevelActualValue) && (fieldToBeChanged == upperBoxName))
            {
                toBeEditorChange = (int)EditorChanges.KeepValue;
                return toBeEditorChange;
            }

            linearVoi.WindowWidth = (upperLevelActualValue - lowerLevelActualValue);
            // The center is the midpoint of the new levels: -160 and 300 give 70.
            linearVoi.WindowCenter = (upperLevelActualValue + lowerLevelActualValue) / 2.0;

            return toBeEditorChange;
        }

        #endregion

        /// <summary>
        /// Returned as int by the setters. KeepValue tells NotifyAnnotationValueChanged to restore
        /// the boxes, while NoChange means the edit was applied or ignored.
        /// </summary>
        private enum EditorChanges
        {
            NoChange,
            KeepValue
        }

        #region Constants
        public const string EntryTagName = "NMWindowLevel";
        private const string upperLevelTag = "string.tag.windowing.upperlevel.short";
        private const string lowerLevelTag = "string.tag.windowing.lowerlevel.short";
        private const string windowWidthTag = "string.presentation.greylevel.window.width";
        private const string windowLevelTag = "string.presentation.greylevel.window.level";
        private const string suvTag = "string.unit.si.suv.short";
        /// <summary>
        /// Box names act as identifiers. The editor reports edits by these names and
        /// SetLevelAndWidth matches them with string equality, so each must stay unique and be
        /// identical on both sides.
        /// </summary>
        private const string lowerLevelBoxName = "Lower Level Numeric Box";
        private const string upperLevelBoxName = "Upper level Numeric Box";
        private const string windowLevelBoxName = "Window Level Numeric Box";
        private const string windowWidthBoxName = "Window Width Numeric Box";
        private const string suvLowerLevelBoxName = "SUV LowerLevel Numeric Box";
        private const string suvUpperLevelBoxName = "SUV Upper Level Numeric Box";
        private const string suvbsaUpperLevelBoxName = "SUVbsa Upper Level Numeric Box";
        private const string suvbsaLowerLevelBoxName = "SUVbsa Lower Level Numeric Box";
        private const string suvNormalizedLowerLevelBoxName = "SUV Normalized Lower Level Numeric Box";
        private const string suvNormalizedUpperLevelBoxName = "SUV Noramlized Upper Level Numeric Box";
        private const string suvlbmUpperLevelBoxName = "SUVlbm Upper Level Numeric Box";
        private const string suvlbmLowerLevelBoxName = "SUVlbm Lower Level Numeric Box";       
        private const string suvbmiUpperLevelBoxName = "SUVbmi Upper Level Numeric Box";
        private const string suvbmiLowerLevelBoxName = "SUVbmi Lower Level Numeric Box";
        /// <summary>
        /// Increments and digit counts are paired per unit. CreateEditor picks one pair and
        /// converts the increment to decimal for the numeric boxes.
        /// </summary>
        private const double upperLowerIncrement = 1.0;
        private const double levelWidthIncrement = 1.0;
        private const double suvIncrement = 0.05;
        private const double normalizedIncrement = 0.5;
        private const double suvbsaIncrement = 0.001;
        private const double suvlbmIncrement = 0.05;
        private const double suvbmiIncrement = 0.05;
        private const double minimumNormalizedValue = 0.0;
        /// <summary>
        /// Upper bound of both boxes for NM frames in the upper/lower editor.
        /// </summary>
        private const double maximumNormalizedValue = 65535.0;
        private const int upperLowerDigitDisplay = 1;
        private const int levelWidthDigitDisplay = 1;
        private const int suvNormalizedDigitDisplay = 1;
        private const int suvDigitDisplay = 2;
        private const int suvbsaDisplay = 4;
        private const int suvlbmDisplay = 2;
        private const int suvbmiDisplay = 2;

        #endregion Constants
        /// <summary>
        /// Instance ranges for the width/level boxes: width starts at 1 and level spans the 32-bit
        /// signed range.
        /// </summary>
        private double minimumWidthValue = 1.0;
        private double maximumWidthValue = 2147483647.0;
        private double minimumLevelValue = -2147483648.0;
        private double maximumLevelValue = 2147483647.0;
        /// <summary>
        /// These are defaults only. CreateEditor overwrites both with the converted image value
        /// domain whenever it builds an upper/lower editor.
        /// </summary>
        private double minimumUpperLowerValue = -32768.0;
        private double maximumUpperLowerValue = 10726.0;
        /// <summary>
        /// Shared by all instances and changed in place whenever PrefSUVMethod is refreshed, so
        /// every instance converts with the same settings.
        /// </summary>
        private static PreferredPetUnitSystem prefPetUnitSystem = null;
        /// <summary>
        /// The static constructor replaces these defaults. The values are passed to
        /// GetImageValueDomain when the editor range is built.
        /// </summary>
        private static double ULscaleFactor = 1.0;
        private static double LLscaleFactor = 0.0;
    }
}
