/*
 * These tests cover three annotators. ObliqueInfo turns the SRT view code in a frame's sequence
 * item into a label, and gives an empty label for a code it does not know.
 * NexStarColorScaleAnnotator hands out a separate copy of its default colour-scale model to each
 * caller. BlankLine and BlankLineExt show a single space, and BlankLine shows nothing until its
 * Annotator is set. Frames are built from listing lines by Listings.
 */
using Xunit;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.Viewing.Annotators;

namespace Annotators.Tests
{
    /// <summary>Oblique labels, the colour scale's default model and the blank line.</summary>
    public class ObliqueColourScaleBlankLineTests
    {
        /// <summary>
        /// A private tag of the default colour-scale model; one copy is changed to 9 while another
        /// must still read 5.
        /// </summary>
        private const uint TicksTag = 0x00711003;

        /// <summary>
        /// The indentation nests the code value and the SRT coding scheme under the item of the
        /// (0054,0220) sequence, between the NMImage and NMFrame levels.
        /// </summary>
        private static HierarchicalDataObject ViewCode(string code)
        {
            return Listings.Parse("Series", "(0008,0060) CS NM", "NMImage", "(0054,0220) SQ", "  Item",
                "    (0008,0100) SH " + code, "    (0008,0102) SH SRT", "NMFrame");
        }

        [Theory]
        [InlineData("G-A186", "Short Axis")]
        [InlineData("99VIEW-1", "")]
        public void ObliqueInfoShowsTheLabelOfTheViewCodeFromTheFrame(string code, string expected)
        {
            // "G-A186" maps to "Short Axis"; the unknown "99VIEW-1" yields an empty string, not
            // null.
            Assert.Equal(expected, new ObliqueInfo().Calculate(ViewCode(code), null, null, null));
        }

        [Fact]
        public void ObliqueInfoOfSeveralViewportsShowsTheServedOne()
        {
            // Both viewports' other inputs are null entries, and the last argument "1" picks the
            // second viewport, so the single value is the label of G-A18A.
            object[] values = new ObliqueInfo().Calculate(new IDataObject[] { ViewCode("G-A186"), ViewCode("G-A18A") },
                new IDataObject[2], new IVolume[2], new object[] { "1" });
            Assert.Equal(new object[] { "Vertical Long Axis" }, values);
        }

        [Fact]
        public void ColorScaleModelIsReadFromTheResourceAndEachCallerGetsItsOwnCopy()
        {
            var annotator = new NexStarColorScaleAnnotator();
            // The cast allows the model to be changed, to show that the change does not leak into
            // later copies.
            var first = (HierarchicalDataObject)annotator.DefaultControlModel;
            first.SetAttribute(TicksTag, "US", new ushort[] { 9 });
            // This model comes from a new annotator, made after the first model was changed.
            IDataObject second = new NexStarColorScaleAnnotator().DefaultControlModel;

            Assert.NotSame(first, second);
            Assert.Equal("ColorScaleControlModel", second.Type);
            Assert.Equal(4, second.Attributes.Count);
            Assert.Equal(5, DAIUtil.GetUInt16Value(second, TicksTag));
            Assert.Equal("Grayscale", DAIUtil.GetStringValue(second, 0x00711004));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void BlankLinesKeepOneSpace(int viewports)
        {
            var images = new IDataObject[viewports];
            for (int i = 0; i < viewports; i++)
            {
                images[i] = Listings.NmFrame();
            }
            // Without an annotator BlankLine yields "" (see the last test), so one is set here.
            var blankLine = new BlankLine { Annotator = new Annotator() };
            var blankLineExt = new BlankLineExt();
            // The array overload returns one value per served viewport, and only the first is
            // compared.
            object ext = viewports == 1
                ? blankLineExt.Calculate(images[0], null, null, null)
                : blankLineExt.Calculate(images, new IDataObject[viewports], new IVolume[viewports], null)[0];
            object old = viewports == 1 ? blankLine.Calculate(images[0], null, null) : blankLine.Calculate(images, new IDataObject[viewports], null);

            Assert.Equal(" ", ext);
            Assert.Equal(" ", old);
        }

        [Fact]
        public void BlankLineStaysEmptyUntilTheHostSetsTheAnnotator()
        {
            // An unset Annotator gives an empty string rather than the space.
            Assert.Equal("", new BlankLine().Calculate(Listings.NmFrame(), null, null));
        }
    }
}
