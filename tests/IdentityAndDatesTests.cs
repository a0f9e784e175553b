/*
 * Checks that the annotator calculators, each created by name through reflection, turn the example
 * listings into the expected display strings. Image loads a listing file, applies edits that drop
 * or replace attribute lines, and parses the result with ListingLoader. It returns either the
 * parsed frame or its parent. Most theories call the single-image Calculate with null for
 * presentation state, volume and parameters. Others use the array form for several viewports, or
 * pass a volume in place of an image. The expected values pin null and "" apart, because
 * calculators use both for missing or hidden data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.Viewing.Annotators;

namespace Annotators.Tests
{
    /// <summary>Identity, description, dates and times, on the example listings example/identity-dates-*.txt.</summary>
    public class IdentityAndDatesTests
    {
        /// <summary>
        /// The image of example/identity-dates-NAME.txt ("nm" is the frame, "nm instance" its parent). Each edit
        /// "(gggg,eeee)" drops that attribute's line; "(gggg,eeee) VR value" replaces it.
        /// </summary>
        private static IDataObject Image(string name, params string[] edits)
        {
            // The search starts at the test binary's folder and climbs toward the root. It stops
            // at the first ancestor that has an "example" folder, and it has no other exit.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "example")))
            {
                // TrimEnd removes a trailing separator so that GetDirectoryName moves up one
                // level. For ".../bin/Debug/" it would otherwise return ".../bin/Debug" again;
                // after trimming it returns ".../bin".
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            // The " instance" suffix is matched ordinal and case-sensitive. It only chooses
            // whether the parent is returned, not which file is read.
            bool instance = name.EndsWith(" instance", StringComparison.Ordinal);
            // Only the first word of the name picks the file, so "nm instance" reads
            // example/identity-dates-nm.txt.
            string file = Path.Combine(dir, "example", "identity-dates-" + name.Split(' ')[0] + ".txt");
            List<string> lines = File.ReadAllLines(file).ToList();
            foreach (string edit in edits)
            {
                // The first 11 characters of an edit are its tag, such as "(0010,1010)". The edit
                // targets the first line that starts with that tag. FindIndex gives -1 when no
                // line matches and RemoveAt(-1) then throws, so each edited tag must appear
                // unindented in the listing.
                int at = lines.FindIndex(l => l.StartsWith(edit.Substring(0, 11), StringComparison.Ordinal));
                lines.RemoveAt(at);
                // An edit longer than its tag, such as "(0008,0022) DA 2024-3-15", goes back into
                // the removed line's place. The new value therefore stays at the same level of the
                // hierarchy. A bare tag is simply dropped.
                if (edit.Length > 11)
                {
                    lines.Insert(at, edit);
                }
            }
            // Parsing happens after all edits, so several edits given as "a|b" are applied in
            // order on the same line list.
            HierarchicalDataObject image = ListingLoader.Parse(lines);
            return instance ? image.Parent : image;
        }

        /// <summary>
        /// Resolves the name inside the assembly that holds AnnotatorCalculatorBase, under the
        /// Zentevik.RennoZo.Viewing.Annotators namespace. An unknown name gives a null type, and
        /// CreateInstance then throws instead of returning a calculator.
        /// </summary>
        private static CalculatorBase Create(string name)
        {
            return (CalculatorBase)Activator.CreateInstance(typeof(AnnotatorCalculatorBase).Assembly.GetType("Zentevik.RennoZo.Viewing.Annotators." + name));
        }

        /// <summary>
        /// The same calculator can format the two listings differently. PatientAgeExt gives "54 Y"
        /// for nm but "44 y" for ct. DicomUIDExt keeps two spaces after "UID:".
        /// </summary>
        [Theory]
        [InlineData("nm", "PatientNameExt", "Patient Name: DOE^JANE")]
        [InlineData("nm", "PatientIDExt", "Patient ID: PID0001")]
        [InlineData("nm", "PatientAgeExt", "54 Y")]
        [InlineData("ct", "PatientAgeExt", "44 y")]
        [InlineData("nm", "DateOfBirthExt", "DOB: 1970-03-15")]
        [InlineData("nm", "AccessionInfoExt", "ACC123")]
        [InlineData("nm", "InstitutionNameExt", "General Hospital")]
        [InlineData("nm", "OperatorExt", "SMITH^J")]
        [InlineData("nm", "EquipmentNameExt", "Symbia T16")]
        [InlineData("ct", "ModalityExt", "CT")]
        [InlineData("nm", "DicomUIDExt", "UID:  1.2.826.0.1.3680043.2.1125.1")]
        public void IdentityCalculatorsShowTheirValues(string listing, string calculator, string expected)
        {
            // The single-image form returns the display text directly, so it is compared as a
            // string.
            Assert.Equal(expected, Create(calculator).Calculate(Image(listing), null, null, null));
        }

        /// <summary>
        /// ImageIdTypeDescriptionExt labels the nm value "Image ID: ANT" but gives the ct value
        /// "Abdomen" bare. ImageTypeInfoExt joins two values with " / ".
        /// </summary>
        [Theory]
        [InlineData("nm", "SeriesDescriptionExt", "Bone WB")]
        [InlineData("nm", "ImageIdTypeDescriptionExt", "Image ID: ANT")]
        [InlineData("ct", "ImageIdTypeDescriptionExt", "Abdomen")]
        [InlineData("nm", "ImageTypeInfoExt", "STATIC / Bone WB")]
        [InlineData("nm", "SpectImageIDExt", "Image ID: ANT")]
        [InlineData("nm", "FrameCommentsExt", "Injection frame")]
        [InlineData("nm", "ImageCommentsExt", "Injection frame")]
        public void DescriptionCalculatorsShowTheirValues(string listing, string calculator, string expected)
        {
            Assert.Equal(expected, Create(calculator).Calculate(Image(listing), null, null, null));
        }

        /// <summary>
        /// The Ext date and time calculators give bare values, while NMAcquisitionDate and
        /// NMAcquisitionTime add a label. ContentDateTimeExt is run on the parent instance and
        /// joins date and time with " @ ". ActualFrameDurationExt formats the ct value as hours,
        /// minutes, seconds and milliseconds.
        /// </summary>
        [Theory]
        [InlineData("nm", "NMStudyDateExt", "2024-03-15")]
        [InlineData("nm", "NMStudyTimeExt", "09:15:00")]
        [InlineData("nm", "NMAcquisitionDate", "Acquisition Date: 2024-03-15")]
        [InlineData("nm", "NMAcquisitionTime", "Acquisition Time: 10:20:00")]
        [InlineData("nm", "NMAcquisitionDateExt", "2024-03-15")]
        [InlineData("nm", "NMAcquisitionTimeExt", "10:20:00")]
        [InlineData("nm", "SeriesDateTimeExt", "2024-03-15 10:00:00")]
        [InlineData("nm instance", "ContentDateTimeExt", "Content Date/Time: 2024-03-15 @ 10:30:00")]
        [InlineData("nm", "AcquisitionDurationExt", "Acquisition Duration: 600 s")]
        [InlineData("ct", "ActualFrameDurationExt", "Frame Duration: 00:01:02.034")]
        [InlineData("nm", "TemporalResolutionExt", "Temporal Resolution: 40")]
        [InlineData("nm", "HeartRateExt", "bpm: 72")]
        public void DateAndTimeCalculatorsShowTheirValues(string listing, string calculator, string expected)
        {
            Assert.Equal(expected, Create(calculator).Calculate(Image(listing), null, null, null));
        }

        /// <summary>
        /// Anonymizing hides data in three ways. Name and birth date give null, age and equipment
        /// give "", and the UID is shown unchanged, so callers must handle null and "" separately.
        /// </summary>
        [Theory]
        [InlineData("PatientNameExt", null)]
        [InlineData("DateOfBirthExt", null)]
        [InlineData("PatientAgeExt", "")]
        [InlineData("EquipmentNameExt", "")]
        [InlineData("DicomUIDExt", "UID:  1.2.826.0.1.3680043.2.1125.1")]
        public void AnonymizedHidesAsEachCalculatorSays(string calculator, string expected)
        {
            CalculatorBase calc = Create(calculator);
            // The flag is set on the instance after construction and read when Calculate runs.
            calc.Anonymized = true;
            Assert.Equal(expected, calc.Calculate(Image("nm"), null, null, null));
        }

        /// <summary>
        /// Hiding follows the action's state when Calculate is called. The same calculator instance
        /// shows the value before Activate and returns null after it.
        /// </summary>
        [Theory]
        [InlineData("PatientNameExt", "Patient Name: DOE^JANE")]
        [InlineData("PatientIDExt", "Patient ID: PID0001")]
        [InlineData("DateOfBirthExt", "DOB: 1970-03-15")]
        public void ActiveDeIdentifyActionHidesPatientData(string calculator, string shown)
        {
            var calc = (AnnotatorCalculatorBase)Create(calculator);
            // Assigning an inactive action hides nothing, as the first assertion shows.
            calc.DeIdentifyAction = new Zentevik.PmsMip.Public.Viewing.Foundation.GuiModels.Action("action.general.deidentify");
            Assert.Equal(shown, calc.Calculate(Image("nm"), null, null, null));
            // A fresh image is parsed for the second call, so only the action's state differs
            // between the two results.
            calc.DeIdentifyAction.Activate();
            Assert.Null(calc.Calculate(Image("nm"), null, null, null));
        }

        /// <summary>
        /// PatientAgeExt without the stored age shows "54 y", which matches the years from the
        /// birth date 1970-03-15 to 2024-03-15. When (0008,0022) is also dropped it returns null.
        /// Dropping (0008,0022) alone makes NMAcquisitionDate fall back to "Study Date:
        /// 2024-03-15", while the Ext form gives "". Dropping the modality does not change the
        /// patient name.
        /// </summary>
        [Theory]
        [InlineData("PatientAgeExt", "(0010,1010)", "54 y")]
        [InlineData("PatientAgeExt", "(0010,1010)|(0008,0022)", null)]
        [InlineData("DateOfBirthExt", "(0010,0030)", "")]
        [InlineData("DicomUIDExt", "(0040,A124)", null)]
        [InlineData("SeriesDescriptionExt", "(0008,103E)", "")]
        [InlineData("NMAcquisitionDate", "(0008,0022)", "Study Date: 2024-03-15")]
        [InlineData("NMAcquisitionDateExt", "(0008,0022)", "")]
        [InlineData("FrameCommentsExt", "(0028,6020) US 2", "")]
        [InlineData("AcquisitionDurationExt", "(0018,9073)", "")]
        [InlineData("HeartRateExt", "(0018,1088)", "")]
        [InlineData("PatientNameExt", "(0008,0060)", "Patient Name: DOE^JANE")]
        public void MissingAttributeGivesWhatTheCodeReturns(string calculator, string edits, string expected)
        {
            // Edits are passed as one '|'-separated string, so a case can drop two lines.
            Assert.Equal(expected, Create(calculator).Calculate(Image("nm", edits.Split('|')), null, null, null));
        }

        [Fact]
        public void ContentTimeMissingShowsTheDateAlone()
        {
            // Without (0008,0033) on the instance, the date is shown alone and the " @ " separator
            // is left out.
            Assert.Equal("Content Date/Time: 2024-03-15", new ContentDateTimeExt().Calculate(Image("nm instance", "(0008,0033)"), null, null, null));
        }

        /// <summary>
        /// An unpadded date such as "2024-3-15" is treated like a missing one: the label falls back
        /// to "Study Date", and the Ext form gives "". A malformed age gives null, although a
        /// missing age is derived from dates.
        /// </summary>
        [Theory]
        [InlineData("NMAcquisitionDate", "(0008,0022) DA 2024-3-15", "Study Date: 2024-03-15")]
        [InlineData("NMAcquisitionDateExt", "(0008,0022) DA 2024-3-15", "")]
        [InlineData("PatientAgeExt", "(0010,1010) AS Y054", null)]
        public void MalformedDateOrAge(string calculator, string edit, string expected)
        {
            Assert.Equal(expected, Create(calculator).Calculate(Image("nm", edit), null, null, null));
        }

        /// <summary>
        /// With viewport "0" or no viewport, two matching nm images show the value once and
        /// unprefixed. Choosing "1" on two nm images gives "". Differing values carry a modality
        /// prefix, and without a viewport they are joined as "NM: 54 Y ; CT: 44 y".
        /// </summary>
        [Theory]
        [InlineData("PatientNameExt", "nm", "0", "Patient Name: DOE^JANE")]
        [InlineData("PatientNameExt", "nm", "1", "")]
        [InlineData("PatientNameExt", "ct", "1", "CT: Patient Name: ROE^RICHARD")]
        [InlineData("NMStudyDateExt", "ct", "0", "NM: 2024-03-15")]
        [InlineData("NMAcquisitionTimeExt", "ct", "1", "CT: 08:45:00")]
        [InlineData("PatientAgeExt", "ct", null, "NM: 54 Y ; CT: 44 y")]
        [InlineData("PatientNameExt", "nm", null, "Patient Name: DOE^JANE")]
        public void SeveralViewportsShowAnAgreedValueOnceAndPrefixDifferentOnes(string calculator, string second, string viewport, string expected)
        {
            // The array form needs one presentation-state slot and one volume slot per image. The
            // chosen viewport is passed as a string index in a one-element array, or the
            // parameters are null.
            object[] result = Create(calculator).Calculate(
                new[] { Image("nm"), Image(second) }, new IDataObject[2], new IVolume[2], viewport == null ? null : new object[] { viewport });
            // Every case yields a one-element object array, whatever the viewport choice.
            Assert.Equal(new object[] { expected }, result);
        }

        [Fact]
        public void AgeOnlyTheFirstViewportHasShowsWithoutAViewportParameter()
        {
            // The ct image lacks (0008,0022). The result holds only the nm age, with no "NM: "
            // prefix, so a viewport without a value adds neither text nor label.
            object[] result = Create("PatientAgeExt").Calculate(
                new[] { Image("nm"), Image("ct", "(0008,0022)") }, new IDataObject[2], new IVolume[2], null);
            Assert.Equal(new object[] { "54 Y" }, result);
        }

        [Fact]
        public void SelectedViewportGoesFirstAndTheFirstTakesItsSlot()
        {
            IDataObject[] images = { Image("nm"), Image("ct"), Image("volume") };
            object[] each = Create("SeriesDateTimeExt").Calculate(images, new IDataObject[3], new IVolume[3], null);
            object[] selected = Create("SeriesDateTimeExt").Calculate(images, new IDataObject[3], new IVolume[3], new object[] { "2" });
            // Choosing viewport "2" swaps slots 0 and 2 and leaves slot 1 alone. Each result {a,
            // b, c} becomes {c, b, a}, not a rotation.
            Assert.Equal(new[] { each[2], each[1], each[0] }, selected);
        }

        /// <summary>A volume whose set is missing or streams nothing: no error, and the study time is read from its image.</summary>
        [Theory]
        [InlineData("DateOfBirthExt", false, "")]
        [InlineData("PatientAgeExt", false, null)]
        [InlineData("FrameCommentsExt", false, "")]
        [InlineData("CollimatorInfoExt", false, "")]
        [InlineData("NMStudyTimeExt", true, "09:15:00")]
        [InlineData("AcquisitionDurationExt", false, "")]
        [InlineData("ActivityDelayStartTimeExt", false, null)]
        [InlineData("ActualFrameDurationExt", false, "")]
        [InlineData("ImageCommentsExt", false, "")]
        [InlineData("NMAcquisitionDate", false, "Acquisition Date: 2024-03-15")]
        [InlineData("NMAcquisitionDateExt", false, "2024-03-15")]
        [InlineData("NMAcquisitionTime", false, "Acquisition Time: 10:20:00")]
        [InlineData("NMAcquisitionTimeExt", false, "10:20:00")]
        [InlineData("NMReconMethodExt", false, "")]
        [InlineData("PatientIDExt", false, "")]
        [InlineData("PatientNameExt", false, "")]
        [InlineData("RenderModeExt", false, "")]
        [InlineData("SeriesDateTimeExt", false, "")]
        [InlineData("NMStudyDateExt", false, "")]
        [InlineData("NMStudyTimeExt", false, "")]
        public void VolumeThatStreamsNoObject(string calculator, bool hasSet, string expected)
        {
            // No image is passed, only a volume whose set is null (hasSet false) or streams null.
            // No case throws, and missing values come back as null or "". Acquisition date and
            // time still come from the original image either way. NMStudyTimeExt gives "09:15:00"
            // only when a set is present.
            Assert.Equal(expected, Create(calculator).Calculate(null, null, new VolumeWithoutStream(Image("nm"), hasSet), null));
        }

        [Theory]
        [InlineData("nm", "PatientNameExt", "Patient Name: DOE^JANE")]
        [InlineData("nm", "NMStudyDateExt", "2024-03-15")]
        [InlineData("nm", "ImageCommentsExt", "")]
        [InlineData("ct", "ContentDateTimeExt", "Content Date/Time: 2024-01-10 @ 08:45:10")]
        [InlineData("volume", "ImageIdTypeDescriptionExt", "Image ID: ANT")]
        public void VolumeIsReadThroughItsOriginalImage(string listing, string calculator, string expected)
        {
            // A Volume over one parsed image is read through that image. The ct content time
            // "08:45:10" and the nm description come back as they do from the image form.
            Assert.Equal(expected, Create(calculator).Calculate(null, null, new Volume(new[] { Image(listing) }), null));
        }
    }
}
