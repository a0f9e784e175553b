/*
 * Runs the slice, frame and series numbering calculators on NM, PET and CT listings. Run mirrors
 * the host: the single-image form for one image and the array form for several. Older
 * IAnnotationCalculator types get an Annotator first, and CalculatorBase types also take a volume
 * slot. Numbering runs three calculators on the same images and returns their results in a fixed
 * order, so one assertion compares all three. The cases cover image types, series types, PET
 * numbering, a CT slab and viewport choice.
 */
using System;
using System.Linq;
using Xunit;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.Viewing.Annotators;

namespace Annotators.Tests
{
    /// <summary>Slice, frame and series numbering.</summary>
    public class NumberingTests
    {
        /// <summary>An NM gated SPECT series; the image is view 6, time slot (phase) 3 of instance 1.</summary>
        private static readonly string[] GatedSpect =
        {
            "Patient", "(0010,0010) PN DOE^JANE", "Study", "(0008,0020) DA 20240315",
            "Series", "(0008,0060) CS NM", "(0020,0011) IS 8", "(0054,1000) CS GATED TOMO\\IMAGE",
            "NMImage", "(0008,0008) CS ORIGINAL\\PRIMARY\\GATED TOMO\\EMISSION", "(0020,0013) IS 1", "(0028,0008) IS 512",
            "(0054,0071) US 8", "(0054,0081) US 64", "(0054,0052) SQ", "  Item", "    (0054,0053) US 64",
            "NMFrame", "(2001,107C) UL 43", "(2001,10D8) US 6", "(2001,10D6) US 3", "(2001,10D7) US 6",
            "(2001,10D3) SL 3", "(2001,1008) IS 3",
        };

        /// <summary>
        /// The image is frame 43 of a series with 64 views and 8 time slots. It shows as view 6 of
        /// 64 and time slot 3 of 8, as in "[6 / 64][3 / 8]". Neither series-number calculator shows
        /// anything for a single NM viewport.
        /// </summary>
        [Theory]
        [InlineData(typeof(SliceNumberInfoExt), " / Angle View #: 6 / Number of Views: 64")]
        [InlineData(typeof(SeriesNumberSliceNumberExt), "Angle View #: 6,Number of Views: 64")]
        [InlineData(typeof(SeriesNumberSliceNumber), "Series: 8,Bin: 3,Slice: 6")]
        [InlineData(typeof(SeriesNumberExt), "")]
        [InlineData(typeof(SeriesNumberForRespGated), "")]
        [InlineData(typeof(FrameNumberExt), "43")]
        [InlineData(typeof(FrameNrAndNrOfSlicesExt), "43 / 64")]
        [InlineData(typeof(FrameSliceNumberExt), "6")]
        [InlineData(typeof(FrameTimeSlotNumberExt), "3")]
        [InlineData(typeof(FramePhaseNumberExt), "Phase: 3")]
        [InlineData(typeof(PhaseNumberExt), "Phase: 3")]
        [InlineData(typeof(FrameSliceNrAndNrOfSlicesExt), "[6 / 64][3 / 8]")]
        [InlineData(typeof(TimeSlotNrAndNrOfTimeSlotsExt), "3 / 8")]
        [InlineData(typeof(NumberOfSlicesExt), "Slices: 64")]
        [InlineData(typeof(NumberOfTimeSlotsExt), "8")]
        public void EachCalculatorNumbersAGatedSpectFrame(Type calculator, string expected)
        {
            // Parameters are null and only one image is given, so the single-image form is used.
            Assert.Equal(expected, Run(Activator.CreateInstance(calculator), null, Listings.Parse(GatedSpect)));
        }

        /// <summary>The NM image type of the frame's instance chooses the branch; lines are split by '|'.</summary>
        [Theory]
        [InlineData("DERIVED\\SECONDARY\\STATIC\\EMISSION", "(2001,107C) UL 1|(2001,10D7) US 1",
            " / Slice: 2", "Slice: 2", "Series: 5,Slice: 2")]
        [InlineData("ORIGINAL\\PRIMARY\\DYNAMIC\\EMISSION", "(2001,107C) UL 3|(2001,10D9) US 3|(2001,10D7) US 1",
            " / Frame:  3 / Number of Frames: 12", "Frame:  3,Number of Frames: 12", "Series: 5,Frame: 3,Slice: 1")]
        [InlineData("ORIGINAL\\PRIMARY\\GATED\\EMISSION", "(2001,107C) UL 5|(2001,10D6) US 5|(2001,10D7) US 1",
            " / Frame:  5 / Number of Frames: 12", "Frame:  5,Number of Frames: 12", "Series: 5,Bin: 5,Slice: 1")]
        public void NmImageTypeChoosesTheBranch(string imageType, string frame, string info, string ext, string old)
        {
            // A series of two instances; the image is a frame of the second.
            var image = Listings.Parse(new[]
            {
                "Series", "(0008,0060) CS NM", "(0020,0011) IS 5", "NMImage", "(0020,0013) IS 1",
                "NMImage", "(0008,0008) CS " + imageType, "(0020,0013) IS 2", "(0028,0008) IS 12", "NMFrame",
            }.Concat(frame.Split('|')).ToArray());

            // The instance's image type chooses the branch. STATIC shows "Slice: 2", the instance
            // number, though the frame carries 1. DYNAMIC and GATED show the frame out of the 12
            // given by (0028,0008), with two spaces after "Frame:". The older calculator adds
            // "Frame" or "Bin".
            Assert.Equal(new object[] { info, ext, old }, Numbering(null, image));
        }

        /// <summary>Without (0054,1000) the series type is read from (2001,106E); lines are split by '|'.</summary>
        [Theory]
        [InlineData("(2001,106E) CS GATED", " / Bin: 0 / Slice: 7", "Bin: 0,Slice: 7", "Series: 5,Bin: 0,Slice: 7")]
        [InlineData("(2001,106E) CS DYNAMIC", " / Frame: 0 / Slice: 7", "Frame: 0,Slice: 7", "Series: 5,Frame: 0,Slice: 7")]
        [InlineData("(0054,1000) CS STATIC\\IMAGE|(2001,106E) CS GATED", " / Slice: 7", "Slice: 7", "Series: 5,Slice: 7")]
        public void SeriesTypeFallsBackToThePrivateTag(string seriesType, string info, string ext, string old)
        {
            // A reconstructed frame carries no time-slot or bin number of its own.
            var image = Listings.Parse(new[] { "Series", "(0008,0060) CS NM", "(0020,0011) IS 5" }
                .Concat(seriesType.Split('|'))
                .Concat(new[]
                {
                    "NMImage", "(0008,0008) CS ORIGINAL\\PRIMARY\\RECON TOMO\\EMISSION", "(0020,0013) IS 1",
                    "NMFrame", "(2001,107C) UL 7", "(2001,10D7) US 7",
                }).ToArray());

            // The private tag is used only when (0054,1000) is absent. GATED gives a bin and
            // DYNAMIC a frame, each 0 because the reconstructed frame carries neither. With STATIC
            // present, the GATED private value is ignored.
            Assert.Equal(new object[] { info, ext, old }, Numbering(null, image));
        }

        /// <summary>The PET report shows the image's own frame (or bin) and slice, not the series totals.</summary>
        [Theory]
        [InlineData("DYNAMIC\\IMAGE", "(2001,10DD) US 3", " / Frame: 3 / Slice: 21")]
        [InlineData("GATED\\IMAGE", "(2001,10DC) US 3", " / Bin: 3 / Slice: 21")]
        public void PetImageShowsItsOwnFrameAndSlice(string seriesType, string frame, string expected)
        {
            var image = Listings.Parse("Series", "(0008,0060) CS PT", "(0054,1000) CS " + seriesType,
                "PETImage", frame, "(2001,10DE) US 21", "(0054,0081) US 47");
            // Frame or bin 3 and slice 21 come from the image's own tags. The count 47 is not
            // shown.
            Assert.Equal(expected, Run(new SliceNumberInfoExt(), null, image));
        }

        [Fact]
        public void VolumeOfOneImageShowsTheSlabPosition()
        {
            var presentationState = Listings.Parse("PresentationState", "(2001,9000) CS MIP", "(2001,9001) CS FRAME", "(2001,9002) CS Projection", "(2001,9003) FD -6.175\\6.175");
            var image = Listings.Parse("Series", "(0008,0060) CS CT", "(0020,0011) IS 5", "CTImage", "(0018,0050) DS 2.5", "(0020,0032) DS -250\\-250\\-125.5");
            // The shown position 0.00 equals the midpoint of the slab offsets -6.175 and 6.175. It
            // is not the image's z of -125.5.
            Assert.Equal("Pos: 0.00", new SeriesNumberSliceNumberExt().Calculate(null, presentationState, new Volume(new IDataObject[] { image }), null));
        }

        [Fact]
        public void PetImageOfASeriesWithoutSeriesTypeIsNumberedByItsInstance()
        {
            // Without a series type the PET image number is its instance number, 137.
            Assert.Equal(137, AnnoUtil.GetImageNumber(Listings.Parse("Series", "(0008,0060) CS PT", "PETImage", "(0020,0013) IS 137")));
        }

        [Fact]
        public void SeveralViewportsShowTheChosenOneAndTheFirstDecidesRespGating()
        {
            IDataObject ct = Listings.Parse("Series", "(0008,0060) CS CT", "(0020,0011) IS 5", "CTImage", "(0020,0013) IS 12");
            IDataObject pt = Listings.Parse(
                "Series", "(0008,0060) CS PT", "(0020,0011) IS 3", "(0054,1000) CS GATED\\IMAGE", "(0018,1061) LO RESP",
                "PETImage", "(0020,0013) IS 137", "(0054,0081) US 90", "(2001,10DC) US 2", "(2001,10DE) US 47");

            // With PT first and no viewport chosen, SeriesNumberExt gives null, while the
            // resp-gated calculator shows the PT series.
            Assert.Null(Run(new SeriesNumberExt(), null, pt, ct));
            Assert.Equal(new object[] { "PT: Series: 3," }, Run(new SeriesNumberForRespGated(), null, pt, ct));
            // With the order reversed and viewport "1" choosing PT, the two calculators trade
            // results.
            Assert.Equal(new object[] { "PT: Series: 3," }, Run(new SeriesNumberExt(), new object[] { "1" }, ct, pt));
            Assert.Null(Run(new SeriesNumberForRespGated(), new object[] { "1" }, ct, pt));
            // The three calculators return different shapes for the chosen CT viewport: a nested
            // array with a "CT: " prefix, a nested array without one, and a plain string.
            Assert.Equal(new object[] { new object[] { "CT:  /  / Slice: 12" }, new object[] { "Slice: 12" }, "Series: 5,Slice: 12" },
                Numbering(new object[] { "1" }, pt, ct));
        }

        /// <summary>SliceNumberInfoExt, SeriesNumberSliceNumberExt and SeriesNumberSliceNumber on the same images.</summary>
        private static object[] Numbering(object[] parameters, params IDataObject[] images)
        {
            // Results follow the calculator order: info, Ext, then the older calculator.
            return new object[] { new SliceNumberInfoExt(), new SeriesNumberSliceNumberExt(), new SeriesNumberSliceNumber() }
                .Select(calculator => Run(calculator, parameters, images)).ToArray();
        }

        /// <summary>Calls the calculator as the host does: the single form for one viewport, the array form for several.</summary>
        private static object Run(object calculator, object[] parameters, params IDataObject[] images)
        {
            // There is one null presentation state per image, as the array form expects one slot
            // per viewport.
            var presentationStates = new IDataObject[images.Length];
            var old = calculator as IAnnotationCalculator;
            if (old != null)
            {
                // Older calculators get a fresh Annotator before each call. The overload is then
                // chosen by image count.
                old.Annotator = new Annotator();
                return images.Length == 1 ? old.Calculate(images[0], null, parameters) : old.Calculate(images, presentationStates, parameters);
            }
            // Anything not implementing the older interface must be a CalculatorBase; any other
            // type makes this cast throw.
            var current = (CalculatorBase)calculator;
            return images.Length == 1
                ? current.Calculate(images[0], null, null, parameters)
                : current.Calculate(images, presentationStates, new IVolume[images.Length], parameters);
        }
    }
}
