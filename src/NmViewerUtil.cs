using System;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Viewing.Display.Codec;
using Zentevik.PmsMip.Private.Viewing.Display.Pixmap;
using Zentevik.PmsMip.Private.Viewing.DisplayAdapter.Codec;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Mathematical;

namespace Zentevik.RennoZo.Viewing.Utils
{
    /// <summary>
    /// Helpers for NM viewers.
    /// </summary>
    public static class NmViewerUtil
    {
        #region Public Methods

        /// <summary>
        /// The range of values of an image, in its stored unit after the rescale, with its bounds placed
        /// by the scale factors.
        /// </summary>
        /// <remarks>
        /// The stored range comes from Smallest/Largest Image Pixel Value (0028,0106)/(0028,0107) up the
        /// hierarchy, else from the image's pixels, else from the range that Bits Stored (0028,0101) and
        /// Pixel Representation (0028,0103) allow. It is then rescaled with Rescale Slope (0028,1053) and
        /// Intercept (0028,1052). The scale factors are fractions of that range: the result runs from
        /// min + lowerScale * (max - min) to min + upperScale * (max - min), so 0 and 1 keep the range and
        /// e.g. 1.5 leaves room above the largest value.
        /// </remarks>
        /// <param name="viewer">viewer showing the image (not needed for a single image)</param>
        /// <param name="image">image or frame</param>
        /// <param name="lowerScale">position of the lower bound as a fraction of the range</param>
        /// <param name="upperScale">position of the upper bound as a fraction of the range</param>
        /// <returns>the scaled value range</returns>
        public static Range GetImageValueDomain(IInitialize viewer, IDataObject image, double lowerScale, double upperScale)
        {
            double minimum, maximum;
            GetRescaledDomain(image, out minimum, out maximum);
            return Scale(minimum, maximum, lowerScale, upperScale);
        }

        /// <summary>
        /// The range of values of a volume: the union of the ranges of its original images, placed by the
        /// scale factors as for a single image.
        /// </summary>
        /// <param name="viewer">viewer showing the volume (not needed)</param>
        /// <param name="volume">volume</param>
        /// <param name="lowerScale">position of the lower bound as a fraction of the range</param>
        /// <param name="upperScale">position of the upper bound as a fraction of the range</param>
        /// <returns>the scaled value range</returns>
        public static Range GetImageValueDomain(IInitialize viewer, IVolume volume, double lowerScale, double upperScale)
        {
            double minimum = double.MaxValue;
            double maximum = double.MinValue;
            IDataObject[] images = volume == null ? null : volume.OriginalImages;
            if (images != null)
            {
                foreach (IDataObject image in images)
                {
                    if (image == null)
                    {
                        continue;
                    }

                    double imageMinimum, imageMaximum;
                    GetRescaledDomain(image, out imageMinimum, out imageMaximum);
                    minimum = Math.Min(minimum, imageMinimum);
                    maximum = Math.Max(maximum, imageMaximum);
                }
            }

            if (minimum > maximum)
            {
                GetRescaledDomain(null, out minimum, out maximum);
            }

            return Scale(minimum, maximum, lowerScale, upperScale);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The stored range of an image, rescaled; 0 to 65535 without an image.
        /// </summary>
        private static void GetRescaledDomain(IDataObject image, out double minimum, out double maximum)
        {
            if (!GetStoredDomainFromAttributes(image, out minimum, out maximum)
                && !GetStoredDomainFromPixels(image, out minimum, out maximum))
            {
                GetStoredDomainFromBits(image, out minimum, out maximum);
            }

            double slope = ReadDouble(image, RescaleSlopeTag, 1.0);
            double intercept = ReadDouble(image, RescaleInterceptTag, 0.0);
            double first = (minimum * slope) + intercept;
            double second = (maximum * slope) + intercept;
            minimum = Math.Min(first, second);
            maximum = Math.Max(first, second);
        }

        /// <summary>
        /// Smallest/Largest Image Pixel Value (0028,0106)/(0028,0107), when both are found.
        /// </summary>
        private static bool GetStoredDomainFromAttributes(IDataObject image, out double minimum, out double maximum)
        {
            bool foundMinimum = false;
            bool foundMaximum = false;
            minimum = DAIUtil.GetDoubleValue(DAIUtil.FindTagInHierarchy(image, SmallestImagePixelValueTag), SmallestImagePixelValueTag, ref foundMinimum);
            maximum = DAIUtil.GetDoubleValue(DAIUtil.FindTagInHierarchy(image, LargestImagePixelValueTag), LargestImagePixelValueTag, ref foundMaximum);
            return foundMinimum && foundMaximum && minimum <= maximum;
        }

        /// <summary>
        /// The smallest and largest stored value of the image's pixels, when it has pixels.
        /// </summary>
        private static bool GetStoredDomainFromPixels(IDataObject image, out double minimum, out double maximum)
        {
            minimum = 0.0;
            maximum = 0.0;
            if (image == null)
            {
                return false;
            }

            PIIMCodec codec = new PIIMCodec(image);
            if (codec.Pixels == null)
            {
                return false;
            }

            PixMap pixMap = new PixMap(codec.Size.Width, codec.Size.Height,
                codec.BitsStored, codec.BitsAllocated, codec.SamplesPerPixel,
                Zentevik.PmsMip.Private.Viewing.Display.Basic.Constants.SampleMode.MONOCHROME2, 1, 1, codec.Pixels);
            PixelStatistics statistics = new PixelHistogram(pixMap, false, false).PixelStatistics;
            if (!statistics.Valid)
            {
                return false;
            }

            minimum = statistics.Minimum;
            maximum = statistics.Maximum;

            // Signed 16-bit samples are held in the unsigned array shifted by 32768.
            if (codec.SignedPixels && codec.BitsAllocated == 16)
            {
                minimum -= SignedSampleOffset;
                maximum -= SignedSampleOffset;
            }

            return true;
        }

        /// <summary>
        /// The range that Bits Stored (0028,0101, default 16) and Pixel Representation (0028,0103) allow.
        /// </summary>
        private static void GetStoredDomainFromBits(IDataObject image, out double minimum, out double maximum)
        {
            int bitsStored = (int)ReadDouble(image, BitsStoredTag, 16.0);
            if (bitsStored < 1 || bitsStored > 32)
            {
                bitsStored = 16;
            }

            if (ReadDouble(image, PixelRepresentationTag, 0.0) == 1.0)
            {
                minimum = -Math.Pow(2.0, bitsStored - 1);
                maximum = Math.Pow(2.0, bitsStored - 1) - 1.0;
            }
            else
            {
                minimum = 0.0;
                maximum = Math.Pow(2.0, bitsStored) - 1.0;
            }
        }

        /// <summary>
        /// The range from min + lowerScale * length to min + upperScale * length.
        /// </summary>
        private static Range Scale(double minimum, double maximum, double lowerScale, double upperScale)
        {
            double length = maximum - minimum;
            double lower = minimum + (lowerScale * length);
            double upper = minimum + (upperScale * length);
            return new Range(new[] { Math.Min(lower, upper), Math.Max(lower, upper) });
        }

        /// <summary>
        /// A numeric attribute found up the hierarchy, or the default.
        /// </summary>
        private static double ReadDouble(IDataObject dataObject, uint tag, double defaultValue)
        {
            bool found = false;
            double value = DAIUtil.GetDoubleValue(DAIUtil.FindTagInHierarchy(dataObject, tag), tag, ref found);
            return found ? value : defaultValue;
        }

        #endregion

        #region Constants

        private const double SignedSampleOffset = 32768.0;
        private const uint BitsStoredTag = 0x00280101;
        private const uint PixelRepresentationTag = 0x00280103;
        private const uint SmallestImagePixelValueTag = 0x00280106;
        private const uint LargestImagePixelValueTag = 0x00280107;
        private const uint RescaleInterceptTag = 0x00281052;
        private const uint RescaleSlopeTag = 0x00281053;

        #endregion
    }
}
