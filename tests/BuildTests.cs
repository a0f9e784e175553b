/*
 * Checks three ways calculators get their text: a base calculator on a frame from Listings, a
 * DICOM-value calculator joining label and value with "=", and a listing written to a temporary
 * file and read back by ListingLoader as a hierarchy of levels, sequences and sibling frames.
 */
using System.IO;
using Xunit;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.RennoZo.Viewing.Annotators;

namespace Annotators.Tests
{
    public class BuildTests
    {
        [Fact]
        public void BaseCalculatorReadsItsValueUpTheHierarchy()
        {
            Assert.Equal("Patient Name: DOE^JANE", new PatientNameExt().Calculate(Listings.NmFrame(), null, null, null));
        }

        [Fact]
        public void DicomValueCalculatorShowsLabelAndValue()
        {
            var image = Listings.NmFrame("(7051,1025) LO Butterworth");
            Assert.Equal("Filter=Butterworth", new ReconFilterExt().Calculate(image, null, null, null));
        }

        [Fact]
        public void ListingFileIsLoadedWithSequencesAndSiblings()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[]
            {
                "Series", "(0008,0060) CS NM", "NMImage",
                "(0054,0016) SQ", "  Item", "    (0018,0031) LO Tc-99m MDP", "    (0054,0300) SQ",
                "      Item", "        (0008,0104) LO Technetium Tc-99m", "  Item", "    (0018,0031) LO I-123",
                "NMFrame", "NMFrame", "(2001,107C) UL 2",
            });
            HierarchicalDataObject frame = ListingLoader.Load(path);
            // The file is deleted right after loading, so the asserts below run only on what Load
            // has already read.
            File.Delete(path);

            // The two NMFrame lines make two children of the image. The expected radionuclide is
            // the code meaning in the nested item, not the item's own Tc-99m MDP text or the
            // second item's I-123.
            Assert.Equal(2, frame.Parent.NumberOfChildren);
            Assert.Equal("Radionuclide: Technetium Tc-99m", new SpectRadionuclideExt().Calculate(frame.Parent, null, null, null));
        }
    }
}
