/*
 * Formats an image-position annotation. For a 2D image, the image's parent serves as the original
 * image; volumes always give an empty string. NM output comes from the detector information
 * sequence. For primary images the stored position is shifted along one axis by the slice index;
 * otherwise it is shown as stored, or as zeros when absent. CT and PT show only the third position
 * component and MR shows every component, formatted with the culture from GetCultureInfo. Other
 * modalities give an empty string.
 */
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Applications.Framework;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using System;
using System.Globalization;
using System.Text;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating image location
    /// information
    /// </summary>
    public class ImagePositionInfoExt : AnnotatorCalculatorBase
    {
        // Constants
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "ImagePositionInfoExt";

        #region NMF Image Information

        /// <summary>
        /// ImagePositionInfoExt
        /// </summary>
        public ImagePositionInfoExt()
            : base()
        {
            // LabelID holds the resource key that the header text below is also looked up by.
            this.LabelID = "string.annotation.imagepositioninfo";
        }

        /// <summary>
        /// Format for output tag
        /// </summary>
        /// <param name="image">image</param>
        /// <param name="presentationState">presentationState</param>
        /// <param name="volume">volume</param>
        /// <param name="parameters">parameters</param>
        /// <returns>Formatted annotation</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder result = new StringBuilder();
            IDataObject calcImage = image;
            IHierarchicalDataObject originalImage = null;

            // Only a null lookup falls back to "Position: ". The header is then cleared when
            // headers are off, so appending it later adds nothing.
            string headerText = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.imagepositioninfo");
            if (headerText == null)
            {
                headerText = "Position: ";
            }
            if (!this.IncludeHeader)
            {
                headerText = string.Empty;
            }
            if (image != null)
            {
                //Obtain the image object.
                var hierarchicalImage = image as IHierarchicalDataObject;
                // originalImage is the image's parent. A non-hierarchical image leaves it null and
                // ends in the empty return below.
                if (hierarchicalImage != null)
                {
                    originalImage = hierarchicalImage.Parent;
                }
            }
            else if (volume != null)
            {
                //Obtain the image object.
                if (volume.VolumeSet == null)
                {
                    // Every exit of the volume path returns an empty string.
                    return result.ToString();
                }
                var volumeSet = volume.VolumeSet;
                if (volumeSet is IDataObjectStreamable)
                {
                    calcImage = (volumeSet as IDataObjectStreamable).StreamToDataObject();
                }
                // Get the image object
                if (calcImage == null)
                {
                    return result.ToString();
                }

                var firstOriginalImage = volume.VolumeSet.Volumes[0].OriginalImages[0];
                return result.ToString();
            }

            // Validate extraction conditions
            if ((originalImage == null))
            {
                // Without a parent object there is nothing to read, so the result is empty.
                return result.ToString();
            }

            var randomsCorrectionMethod = DAIUtil.GetStringValue(originalImage, 0x00541100);
            if (!string.IsNullOrEmpty(randomsCorrectionMethod))
            {
                randomsCorrectionMethod.ToLower();
            }
            else
            {
                string.Empty.ToLower();
            }

            // Extraction
            try
            {
                //Obtain CultureInfo
                var culture = GetCultureInfo();
                // Determine modality
                this.Modality = AnnoUtil.GetModality(originalImage).ToUpper();
                // This is the grandparent of the image. The casts below need it to be an
                // IHierarchicalDataObject.
                IDataObject parentDataObject = originalImage.Parent;
                int numberOfFrames = 0;
                if (this.Modality.Equals("NM"))
                {
                    var childObjects = ((IHierarchicalDataObject)parentDataObject).Children;
                    // A single child counts as primary, in addition to the primary image-type
                    // check below.
                    int numberOfChildren = ((IHierarchicalDataObject)parentDataObject).NumberOfChildren;
                    bool found = false;
                    // Without the detector information sequence, NM shows nothing.
                    IDataObject detectorInformation = DAIUtil.GetDataObjectValue(originalImage, 0x00540022, ref found);
                    // Without the detector sequence item, NM shows nothing.
                    if (!found)
                    {
                        return string.Empty;
                    }

                    bool isPrimary = false;
                    var dataObject = ((IHierarchicalDataObject)image).Parent;
                    // This dataObject is the image's parent, the same object as originalImage.
                    bool primaryImageType = AnnoUtil.IsPrimaryImageType(dataObject);
                    if (!primaryImageType)
                    {
                        numberOfFrames = DAIUtil.GetInt32Value(originalImage, 0x00280008);
                    }
                    if (numberOfChildren == 1)
                    {
                        isPrimary = true;
                    }
                    int frameNumber = (int)DAIUtil.GetUInt32Value(image, 0x2001107C);
                    // The slice index is treated as 1-based: slice 1 leaves the position
                    // unchanged.
                    ushort sliceIndex = DAIUtil.GetUInt16Value(image, 0x200110D7);
                    int parentInstanceNumber = DAIUtil.GetInt32Value(((IHierarchicalDataObject)image).Parent, 0x00200013);
                    if (isPrimary || primaryImageType)
                    {
                        // This is assumed to be an original image.
                        // Get the slice increment and pixel spacing
                        double sliceLocationIncrement = DAIUtil.GetDoubleValue(originalImage, 0x00180088);
                        var pixelSpacing = DAIUtil.GetDoubleArrayValue(originalImage, 0x00280030);
                        var imageOrientationPatient = DAIUtil.GetDoubleArrayValue(detectorInformation, 0x00200037, ref found);
                        double[] imagePosition = DAIUtil.GetDoubleArrayValue(detectorInformation, 0x00200032, ref found);
                        // The axis to shift is chosen in order: x when orientation[0] is 0, else y
                        // when orientation[4] is 0, else z. Example: slice 5, spacing {4.0, 4.0},
                        // orientation[0] = 0 and x = 100 give x = 100 - 4*4 = 84. The y and z
                        // shifts add instead of subtracting.
                        if (imageOrientationPatient[0].Equals(0))
                        {
                            imagePosition[0] = (imagePosition[0] - (pixelSpacing[0] * (sliceIndex - 1)));
                        }
                        else if (imageOrientationPatient[4].Equals(0))
                        {
                            imagePosition[1] += pixelSpacing[1] * (sliceIndex - 1);
                        }
                        else
                        {
                            imagePosition[2] += sliceLocationIncrement * (sliceIndex - 1);
                        }
                        // Build the result.
                        result.AppendFormat("{0}", headerText);
                        // f2 here uses the current culture because no provider is passed, unlike
                        // the CT, PT and MR branches. Example output: "Position:  84.00 / 12.50 /
                        // -30.00".
                        for (int i = 0; i < imagePosition.Length; i++)
                        {
                            result.AppendFormat(" {0:f2}", imagePosition[i]);
                            if (i < imagePosition.Length - 1)
                            {
                                result.AppendFormat(" /");
                            }
                        }
                    }
                    else
                    {
                        // This is assumed to be an derived image.
                        var imagePosition = DAIUtil.GetDoubleArrayValue(detectorInformation, 0x00200032, ref found);
                        if (found)
                        {
                            // Build the result.
                            result.AppendFormat("{0}", headerText);
                            for (int i = 0; i < imagePosition.Length; i++)
                            {
                                result.AppendFormat(" {0:f2}", imagePosition[i]);
                                if (i < imagePosition.Length - 1)
                                {
                                    result.AppendFormat(" /");
                                }
                            }
                        }
                        else
                        {
                            // When the stored position is missing, zeros are shown so that the
                            // line still appears.
                            result.AppendFormat("{0} 0 / 0 / 0", headerText);
                        }
                    }
                }
                else if (this.Modality.Equals("CT") || this.Modality.Equals("PT"))
                {
                    bool foundImagePosition = false;
                    // CT, PT and MR read the position from the displayed image itself, not from
                    // its parent.
                    double[] imagePosition = DAIUtil.GetDoubleArrayValue(image, 0x00200032, ref foundImagePosition);
                    if (foundImagePosition)
                    {
                        // Only the third component of the position is shown.
                        int AXIAL = 2;
                        {
                            // CT or PET image
                            if (this.IncludeHeader)
                            {
                                result.Append(headerText);
                            }
                            // "#.##" drops trailing zeros and prints 0 as empty text. For example,
                            // 12.5 gives "12.5".
                            result.Append(imagePosition[AXIAL].ToString("#.##", culture.NumberFormat));
                        }
                    }
                }
                else if (this.Modality.Equals("MR"))
                {
                    // MR image
                    bool foundImagePosition = false;
                    var imagePosition = DAIUtil.GetDoubleArrayValue(image, 0x00200032, ref foundImagePosition);
                    if (foundImagePosition)
                    {
                        if (this.IncludeHeader)
                        {
                            result.Append(headerText);
                        }
                        for (int i = 0; i < imagePosition.Length; i++)
                        {
                            // Each component gets a leading space and the components are separated
                            // by " /", for example " 1.5 / -20 / 33.25".
                            result.Append(" " + imagePosition[i].ToString("#.##", culture.NumberFormat));
                            if (i < imagePosition.Length - 1)
                            {
                                result.AppendFormat(" /");
                            }
                        }
                    }
                }
                else
                {
                    // Modalities other than NM, CT, PT and MR give an empty string.
                    return result.ToString();
                }
            }
            catch (Exception)
            {
                // Any read or indexing failure gives an empty string.
                return string.Empty;
            }
            return result.ToString();
        }
        #endregion NMF Image Information
    }
}
