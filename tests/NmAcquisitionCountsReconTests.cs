/*
 * Runs NM acquisition, count, reconstruction and rotation calculators on listings built in code.
 * GatedSpect is a two-frame gated SPECT instance, and StaticFrame is a two-frame static instance
 * of 2 x 2 pixels with a rescale slope and intercept. Some tests build small listings inline. Run
 * creates a calculator type and calls the single-image Calculate. Other tests use the array form
 * for viewports, pass a Volume or presentation state, or call AnnoUtil.ImageStatics directly.
 */
using System;
using System.Linq;
using Xunit;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.Viewing.Annotators;

namespace Annotators.Tests
{
    /// <summary>NM acquisition, count statistics and reconstruction.</summary>
    public class NmAcquisitionCountsReconTests
    {
        /// <summary>A gated SPECT instance with two frames (as example/nm_acq_gated_spect.txt); the second frame is returned.</summary>
        private static readonly string[] GatedSpect =
        {
            "Series", "(0008,0060) CS NM", "(0054,1000) CS GATED\\IMAGE",
            "NMImage", "(0008,0008) CS ORIGINAL\\PRIMARY\\GATED TOMO\\EMISSION", "(0008,002A) DT 20240316101500",
            "(0028,0008) IS 64", "(0018,1140) CS CW", "(0018,1180) SH LEHR", "(0054,0202) CS STEP AND SHOOT",
            "(0054,0052) SQ", "  Item", "    (0054,0200) DS 180", "    (0054,0053) US 64",
            "(0054,0016) SQ", "  Item", "    (0018,1078) DT 20240316084500",
            "    (0054,0300) SQ", "      Item", "        (0008,0104) LO Technetium Tc-99m",
            "    (0054,0304) SQ", "      Item", "        (0008,0104) LO Tc-99m Sestamibi",
            "(0054,0022) SQ", "  Item", "    (0018,1181) CS PARA",
            "(0054,0410) SQ", "  Item", "    (0008,0104) LO recumbent",
            "    (0054,0412) SQ", "      Item", "        (0008,0104) LO supine",
            "(0054,0414) SQ", "  Item", "    (0008,0104) LO headfirst",
            "(7051,1001) US 1", "(7051,1006) UL 2",
            "NMFrame", "(2001,107C) UL 1", "NMFrame", "(2001,107C) UL 2",
        };

        /// <summary>A static instance with two frames of 2 x 2 pixels (as example/nm_acq_static.txt); the second frame is returned.</summary>
        private static HierarchicalDataObject StaticFrame(params string[] instanceLines)
        {
            // instanceLines are inserted after these lines and before the frames, so they join the
            // instance. A repeated tag such as "(0028,0107) SS -5" follows the base "(0028,0107)
            // US 812", and the count tests show the appended value is the one read.
            var lines = new[]
            {
                "Series", "(0008,0060) CS NM", "(0054,1000) CS STATIC\\IMAGE",
                "NMImage", "(0008,0022) DA 20240315", "(0008,0032) TM 102000",
                "(0028,0010) US 2", "(0028,0011) US 2", "(0028,0100) US 16", "(0028,1053) DS 2", "(0028,1052) DS 1",
                "(7FE0,0010) OW 1\\2\\3\\4\\10\\20\\30\\40",
                "(0018,0070) IS 1234567", "(0028,0106) US 0", "(0028,0107) US 812",
                "(0054,0016) SQ", "  Item", "    (0018,0031) LO Tc-99m^MDP", "    (0018,1078) DT 20240315083000",
            };
            // The two "NMFrame" lines make two frames. The eight pixel values then split as 1, 2,
            // 3, 4 for frame 1 and 10, 20, 30, 40 for frame 2, and the parse returns frame 2.
            return Listings.Parse(lines.Concat(instanceLines).Concat(new[] { "NMFrame", "NMFrame" }).ToArray());
        }

        private static object Run(Type calculator, IDataObject image, params object[] parameters)
        {
            // Calls without parameters pass null rather than an empty array, as the host does.
            return ((AnnotatorCalculatorBase)Activator.CreateInstance(calculator)).Calculate(image, null, null, parameters.Length > 0 ? parameters : null);
        }

        /// <summary>
        /// ActivityDelayStartTimeExt pairs the injection time 08:45:00 with the acquisition time
        /// 10:15:00, which gives the delay 01:30:00. The instance flag chooses whether the frame or
        /// its parent is read, and results differ by level.
        /// </summary>
        [Theory]
        [InlineData(typeof(ActivityDelayStartTimeExt), false, "2024-03-16 08:45:00, (01:30:00), Technetium Tc-99m")]
        [InlineData(typeof(SpectRadionuclideExt), true, "Radionuclide: Technetium Tc-99m")]
        [InlineData(typeof(SpectRadioPharmaceuticalExt), true, "Radiopharmaceutical: Tc-99m Sestamibi")]
        [InlineData(typeof(SpectPatientOrientationModifierExt), true, "Orientation: supine")]
        [InlineData(typeof(SpectPatientGantryRelationshipExt), false, "Gantry: headfirst")]
        [InlineData(typeof(CollimatorInfoExt), false, "PARA")]
        [InlineData(typeof(CollimatorGridNameExt), false, "Collimator: LEHR")]
        [InlineData(typeof(DetectorMotionExt), true, "Detector Motion: STEP AND SHOOT")]
        [InlineData(typeof(RotationDirectionExt), false, "Rotation: CW")]
        [InlineData(typeof(StartAngleExt), true, "Start Angle: 180")]
        [InlineData(typeof(DynamicSpectRotationExt), false, "64")]
        [InlineData(typeof(NumberOfFramesInRotationExt), false, "")] // its decimal read looks up the hierarchy only, not into (0054,0052)
        [InlineData(typeof(SpectCurrentRotationNumberExt), false, "Rotation: 2")]
        [InlineData(typeof(TotalBodySegmentsExt), false, "Segments: 1")]
        [InlineData(typeof(NumberOfFramesExt), false, "# Frames: 64")]
        [InlineData(typeof(OriginalNumberOfImagesExt), false, "")] // PET only
        public void NmAcquisitionCalculatorsShowTheGatedSpect(Type calculator, bool instance, string expected)
        {
            HierarchicalDataObject frame = Listings.Parse(GatedSpect);
            Assert.Equal(expected, Run(calculator, instance ? frame.Parent : frame));
        }

        /// <summary>
        /// Maximum and minimum come from (0028,0107) and (0028,0106), total from (0018,0070), and
        /// mean from the pixels. Both maximum and mean keep two spaces after the colon.
        /// </summary>
        [Theory]
        [InlineData(typeof(TotalCountsExt), "Total Counts: 1234567")]
        [InlineData(typeof(MaximumCountExt), "Maximum Count:  812")]
        [InlineData(typeof(MinimumCountExt), "Minimum Count: 0")]
        [InlineData(typeof(MeanCountExt), "Mean Count:  51.00")]
        public void CountCalculatorsShowTheStaticFrame(Type calculator, string expected)
        {
            Assert.Equal(expected, Run(calculator, StaticFrame()));
        }

        /// <summary>
        /// The same DS value 0.5 appears as "0.5" through ReconCutoffExt and ".5" through
        /// SpectFilterCutoffExt. NMReconMethodExt joins the multi-value OSEM\FLASH3D with spaces
        /// and keeps a trailing one. ReconScaleFactorExt reads 0.125 from a sequence nested two
        /// deep.
        /// </summary>
        [Theory]
        [InlineData(typeof(NMReconMethodExt), "Recon: OSEM FLASH3D ")]
        [InlineData(typeof(ReconMethodExt), "Recon=OSEM")]
        [InlineData(typeof(ReconFilterExt), "Filter=Butterworth")]
        [InlineData(typeof(ReconCutoffExt), "Cutoff=0.5")]
        [InlineData(typeof(ReconOrderExt), "Order=10")]
        [InlineData(typeof(ReconIterationsExt), "Iterations=4")]
        [InlineData(typeof(ReconSubsetExt), "Subsets=8")]
        [InlineData(typeof(ReconScaleFactorExt), "Scale Factor = 0.125")]
        [InlineData(typeof(SpectFilterExt), "Filter: Butterworth")]
        [InlineData(typeof(SpectFilterCutoffExt), "Filter Cutoff: .5")]
        [InlineData(typeof(SpectFilterOrderExt), "Filter Order: 10")]
        [InlineData(typeof(SpectFilterIterationsExt), "Filter Iterations: 4")]
        [InlineData(typeof(SpectFilterSubsetExt), "Subsets: 8")]
        [InlineData(typeof(AttenuationCorrectionMethodExt), " CT-AC")]
        [InlineData(typeof(PostProcessingExt), "Post Processing: SUBTRACTION")]
        [InlineData(typeof(ReconDiameterExt), "RD:  400.00 mm")]
        [InlineData(typeof(ReconDiameterSliceThicknessExt), "RD: 400.00 mm / SW: 4.42 mm")]
        public void ReconstructionCalculatorsShowTheReconFrame(Type calculator, string expected)
        {
            HierarchicalDataObject frame = Listings.Parse(
                "Series", "(0008,0060) CS NM",
                "NMImage", "(0008,0008) CS ORIGINAL\\PRIMARY\\RECON TOMO\\EMISSION", "(0018,1210) SH OSEM\\FLASH3D",
                "(0054,1101) LO CT-AC", "(0018,5021) LO SUBTRACTION", "(0018,1100) DS 400", "(0018,0050) DS 4.42",
                "(7051,1025) LO Butterworth", "(7051,1026) DS 0.5", "(7051,1027) DS 10", "(7051,1028) IS 4", "(7051,1029) IS 8",
                "(0040,9094) SQ", "  Item", "    (0040,9096) SQ", "      Item", "        (0040,9225) FD 0.125",
                "NMFrame");
            Assert.Equal(expected, Run(calculator, frame));
        }

        [Fact]
        public void ActivityDelayShowsEachViewportOfAStaticAndAGatedSeries()
        {
            IDataObject[] images = { StaticFrame(), Listings.Parse(GatedSpect) };
            var calculator = new ActivityDelayStartTimeExt();
            string staticText = "NM: 2024-03-15 08:30:00, (01:50:00), Tc-99m MDP";
            string gatedText = "NM: 2024-03-16 08:45:00, (01:30:00), Technetium Tc-99m";

            // Without a viewport parameter each slot keeps its own image. Both texts get "NM: "
            // because the two values differ. Static 08:30:00 to 10:20:00 gives 01:50:00.
            Assert.Equal(new object[] { staticText, gatedText }, calculator.Calculate(images, new IDataObject[2], new IVolume[2], null));
            // The selected viewport's text goes to slot 0, and viewport 0's to its slot.
            Assert.Equal(new object[] { gatedText, staticText }, calculator.Calculate(images, new IDataObject[2], new IVolume[2], new object[] { "1" }));
        }

        [Fact]
        public void EachInjectionShowsItsOwnTimeWithItsDelay()
        {
            HierarchicalDataObject frame = Listings.Parse(
                "Series", "(0008,0060) CS NM", "NMImage", "(0008,0022) DA 20240405", "(0008,0032) TM 103000",
                "(0054,0016) SQ", "  Item", "    (0018,1078) DT 20240405070000",
                "    (0054,0300) SQ", "      Item", "        (0008,0104) LO Thallium Tl-201",
                "  Item", "    (0018,1078) DT 20240405100000",
                "    (0054,0300) SQ", "      Item", "        (0008,0104) LO Technetium Tc-99m", "NMFrame");
            // Only the first injection item is shown. 07:00:00 to the 10:30:00 acquisition gives
            // 03:30:00, and the second item's 10:00:00 and Technetium do not appear.
            Assert.Equal("2024-04-05 07:00:00, (03:30:00), Thallium Tl-201", Run(typeof(ActivityDelayStartTimeExt), frame));
        }

        /// <summary>A volume shows its diameter, its slab, or both split by " / ", as an image does.</summary>
        [Fact]
        public void VolumeShowsDiameterAndSlabEachOnlyWhenPresent()
        {
            var calculator = new ReconDiameterSliceThicknessExt();
            IDataObject slab = Listings.Parse("PresentationState", "(2001,9001) CS FRAME", "(2001,9003) FD -6.175\\6.175");
            // Each volume wraps one PT image whose instance lines are given '|'-separated.
            Func<string, IVolume> volume = lines => new Volume(new IDataObject[] { Listings.Parse(("Series|(0008,0060) CS PT|PETImage|" + lines).Split('|')) });

            // With no presentation state only the diameter is shown, with no " / " separator.
            Assert.Equal("RD: 650.00 mm", calculator.Calculate(null, null, volume("(0018,1100) DS 650"), null));
            // The slab's offsets -6.175 and 6.175 give a width of 6.175 - (-6.175) = 12.35. The
            // volume has no diameter, so only "SW" is shown.
            Assert.Equal("SW: 12.35 mm", calculator.Calculate(null, slab, volume("(0020,0013) IS 1"), null));
        }

        [Fact]
        public void RotationComesFromTheSpectInstanceNotFromAStaticOne()
        {
            HierarchicalDataObject gated = Listings.Parse(GatedSpect);
            // A frame is searched from its instance; an instance from itself.
            Assert.Equal("64", Run(typeof(DynamicSpectRotationExt), gated.Parent));
            // The static instance has no (0054,0052) sequence, so the rotation text is empty.
            Assert.Equal("", Run(typeof(DynamicSpectRotationExt), StaticFrame()));
            // The unsigned 32-bit value is read from the image, and from a volume's original image.
            Assert.Equal("", Run(typeof(SpectCurrentRotationNumberExt), StaticFrame()));
            // The volume is read through its original image, the gated frame, which gives the same
            // "Rotation: 2" as the image form.
            Assert.Equal("Rotation: 2", new SpectCurrentRotationNumberExt().Calculate(null, null, new Volume(new IDataObject[] { gated }), null));
            // FrameNumberExt shows the second frame's own (2001,107C) value.
            Assert.Equal("2", Run(typeof(FrameNumberExt), gated));
        }

        [Fact]
        public void CountsAreReadOnlyFromUnsignedOrSignedShorts()
        {
            // A signed short is read even when negative, and it keeps the two-space format.
            Assert.Equal("Maximum Count:  -5", Run(typeof(MaximumCountExt), StaticFrame("(0028,0107) SS -5")));
            // The same tag with an IS value shows nothing.
            Assert.Equal("", Run(typeof(MaximumCountExt), StaticFrame("(0028,0107) IS 812")));
            // Other modalities read the series-wide value.
            HierarchicalDataObject pet = Listings.Parse("Series", "(0008,0060) CS PT", "(0028,0108) SS -3", "(0028,0106) US 7", "PETImage");
            // The PT series also has (0028,0106) US 7, but the minimum shown is -3 from
            // (0028,0108).
            Assert.Equal("Minimum Count: -3", Run(typeof(MinimumCountExt), pet));
        }

        [Fact]
        public void MissingSequenceItemsShowNothing()
        {
            HierarchicalDataObject noIsotope = Listings.Parse(
                "Series", "(0008,0060) CS NM", "NMImage", "(0008,002A) DT 20240316101500",
                "(0054,0016) SQ", "  Item", "    (0018,1078) DT 20240316084500", "    (0054,0300) SQ", "NMFrame");
            // The isotope sequence is present but empty, so the delay text is "" and the
            // radionuclide of the instance is null.
            Assert.Equal("", Run(typeof(ActivityDelayStartTimeExt), noIsotope));
            Assert.Null(Run(typeof(SpectRadionuclideExt), noIsotope.Parent));

            HierarchicalDataObject noMapping = Listings.Parse(
                "Series", "(0008,0060) CS NM", "NMImage", "(0040,9094) SQ", "  Item", "    (0040,9096) SQ", "NMFrame");
            // An empty inner sequence gives null rather than "".
            Assert.Null(Run(typeof(ReconScaleFactorExt), noMapping));
            HierarchicalDataObject noSlope = Listings.Parse(
                "Series", "(0008,0060) CS NM", "NMImage", "(0040,9094) SQ", "  Item", "    (0040,9096) SQ", "      Item", "        (0040,9210) SH X", "NMFrame");
            // An item without (0040,9225) also gives null.
            Assert.Null(Run(typeof(ReconScaleFactorExt), noSlope));
        }

        [Fact]
        public void StatisticsOfASmallPixelBlockAreRescaled()
        {
            // Frame 2 of the static instance: 10, 20, 30, 40, slope 2, intercept 1 (on each of the 4 pixels of the total).
            float[] stats = AnnoUtil.ImageStatics(StaticFrame());
            // The rescaled pixels are 2*10+1=21, 41, 61 and 81. The array holds maximum 81,
            // minimum 21, mean 204/4=51 and total 204, in that order.
            Assert.Equal(new[] { 81f, 21f, 51f, 204f }, stats);

            // Frame 3 of an 8-bit dynamic instance: 0 and 1; a mean below 1 keeps its leading zero.
            HierarchicalDataObject dynamicFrame = Listings.Parse(
                "Series", "(0008,0060) CS NM", "NMImage", "(0028,0010) US 1", "(0028,0011) US 2", "(0028,0100) US 8",
                "(7FE0,0010) OB 5\\7\\50\\70\\0\\1", "NMFrame", "NMFrame", "NMFrame");
            // One row of two 8-bit pixels per frame splits the six bytes into (5,7), (50,70) and
            // (0,1). The third frame, (0,1), has a mean of 0.5.
            Assert.Equal("Mean Count:  0.50", Run(typeof(MeanCountExt), dynamicFrame));
            // A negative mean is shown as 0.
            Assert.Equal("Mean Count:  0.00", Run(typeof(MeanCountExt), StaticFrame("(0028,1052) DS -100")));
        }
    }
}
