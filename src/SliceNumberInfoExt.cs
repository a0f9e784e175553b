/*
 * Builds the slice-number overlay text for one displayed image, or for one chosen image out of a
 * fused set. The array overload takes an index from the last parameter and passes that image to
 * the single-image Calculate. That method finds the modality, the series-level container and its
 * series type, then routes to a report method per modality (NM, PT/PET, CT, MR), to a generic
 * branch, or to the secondary-capture formatter. Header labels come from the display text manager
 * on each call that includes headers and are kept in instance fields that the report methods read,
 * so they are loaded before any report runs. A call with only a volume always yields an empty
 * string.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using System;
    using System.Text;

    /// <summary>
    /// Calculate value of slice number to be displayed
    /// </summary>
    public class SliceNumberInfoExt : AnnotatorCalculatorBase
    {

        /// <summary>
        /// Entry xml tag, which is used for mapping to Calculator class.
        /// </summary>
        public new const string EntryTagName = "SliceNumberInfoExt";

        private string EchoNumHeader
        {
            get { return this.echoNumHeader; }
            set { this.echoNumHeader = value; }
        }

        private string ChemicalShiftNumHeader
        {
            get { return this.chemicalShiftNumHeader; }
            set { this.chemicalShiftNumHeader = value; }
        }

        private string SliceNumHeader
        {
            get { return this.sliceNumHeader; }
            set { this.sliceNumHeader = value; }
        }

        private string FrameNumHeader
        {
            get { return this.frameNumHeader; }
            set { this.frameNumHeader = value; }
        }

        private string BinNumHeader
        {
            get { return this.binNumHeader; }
            set { this.binNumHeader = value; }
        }

        /// <summary>
        /// These header labels are shared by all report methods. They start empty and are
        /// overwritten only when Calculate runs with IncludeHeader set, so a call without headers
        /// reuses whatever the last header-loading call stored.
        /// </summary>
        private string echoNumHeader = System.String.Empty;
        private string chemicalShiftNumHeader = System.String.Empty;
        private string sliceNumHeader = System.String.Empty;
        private string frameNumHeader = System.String.Empty;
        private string binNumHeader = System.String.Empty;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SliceNumberInfoExt()
        {
            // The overlay is tied to the image number tag.
            this.AddTag((uint)DicomTagEnum.ImageNumber);
        }

        /// <summary>
        /// Calculate method
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="presentationState">The presentationState.</param>
        /// <param name="volume">The volume</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Value of slice number. </returns>
        public override object Calculate(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image, Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject presentationState, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume volume, object[] parameters)
        {
            // Holds the optional modality prefix and the slice text. Every early return hands back
            // its current contents, which are empty before the try block.
            StringBuilder calculatedValue = new StringBuilder();

            bool is3DData = false;

            // This is the data object the modality is read from. It starts as the image and is
            // replaced by a streamed object on the volume path.
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image4Info = image;

            // Volume does not have containedIn, so use this to keep track and then skip across for the series (and thus study) info
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject containerForStudyInfo = null;
           
            // Each label is looked up again on every call with headers. Only a null lookup falls
            // back to the English literal, so an empty resource string is kept as it is.
            if (this.IncludeHeader)
            {
                this.EchoNumHeader = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.echonumberheader");
                if (this.EchoNumHeader == null)
                {
                    this.EchoNumHeader = "Echo: ";
                }

                this.ChemicalShiftNumHeader = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.chemicalshiftnumberheader");
                if (this.ChemicalShiftNumHeader == null)
                {
                    this.ChemicalShiftNumHeader = "Chemical Shift: ";
                }

                this.SliceNumHeader = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.slicenumber");
                if (this.SliceNumHeader == null)
                {
                    this.SliceNumHeader = "Slice: ";
                }

                this.FrameNumHeader = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.framenumber");
                if (this.FrameNumHeader == null)
                {
                    this.FrameNumHeader = "Frame: ";
                }

                this.BinNumHeader = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.binnumberinfo");
                if (this.BinNumHeader == null)
                {
                    this.BinNumHeader = "Bin: ";
                }
            }

            // The image takes precedence over the volume: when both are given, the volume is
            // ignored.
            if (image != null)
            {
                image4Info = image;

                // A non-hierarchical image leaves containerForStudyInfo null, and GetModality then
                // gets only the image to work with.
                Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject hierarchicalImage = image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
                if (hierarchicalImage != null)
                {
                    // Try to use the containedIn field first to locate the series
                    // so that we can get the study information.
                    containerForStudyInfo = hierarchicalImage.Parent;
                }
            }
            else if (volume != null)
            {
                is3DData = true;

                // Every exit of the volume branch returns the empty builder, so a volume-only call
                // never produces slice text.
                if (volume.VolumeSet == null)
                {
                    return calculatedValue.ToString();
                }

                Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet volumeSet = volume.VolumeSet;
                // Only a streamable volume set can supply a data object to read annotation values
                // from.
                Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable iDataObjectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (iDataObjectStreamable != null)
                {
                    // The volumeset image positions show whole the volume contained hence it choose to stream out the first image
                    // in the volume set for following generating annotations.
                    image4Info = iDataObjectStreamable.StreamToDataObject();
                }

                // Reached when the volume set is not streamable, because image4Info then still
                // holds the null image argument.
                if (image4Info == null)
                {
                    return calculatedValue.ToString();
                }

                // The first image as proxy to be used for 3D data render image.
                containerForStudyInfo = volume.VolumeSet.Volumes[0].OriginalImages[0] as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
                return calculatedValue.ToString();
            }

            if (is3DData)
            {
                return calculatedValue.ToString();
            }

            // Reached when both image and volume are null; nothing can be read, so the result is
            // empty.
            if (image == null)
            {
                return calculatedValue.ToString();
            }

            // Any exception from tag lookups or casts in this block is swallowed by the catch
            // below, which leaves whatever was appended before it, such as the modality prefix.
            try
            {
                string modality = AnnoUtil.GetModality(image4Info, containerForStudyInfo).ToUpper();
                // With several fused views and headers, the modality comes first, for example "CT:
                // ", so each view's annotation can be told apart.
                if (this.MultiDataViews && this.IncludeHeader)
                {
                    calculatedValue.AppendFormat("{0}: ", modality);
                }

                // For NM the container moves two levels up from the frame. This must happen before
                // the series type is read below, since that lookup uses containerForStudyInfo. The
                // cast expects an NM image to be hierarchical.
                if (modality.Equals("NM"))
                {
                    // The value of the SliceNumberInfo annotator is Slice and Frame information. 
                    // The NM image that the annotator applied on is a frame object and the slice information isn't in this frame object but the parent series.
                    containerForStudyInfo = (image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent.Parent;
                }

                // The series type comes from tag 0x00541000 on the container, or from tag
                // 0x2001106E when that is absent or empty. It is lowercased so the NM and PT
                // reports can match the prefixes "dynamic" and "gated" whatever the original case.
                string rawSeriesType = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetStringValue(containerForStudyInfo, 0x00541000);
                string seriesType = string.IsNullOrEmpty(rawSeriesType) ? string.Empty : rawSeriesType.ToLower();
                if (seriesType == string.Empty)
                {
                    rawSeriesType = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetStringValue(containerForStudyInfo, 0x2001106E);
                    seriesType = string.IsNullOrEmpty(rawSeriesType) ? string.Empty : rawSeriesType.ToLower();
                }

                string sliceAnnotation = string.Empty;
                // Modality was upper-cased above, so these are exact upper-case matches. Anything
                // other than NM, PET/PT, CT or MR falls through to the generic branch.
                if (modality.Equals("NM"))
                {
                    sliceAnnotation = this.SliceNumberReportNM(image, containerForStudyInfo, seriesType);
                }
                else if (modality.Equals("PET") || modality.Equals("PT"))
                {
                    sliceAnnotation = this.SliceNumberReportPT(image, seriesType);
                }
                else if (modality.Equals("CT"))
                {
                    sliceAnnotation = this.SliceNumberReportCT(image);
                }
                else if (modality.Equals("MR"))
                {
                    sliceAnnotation = this.SliceNumberReportMR(image);
                }
                else if (image != null)
                {
                    // This return leaves Calculate directly with the SC text, so the modality
                    // prefix already in calculatedValue and the join below are both skipped.
                    if (image.IsKindOfType("SCImage"))
                    {
                        //sc image,which has uncompress image + sc image.
                        return this.SliceNumberReportSC(image);
                    }
                    else
                    {
                        StringBuilder sliceText = new StringBuilder();
                        bool isExisted = false;
                        // SliceNumber is preferred. When it is absent, the image number is read as
                        // unsigned and cast to int.
                        int sliceNumber = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value(image, (uint)DicomTagEnum.SliceNumber, ref isExisted);
                        if (!isExisted)
                        {
                            sliceNumber = (int)Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(image, (uint)DicomTagEnum.ImageNumber, ref isExisted);
                        }

                        // With headers the text starts with a separator, so slice 5 gives " /
                        // Slice: 5"; without headers it is just "5".
                        if (this.IncludeHeader)
                        {
                            sliceText.AppendFormat(" / ");
                            sliceText.AppendFormat("{0}{1:D}", this.SliceNumHeader, sliceNumber);
                        }
                        else
                        {
                            sliceText.AppendFormat("{0}", sliceNumber);
                        }

                        sliceAnnotation = sliceText.ToString();
                    }
                }

                // Empty report text leaves calculatedValue unchanged, so the result can be the
                // modality prefix alone.
                if (!string.IsNullOrEmpty(sliceAnnotation))
                {
                    // A separator is added here only when the modality prefix is present. Report
                    // text built with headers already begins with its own " / ".
                    if (calculatedValue.Length > 0)
                    {
                        calculatedValue.AppendFormat(" / ");
                    }

                    calculatedValue.AppendFormat(sliceAnnotation);
                }
            }
            catch (System.Exception)
            {
                // Appending an empty string changes nothing. The effect of this catch is that a
                // failure returns the partial text instead of propagating.
                calculatedValue.AppendFormat(string.Empty);
            }

            return calculatedValue.ToString();
        }

        /// <summary>
        /// Calculate method for fusion image.
        /// </summary>
        /// <param name="images">The array of images.</param>
        /// <param name="presentationStates">The array of pr.</param>
        /// <param name="volumes">The array of volume.</param>
        /// <param name="parameters">The array of parameters.</param>
        /// <returns>Value of the slice number.</returns>
        public override object[] Calculate(
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject[] images,
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject[] presentationStates,
            Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume[] volumes,
            object[] parameters)
        {
            // The modality prefix in the single-image Calculate depends on this flag, so it is set
            // before any per-image call. A single image means no prefix.
            this.MultiDataViews = images.Length > 1 ? true : false;

            object[] calculatedValues = null;

            int imageIndex = 0;
            // Without parameters, the first image is annotated.
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // The last parameter is taken as the index of the image to annotate, so a
                    // final "1" selects images[1]. A null, non-string or non-numeric value falls
                    // back to index 0.
                    imageIndex = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    imageIndex = 0;
                }
            }

            // Only the matching index is computed and returned as a one-element array. A negative
            // index, or one not below images.Length, leaves the result null. presentationStates
            // and volumes must reach that index too.
            for (int i = 0; i < images.Length; i++)
            {
                if (i == imageIndex)
                {
                    calculatedValues = new object[1];
                    // The full parameters array, including the index, is passed through to the
                    // single-image overload.
                    calculatedValues[0] = this.Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
            }

            return calculatedValues;
        }

        /// <summary>
        /// Slice number report for NM series
        /// </summary>
        /// <param name="image">NM image</param>
        /// <param name="series">Series object of the NM image</param>
        /// <param name="seriesType">Series type of the NM image</param>
        /// <returns>Return formatted value for NM</returns>
        private string SliceNumberReportNM(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image, Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject series, string seriesType)
        {
            // Secondary-capture objects skip all NM logic and use the SC formatting.
            if (image.IsKindOfType("SCImage"))
            {
                return this.SliceNumberReportSC(image);
            }

            StringBuilder calculatedValue = new StringBuilder();

            // Is primary
            bool isPrimary = AnnoUtil.IsPrimaryImageType((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

            // Is static (planar)
            bool isStatic = AnnoUtil.IsStaticImageType((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

            // Is dynamic
            bool isDynamic = AnnoUtil.IsDynamicImageType((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

            // Is whole body
            bool isWholeBody = AnnoUtil.IsWholebodyImageType((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

            // Is tomo
            bool isTomo = AnnoUtil.IsTomoImageType((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

            // Is gated image
            bool isGatedImage = AnnoUtil.IsGatedImageType((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

            // Is gated tomo image
            bool isGatedTomo = AnnoUtil.IsGatedTomoImageType((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

            // Bin and RR info come from attributes on the frame itself, while the type flags above
            // were read from its parent. Because of the else-if, a frame carrying both attributes
            // counts only as bin data.
            bool hasBinInfo = false;
            bool hasRRInfo = false;
            if (image.HasAttribute(0x200110D9))
            {
                // Various Bins
                hasBinInfo = true;
            }
            else if (image.HasAttribute(0x200110D6))
            {
                // Current Scan RR Interval
                hasRRInfo = true;
            }

            // The flags are tested in this order and the first true one decides the format, so a
            // parent for which both isTomo and isGatedTomo hold is formatted as tomo. The dynamic,
            // tomo and gated branches print the same frame layout.
            if (isDynamic)
            {
                // Dynamic (Planar or Tomo, Stepping or Continuous)
                
                // Frame Number
                uint dynFrame = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(image, 0x2001107C);
                // The frame count comes from the frame's parent through NumberOfFrames, while the
                // current frame is tag 0x2001107C on the frame.
                int dynFrameCount = AnnoUtil.NumberOfFrames((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    // The {1,2:D} alignment pads to two characters, so frame 3 of 12 gives " /
                    // Frame:  3 / Number of Frames: 12". The "Number of Frames: " label is a fixed
                    // literal, not a resource.
                    calculatedValue.AppendFormat("{0}{1,2:D} / {2}{3,2:D}", this.FrameNumHeader, dynFrame, "Number of Frames: ", dynFrameCount);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", dynFrame);
                }

                return calculatedValue.ToString();
            }
            else if (isTomo)
            {
                // Not Dynamic

                // Frame Number
                uint frame = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(image, 0x2001107C);
                int frameCount = AnnoUtil.NumberOfFrames((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    calculatedValue.AppendFormat("{0}{1,2:D} / {2}{3,2:D}", this.FrameNumHeader, frame, "Number of Frames: ", frameCount);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", frame);
                }

                return calculatedValue.ToString();
            }
            else if (isGatedImage)
            {
                // Not Tomo

                // Frame Number
                uint frame = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(image, 0x2001107C);
                int frameCount = AnnoUtil.NumberOfFrames((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    calculatedValue.AppendFormat("{0}{1,2:D} / {2}{3,2:D}", this.FrameNumHeader, frame, "Number of Frames: ", frameCount);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", frame);
                }

                return calculatedValue.ToString();
            }
            else if (isGatedTomo)
            {
                // Get Number of Views in rotation
                ushort viewsInRotation = AnnoUtil.NumberOfFramesInRotation((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent);

                // Get Angle View Number
                ushort viewNumber = AnnoUtil.AngularViewNumber(image);

                // Gated tomo shows the angular view against the views per rotation, for example "
                // / Angle View #: 7 / Number of Views: 64". Both labels are fixed literals.
                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    calculatedValue.AppendFormat("{0}{1:D} / {2}{3:D}", "Angle View #: ", viewNumber, "Number of Views: ", viewsInRotation);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", viewNumber);
                }

                return calculatedValue.ToString();
            }
            else if ((hasBinInfo == true) ||
                seriesType.StartsWith("dynamic"))
            {
                // The slice number is recalculated, as the data received may be of the original series when it was clipped.
                ushort dynSliceSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, 0x200110D7);

                // The frame shown is read from the same tag whose presence set hasBinInfo.
                ushort frameSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, 0x200110D9);

                // The instance number comes from the frame's parent, while the instance count
                // comes from series, which Calculate passed as the frame's grandparent.
                uint instanceNumber = (uint)Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent, (uint)DicomTagEnum.ImageNumber);

                // NumberOfChildren of the series-level object is its instance count. The cast
                // expects series to be hierarchical.
                uint noOfInstances = (uint)((series as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).NumberOfChildren);

                // The slice index is recomputed only when the series has more than one instance
                // and a nonzero time-slice count. Otherwise the tag value read above is kept.
                if (noOfInstances > 1)
                {
                    ushort numberOfSlices = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent, (uint)Zentevik.PmsMip.Private.Interfaces.DASStandardTags.NumberOfTimeSlices);
                    if (numberOfSlices > 0)
                    {
                        // Integer division gives the instances per time slice, so 20 instances
                        // over 4 slices gives 5. Fewer instances than slices gives 0, and the next
                        // check skips that case to avoid dividing by zero.
                        uint numberOfSliceChildren = noOfInstances / numberOfSlices;
                        if (numberOfSliceChildren != 0)
                        {
                            // An instance number above the instance count (a clipped series)
                            // counts on modulo the same number of slices.
                            uint rem = (uint)((((long)noOfInstances - instanceNumber) % numberOfSliceChildren + numberOfSliceChildren) % numberOfSliceChildren);
                            dynSliceSel = (ushort)(numberOfSliceChildren - rem);
                        }
                    }
                }

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    // For example, frame 2 and slice 3 give " / Frame: 2 / Slice: 3". Without
                    // headers only the slice is shown.
                    calculatedValue.AppendFormat("{0}{1:D} / {2}{3:D}", this.FrameNumHeader, frameSel, this.SliceNumHeader, dynSliceSel);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", dynSliceSel);
                }
            }
            else if (hasRRInfo == true ||  // gated non-tomo
                seriesType.StartsWith("gated"))
            {
                // The slice number is recalculated, as the data received may be of the original series when it was clipped.
                ushort gatedSliceSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, 0x200110D7);

                // The RR bin selection is read from the tag whose presence set hasRRInfo. The
                // slice recomputation below mirrors the dynamic branch.
                ushort rrSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, 0x200110D6);

                uint instanceNumber = (uint)Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent, (uint)DicomTagEnum.ImageNumber);

                uint noOfInstances = (uint)((series as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).NumberOfChildren);

                if (noOfInstances > 1)
                {
                    ushort numberOfSlices = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent, (uint)Zentevik.PmsMip.Private.Interfaces.DASStandardTags.NumberOfTimeSlices);
                    if (numberOfSlices > 0)
                    {
                        uint numberOfSliceChildren = noOfInstances / numberOfSlices;
                        if (numberOfSliceChildren != 0)
                        {
                            // This is the same wrap-around as in the dynamic branch. With 20
                            // instances and 5 per slice, instance 25 gives -5 % 5 = 0, then (0 +
                            // 5) % 5 = 0, so slice 5.
                            uint rem = (uint)((((long)noOfInstances - instanceNumber) % numberOfSliceChildren + numberOfSliceChildren) % numberOfSliceChildren);
                            gatedSliceSel = (ushort)(numberOfSliceChildren - rem);
                        }
                    }
                }

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    // The bin label comes before the slice, for example " / Bin: 1 / Slice: 4".
                    calculatedValue.AppendFormat("{0}{1:D} / {2}{3:D}", this.BinNumHeader, rrSel, this.SliceNumHeader, gatedSliceSel);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", gatedSliceSel);
                }
            }
            else
            {
                // This is the fallback for other NM data. Primary or single-instance series show
                // this per-frame tag value; all others show the parent's image number.
                uint gateSliceSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(image, 0x2001107C);

                uint instanceNumber = (uint)Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent, (uint)DicomTagEnum.ImageNumber);

                // Here the count stays signed, and only exactly one child marks a single-instance
                // series.
                int noOfInstances = ((series as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).NumberOfChildren);
                bool isSingleInstance = false;
                if (noOfInstances == 1)
                {
                    isSingleInstance = true;
                }

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    // For example, a non-primary series of 30 instances whose frame's parent has
                    // image number 12 shows " / Slice: 12". The same frame in a primary series
                    // shows the per-frame tag value instead.
                    calculatedValue.AppendFormat("{0}{1:D}", this.sliceNumHeader, isSingleInstance || isPrimary ? gateSliceSel : instanceNumber);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", isSingleInstance || isPrimary ? gateSliceSel : instanceNumber);
                }
            }

            return calculatedValue.ToString();
        }

        /// <summary>
        /// Slice number report for PET series
        /// </summary>
        /// <param name="image">PET image</param>
        /// <param name="seriesType">Series type of the PET image</param>
        /// <returns>Return formatted value for PET</returns>
        private string SliceNumberReportPT(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image, string seriesType)
        {
            // Secondary-capture objects skip the PET logic and use the SC formatting.
            if (image.IsKindOfType("SCImage"))
            {
                return this.SliceNumberReportSC(image);
            }

            StringBuilder calculatedValue = new StringBuilder();

            // Check image type
            bool isDynamic = false;
            bool isGated = false;

            // NumberOfPhases marks dynamic data and the gate phase number marks gated data.
            // Because of the else-if, a frame with both is treated as dynamic.
            if (image.HasAttribute((uint)DicomTagEnum.NumberOfPhases))
            {
                // Phase Number
                isDynamic = true;
            }
            else if (image.HasAttribute((uint)DicomTagEnum.NuclearMedicineGatePhaseNumber))
            {
                // Various Bins
                isGated = true;
            }

            // The series-type prefix, lowercased by Calculate, selects the same format when the
            // attributes are missing. Dynamic is checked before gated.
            if (isDynamic || 
               (seriesType.StartsWith("dynamic")))
            {
                // Not Gated - in NM always one instance
                ushort dynSliceSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, (uint)Zentevik.PmsMip.Private.Interfaces.DASStandardTags.NumberOfSlices);
                // The frame shown is the NumberOfPhases tag value and the slice is the
                // NumberOfSlices value, both read as 16-bit values.
                ushort frameSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, (uint)DicomTagEnum.NumberOfPhases);

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    // For example, " / Frame: 2 / Slice: 10" with headers, or "10" without them.
                    calculatedValue.AppendFormat("{0}{1:D} / {2}{3:D}", this.FrameNumHeader, frameSel, this.SliceNumHeader, dynSliceSel);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", dynSliceSel);
                }
            }
            else if (isGated ||
                    (seriesType.StartsWith("gated")))
            {
                ushort gatedSliceSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, (uint)Zentevik.PmsMip.Private.Interfaces.DASStandardTags.NumberOfSlices);
                // The gate shown under the bin label is the NuclearMedicineGatePhaseNumber value.
                ushort gateSel = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt16Value(image, (uint)DicomTagEnum.NuclearMedicineGatePhaseNumber);

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    calculatedValue.AppendFormat("{0}{1:D} / {2}{3:D}", this.BinNumHeader, gateSel, this.SliceNumHeader, gatedSliceSel);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", gatedSliceSel);
                }
            }
            else
            {
                // Plain PET uses the same SliceNumber-then-ImageNumber lookup as CT and the
                // generic branch.
                bool isExisted = false;
                int sliceNumber = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value(image, (uint)DicomTagEnum.SliceNumber, ref isExisted);
                if (!isExisted)
                {
                    sliceNumber = (int)Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(image, (uint)DicomTagEnum.ImageNumber, ref isExisted);
                }

                if (this.IncludeHeader)
                {
                    calculatedValue.AppendFormat(" / ");
                    calculatedValue.AppendFormat("{0}{1:D}", this.SliceNumHeader, sliceNumber);
                }
                else
                {
                    calculatedValue.AppendFormat("{0}", sliceNumber);
                }
            }

            return calculatedValue.ToString();
        }

        /// <summary>
        /// Slice number report for CT series
        /// </summary>
        /// <param name="image">CT image</param>
        /// <returns>Return formatted value for CT</returns>
        private string SliceNumberReportCT(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image)
        {
            if (image.IsKindOfType("SCImage"))
            {
                return this.SliceNumberReportSC(image);
            }

            StringBuilder calculatedValue = new StringBuilder();

            bool isExisted = false;
            // The slice number falls back to the image number when the SliceNumber tag is absent.
            int sliceNumber = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value(image, (uint)DicomTagEnum.SliceNumber, ref isExisted);
            if (!isExisted)
            {
                sliceNumber = (int)Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(image, (uint)DicomTagEnum.ImageNumber, ref isExisted);
            }

            // For example, image number 7 with no SliceNumber gives " / Slice: 7" with headers, or
            // "7" without them.
            if (this.IncludeHeader)
            {
                calculatedValue.AppendFormat(" / ");
                calculatedValue.AppendFormat("{0}{1:D}", this.SliceNumHeader, sliceNumber);
            }
            else
            {
                calculatedValue.AppendFormat("{0}", sliceNumber);
            }

            return calculatedValue.ToString();
        }

        /// <summary>
        /// Slice number report for MR series
        /// </summary>
        /// <param name="image">MR image</param>
        /// <returns>Return formatted value for MR</returns>
        private string SliceNumberReportMR(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image)
        {
            if (image.IsKindOfType("SCImage"))
            {
                return this.SliceNumberReportSC(image);
            }

            // Unlike the NM, PT and CT reports, MR text has no leading " / " and always uses the
            // header fields. Those fields are empty strings until a call with IncludeHeader has
            // loaded them.
            StringBuilder calculatedResult = new StringBuilder();
            bool isExisted = false;

            int sliceNumber = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value(image, (uint)DicomTagEnum.SliceNumber, ref isExisted);

            // The spectroscopy and chemical-shift values are read from the image's parent, and
            // only when SliceNumber exists. Images without it go straight to the image-number
            // branch.
            if (isExisted)
            {
                int spectroscopyGroupCount = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent, (uint)Zentevik.PmsMip.Private.Interfaces.DASStandardTags.NumberOfMRSpectroscopyGroups);
                int chemShift = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value((image as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject).Parent, (uint)DicomTagEnum.SpectroscopyAcquisitionFrequencyUnit);

                // MR SWS
                if (spectroscopyGroupCount > 1)
                {
                    // Get Echo Number
                    int echoNumber = 1;
                    // The first echo number is used, defaulting to 1 when the array is null or
                    // empty.
                    int[] echoNumbers = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32ArrayValue(image, (uint)DicomTagEnum.EchoNumbers);
                    if (echoNumbers != null && echoNumbers.Length > 0)
                    {
                        echoNumber = echoNumbers[0];
                    }

                    // The slice location is read through GetInt32Value and shown under the slice
                    // label, for example "Echo: 2 / Slice: 40".
                    int slicePosition = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value(image, (uint)DicomTagEnum.SliceLocation);
                    calculatedResult.AppendFormat("{0}{1:D} / {2}{3:D}", this.EchoNumHeader, echoNumber, this.SliceNumHeader, slicePosition);
                }
                else if (chemShift > 1)
                {
                    // chemShift above 1 leads here only when the spectroscopy group count is 1 or
                    // less. The shift number is read from the image itself.
                    int chemicalShiftNumber = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value(image, (uint)DicomTagEnum.ReconstructionFrequencyUnit);
                    int slicePosition = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value(image, (uint)DicomTagEnum.SliceLocation);
                    calculatedResult.AppendFormat("{0}{1:D} / {2}{3:D}", this.ChemicalShiftNumHeader, chemicalShiftNumber, this.SliceNumHeader, slicePosition);
                }
                else
                {
                    // SE / GRE
                    calculatedResult.AppendFormat("{0}{1:D}", this.SliceNumHeader, sliceNumber);
                }
            }
            else
            {
                // When SliceNumber is absent, the image number is read as unsigned, cast to int,
                // and shown after the slice label.
                sliceNumber = (int)Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(image, (uint)DicomTagEnum.ImageNumber, ref isExisted);
                calculatedResult.AppendFormat("{0}{1:D}", this.SliceNumHeader, sliceNumber);
            }

            return calculatedResult.ToString();
        }
        /// <summary>
        /// scimage report. 
        /// </summary>
        /// <param name="image">Secondary capture image</param>
        /// <returns>Return formatted slice number for the secondary capture image</returns>
        private string SliceNumberReportSC(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image)
        {
            StringBuilder calculatedResult = new StringBuilder();
            int sliceNumber = 0;
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject imageWithSliceInfo = null;
            // Multi-frame SC images take the number from tag 0x2001107C, other SC images from the
            // image number. Each value is read from whichever object FindTagInHierarchy returns
            // for that tag from the image.
            if (AnnoUtil.IsMultiFramesImage(image))
            {
                //get "number of frames"from scimage
                imageWithSliceInfo = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.FindTagInHierarchy(image, 0x2001107C);
                sliceNumber = (int)Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetUInt32Value(imageWithSliceInfo, 0x2001107C);
            }
            else
            {
                //get instance number from sc image.
                 imageWithSliceInfo = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.FindTagInHierarchy(image, (uint)DicomTagEnum.ImageNumber);
                 sliceNumber = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32Value(imageWithSliceInfo, (uint)DicomTagEnum.ImageNumber);
            }
            // The header field is printed even without IncludeHeader. The result is "Slice: 4"
            // after a header-loading call, or just "4" if none has run, and there is no leading
            // separator.
            calculatedResult.AppendFormat("{0}{1:D}", this.SliceNumHeader, sliceNumber);    

            return calculatedResult.ToString();
        }
}
}
