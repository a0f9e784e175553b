/*
 * Builds a short text annotation of where the shown image sits in its series, such as a slice,
 * frame, bin, echo, chemical shift or angle number, chosen by the image's modality and series
 * type. The array overload picks one image by an index taken from the last parameter and passes it
 * to the single-image Calculate. That method loads localized headers, resolves the image and its
 * series (from the image itself or from the first original image of a volume), and dispatches to
 * one per-modality report helper. The helpers read instance state that Calculate sets first,
 * namely the header fields and the Is3DVolumeImage flag, which drops slice parts when a volume is
 * shown. For volumes a position report built from the scene's frame geometry is appended, and an
 * exception inside the dispatch block yields null.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using System.Text;

    using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
    using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo;
    using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
    using Zentevik.PmsMip.Private.Viewing.ResourceManager;
    using Zentevik.PmsMip.Private.Viewing.Utilities;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric;
    using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
    using Zentevik.RennoZo.Viewing.Utils;
    using Zentevik.RennoZo.Viewing.Utils.Matrix;

    /// <summary>
    /// This is the SeriesNumberSliceNumberExt Annotator.
    /// The Annotator returns a annotation string.
    /// </summary>
    public class SeriesNumberSliceNumberExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry tag name
        /// </summary>
        public const string EntryTagName = "SeriesNumberSliceNumberExt";

        /// <summary>
        /// The flag.
        /// </summary>
        private bool Is3DVolumeImage;

        /// <summary>
        /// Indicates whether the attribute is present.
        /// </summary>
        private bool present;

        /// <summary>
        /// The header for Echo Number.
        /// </summary>
        private string echoNumHeader = string.Empty;

        /// <summary>
        /// The header for Chemical Shift Number.
        /// </summary>
        private string chemicalShiftNumHeader = string.Empty;

        /// <summary>
        /// The header for Slice Number.
        /// </summary>
        private string sliceNumHeader = string.Empty;

        /// <summary>
        /// The header for Slab Number.
        /// </summary>
        private string slabNumHeader = string.Empty;

        /// <summary>
        /// The header for Slab Position.
        /// </summary>
        private string slabPosHeader = string.Empty;

        /// <summary>
        /// The header for Angle.
        /// </summary>
        private string angleHeader = string.Empty;

        /// <summary>
        /// The header for Frame Number.
        /// </summary>
        private string frameNumHeader = string.Empty;

        /// <summary>
        /// The header for Bin Number.
        /// </summary>
        private string binNumHeader = string.Empty;

        /// <summary>
        /// The tolerance.
        /// </summary>
        private double tolerance = 0.1;

        /// <summary>
        /// Gets the text entered by user to display as header for Echo Number
        /// </summary>
        private string EchoNumHeader
        {
            // Plain pass-through to echoNumHeader; Calculate reloads the backing field on every
            // call, so reading this outside a Calculate call returns whatever the last call
            // loaded.
            get
            {
                return this.echoNumHeader;
            }

            set
            {
                this.echoNumHeader = value;
            }
        }

        /// <summary>
        /// Gets the text entered by user to display as header for Chemical Shift Number
        /// </summary>
        private string ChemicalShiftNumHeader
        {
            get
            {
                return this.chemicalShiftNumHeader;
            }

            set
            {
                this.chemicalShiftNumHeader = value;
            }
        }

        /// <summary>
        /// Gets the text entered by user to display as header for Slice Number
        /// </summary>
        private string SliceNumHeader
        {
            // Every report helper, including the secondary-capture one, prefixes slice values with
            // this header, so it must be loaded by Calculate before any helper runs.
            get
            {
                return this.sliceNumHeader;
            }

            set
            {
                this.sliceNumHeader = value;
            }
        }

        /// <summary>
        /// Gets the text entered by user to display as header for Slab Number
        /// </summary>
        private string SlabNumHeader
        {
            get
            {
                return this.slabNumHeader;
            }

            set
            {
                this.slabNumHeader = value;
            }
        }

        /// <summary>
        /// Gets the text entered by user to display as header for Slab Position
        /// </summary>
        private string SlabPosHeader
        {
            get
            {
                return this.slabPosHeader;
            }

            set
            {
                this.slabPosHeader = value;
            }
        }

        /// <summary>
        /// Gets the text entered by user to display as header for ANGLE
        /// </summary>
        private string AngleHeader
        {
            get
            {
                return this.angleHeader;
            }

            set
            {
                this.angleHeader = value;
            }
        }

        /// <summary>
        /// Gets the text entered by user to display as header for Frame Number
        /// </summary>
        private string FrameNumHeader
        {
            get
            {
                return this.frameNumHeader;
            }

            set
            {
                this.frameNumHeader = value;
            }
        }

        /// <summary>
        /// Gets the text entered by user to display as header for Bin Number
        /// </summary>
        private string BinNumHeader
        {
            get
            {
                return this.binNumHeader;
            }

            set
            {
                this.binNumHeader = value;
            }
        }  

        /// <summary>
        /// Calculate the slice number information in the form 
        /// of 'Slice: xx' for CT, MR, DX or PT
        /// 'TYPE xx, Slice: xx' for NM and EC Dynamic and Gated study
        /// 'Slice: xx' for NM and EC static study
        /// </summary>
        /// <param name="image">
        /// The given image.
        /// </param>
        /// <param name="presentationState">
        /// The given presentation state.
        /// </param>
        /// <param name="volume">
        /// The given viewer control.
        /// </param>
        /// <param name="parameters">
        /// The given parameters.
        /// </param>
        /// <returns>
        /// calculated results.
        /// </returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            // Collects the final annotation; it is returned empty (not null) when a volume without
            // a volume set is passed, whereas a missing image gives null further down.
            StringBuilder sb = new StringBuilder();
            // Keeps the caller's image so the modality lookup still sees it after image is
            // replaced by a volume's first original image; when no image was passed it stays null.
            IDataObject theOriginalImageForDisplayOffset = image;
            IDataObject series = null;
            // Each header is fetched from the text manager on every call and falls back to an
            // English default when the lookup gives null or empty text; helpers read these fields
            // afterwards.
            this.echoNumHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.echonumberheader");
            if (string.IsNullOrEmpty(this.echoNumHeader))
            {
                this.echoNumHeader = "Echo: ";
            }

            this.chemicalShiftNumHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.chemicalShiftnumberheader");
            if (string.IsNullOrEmpty(this.chemicalShiftNumHeader))
            {
                this.chemicalShiftNumHeader = "ChemicalShift: ";
            }

            // Assigning through the property has the same effect as writing the field directly, as
            // done for the echo and chemical shift headers above.
            this.SliceNumHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.slicenumber");
            if (string.IsNullOrEmpty(this.sliceNumHeader))
            {
                this.sliceNumHeader = "Slice: ";
            }

            this.SlabNumHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.slabnumber");
            if (string.IsNullOrEmpty(this.slabNumHeader))
            {
                this.slabNumHeader = "Slab: ";
            }

            this.SlabPosHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.sliceposition");
            if (string.IsNullOrEmpty(this.slabPosHeader))
            {
                this.slabPosHeader = "Pos: ";
            }

            this.AngleHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.angle");
            if (string.IsNullOrEmpty(this.angleHeader))
            {
                this.angleHeader = "Ang: ";
            }

            this.FrameNumHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.framenumber");
            if (string.IsNullOrEmpty(this.frameNumHeader))
            {
                this.frameNumHeader = "Frame: ";
            }

            this.BinNumHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.binnumberinfo");
            if (string.IsNullOrEmpty(this.binNumHeader))
            {
                this.binNumHeader = "Bin: ";
            }

            // The instance is reused across calls, so both flags are reset here; Is3DVolumeImage
            // must be settled before any helper runs because the helpers omit slice parts when it
            // is true.
            this.present = false;
            this.Is3DVolumeImage = false;
            // A passed image takes precedence over the volume; the volume is consulted only when
            // no image is given.
            if (image != null)
            {
                theOriginalImageForDisplayOffset = image;

                IHierarchicalDataObject hierarchicalImage = image as IHierarchicalDataObject;
                // A non-hierarchical image makes hierarchicalImage null, which throws here
                // outside the try block.
                series = hierarchicalImage.Parent;
            }
            else if (volume != null)
            {
                // A volume with no volume set cannot supply an image, so an empty annotation is
                // returned rather than null.
                if (volume.VolumeSet == null)
                {
                    return sb.ToString();
                }

                // Marks the report as describing a volume view, and replaces image with the first
                // original image of the volume so modality and series can be read from it.
                this.Is3DVolumeImage = true;
                image = CalculatorBase.GetFirstOriginalImage(volume);
                series = ((IHierarchicalDataObject)image).Parent;
            }

            // Reached with a null image only when neither argument supplied one, and the caller
            // then gets null instead of a string.
            if (image == null)
            {
                return null;
            }

            // Upper-casing makes the exact comparisons below case-insensitive, so a modality read
            // as "pt" still selects the PET branch.
            string modality = AnnoUtil.GetModality(theOriginalImageForDisplayOffset, image as IHierarchicalDataObject).ToUpper();
            this.present = false;
            try
            {
                // For NM the series used for the series-type lookup is the image's grandparent,
                // except for secondary-capture images where it stays the direct parent.
                if (modality.Equals("NM"))
                {
                    series = ((IHierarchicalDataObject)image).Parent.Parent;
                    if (image.IsKindOfType("SCImage"))
                    {
                        series = ((IHierarchicalDataObject)image).Parent;
                    }
                }

                // The series type is read from tag 0x541000 and, when missing or empty, from
                // 0x2001106E; it is lower-cased so helpers can test prefixes such as "dynamic" and
                // "gated", and it is empty when both are absent.
                string seriesTypeString = DAIUtil.GetStringValue(series, 0x541000);
                string seriesType = string.IsNullOrEmpty(seriesTypeString) ? string.Empty : seriesTypeString.ToLower();
                if (seriesType == string.Empty)
                {
                    seriesTypeString = DAIUtil.GetStringValue(series, 0x2001106E);
                    seriesType = string.IsNullOrEmpty(seriesTypeString) ? string.Empty : seriesTypeString.ToLower();
                }

                string report = string.Empty;

                // NM, PET/PT, MR and CT/DX each have a helper; every other modality is handled
                // inline below.
                if (modality.Equals("NM"))
                {
                    report = this.SliceNumberReportNM(image, series, seriesType);
                }
                else if (modality.Equals("PET") || modality.Equals("PT"))
                {
                    report = this.SliceNumberReportPT(image, seriesType);
                }
                else if (modality.Equals("MR"))
                {
                    report = this.SliceNumberReportMR(image);
                }
                else if (modality.Equals("CT") || modality.Equals("DX"))
                {
                    report = this.SliceNumberReportCT(image);
                }
                else if (image != null)
                {
                    // For other modalities a secondary-capture image returns its slice report
                    // directly, which also skips the volume position report appended further down.
                    if (image.IsKindOfType("SCImage"))
                    {
                        return this.SliceNumberReportSC(image);
                    }

                    StringBuilder sbOtherModality = new StringBuilder();
                    this.present = false;
                    // The angle value comes from tag 0x00200013 and, when that tag is absent, from
                    // 0x2001107C; the shared present field records which one was found.
                    int angle = DAIUtil.GetInt32Value(image, 0x00200013, ref this.present);
                    if (!this.present)
                    {
                        angle = (int)DAIUtil.GetUInt32Value(image, 0x2001107C, ref this.present);
                    }

                    // IncludeHeader comes from the base class; with the default header the text is
                    // ",Ang: 7" for an angle of 7, and without a header it is just "7".
                    if (this.IncludeHeader)
                    {
                        sbOtherModality.AppendFormat(",");
                        sbOtherModality.AppendFormat("{0}{1:D}", this.AngleHeader, angle);
                    }
                    else
                    {
                        sbOtherModality.AppendFormat("{0}", angle);
                    }

                    report = sbOtherModality.ToString();
                }

                if (!string.IsNullOrEmpty(report) && sb.Length > 0)
                {
                    sb.AppendFormat(",");
                }

                sb.AppendFormat(report);

                // Only volume views get the position report, joined by a comma when text precedes
                // it, for example "Frame: 3,Pos: 12.50(*4)" for an NM dynamic series.
                if (this.Is3DVolumeImage)
                {
                    string imageReport = this.ImagePositionReport3D(image, volume, presentationState);
                    if (!string.IsNullOrEmpty(imageReport))
                    {
                        if (sb.Length > 0)
                        {
                            sb.AppendFormat(",");
                        }

                        sb.AppendFormat("{0}", imageReport);
                    }
                }
            }
            catch (System.Exception)
            {
                // Any failure inside the dispatch, such as a failed cast or a missing parent,
                // shows no annotation instead of propagating to the caller.
                return null;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Calculate the slice number information in the form of 'Slice: xx' list
        /// </summary>
        /// <param name="images">
        /// The images.
        /// </param>
        /// <param name="presentationStates">
        /// The given presentation states.
        /// </param>
        /// <param name="volumes">
        /// The given volumes.
        /// </param>
        /// <param name="parameters">
        /// The given parameters.
        /// </param>
        /// <returns>
        /// calculated results.
        /// </returns>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            // Sets the base-class MultiDataViews flag whenever more than one image is passed in.
            this.MultiDataViews = images.Length > 1 ? true : false;

            object[] results = null;
            int currentImageIndex = 0;
            // The last parameter, when present, is parsed as the index of the image to annotate; a
            // non-string or unparsable value throws inside the try and falls back to index 0.
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    currentImageIndex = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    currentImageIndex = 0;
                }
            }

            // Only the image at currentImageIndex is computed, giving a one-element array; an
            // index outside the images range leaves results null. presentationStates and volumes
            // are indexed in parallel with images.
            for (int index = 0; index < images.Length; index++)
            {
                if (index == currentImageIndex)
                {
                    results = new object[1];
                    results[0] = this.Calculate(images[index], presentationStates[index], volumes[index], parameters);
                }
            }

            return results;
        }

        /// <summary>
        /// Calculate static/dynamic/tomo/wholebody/gated report string for NM images.
        /// </summary>
        /// <param name="image">The given image.</param>
        /// <param name="series">The given series.</param>
        /// <param name="seriesType">The given series type.</param>
        /// <returns>calculated static/dynamic/tomo/wholebody/gated report string for NM images.</returns>
        private string SliceNumberReportNM(IDataObject image, IDataObject series, string seriesType)
        {
            // Secondary-capture images bypass the NM type checks and use the generic slice report.
            if (image.IsKindOfType("SCImage"))
            {
                return this.SliceNumberReportSC(image);
            }

            StringBuilder sb = new StringBuilder();
            // All type flags are evaluated on the image's parent through AnnoUtil; the if-chain
            // below takes the first match in the order dynamic, tomo, gated, gated tomo, then the
            // series-level checks.
            bool isPrimaryImage = AnnoUtil.IsPrimaryImageType(((IHierarchicalDataObject)image).Parent);
            bool isStatic = AnnoUtil.IsStaticImageType(((IHierarchicalDataObject)image).Parent);
            bool isDynamic = AnnoUtil.IsDynamicImageType(((IHierarchicalDataObject)image).Parent);
            bool isWholebody = AnnoUtil.IsWholebodyImageType(((IHierarchicalDataObject)image).Parent);
            bool isTomo = AnnoUtil.IsTomoImageType(((IHierarchicalDataObject)image).Parent);
            bool isGated = AnnoUtil.IsGatedImageType(((IHierarchicalDataObject)image).Parent);
            bool isGatedTomo = AnnoUtil.IsGatedTomoImageType(((IHierarchicalDataObject)image).Parent);
            bool isDynamicSeries = false;
            bool isGatedSeries = false;

            // These image-level attributes mark a dynamic or gated series; 0x200110D9 is checked
            // first, so an image carrying both attributes counts as dynamic only.
            if (image.HasAttribute(0x200110D9))
            {
                isDynamicSeries = true;
            }
            else if (image.HasAttribute(0x200110D6))
            {
                isGatedSeries = true;
            }

            // Dynamic, tomo and gated images all produce the same text, with both numbers padded
            // to width two, for example "Frame:  3,Number of Frames: 12". These branches ignore
            // Is3DVolumeImage.
            if (isDynamic)
            {
                uint frameNumber = DAIUtil.GetUInt32Value(image, 0x2001107C);
                int numberOfFrames = AnnoUtil.NumberOfFrames(((IHierarchicalDataObject)image).Parent);

                sb.AppendFormat("{0}{1,2:D},{2}{3,2:D}", this.FrameNumHeader, frameNumber, "Number of Frames: ", numberOfFrames);

                return sb.ToString();
            }
            else if (isTomo)
            {
                uint frameNumber = DAIUtil.GetUInt32Value(image, 0x2001107C);
                int numberOfFrames = AnnoUtil.NumberOfFrames(((IHierarchicalDataObject)image).Parent);

                sb.AppendFormat("{0}{1,2:D},{2}{3,2:D}", this.FrameNumHeader, frameNumber, "Number of Frames: ", numberOfFrames);
                return sb.ToString();
            }
            else if (isGated)
            {
                uint frameNumber = DAIUtil.GetUInt32Value(image, 0x2001107C);
                int numberOfFrames = AnnoUtil.NumberOfFrames(((IHierarchicalDataObject)image).Parent);

                sb.AppendFormat("{0}{1,2:D},{2}{3,2:D}", this.FrameNumHeader, frameNumber, "Number of Frames: ", numberOfFrames);
                return sb.ToString();
            }
            else if (isGatedTomo)
            {
                // Gated tomo images report the angular view number and the number of views in one
                // rotation, for example "Angle View #: 5,Number of Views: 16".
                ushort views = AnnoUtil.NumberOfFramesInRotation(((IHierarchicalDataObject)image).Parent);
                ushort viewNumber = AnnoUtil.AngularViewNumber(image);

                sb.AppendFormat("{0}{1:D},{2}{3:D}", "Angle View #: ", viewNumber, "Number of Views: ", views);
                return sb.ToString();
            }
            else if (isDynamicSeries || seriesType.StartsWith("dynamic"))
            {
                // Defaults: the slice comes from 0x200110D7 and the frame number from 0x200110D9,
                // while frames is read from the parent's 0x00200013 and used in the recalculation
                // below.
                ushort slices = DAIUtil.GetUInt16Value(image, 0x200110D7);
                ushort frameNumber = DAIUtil.GetUInt16Value(image, 0x200110D9);
                uint frames = (uint)DAIUtil.GetInt32Value(((IHierarchicalDataObject)image).Parent, 0x00200013);

                // With more than one image in the series, the slice is recomputed from the image
                // count. For example, 40 images at 10 frames per slice give 4 slices; frames 7
                // gives (40 - 7) % 4 = 1, so the slice shown is 4 - 1 = 3.
                uint numberImages = (uint)((IHierarchicalDataObject)series).NumberOfChildren;
                if (numberImages > 1)
                {
                    uint framesPerSlice = DAIUtil.GetUInt16Value(((IHierarchicalDataObject)image).Parent, 0x00540071);
                    // Both guards prevent division by zero: framesPerSlice is the divisor for
                    // numberSlices, and numberSlices is the modulus divisor.
                    if (framesPerSlice > 0)
                    {
                        uint numberSlices = numberImages / framesPerSlice;
                        if (numberSlices != 0)
                        {
                            uint slice = numberImages - frames;
                            uint remainder = slice % numberSlices;
                            slices = (ushort)(numberSlices - remainder);
                        }
                    }
                }

                // In a volume view the slice is taken from the volume position instead, so only
                // the frame part is shown.
                if (!this.Is3DVolumeImage)
                {
                    sb.AppendFormat("{0}{1:D},{2}{3:D}", this.FrameNumHeader, frameNumber, this.SliceNumHeader, slices);
                }
                else
                {
                    sb.AppendFormat("{0}{1:D}", this.FrameNumHeader, frameNumber);
                }
            }
            else if (isGatedSeries || seriesType.StartsWith("gated"))
            {
                // Gated series mirror the dynamic branch, but they report the bin number from
                // 0x200110D6 in place of the frame number.
                ushort slices = DAIUtil.GetUInt16Value(image, 0x200110D7);
                ushort binNumber = DAIUtil.GetUInt16Value(image, 0x200110D6);
                uint frames = (uint)DAIUtil.GetInt32Value(((IHierarchicalDataObject)image).Parent, 0x00200013);

                uint numberImages = (uint)((IHierarchicalDataObject)series).NumberOfChildren;
                // Same slice recalculation as the dynamic branch, based on the series child count
                // and the frames-per-slice value read from the parent.
                if (numberImages > 1)
                {
                    ushort framesPerSlice = DAIUtil.GetUInt16Value(((IHierarchicalDataObject)image).Parent, 0x00540071);
                    if (framesPerSlice > 0)
                    {
                        uint numberSlices = numberImages / framesPerSlice;
                        if (numberSlices != 0)
                        {
                            uint slice = numberImages - frames;
                            uint remainder = slice % numberSlices;
                            slices = (ushort)(numberSlices - remainder);
                        }
                    }
                }

                // In a volume view only the bin part is shown.
                if (!this.Is3DVolumeImage)
                {
                    sb.AppendFormat("{0}{1:D},{2}{3:D}", this.BinNumHeader, binNumber, this.SliceNumHeader, slices);
                }
                else
                {
                    sb.AppendFormat("{0}{1:D}", this.BinNumHeader, binNumber);
                }
            }
            else
            {
                // Static and other NM images: a series with one image, or a primary image type,
                // shows the slice from 0x2001107C; otherwise the parent's 0x00200013 is shown.
                // Volume views get nothing here.
                uint slice = DAIUtil.GetUInt32Value(image, 0x2001107C);
                uint imageNumber = (uint)DAIUtil.GetInt32Value(((IHierarchicalDataObject)image).Parent, 0x00200013);
                int numberOfChildren = ((IHierarchicalDataObject)series).NumberOfChildren;
                bool isMonoImage = false;
                if (numberOfChildren == 1)
                {
                    isMonoImage = true;
                }

                if (!this.Is3DVolumeImage)
                {
                    sb.AppendFormat("{0}{1:D}", this.SliceNumHeader, isMonoImage || isPrimaryImage ? slice : imageNumber);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// calculate slice number report of PET image
        /// </summary>
        /// <param name="image">the data object of image</param>
        /// <param name="seriesType">type of series</param>
        /// <returns>the slice number report</returns>
        private string SliceNumberReportPT(IDataObject image, string seriesType)
        {
            // Secondary-capture PET images use the generic slice report.
            if (image.IsKindOfType("SCImage"))
            {
                return this.SliceNumberReportSC(image);
            }

            StringBuilder sb = new StringBuilder();
            bool isDynamic = false;
            bool isGated = false;
            // Image-level attributes decide the PET series kind; 0x200110DD marks dynamic and is
            // checked first, then 0x200110DC marks gated. The series-type prefix can also select
            // either branch.
            if (image.HasAttribute(0x200110DD))
            {
                isDynamic = true;
            }
            else if (image.HasAttribute(0x200110DC))
            {
                isGated = true;
            }

            if (isDynamic || seriesType.StartsWith("dynamic"))
            {
                // Dynamic series view {1,2,5,10,·} dynamic {M,·} slice {xx}
                ushort slices = DAIUtil.GetUInt16Value(image, 0x200110DE);
                // The dynamic index is shown under the Frame header, for example "Frame: 2,Slice:
                // 15"; in a volume view only the frame part is kept.
                ushort dynamics = DAIUtil.GetUInt16Value(image, 0x200110DD);
                if (!this.Is3DVolumeImage)
                {
                    sb.AppendFormat("{0}{1:D},{2}{3:D}", this.FrameNumHeader, dynamics, this.SliceNumHeader, slices);
                }
                else
                {
                    sb.AppendFormat("{0}{1:D}", this.FrameNumHeader, dynamics);
                }
            }
            else if (isGated || seriesType.StartsWith("gated"))
            {
                // The gated branch reads the slice from 0x200110DE and the bin from 0x200110DC,
                // for example "Bin: 4,Slice: 15".
                ushort slice = DAIUtil.GetUInt16Value(image, 0x200110DE);
                ushort binNumber = DAIUtil.GetUInt16Value(image, 0x200110DC);
                if (!this.Is3DVolumeImage)
                {
                    sb.AppendFormat("{0}{1:D},{2}{3:D}", this.BinNumHeader, binNumber, this.SliceNumHeader, slice);
                }
                else
                {
                    sb.AppendFormat("{0}{1:D}", this.BinNumHeader, binNumber);
                }
            }
            else
            {
                // This local present shadows the field of the same name. The slice comes from
                // 0x00200013, falling back to 0x2001107C when that is absent, and volume views
                // show nothing.
                bool present = false;
                int slice = DAIUtil.GetInt32Value(image, 0x00200013, ref present);
                if (!present)
                {
                    slice = (int)DAIUtil.GetUInt32Value(image, 0x2001107C, ref present);
                }

                if (!this.Is3DVolumeImage)
                {
                    sb.AppendFormat("{0}{1:D}", this.SliceNumHeader, slice);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The ImagePositionReport3D helper method. Returns the image position report 
        /// </summary>
        /// <param name="firstImage">
        /// The image.
        /// </param>
        /// <param name="volume">
        /// The viewer control.
        /// </param>
        /// <param name="presentationState">
        /// The presentation state
        /// </param>
        /// <returns>
        /// The image position.
        /// </returns>
        private string ImagePositionReport3D(IDataObject firstImage, IVolume volume, IDataObject presentationState)
        {
            // Returns an empty string unless both the volume and the presentation state are
            // available.
            StringBuilder sb = new StringBuilder();
            if (volume != null && presentationState != null)
            {
                // The slice normal is the normalized cross product of the first image's two
                // orientation vectors. It is compared with the view direction below to tell
                // whether the view looks straight through the slice stack.
                Vector3d[] firstImageOrientation = ViewGeometryUtil.GetImageOrientation(firstImage);
                Vector3d normalVector = firstImageOrientation[0].Cross(firstImageOrientation[1]).Normalized();
                // The scene of the presentation state is wrapped in a SceneModel, and its view
                // geometry is read as a FrameGeometryModel to get the slab, view direction and
                // projection plane.
                IDataObject scene = PresentationAspectUtil.GetScene(presentationState);
                SceneModel sceneModel = DataObjectModelFactory.CreateInstance<SceneModel>(scene);
                FrameGeometryModel frameGeometryModel = sceneModel.ViewGeometry as FrameGeometryModel;

                bool bAddPositionReport = true;

                if (bAddPositionReport)
                {
                    // For fusion frames, the projection plane matrix is copied element by element
                    // into the Geo3D TransformationMatrix type, which Matrix2EulerAngles takes as
                    // input.
                    if (frameGeometryModel.Type == FrameType.FrameTypeFusion)
                    {
                        TransformationMatrix3d internalMatrix = frameGeometryModel.ProjectionPlane.TransformationMatrix;

                        Zentevik.PmsMip.Private.Viewing.Base.Geo3D.TransformationMatrix transformationMatrix = new Zentevik.PmsMip.Private.Viewing.Base.Geo3D.TransformationMatrix();
                        transformationMatrix[0, 0] = internalMatrix[0, 0];
                        transformationMatrix[0, 1] = internalMatrix[0, 1];
                        transformationMatrix[0, 2] = internalMatrix[0, 2];
                        transformationMatrix[0, 3] = internalMatrix[0, 3];
                        transformationMatrix[1, 0] = internalMatrix[1, 0];
                        transformationMatrix[1, 1] = internalMatrix[1, 1];
                        transformationMatrix[1, 2] = internalMatrix[1, 2];
                        transformationMatrix[1, 3] = internalMatrix[1, 3];
                        transformationMatrix[2, 0] = internalMatrix[2, 0];
                        transformationMatrix[2, 1] = internalMatrix[2, 1];
                        transformationMatrix[2, 2] = internalMatrix[2, 2];
                        transformationMatrix[2, 3] = internalMatrix[2, 3];
                        transformationMatrix[3, 0] = internalMatrix[3, 0];
                        transformationMatrix[3, 1] = internalMatrix[3, 1];
                        transformationMatrix[3, 2] = internalMatrix[3, 2];
                        transformationMatrix[3, 3] = internalMatrix[3, 3];

                        double[] rotdeg = new double[3];

                        // rotdeg receives three Euler angles from the matrix; the check below
                        // compares them against -90 and 0.
                        Matrix.Matrix2EulerAngles(transformationMatrix, ref rotdeg);

                        // check if this is CC
                        if (System.Math.Abs(rotdeg[0] + 90) < this.tolerance && System.Math.Abs(rotdeg[1]) < this.tolerance)
                        {
                            // This is shown only when the first angle is within 0.1 of -90 and the
                            // second within 0.1 of 0. The negated third angle is rounded to a
                            // whole number, so -30.4 gives "Ang: 30"; otherwise a fusion frame
                            // yields an empty string.
                            sb.AppendFormat("{0}{1:N0}", this.AngleHeader, -rotdeg[2]); 
                        }
                    }
                    else
                    {
                        // A slice of 0 means no original image matched the current plane, and then
                        // only the slab position is shown.
                        int slice = 0;
                        double lengthOfProjectionSlab = frameGeometryModel.SlabLowerUpper.Length;
                        // The slice spacing comes from the first two original images; a volume of
                        // one image has none.
                        double geometricSliceSpacing = volume.OriginalImages.Length > 1 ? ViewGeometryUtil.GetSliceSpacing(firstImage, volume.OriginalImages[1]) : 0;

                        // A slice thickness of zero from 0x00180050 is replaced by the geometric
                        // spacing between the first two original images.
                        double slicethickness = DAIUtil.GetDoubleValue(firstImage, 0x00180050);
                        if (0 == slicethickness)
                        {
                            slicethickness = geometricSliceSpacing;
                        }

                        // A slice number is only looked up when the view looks along the image
                        // normal and the slab length is within half a thickness of one slice. For
                        // example, a thickness of 2.0 accepts slab lengths strictly between 1.0
                        // and 3.0.
                        if (normalVector.IsParallel(frameGeometryModel.ViewDirection)
                            && System.Math.Abs(lengthOfProjectionSlab - slicethickness) < (slicethickness / 2.0))
                        {
                            Point3d p = ViewGeometryUtil.GetImagePosition(firstImage);
                            double actualNumber;
                            // The signed distance from the first image to the projection plane,
                            // divided by the spacing, gives a fractional slice index. Its sign is
                            // flipped when the view direction points the same way as the normal,
                            // so a distance of -7.5 at spacing 2.5 gives 3.
                            if (normalVector.Dot(frameGeometryModel.ViewDirection) > 0.0)
                            {
                                actualNumber = -p.SignedDistanceTo(frameGeometryModel.ProjectionPlane) / geometricSliceSpacing;
                            }
                            else
                            {
                                actualNumber = p.SignedDistanceTo(frameGeometryModel.ProjectionPlane) / geometricSliceSpacing;
                            }

                            // The rounded index must address an existing original image. That
                            // image is accepted only if it lies within half a spacing plus the
                            // tolerance of the plane, for example under 1.35 at spacing 2.5.
                            int index = (int)System.Math.Round(actualNumber);
                            if (index > -1 && index < volume.OriginalImages.Length)
                            {
                                IDataObject image = volume.OriginalImages[index];
                                Point3d imagePosition = ViewGeometryUtil.GetImagePosition(image);
                                if (imagePosition.DistanceTo(frameGeometryModel.ProjectionPlane) < (geometricSliceSpacing / 2.0) + this.tolerance)
                                {
                                    // GetInteractivePin sets isFused from the viewer's interaction
                                    // pins, and GetImageNumber uses that flag to choose which
                                    // image number to report.
                                    bool isFused = false;
                                    IImageInfo infoPresentation = this.Annotator as IImageInfo;
                                    IViewerInteraction viewer = infoPresentation.Container as IViewerInteraction;

                                    this.GetInteractivePin(viewer, ref isFused);

                                    slice = AnnoUtil.GetImageNumber(image, isFused);
                                }
                            }
                        }

                        // The slab position is always shown with two decimals, and a matched image
                        // adds its number in parentheses, for example "Pos: 12.50" or "Pos:
                        // 12.50(*4)".
                        double slabPosition = NmViewGeometryUtil.GetProjectionPlaneDistance(frameGeometryModel);
                        if (slice == 0)
                        {
                            sb.AppendFormat("{0}{1:N2}", this.SlabPosHeader, slabPosition);
                        }
                        else
                        {
                            sb.AppendFormat("{0}{1:N2}(*{2:D})", this.SlabPosHeader, slabPosition, slice);
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// GetInteractivePin
        /// </summary>
        /// <param name="viewer">
        /// The viewer.
        /// </param>
        /// <param name="isFused">
        /// The flag of fusion.
        /// </param>
        /// <returns>
        /// the interactionpin.
        /// </returns>
        private string GetInteractivePin(object viewer, ref bool isFused)
        {
            // A viewer that is not an interaction manager, or that has no pins, counts as not
            // fused and returns null.
            IInteractionManager interactionManager = viewer as IInteractionManager;

            if (interactionManager == null)
            {
                isFused = false;
                return null;
            }
            else if (interactionManager.InteractivePins == null)
            {
                isFused = false;
                return null;
            }
            else if (interactionManager.InteractivePins.Length == 1)
            {
                isFused = false;
                return interactionManager.InteractivePins[0];
            }
            else if (interactionManager.InteractivePins.Length == 2)
            {
                string pin = null;
                isFused = true;
                int indexSuperImposed = System.Array.IndexOf(interactionManager.InteractivePins, "SUPERIMPOSED");
                if (indexSuperImposed >= 0)
                {
                    pin = interactionManager.InteractivePins[indexSuperImposed];
                }

                return pin;
            }

            return null;
        }

        /// <summary>
        /// The SliceNumberReportCT helper method. Returns the slice number report for CT image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>        
        /// <returns>
        /// The report string.
        /// </returns>
        private string SliceNumberReportCT(IDataObject image)
        {
            // CT and DX secondary-capture images use the generic slice report.
            if (image.IsKindOfType("SCImage"))
            {
                return this.SliceNumberReportSC(image);
            }

            StringBuilder report = new StringBuilder();
            bool present = false;
            // The slice comes from 0x00200013, falling back to 0x2001107C when that is absent; a
            // volume view leaves the report empty.
            int slice = DAIUtil.GetInt32Value(image, 0x00200013, ref present);
            if (!present)
            {
                slice = (int)DAIUtil.GetUInt32Value(image, 0x2001107C, ref present);
            }

            if (!this.Is3DVolumeImage)
            {
                report.AppendFormat("{0}{1:D}", this.SliceNumHeader, slice);
            }

            return report.ToString();
        }

        /// <summary>
        /// The SliceNumberReportMR helper method. Returns the slice number report for MR image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>        
        /// <returns>
        /// The report string.
        /// </returns>
        private string SliceNumberReportMR(IDataObject image)
        {
            if (image.IsKindOfType("SCImage"))
            {
                return this.SliceNumberReportSC(image);
            }

            StringBuilder report = new StringBuilder();
            bool present = false;
            // The echo and chemical-shift handling applies only when 0x00200013 is present;
            // otherwise the else branch falls back to 0x2001107C.
            int slice = DAIUtil.GetInt32Value(image, 0x00200013, ref present);
            if (present)
            {
                // Both counts are read from the parent, and a multi-echo series takes precedence
                // when both counts are above one.
                int nEcho = DAIUtil.GetInt32Value(((IHierarchicalDataObject)image).Parent, 0x20011014);
                int nChems = DAIUtil.GetInt32Value(((IHierarchicalDataObject)image).Parent, 0x20051020);
                if (nEcho > 1)
                {
                    // The echo number defaults to 1 when the 0x00180086 array is missing or empty;
                    // otherwise its first entry is used.
                    int iEchoNo = 1;
                    int[] pdEchoIndex = DAIUtil.GetInt32ArrayValue(image, 0x00180086);
                    if (pdEchoIndex != null && pdEchoIndex.Length > 0)
                    {
                        iEchoNo = pdEchoIndex[0];
                    }

                    // For multi-echo series the slice shown comes from 0x2001100A rather than
                    // 0x00200013, for example "Echo: 2,Slice: 14".
                    int iSliceNo = DAIUtil.GetInt32Value(image, 0x2001100A);
                    if (!this.Is3DVolumeImage)
                    {
                        report.AppendFormat("{0}{1:D},{2}{3:D}", this.EchoNumHeader, iEchoNo, this.SliceNumHeader, iSliceNo);
                    }
                    else
                    {
                        report.AppendFormat("{0}{1:D}", this.EchoNumHeader, iEchoNo);
                    }
                }
                else if (nChems > 1)
                {
                    // The chemical-shift index comes from 0x20011002 and the slice from
                    // 0x2001100A; in a volume view only the chemical-shift part is shown.
                    int iChemsNo = DAIUtil.GetInt32Value(image, 0x20011002);
                    int iSliceNo = DAIUtil.GetInt32Value(image, 0x2001100A);
                    if (!this.Is3DVolumeImage)
                    {
                        report.AppendFormat("{0}{1:D},{2}{3:D}", this.ChemicalShiftNumHeader, iChemsNo, this.SliceNumHeader, iSliceNo);
                    }
                    else
                    {
                        report.AppendFormat("{0}{1:D}", this.ChemicalShiftNumHeader, iChemsNo);
                    }
                }
                else
                {
                    // With a single echo and a single chemical shift, the 0x00200013 value read
                    // above is shown as the slice.
                    if (!this.Is3DVolumeImage)
                    {
                        report.AppendFormat("{0}{1:D}", this.SliceNumHeader, slice);
                    }
                }
            }
            else
            {
                // Without 0x00200013 the slice falls back to 0x2001107C, with no echo or
                // chemical-shift handling.
                slice = (int)DAIUtil.GetUInt32Value(image, 0x2001107C, ref present);
                if (!this.Is3DVolumeImage)
                {
                    report.AppendFormat("{0}{1:D}", this.SliceNumHeader, slice);
                }
            }

            return report.ToString();
        }

        /// <summary>
        /// The SliceNumberReportSC helper method. Returns the slice number report for SC image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>        
        /// <returns>
        /// The report string.
        /// </returns>
        private string SliceNumberReportSC(IDataObject image)
        {
            // Unlike the other helpers, this one ignores Is3DVolumeImage and always returns a
            // slice line, for example "Slice: 5".
            StringBuilder report = new StringBuilder();
            int slice = 0;
            IDataObject metaHeaderGroup = null;
            // Multi-frame images take the slice from whichever object in the hierarchy carries
            // 0x2001107C; single-frame images use 0x00200013, also searched up the hierarchy.
            if (AnnoUtil.IsMultiFramesImage(image))
            {
                metaHeaderGroup = DAIUtil.FindTagInHierarchy(image, 0x2001107C);
                slice = (int)DAIUtil.GetUInt32Value(metaHeaderGroup, 0x2001107C);
            }
            else
            {
                metaHeaderGroup = DAIUtil.FindTagInHierarchy(image, 0x00200013);
                slice = DAIUtil.GetInt32Value(metaHeaderGroup, 0x00200013);
            }

            report.AppendFormat("{0}{1:D}", this.SliceNumHeader, slice);
            return report.ToString();
        }
    }
}
