/*
 * These tests show and edit viewing state (window and level, zoom, render mode, slab, opacity,
 * isosurface threshold) taken from a presentation state. Viewport builds the host setup: it parses
 * the image and presentation state from listing lines and registers the state under the
 * "UNDERLYING" data view of a HostViewer. It then wraps the viewer in an ImageInfo2DAnnotator and
 * an InteractiveAnnotationModel. Show and Edit both set the calculator's Annotator first; Show
 * then calls Calculate, while Edit opens and displays the calculator's editor. Editing tests set
 * the editor's boxes, pump events and read the value back through Show, which proves the value
 * reached the presentation state.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.RennoZo.Viewing.Annotators;
using GuiAction = Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;

namespace Annotators.Tests
{
    /// <summary>The viewing state (window, zoom, render mode, slab, opacity, threshold) shown and edited.</summary>
    public class ViewingStateEditorTests
    {
        /// <summary>
        /// The level is 40, the width 400 and the zoom 1.25. The render mode is MIP, and the slab
        /// range is 10 to 22.35, expected to show as a 12.35 mm slab (22.35 − 10).
        /// </summary>
        private const string CtPresentationState = "(0028,1050) DS 40|(0028,1051) DS 400|(0070,0103) FL 1.25|(2001,9000) CS MIP|(2001,9002) CS PROJECTION|(2001,9003) FD 10\\22.35";
        /// <summary>
        /// With the PetImage scaling of 5000 Bq/ml per SUV, level 12500 and width 25000 give a
        /// lower level of 12500 − 25000/2 = 0 and an upper level of 25000, which is 0 and 5 SUV.
        /// </summary>
        private const string PetPresentationState = "(0028,1050) DS 12500|(0028,1051) DS 25000";

        /// <summary>
        /// A minimal CT image: it has a modality and an instance number, and no window of its own.
        /// </summary>
        private static readonly string[] CtImage = { "Series", "(0008,0060) CS CT", "CTImage", "(0020,0013) IS 1" };

        /// <summary>74 kg and 370 MBq decay corrected to the administration: 1 SUV is 5000 Bq/ml.</summary>
        private static readonly string[] PetImage =
        {
            "Patient", "(0010,1030) DS 74", "Series", "(0008,0060) CS PT", "(0054,1001) CS BQML", "(0054,1102) CS ADMIN",
            "PETImage", "(0054,0016) SQ", "  Item", "    (0018,1074) DS 370000000",
        };

        /// <summary>
        /// The asVolume flag passes the image either directly (false) or wrapped in a one-image
        /// Volume (true).
        /// </summary>
        [Theory]
        [InlineData(typeof(NMWindowLevel), false, CtPresentationState, "Width:400 Level:40")]
        [InlineData(typeof(ZoomFactorExt), true, CtPresentationState, "Zoom: 1.250")]
        [InlineData(typeof(RenderModeExt), true, CtPresentationState, "MIP")]
        [InlineData(typeof(SlabThicknessExt), true, CtPresentationState, "SW: 12.35 mm")]
        [InlineData(typeof(SlabRenderMethodExt), true, "(2001,9000) CS MINIP|(2001,9002) CS PROJECTION", "MinIP")]
        [InlineData(typeof(OpacityWidthLevelExt), true, "(2001,9000) CS SHADEDOPACITYBLEND|(2001,9010) FD 256|(2001,9011) FD 128", "OW:256 OL:128")]
        [InlineData(typeof(IsoSurfaceThresholdExt), true, "(2001,9000) CS ISOSURFACE|(2001,9012) FD 120", "Threshold: 120")]
        public void CalculatorShowsTheViewingStateOfThePresentationState(Type calculator, bool asVolume, string presentationState, string expected)
        {
            Assert.Equal(expected, new Viewport(CtImage, presentationState, asVolume).Show(Create(calculator)));
        }

        /// <summary>
        /// The comma-separated values are assigned in order, one to each numeric box or combo box
        /// of the editor.
        /// </summary>
        [Theory]
        [InlineData(typeof(ZoomFactorExt), CtPresentationState, "2.5", "Zoom: 2.500")]
        [InlineData(typeof(NMWindowLevel), CtPresentationState, "350,60", "Width:350 Level:60")]
        [InlineData(typeof(RenderModeExt), CtPresentationState, "ISO", "ISO")]
        [InlineData(typeof(SlabThicknessExt), CtPresentationState, "8", "SW: 8 mm")]
        [InlineData(typeof(OpacityWidthLevelExt), "(2001,9000) CS OPACITYBLEND|(2001,9010) FD 256|(2001,9011) FD 128", "300,100", "OW:300 OL:100")]
        [InlineData(typeof(IsoSurfaceThresholdExt), "(2001,9000) CS ISOSURFACE|(2001,9012) FD 120", "150", "Threshold: 150")]
        public void EditorValueReachesThePresentationState(Type calculator, string presentationState, string values, string expected)
        {
            var viewport = new Viewport(CtImage, presentationState, true);
            AnnotatorCalculatorBase calc = Create(calculator);
            using (Form editor = viewport.Edit(calc))
            {
                string[] texts = values.Split(',');
                for (int i = 0; i < texts.Length; i++)
                {
                    // Combo boxes take the text as the selected item; numeric values are parsed
                    // with the invariant culture, so "2.5" reads the same in any locale.
                    Control box = Boxes(editor)[i];
                    if (box is ComboBox)
                    {
                        ((ComboBox)box).SelectedItem = texts[i];
                    }
                    else
                    {
                        ((NumericUpDown)box).Value = decimal.Parse(texts[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // Pumping the message queue lets the change be handled before the next box is
                    // set and before the editor is disposed.
                    Application.DoEvents();
                }
            }
            // This runs after the editor is closed, so the value is read from the presentation
            // state, not from the form.
            Assert.Equal(expected, viewport.Show(calc));
        }

        [Fact]
        public void ViewingStateShowsWithoutImageOrStreamedObject()
        {
            // Width and level with neither image nor volume.
            var ct = new Viewport(CtImage, CtPresentationState, false);
            // The window comes from the presentation state alone, with a null image and a null
            // volume.
            Assert.Equal("Width:400 Level:40", new NMWindowLevel().Calculate(null, ct.PresentationState, null, null));

            // The threshold of the image passed in, when the volume set streams nothing (the host's second pass).
            var iso = new Viewport(CtImage, "(2001,9000) CS ISOSURFACE|(2001,9012) FD 120", false);
            Assert.Equal("Threshold: 120", new IsoSurfaceThresholdExt().Calculate(iso.Image, iso.PresentationState, new VolumeWithoutStream(iso.Image, true), null));
        }

        [Fact]
        public void EditorsOpenAndApplyWhenAValueOrViewIsMissing()
        {
            // A visual the render-mode editor cannot name still opens it with the modes the viewer offers.
            using (Form editor = new Viewport(CtImage, "(2001,9000) CS MINIP|(2001,9002) CS PROJECTION", true).Edit(new RenderModeExt()))
            {
                // MINIP has no entry the editor can name, yet ISO is still among its choices.
                Assert.Contains("ISO", ((ComboBox)Boxes(editor)[0]).Items.Cast<object>());
            }

            // A second data view without a scene is left out of the zoom.
            var viewport = new Viewport(CtImage, CtPresentationState, true);
            // This adds a second data view besides UNDERLYING; the zoom edit must still apply and
            // yield 2.5.
            ViewerModel.GetViewerModel((IInitialize)viewport.Model.Viewer).DataViewsModel
                .SetPresentationState("SUPERIMPOSED", Listings.Parse("PresentationState", "(0028,1050) DS 40"));
            var zoom = new ZoomFactorExt();
            using (Form editor = viewport.Edit(zoom))
            {
                ((NumericUpDown)Boxes(editor)[0]).Value = 2.5m;
            }
            Assert.Equal("Zoom: 2.500", viewport.Show(zoom));
        }

        [Fact]
        public void VolumeOfASeriesWithoutModalityShowsItsValues()
        {
            // No (0008,0060) modality is given. The slab range 5 to 25 should show as 20 mm, and
            // (0018,0060) 140 as the kV.
            string[] image = { "Patient", "(0010,0010) PN KOWALSKI^MAREK", "Series", "(0020,0011) IS 4", "CTImage", "(0018,0050) DS 0.6", "(0018,0060) DS 140", "(0020,0013) IS 57" };
            var viewport = new Viewport(image, "(2001,9000) CS MIP|(2001,9001) CS FRAME|(2001,9002) CS PROJECTION|(2001,9003) FD 5\\25", true);
            Assert.Equal(new object[] { "MIP", "SW: 20 mm", "kV: 140" },
                new AnnotatorCalculatorBase[] { new RenderModeExt(), new SlabThicknessExt(), new KvpExt() }.Select(viewport.Show).ToArray());
        }

        [Fact]
        public void EditorLaysEachNumberBoxOutToShowItsValue()
        {
            // The PET image with SUV scaling gives two-decimal values, which the boxes must be
            // wide enough to show.
            using (Form editor = new Viewport(PetImage, PetPresentationState, false).Edit(new NMWindowLevel()))
            {
                foreach (NumericUpDown box in Boxes(editor))
                {
                    // The text is measured in the box's own font; each box must be at least that
                    // wide and that tall.
                    Size text = TextRenderer.MeasureText(box.Text, box.Font);
                    Assert.True(box.Width >= text.Width && box.Height >= text.Height, box.Text + " in " + box.Size);
                }
            }
        }

        /// <summary>The preferences file gives PET lower/upper levels, CT and NM width/level (NM in counts).</summary>
        [Theory]
        [InlineData("Series|(0008,0060) CS CT|CTImage", "Width:400 Level:40")]
        [InlineData("Series|(0008,0060) CS PT|PETImage", " LL:-160.00 UL:240.00")]
        [InlineData("Series|(0008,0060) CS NM|NMImage|NMFrame", "cnts Width:400.00 Level:40.00")]
        public void WindowingModelFollowsTheModality(string image, string expected)
        {
            // One level of 40 and width of 400 shows per modality. CT shows width and level. PT
            // shows lower 40 − 200 = −160 and upper 40 + 200 = 240, with a blank unit. NM shows
            // counts to two decimals.
            Assert.Equal(expected, new Viewport(image.Split('|'), "(0028,1050) DS 40|(0028,1051) DS 400", false).Show(new NMWindowLevel()));
        }

        [Fact]
        public void LowerAndUpperLevelFollowFromCentreAndWidthInSuv()
        {
            var viewport = new Viewport(PetImage, PetPresentationState, false);
            var calc = new NMWindowLevel();
            Assert.Equal("SUV LL:0.00 UL:5.00", viewport.Show(calc));
            using (Form editor = viewport.Edit(calc))
            {
                var lower = (NumericUpDown)Boxes(editor)[0];
                ((NumericUpDown)Boxes(editor)[1]).Value = 4m;
                Assert.Equal("SUV LL:0.00 UL:4.00", viewport.Show(calc));

                // A lower level above the upper one is refused: the window stays and the box is put back.
                lower.Value = 6m;
                Assert.Equal("SUV LL:0.00 UL:4.00", viewport.Show(calc));
                Assert.Equal(0m, lower.Value);
            }
        }

        /// <summary>
        /// With no window attributes, or with a SIGMOID VOI function, nothing is shown. LINEAR
        /// alone shows "DynamicLinearVoi". In all three cases the editor does not open.
        /// </summary>
        [Theory]
        [InlineData("(0028,0010) US 512", null)]
        [InlineData("(0028,1050) DS 40|(0028,1051) DS 400|(0028,1056) CS SIGMOID", null)]
        [InlineData("(0028,1056) CS LINEAR", "DynamicLinearVoi")]
        public void PresentationStateWithoutLinearVoiHasNoWindowToShowOrEdit(string presentationState, string expected)
        {
            var viewport = new Viewport(CtImage, presentationState, false);
            Assert.Equal(expected, viewport.Show(new NMWindowLevel()));
            Assert.Null(viewport.Edit(new NMWindowLevel()));
        }

        [Fact]
        public void TypedWidthBelowTheRangeReachesTheModelAsTheSmallestWidth()
        {
            var viewport = new Viewport(CtImage, CtPresentationState, false);
            var calc = new NMWindowLevel();
            using (Form editor = viewport.Edit(calc))
            {
                ((PmsNumericUpDown)Boxes(editor)[0]).UpDownEdit.Text = "0";
                Application.DoEvents();
                editor.ValidateChildren();
            }
            Assert.Equal("Width:1 Level:40", viewport.Show(calc));
        }

        private static AnnotatorCalculatorBase Create(Type calculator)
        {
            // Each type in the InlineData needs a public parameterless constructor.
            return (AnnotatorCalculatorBase)Activator.CreateInstance(calculator);
        }

        /// <summary>The editor's numeric boxes and combo boxes, in order.</summary>
        private static Control[] Boxes(Form editor)
        {
            // Only direct children of the editor's first control are searched; labels and other
            // controls are dropped, and the order is that of the Controls collection.
            return editor.Controls[0].Controls.Cast<Control>().Where(c => c is NumericUpDown || c is ComboBox).ToArray();
        }

        /// <summary>One viewport as the host shows it: a viewer holding its presentation state, an annotator, the interactive model.</summary>
        private sealed class Viewport
        {
            public Viewport(string[] imageLines, string presentationState, bool asVolume)
            {
                HierarchicalDataObject image = Listings.Parse(imageLines);
                // A "PresentationState" root line is placed before the '|'-split attribute lines.
                PresentationState = Listings.Parse(new[] { "PresentationState" }.Concat(presentationState.Split('|')).ToArray());
                var viewer = new HostViewer();
                // The state is registered under "UNDERLYING", the same pin the model uses as
                // DataViewPin below.
                new ViewerModel(viewer).DataViewsModel.SetPresentationState("UNDERLYING", PresentationState);
                // These actions are what the viewer offers; the render-mode editor test expects
                // ISO among the editor's choices.
                viewer.GuiModels.Add(new GuiAction("action.view.isosurface"));
                viewer.GuiModels.Add(new GuiAction("action.view.isosurface.underlay"));
                Annotator = new ImageInfo2DAnnotator(viewer);
                // Exactly one of Image and Volume is set; the other is null, both here and in the
                // model's one-entry arrays.
                Image = asVolume ? null : image;
                Volume = asVolume ? new Volume(new IDataObject[] { image }) : null;
                Model = new InteractiveAnnotationModel
                {
                    Annotator = Annotator, Images = new[] { Image }, PresentationStates = new[] { PresentationState },
                    Volumes = new[] { Volume }, Viewer = viewer, DataViewPin = "UNDERLYING",
                };
            }

            public IDataObject Image { get; private set; }

            public IDataObject PresentationState { get; private set; }

            public IVolume Volume { get; private set; }

            public ImageInfo2DAnnotator Annotator { get; private set; }

            public InteractiveAnnotationModel Model { get; private set; }

            public object Show(AnnotatorCalculatorBase calculator)
            {
                // The calculator is given the annotator before each calculation, since calculators
                // here are created without one.
                calculator.Annotator = Annotator;
                return calculator.Calculate(Image, PresentationState, Volume, null);
            }

            /// <summary>Opens the calculator's editor on the model (its ValueChanged forwarded) and shows it; null when there is none.</summary>
            public Form Edit(AnnotatorCalculatorBase calculator)
            {
                calculator.Annotator = Annotator;
                // The "as Form" cast yields null when no editor is returned, which the no-window
                // test relies on.
                var editor = calculator.OpenEditor(Model, SystemFonts.DefaultFont) as Form;
                if (editor != null)
                {
                    // The form is shown and events pumped so its controls are created and laid out
                    // before tests read or set them.
                    editor.Show();
                    Application.DoEvents();
                }
                return editor;
            }
        }
    }
}
