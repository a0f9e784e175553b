// A plain stand-in for the viewer host: its pixel access (decoding the pixel data of an image or frame,
// pixel maps and their statistics), the test for a dynamic VOI, unit names and image data types.
// It is not the product.
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.PmsMip.Private.Viewing.Display.Basic
{
    /// <summary>Display constants.</summary>
    public static class Constants
    {
        /// <summary>How the samples of a pixel are to be shown.</summary>
        public enum SampleMode
        {
            MONOCHROME1 = 0,
            MONOCHROME2 = 1,
            RGB = 2
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Display.Codec
{
    /// <summary>
    /// Decodes the pixels of an image or frame. The pixel attributes are read from the object or, up its
    /// hierarchy, from its instance. When the pixel data belongs to an object above (an NM multi-frame
    /// instance), the frame's part of it is taken: the frame index is the position, among the children of
    /// that object, of the child on the way down to the given object.
    /// Stored values become: byte[]/sbyte[] for 8 bits allocated, ushort[] for 16 bits (signed samples held
    /// shifted by +32768, i.e. stored value + 32768), uint[]/int[] for 32 bits.
    /// </summary>
    public class PIIMCodec
    {
        private const uint RowsTag = 0x00280010;
        private const uint ColumnsTag = 0x00280011;
        private const uint SamplesPerPixelTag = 0x00280002;
        private const uint BitsAllocatedTag = 0x00280100;
        private const uint BitsStoredTag = 0x00280101;
        private const uint PixelRepresentationTag = 0x00280103;
        private const uint RescaleInterceptTag = 0x00281052;
        private const uint RescaleSlopeTag = 0x00281053;
        private const uint PixelDataTag = 0x7FE00010;

        /// <summary>The offset by which signed 16-bit samples are shifted in the unsigned array.</summary>
        public const int SignedOffset = 32768;

        public PIIMCodec(IDataObject imageFrame)
        {
            int rows = ReadInt(imageFrame, RowsTag, 0);
            int columns = ReadInt(imageFrame, ColumnsTag, 0);
            Size = new Size(columns, rows);
            SamplesPerPixel = ReadInt(imageFrame, SamplesPerPixelTag, 1);
            BitsAllocated = ReadInt(imageFrame, BitsAllocatedTag, 16);
            BitsStored = ReadInt(imageFrame, BitsStoredTag, BitsAllocated);
            SignedPixels = ReadInt(imageFrame, PixelRepresentationTag, 0) == 1;
            RescaleSlope = ReadDouble(imageFrame, RescaleSlopeTag, 1.0);
            RescaleIntercept = ReadDouble(imageFrame, RescaleInterceptTag, 0.0);
            Pixels = Decode(imageFrame, rows * columns * Math.Max(1, SamplesPerPixel));
        }

        public Array Pixels { get; private set; }
        public Size Size { get; private set; }
        public bool SignedPixels { get; private set; }
        public double RescaleIntercept { get; private set; }
        public double RescaleSlope { get; private set; }
        public int BitsAllocated { get; private set; }
        public int BitsStored { get; private set; }
        public int SamplesPerPixel { get; private set; }

        private Array Decode(IDataObject imageFrame, int frameSize)
        {
            IDataObject holder = DAIUtil.FindTagInHierarchy(imageFrame, PixelDataTag);
            double[] values = holder == null ? null : ReadNumbers(holder.GetAttributeValue(PixelDataTag));
            if (values == null || values.Length == 0)
            {
                return null;
            }

            int start = 0;
            int count = values.Length;
            if (holder != imageFrame && frameSize > 0)
            {
                int index = FrameIndex(imageFrame, holder);
                start = index * frameSize;
                count = frameSize;
                if (index < 0 || start + count > values.Length)
                {
                    return null;
                }
            }
            return Convert(values, start, count);
        }

        /// <summary>The position, among the holder's children, of the child on the way down to the object.</summary>
        private static int FrameIndex(IDataObject dataObject, IDataObject holder)
        {
            IHierarchicalDataObject child = dataObject as IHierarchicalDataObject;
            while (child != null && child.Parent != null && child.Parent != holder)
            {
                child = child.Parent;
            }
            if (child == null || child.Parent == null)
            {
                return -1;
            }
            IList children = child.Parent.Children;
            return children == null ? -1 : children.IndexOf(child);
        }

        private Array Convert(double[] values, int start, int count)
        {
            if (BitsAllocated <= 8)
            {
                if (SignedPixels)
                {
                    sbyte[] signedBytes = new sbyte[count];
                    for (int i = 0; i < count; i++)
                    {
                        signedBytes[i] = (sbyte)Clamp(values[start + i], sbyte.MinValue, sbyte.MaxValue);
                    }
                    return signedBytes;
                }
                byte[] bytes = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    bytes[i] = (byte)Clamp(values[start + i], byte.MinValue, byte.MaxValue);
                }
                return bytes;
            }
            if (BitsAllocated <= 16)
            {
                ushort[] words = new ushort[count];
                for (int i = 0; i < count; i++)
                {
                    words[i] = SignedPixels
                        ? (ushort)(Clamp(values[start + i], short.MinValue, short.MaxValue) + SignedOffset)
                        : (ushort)Clamp(values[start + i], ushort.MinValue, ushort.MaxValue);
                }
                return words;
            }
            if (SignedPixels)
            {
                int[] longs = new int[count];
                for (int i = 0; i < count; i++)
                {
                    longs[i] = (int)Clamp(values[start + i], int.MinValue, int.MaxValue);
                }
                return longs;
            }
            uint[] unsignedLongs = new uint[count];
            for (int i = 0; i < count; i++)
            {
                unsignedLongs[i] = (uint)Clamp(values[start + i], uint.MinValue, uint.MaxValue);
            }
            return unsignedLongs;
        }

        private static double Clamp(double value, double minimum, double maximum)
        {
            return Math.Round(Math.Min(maximum, Math.Max(minimum, value)));
        }

        /// <summary>The elements of the value as numbers, whatever array type holds them (a nested array is flattened).</summary>
        private static double[] ReadNumbers(IDataAttributeValue value)
        {
            DataAttributeValue attributeValue = value as DataAttributeValue;
            if (attributeValue == null)
            {
                return null;
            }
            Array elements = attributeValue.Values;
            if (elements.Length == 1 && elements.GetValue(0) is Array)
            {
                elements = (Array)elements.GetValue(0);
            }
            double[] numbers = new double[elements.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                object element = elements.GetValue(i);
                string text = element as string;
                if (text != null)
                {
                    if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
                    {
                        return null;
                    }
                }
                else
                {
                    try
                    {
                        numbers[i] = System.Convert.ToDouble(element, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            return numbers;
        }

        private static int ReadInt(IDataObject dataObject, uint tag, int defaultValue)
        {
            IDataObject holder = DAIUtil.FindTagInHierarchy(dataObject, tag);
            bool found = false;
            double value = DAIUtil.GetDoubleValue(holder, tag, ref found);
            return found ? (int)value : defaultValue;
        }

        private static double ReadDouble(IDataObject dataObject, uint tag, double defaultValue)
        {
            IDataObject holder = DAIUtil.FindTagInHierarchy(dataObject, tag);
            bool found = false;
            double value = DAIUtil.GetDoubleValue(holder, tag, ref found);
            return found ? value : defaultValue;
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Display.Pixmap
{
    using Zentevik.PmsMip.Private.Viewing.Display.Basic;

    /// <summary>
    /// A map of stored pixel values. The two integers after the sample mode are the pixel aspect ratio
    /// (vertical, horizontal); they do not change the values.
    /// </summary>
    public class PixMap
    {
        public PixMap(int width, int height, int bitsStored, int bitsAllocated, int samplesPerPixel,
            Constants.SampleMode sampleMode, int aspectVertical, int aspectHorizontal, Array pixels)
        {
            Width = width;
            Height = height;
            BitsStored = bitsStored;
            BitsAllocated = bitsAllocated;
            SamplesPerPixel = samplesPerPixel;
            SampleMode = sampleMode;
            AspectVertical = aspectVertical;
            AspectHorizontal = aspectHorizontal;
            Pixels = pixels;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int BitsStored { get; private set; }
        public int BitsAllocated { get; private set; }
        public int SamplesPerPixel { get; private set; }
        public Constants.SampleMode SampleMode { get; private set; }
        public int AspectVertical { get; private set; }
        public int AspectHorizontal { get; private set; }
        public Array Pixels { get; private set; }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.DisplayAdapter.Codec
{
    using Zentevik.PmsMip.Private.Viewing.Display.Pixmap;

    /// <summary>Statistics of the stored values of a pixel map (no rescale applied).</summary>
    public class PixelStatistics
    {
        public PixelStatistics(bool valid, double minimum, double maximum, double mean, double total)
        {
            Valid = valid;
            Minimum = minimum;
            Maximum = maximum;
            Mean = mean;
            Total = total;
        }

        public bool Valid { get; private set; }
        public double Maximum { get; private set; }
        public double Minimum { get; private set; }
        public double Mean { get; private set; }
        public double Total { get; private set; }
    }

    /// <summary>
    /// The statistics of a pixel map's values, as the elements of its array hold them (the element type
    /// gives the sign). Optionally zero pixels (background) and pixels at the largest unsigned value of the
    /// bits stored (saturated) are left out.
    /// </summary>
    public class PixelHistogram
    {
        public PixelHistogram(PixMap pixMap, bool ignoreZeroPixels, bool ignoreSaturatedPixels)
        {
            PixelStatistics = Compute(pixMap, ignoreZeroPixels, ignoreSaturatedPixels);
        }

        public PixelStatistics PixelStatistics { get; private set; }

        private static PixelStatistics Compute(PixMap pixMap, bool ignoreZero, bool ignoreSaturated)
        {
            Array pixels = pixMap == null ? null : pixMap.Pixels;
            if (pixels == null || pixels.Length == 0)
            {
                return new PixelStatistics(false, 0, 0, 0, 0);
            }

            int bits = pixMap.BitsStored > 0 ? Math.Min(pixMap.BitsStored, 32) : 32;
            double saturated = Math.Pow(2.0, bits) - 1.0;

            double minimum = double.MaxValue;
            double maximum = double.MinValue;
            double total = 0;
            long count = 0;
            for (int i = 0; i < pixels.Length; i++)
            {
                double value = System.Convert.ToDouble(pixels.GetValue(i), CultureInfo.InvariantCulture);
                if ((ignoreZero && value == 0) || (ignoreSaturated && value == saturated))
                {
                    continue;
                }
                minimum = Math.Min(minimum, value);
                maximum = Math.Max(maximum, value);
                total += value;
                count++;
            }

            if (count == 0)
            {
                return new PixelStatistics(false, 0, 0, 0, 0);
            }
            return new PixelStatistics(true, minimum, maximum, total / count, total);
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.DisplayAdapter.Tool
{
    /// <summary>Presentation state tools.</summary>
    public static class PresentationTools
    {
        private const uint SoftcopyVoiLutSequenceTag = 0x00283110;
        private const uint WindowCenterTag = 0x00281050;
        private const uint WindowWidthTag = 0x00281051;
        private const uint VoiLutFunctionTag = 0x00281056;

        /// <summary>
        /// True when the presentation state asks for a linear VOI whose window is not fixed but follows the
        /// displayed data: it (or an item of its Softcopy VOI LUT Sequence (0028,3110)) has the VOI LUT
        /// Function (0028,1056) LINEAR or LINEAR_EXACT and no Window Center (0028,1050) / Width (0028,1051).
        /// A presentation state with a fixed window, or with no VOI at all, has no dynamic linear VOI.
        /// </summary>
        public static bool HasDynamicLinearVoi(IDataObject presentationState)
        {
            if (presentationState == null)
            {
                return false;
            }
            if (IsDynamicLinear(presentationState))
            {
                return true;
            }
            IDataObject[] items = DAIUtil.GetDataObjectArrayValue(presentationState, SoftcopyVoiLutSequenceTag);
            if (items != null)
            {
                foreach (IDataObject item in items)
                {
                    if (IsDynamicLinear(item))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool IsDynamicLinear(IDataObject dataObject)
        {
            string function = DAIUtil.GetStringValue(dataObject, VoiLutFunctionTag);
            if (function == null)
            {
                return false;
            }
            function = function.Trim().ToUpperInvariant();
            bool linear = function == "LINEAR" || function == "LINEAR_EXACT";
            return linear && !(dataObject.HasAttribute(WindowCenterTag) && dataObject.HasAttribute(WindowWidthTag));
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Utilities
{
    /// <summary>Pixel value helpers.</summary>
    public static class PixelUtil
    {
        /// <summary>
        /// The display text of a DICOM Units (0054,1001) code, e.g. BQML gives "Bq/ml", CNTS "cnts" and NONE
        /// an empty text; an unknown code is returned as it is (null as an empty text).
        /// </summary>
        public static string TranslateUnit(string unit)
        {
            if (unit == null)
            {
                return string.Empty;
            }
            switch (unit.Trim().ToUpperInvariant())
            {
                case "CNTS": return "cnts";
                case "NONE": return string.Empty;
                case "CM2": return "cm2";
                case "CM2ML": return "cm2/ml";
                case "PCNT": return "%";
                case "CPS": return "cps";
                case "BQML": return "Bq/ml";
                case "MGMINML": return "mg/min/ml";
                case "UMOLMINML": return "umol/min/ml";
                case "MLMING": return "ml/min/g";
                case "MLG": return "ml/g";
                case "1CM": return "1/cm";
                case "UMOLML": return "umol/ml";
                case "PROPCNTS": return "propcnts";
                case "PROPCPS": return "propcps";
                case "MLMINML": return "ml/min/ml";
                case "MLML": return "ml/ml";
                case "GML": return "g/ml";
                case "STDDEV": return "stddev";
                default: return unit;
            }
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Utilities.Data
{
    /// <summary>What kind of data an image holds.</summary>
    public static class DataTypeUtil
    {
        private const uint ModalityTag = 0x00080060;
        private const uint SamplesPerPixelTag = 0x00280002;
        private const uint PhotometricInterpretationTag = 0x00280004;
        private const uint UnitsTag = 0x00541001;

        /// <summary>
        /// True for more than one sample per pixel (0028,0002) or a colour Photometric Interpretation
        /// (0028,0004): RGB, YBR_*, PALETTE COLOR, ARGB, CMYK, HSV; both found up the hierarchy.
        /// </summary>
        public static bool IsColorImage(IDataObject image)
        {
            if (image == null)
            {
                return false;
            }
            IDataObject holder = DAIUtil.FindTagInHierarchy(image, SamplesPerPixelTag);
            bool found = false;
            double samples = DAIUtil.GetDoubleValue(holder, SamplesPerPixelTag, ref found);
            if (found && samples > 1)
            {
                return true;
            }
            string photometric = DAIUtil.GetStringValue(DAIUtil.FindTagInHierarchy(image, PhotometricInterpretationTag), PhotometricInterpretationTag);
            if (photometric == null)
            {
                return false;
            }
            photometric = photometric.Trim().ToUpperInvariant();
            return photometric == "RGB" || photometric.StartsWith("YBR", StringComparison.Ordinal)
                || photometric == "PALETTE COLOR" || photometric == "ARGB" || photometric == "CMYK" || photometric == "HSV";
        }

        /// <summary>True when the pixel values are SUV already: Units (0054,1001) GML found up the hierarchy.</summary>
        public static bool IsSuvImage(IDataObject image)
        {
            string units = DAIUtil.GetStringValue(DAIUtil.FindTagInHierarchy(image, UnitsTag), UnitsTag);
            return units != null && units.Trim().Equals("GML", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The Modality (0008,0060) found up the hierarchy, trimmed; empty when there is none.</summary>
        public static string GetModality(IHierarchicalDataObject image)
        {
            string modality = DAIUtil.GetStringValue(DAIUtil.FindTagInHierarchy(image, ModalityTag), ModalityTag);
            return modality == null ? string.Empty : modality.Trim();
        }
    }
}
