/*
 * Runs geometry, MR and CT exposure calculators on images parsed from listing lines and compares
 * the text each returns. The cases cover plain images, a volume whose slab comes from a
 * presentation state, values left out when missing or zero, and the millimetre unit when the host
 * has no texts. Run builds each calculator from its type and passes image, presentation state and
 * volume in that order. The unit tests swap the shared DisplayEnvironment text manager, so they
 * sit in a collection that runs without parallel work and restore the saved manager afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.Viewing.Annotators;

namespace Annotators.Tests
{
    /// <summary>Geometry, MR and CT exposure calculators.</summary>
    public class GeometryMrCtTests
    {
        /// <summary>
        /// Image-level CT values shared by the geometry, exposure and volume tests; the expected
        /// "Position: -125.5" is the third component of (0020,0032).
        /// </summary>
        private static readonly string[] CtLines =
        {
            "(0018,0050) DS 2.5", "(0018,1050) DS 0.8", "(0018,1149) IS 500", "(0020,0032) DS -250\\-250\\-125.5",
            "(0028,0002) US 1", "(0018,0060) DS 120", "(0018,1152) IS 50", "(0018,0010) LO Omnipaque 350",
            "(3002,000C) CS NORMAL",
        };

        /// <summary>
        /// The indented lines are the items of the SQ lines above them, which is where the FOV
        /// geometry, diffusion, chemical shift and metabolite calculators find their values.
        /// </summary>
        private static readonly string[] MrLines =
        {
            "(0020,0032) DS -12.3\\45.6\\7.8", "(0018,0080) DS 500", "(0018,0081) DS 15", "(0018,1314) DS 90",
            "(0018,0024) SH *tse2d1_15", "(0018,1250) SH HEAD-8", "(0018,0083) DS 2", "(0018,9078) CS SENSE",
            "(0018,9024) CS NO", "(0018,1312) CS ROW", "(0018,0094) DS 80", "(0018,9058) US 256", "(0018,9231) US 224",
            "(0018,9232) US 1",
            "(0018,9125) SQ", "  Item", "    (0018,9058) US 256", "    (0018,9231) US 224",
            "(0018,9117) SQ", "  Item", "    (0018,9075) CS ISOTROPIC", "    (0018,9087) FD 1000",
            "(0018,9084) SQ", "  Item", "    (0018,9082) FD 4.7",
            "(2005,1080) SQ", "  Item", "    (0018,9080) ST NAA",
        };

        /// <summary>
        /// The slab runs from -6.175 to 6.175, so the 12.35 mm expected on the volume path is that
        /// span: 6.175 - (-6.175).
        /// </summary>
        private static readonly string[] SlabLines = { "PresentationState", "(2001,9001) CS FRAME", "(2001,9003) FD -6.175\\6.175" };

        /// <summary>A CT series of one image holding the lines given.</summary>
        private static HierarchicalDataObject Ct(params string[] imageLines)
        {
            return Listings.Parse(new[] { "Series", "(0008,0060) CS CT", "CTImage" }.Concat(imageLines).ToArray());
        }

        /// <summary>The second frame (slice 3) of an NM instance with its detector information.</summary>
        private static HierarchicalDataObject NmFrame()
        {
            // The expected z of 8.84 is (3 - 1) × 4.42, the slice spacing (0018,0088) stepped from
            // the z of 0 in the detector item. The "256 x 1024" comes from (0028,0010) and
            // (0028,0011).
            return Listings.Parse(
                "Series", "(0008,0060) CS NM", "NMImage", "(0008,0008) CS ORIGINAL\\PRIMARY\\STATIC\\EMISSION",
                "(0028,0008) IS 2", "(0028,0010) US 256", "(0028,0011) US 1024", "(0028,0030) DS 2.4\\2.4",
                "(0018,0088) DS 4.42", "(0054,0500) CS APEX_TO_BASE",
                "(0054,0022) SQ", "  Item", "    (0020,0032) DS -307.2\\-1228.8\\0", "    (0020,0037) DS 1\\0\\0\\0\\1\\0",
                "NMFrame", "(2001,10D7) US 1", "NMFrame", "(2001,10D7) US 3");
        }

        private static object Run(Type calculator, IDataObject image, IDataObject presentationState = null, IVolume volume = null)
        {
            // Activator needs a public parameterless constructor, and the cast throws if the type
            // is not a CalculatorBase; the fourth argument is always null here.
            return ((CalculatorBase)Activator.CreateInstance(calculator)).Calculate(image, presentationState, volume, null);
        }

        [Theory]
        [InlineData(typeof(SliceThicknessExt), false, "SW: 2.50 mm")]
        [InlineData(typeof(SliceThicknessSpatialResolutionExt), false, "SW: 2.50 mm / Res: 0.80 mm")]
        [InlineData(typeof(SpatialResolutionExt), false, "Res: .8")]
        [InlineData(typeof(FieldOfViewExt), false, "FOV: 500 mm")]
        [InlineData(typeof(ImagePositionInfoExt), false, "Position: -125.5")]
        [InlineData(typeof(RtImagePlaneExt), false, "RT Image Plane: NORMAL")]
        [InlineData(typeof(SamplesPerPixelExt), false, "Samples Per Pixel: 1")]
        [InlineData(typeof(ImagePositionInfoExt), true, "Position:  -307.20 / -1228.80 / 8.84")]
        [InlineData(typeof(ImageSizeExt), true, "256 x 1024")]
        [InlineData(typeof(SliceProgressionDirectionExt), true, "Slice Progression: APEX_TO_BASE")]
        public void GeometryCalculatorsShowTheirValue(Type calculator, bool nm, string expected)
        {
            // Formatting differs by calculator: SpatialResolutionExt shows ".8" where the combined
            // calculator shows "0.80 mm".
            Assert.Equal(expected, Run(calculator, nm ? NmFrame() : Ct(CtLines)));
        }

        [Theory]
        [InlineData(typeof(RepetitionEchoTimeExt), "TR: 500 / TE: 15")]
        [InlineData(typeof(FlipAngleExt), "Flip Angle: 90")]
        [InlineData(typeof(SequenceNameExt), "Sequence: *tse2d1_15")]
        [InlineData(typeof(ReceivingCoilExt), "Coil: HEAD-8")]
        [InlineData(typeof(NumberOfAveragesExt), "Averages: 2")]
        [InlineData(typeof(ParallelAcqTechniqueExt), "Parallel Acquisition: SENSE")]
        [InlineData(typeof(SaturationRecoveryExt), "Saturation Recovery: NO")]
        [InlineData(typeof(MrPhaseEncodingDirectionExt), "Phase Encoding: ROW")]
        [InlineData(typeof(MrPercentPhaseFOVExt), "Phase FOV: 80")]
        [InlineData(typeof(MrAcquisitionFrequencyEncodingStepsExt), "Frequency Encoding Steps: 256")]
        [InlineData(typeof(MrAcquisitionPhaseEncodingStepsInPlaneExt), "Phase Encoding Steps In Plane: 224")]
        [InlineData(typeof(MrAcquisitionPhaseEncodingStepsIouOfPlaneExt), "Phase Encoding Steps Out Of Plane: 1")]
        [InlineData(typeof(MrFovGeometrySequenceExt), "FOV Geometry: 256\\224")]
        [InlineData(typeof(MrSeriesScanDurationExt), "Scan Duration: 183.5")]
        [InlineData(typeof(DiffusionSequenceExt), "Diffusion: ISOTROPIC\\1000")]
        [InlineData(typeof(ChemicalShiftSequenceExt), "Chemical Shift: 4.7")]
        [InlineData(typeof(MetaboliteMapDescriptionExt), "Metabolite Map: NAA")]
        public void MrCalculatorsShowTheirValue(Type calculator, string expected)
        {
            // The scan duration 183.5 exists only on the series level, above MRImage, so that case
            // depends on reading up the hierarchy.
            var image = Listings.Parse(new[] { "Series", "(0008,0060) CS MR", "(2005,1033) FL 183.5", "MRImage" }.Concat(MrLines).ToArray());
            Assert.Equal(expected, Run(calculator, image));
        }

        [Theory]
        [InlineData(typeof(KvpExt), "kV: 120")]
        [InlineData(typeof(KvpExposureExt), "120.00 kV / 50 mAs")]
        [InlineData(typeof(ExposureExt), "mAs: 50")]
        [InlineData(typeof(ContrastExt), "Contrast: Omnipaque 350")]
        public void CtExposureCalculatorsShowTheirValue(Type calculator, string expected)
        {
            Assert.Equal(expected, Run(calculator, Ct(CtLines)));
        }

        /// <summary>On a volume the thickness is the slab of the presentation state's scene, whatever the image holds.</summary>
        [Theory]
        [InlineData(typeof(SliceThicknessExt), "(2001,9002) CS Projection", "SW: 12.35 mm")]
        [InlineData(typeof(SliceThicknessSpatialResolutionExt), "(2001,9002) CS Projection", "SW: 12.35 mm / Res: 0.80 mm")]
        [InlineData(typeof(SliceThicknessSpatialResolutionExt), "(2001,9002) CS SINGLE", "SW: Single / Res: 0.80 mm")]
        [InlineData(typeof(SliceThicknessSpatialResolutionExt), "(2001,9002) CS VALIDVIEW", "SW: Entire Volume / Res: 0.80 mm")]
        [InlineData(typeof(SliceThicknessExt), "(2001,9001) CS CONE", "SW: 12.35 mm")]
        [InlineData(typeof(ImagePositionInfoExt), "(2001,9002) CS Projection", "")]
        [InlineData(typeof(SliceThicknessSpatialResolutionExt), null, "Res: 0.80 mm")]
        public void VolumePathShowsTheSlabOfTheScene(Type calculator, string sceneLine, string expected)
        {
            // No scene line: no presentation state, so no slab.
            var presentationState = sceneLine == null ? null : Listings.Parse(SlabLines.Concat(new[] { sceneLine }).ToArray());
            // No image is passed, and the CT image's 2.5 mm thickness is not expected; the slab
            // replaces it. SINGLE and VALIDVIEW scenes show words instead of a width. The CONE
            // case adds a second (2001,9001) line next to FRAME.
            var volume = new Volume(new IDataObject[] { Ct(CtLines) });
            // ImagePositionInfoExt returns an empty string on this path, and without a
            // presentation state only the resolution part is left.
            Assert.Equal(expected, Run(calculator, null, presentationState, volume));
        }

        [Theory]
        [InlineData(typeof(SliceThicknessExt), new[] { "(0018,1050) DS 0.8" }, null)]
        [InlineData(typeof(SliceThicknessSpatialResolutionExt), new[] { "(0018,1050) DS 0.8" }, "Res: 0.80 mm")]
        [InlineData(typeof(SliceThicknessSpatialResolutionExt), new[] { "(0018,0060) DS 120" }, null)]
        [InlineData(typeof(SpatialResolutionExt), new[] { "(0018,1050) DS 0" }, "")]
        [InlineData(typeof(ImagePositionInfoExt), new[] { "(0020,0032) DS -250\\-250\\0" }, "Position: ")]
        [InlineData(typeof(KvpExposureExt), new[] { "(0018,1152) IS 50" }, "50 mAs")]
        [InlineData(typeof(RepetitionEchoTimeExt), new[] { "(0018,0080) DS 500" }, "TR: 500")]
        [InlineData(typeof(MetaboliteMapDescriptionExt), new[] { "(2005,1080) SQ", "  Item", "    (0018,9082) FD 4.7" }, "")]
        public void MissingOrZeroValueIsLeftOut(Type calculator, string[] imageLines, string expected)
        {
            // null means no text at all, while "" or a bare label means the calculator ran but
            // left out the missing or zero part. For example, a z of 0 gives "Position: ", and an
            // item without (0018,9080) gives "".
            Assert.Equal(expected, Run(calculator, Ct(imageLines)));
        }
    }

    /// <summary>
    /// DisableParallelization makes this collection run alone, so no other test reads the shared
    /// TextManager while it is swapped for an empty one.
    /// </summary>
    [CollectionDefinition("GeometryMrCt texts", DisableParallelization = true)]
    public class GeometryMrCtTextsCollection
    {
    }

    /// <summary>The millimetre unit when the host has no texts: some calculators fall back on "mm", some show none.</summary>
    [Collection("GeometryMrCt texts")]
    public class GeometryMrCtUnitTests
    {
        [Theory]
        [InlineData(typeof(SliceThicknessExt), false, "SW: 2.50 ")]
        [InlineData(typeof(SliceThicknessSpatialResolutionExt), false, "SW: 2.50 mm / Res: 0.80 mm")]
        [InlineData(typeof(FieldOfViewExt), false, "500 mm")]
        [InlineData(typeof(SliceThicknessExt), true, "SW: 12.35 ")]
        public void MillimetreUnitWithoutTexts(Type calculator, bool asVolume, string expected)
        {
            var image = Listings.Parse("Series", "(0008,0060) CS CT", "CTImage", "(0018,0050) DS 2.5", "(0018,1050) DS 0.8", "(0018,1149) IS 500");
            // A single slab value of 12.35 here, not a pair, which the volume case shows as
            // written.
            var presentationState = Listings.Parse("PresentationState", "(2001,9003) FD 12.35");
            var instance = (CalculatorBase)Activator.CreateInstance(calculator);
            // Saving first lets the finally block restore the shared manager even when the assert
            // fails; the empty dictionary holds no text for any key.
            var saved = DisplayEnvironment.Instance.TextManager;
            DisplayEnvironment.Instance.TextManager = new TextManager(new Dictionary<string, string>());
            try
            {
                object result = asVolume
                    ? instance.Calculate(null, presentationState, new Volume(new IDataObject[] { image }), null)
                    : instance.Calculate(image, null, null, null);
                // Without texts, SliceThicknessExt drops its unit but keeps the trailing space,
                // FieldOfViewExt drops its label but keeps "mm", and the combined calculator is
                // unchanged.
                Assert.Equal(expected, result);
            }
            finally
            {
                DisplayEnvironment.Instance.TextManager = saved;
            }
        }
    }
}
