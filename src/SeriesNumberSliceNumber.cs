/*
 * Builds a one-line annotation naming an image's series number and its slice, frame or bin
 * position. Labels come from the display text manager, with English defaults. The single-image
 * Calculate walks up the image's parent chain for series values and picks a format by modality. NM
 * and PT each choose a frame, bin or plain slice form, while any other modality needs both a
 * series number and an instance number or yields null. The array overload picks one image by an
 * index given as the last parameter and passes it to the single-image form.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;

#pragma warning disable CS0618 // Type or member is obsolete

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class SeriesNumberSliceNumber : IAnnotationCalculator
    {
        #region IAnnotationCalculator Members

        /// <summary>
        /// Set to true the first time Annotator is assigned and never reset; the assigned annotator
        /// itself is not kept, so this flag alone decides whether any text is built.
        /// </summary>
        private bool annotatorSet = false;

        public IAnnotator Annotator
        {
            set
            {
                annotatorSet = true;
            }
        }

        /// <summary>
        /// Returns " " for a null image and an empty string when no annotator was set. For
        /// modalities other than NM and PT it returns null when a series or instance number is
        /// missing. Otherwise it returns text such as "Series: 5,Slice: 12" with the default
        /// labels.
        /// </summary>
        public object Calculate(IDataObject image, IDataObject presentationState, object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            if (image == null)
            {
                return " ";
            }

            // Each label is replaced by its English default only when the lookup returns null; an
            // empty string from the text manager is kept as is.
            string sliceName = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.slicenumber");
            if (sliceName == null)
            {
                sliceName = "Slice: ";
            }
            string seriesName = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.seriesnumber");
            if (seriesName == null)
            {
                seriesName = "Series: ";
            }
            string frameName = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.framenumber");
            if (frameName == null)
            {
                frameName = "Frame: ";
            }
            string binName = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.binnumberinfo");
            if (binName == null)
            {
                binName = "Bin: " ;
            }
            if (annotatorSet)
            {
                try
                {
                    // The image is cast to IHierarchicalDataObject here and below. Any exception
                    // in this block, including a failed cast, reaches the catch, which keeps the
                    // text built so far and appends a space.
                    string mod = AnnoUtil.GetModality((IHierarchicalDataObject)image).ToUpper();
                    
                    IDataObject series = ((IHierarchicalDataObject) image).Parent;
                    // The type text is read from 0x00541000 on the parent, falling back to
                    // 0x2001106E. When both are missing, the lowercase copy is a single space, so
                    // the StartsWith checks below simply fail.
                    string seriesType=DAIUtil.GetStringValue(series, 0x00541000);
                    if (seriesType == null)
                    {
                        seriesType = DAIUtil.GetStringValue(series, 0x2001106E);
                    }

                    string seriesTypeLower = (seriesType != null ? seriesType.ToLower() : " ");
                    bool valueAvailable = false;
                    // For NM the series values come from the grandparent instead of the parent, so
                    // the series number and the type text are both read again at that level.
                    if (mod.Equals("NM"))
                    {
                        series = ((IHierarchicalDataObject)image).Parent.Parent;
                        int seriesNumber = AnnoUtil.GetInt32Value(series, 0x00200011, out valueAvailable);                        
                        if (valueAvailable)
                        {
                            sb.AppendFormat("{0}{1:D}", seriesName, seriesNumber);
                        }

                        seriesType = DAIUtil.GetStringValue(series, 0x00541000);
                        if (seriesType == null)
                        {
                            seriesType = DAIUtil.GetStringValue(series, 0x2001106E);
                        }
                        seriesTypeLower = (seriesType != null ? seriesType.ToLower() : " ");

                        bool continuous = false;
                        bool framedMode = false;

                        // Attribute presence is checked before the type text. 0x200110D9 marks
                        // continuous mode, and only when it is absent does 0x200110D6 mark framed
                        // mode.
                        if (image.HasAttribute(0x200110D9))
                        {
                            continuous = true;
                        }
                        else if (image.HasAttribute(0x200110D6))
                        {
                            framedMode = true;
                        }

                        // Example with default labels, series 3, frame 2 and image 7: the text
                        // becomes "Series: 3,Frame: 2,Slice: 7". When no series number was found,
                        // the text starts with the comma.
                        if (continuous || seriesTypeLower.StartsWith("dynamic"))
                        {
                            ushort imageNo = DAIUtil.GetUInt16Value(image, 0x200110D7);
                            ushort frameNo = DAIUtil.GetUInt16Value(image, 0x200110D9);

                            sb.AppendFormat(",");
                            sb.AppendFormat("{0}{1:D},{2}{3:D}", frameName, frameNo, sliceName, imageNo);
                        }
                        else if (framedMode || seriesTypeLower.StartsWith("gated"))
                        {
                            ushort imageNo = DAIUtil.GetUInt16Value(image, 0x200110D7);
                            ushort binNo = DAIUtil.GetUInt16Value(image, 0x200110D6);

                            sb.AppendFormat(",");
                            sb.AppendFormat("{0}{1:D},{2}{3:D}", binName, binNo, sliceName, imageNo);
                        }
                        else
                        {
                            // Plain NM: when the grandparent has more than one child, the slice
                            // shown is the parent's 0x00200013 value cast to uint. Otherwise it is
                            // the image's own 0x2001107C value.
                            uint aqImageNumber = DAIUtil.GetUInt32Value(image, 0x2001107C);
                            uint frameNumber = (uint)DAIUtil.GetInt32Value(((IHierarchicalDataObject)image).Parent, 0x00200013);
                            int numSlices = ((IHierarchicalDataObject)series).NumberOfChildren;

                            sb.AppendFormat(",");
                            sb.AppendFormat("{0}{1:D}", sliceName, (numSlices > 1 ? frameNumber : aqImageNumber));
                        }
                    }
                    else if (mod.Equals("PT"))
                    {
                        //calculate PT annotation
                        valueAvailable = false;
                        // PT reads the series number from the direct parent and reuses the type
                        // text already read from that same parent.
                        int seriesNumber = AnnoUtil.GetInt32Value(series, 0x00200011, out valueAvailable);
                        if (valueAvailable)
                        {
                            sb.AppendFormat("{0}{1:D}", seriesName, seriesNumber);
                        }

                        bool continuous = false;
                        bool framedMode = false;

                        // PT uses its own attributes: 0x200110DD marks continuous mode and
                        // supplies the frame number, and 0x200110DC marks framed mode and supplies
                        // the bin number. 0x200110DE supplies the slice number in both forms.
                        if (image.HasAttribute(0x200110DD))
                        {
                            continuous = true;
                        }
                        else if (image.HasAttribute(0x200110DC))
                        {
                            framedMode = true;
                        }

                        if (continuous || seriesTypeLower.StartsWith("dynamic"))
                        {
                            ushort imageNo = DAIUtil.GetUInt16Value(image, 0x200110DE);
                            ushort frameNo = DAIUtil.GetUInt16Value(image, 0x200110DD);

                            sb.AppendFormat(",");
                            sb.AppendFormat("{0}{1:D},{2}{3:D}", frameName, frameNo, sliceName, imageNo);
                        }
                        else if (framedMode || seriesTypeLower.StartsWith("gated"))
                        {
                            ushort imageNo = DAIUtil.GetUInt16Value(image, 0x200110DE);
                            ushort binNo = DAIUtil.GetUInt16Value(image, 0x200110DC);

                            sb.AppendFormat(",");
                            sb.AppendFormat("{0}{1:D},{2}{3:D}", binName, binNo, sliceName, imageNo);
                        }
                        else
                        {
                            valueAvailable = false;
                            // The slice comes from the image's 0x00200013 value, falling back to
                            // 0x2001107C. Unlike the last branch, the slice text is appended
                            // whether or not either value was found.
                            int aq_number = DAIUtil.GetInt32Value(image, 0x00200013, ref valueAvailable);
                            if (!valueAvailable)
                            {
                                aq_number = (int)DAIUtil.GetUInt32Value(image, 0x2001107C, ref valueAvailable);
                            }
                            sb.AppendFormat(",");
                            sb.AppendFormat("{0}{1:D}", sliceName, aq_number);
                        }
                    }
                    else
                    {
                        // Any other modality requires a series number; without one the method
                        // returns null right away, while the builder is still empty.
                        valueAvailable = false;
                        int seriesNumber = AnnoUtil.GetInt32Value(series, 0x00200011, out valueAvailable);
                        if (valueAvailable)
                        {
                            sb.AppendFormat("{0}{1:D}", seriesName, seriesNumber);
                        }
                        else
                        {
                            return null;
                        }

                        // The instance number is tried from 0x00200013 and then 0x2001107C. If
                        // neither gives a value, the series text already built is dropped and null
                        // is returned.
                        int instanceNumber = DAIUtil.GetInt32Value(image, 0x00200013, ref valueAvailable);
                        if (!valueAvailable)
                        {
                            instanceNumber = (int)DAIUtil.GetUInt32Value(image, 0x2001107C, ref valueAvailable);
                        }
                        if (valueAvailable)
                        {
                            sb.AppendFormat(",");
                            sb.AppendFormat("{0}{1:D}", sliceName, instanceNumber);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch (Exception)
                {
                    sb.AppendFormat(" ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only the image at selectionIndex is passed on, together with the whole parameters array.
        /// With parameters {"x","2"} and four images, the third image's text is returned. An index
        /// outside the array, or an unset annotator, gives an empty string.
        /// </summary>
        public object Calculate(IDataObject[] images, IDataObject[] presentationStates, object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            string[] strings = new string[images.Length];
            if (annotatorSet)
            {
                int selectionIndex = 0;
                if (parameters != null && parameters.Length > 0)
                {
                    try
                    {
                        // The last parameter must be a string holding an integer. A non-string,
                        // null or unparsable value falls back to index 0 through the catch.
                        selectionIndex = int.Parse((string)parameters[parameters.Length - 1]);
                    }
                    catch
                    {
                        selectionIndex = 0;
                    }
                }
                for (int i = 0; i < images.Length; i++)
                {
                    if (i == selectionIndex)
                    {
                        // presentationStates is indexed with the same i, so it must be at least as
                        // long as images up to the selection. A null result is written by
                        // AppendFormat as nothing.
                        strings[0] = this.Calculate(images[i], presentationStates[i], parameters) as string;
                        sb.AppendFormat("{0}", strings[0]);
                    }
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
