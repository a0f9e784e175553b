/*
 * Builds a modality-specific identification line. Values are read through AnnoUtil from the
 * working object together with the volume's first original image. NM shows the image ID from
 * 0x00540400, with an optional localized header. PT joins the image-type part of 0x00080008 with
 * the series description using "/". MR shows only the image-type part. CT shows the series
 * description. Other modalities, and any read failure, give an empty string.
 */
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using System;
using System.Text;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating image id type
    /// description
    /// </summary>
    public class ImageIdTypeDescriptionExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "ImageIdTypeDescriptionExt";

        #region PrivateMebers

        private string[] modalities;
        private string header = string.Empty;
        private string dicomModality = string.Empty;

        #endregion PrivateMebers
        /// <summary>
        /// ImageIdTypeDescriptionExt
        /// </summary>
        public ImageIdTypeDescriptionExt() :
            base()
        {
        }

        /// <summary>
        /// Format it for output tag
        /// </summary>
        /// <param name="image">image</param>
        /// <param name="presentationState">presentationState</param>
        /// <param name="volume">volume</param>
        /// <param name="parameters">parameters</param>
        /// <returns>formatted result</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder seriesTypeMix = new StringBuilder();
            StringBuilder modalitySeriesType = new StringBuilder();
            // Starts as the supplied image; the volume path replaces it with a data object
            // streamed from the volume set.
            IDataObject calcImage = image;
            IHierarchicalDataObject originalImage = null;

            // Setup up for extraction.
            if (image != null)
            {
                //Obtain the image object.
                calcImage = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    // A missing volume set gives an empty string, not null.
                    return modalitySeriesType.ToString();
                }
                //Image objects from volume
                var volumeSet = volume.VolumeSet;
                if (volumeSet is Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable)
                {
                    calcImage = (volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable).StreamToDataObject();
                }

                // Get the image object
                if (calcImage == null)
                {
                    return modalitySeriesType.ToString();
                }
                // Needs at least one volume with at least one original image. The line is outside
                // the try, so an empty collection propagates as an exception.
                originalImage = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            // Extraction
            try
            {
                // Generate output result.
                //Determine modality
                this.Modality = AnnoUtil.GetModality(calcImage, originalImage).ToUpper();
                // The image-type values are read once and used by both the PT and the MR branches.
                string[] imageType = AnnoUtil.GetStringArrayValue(calcImage, originalImage, 0x00080008);
                bool hasSeriesType = false;
                //Determine Image ID Type
                if (this.Modality.Equals("NM"))
                {
                    // NM output appears only when the image ID is non-empty.
                    string imageId = AnnoUtil.GetStringValue(calcImage, originalImage, 0x00540400);
                    if (imageId != null && imageId.Length > 0)
                    {
                        if (this.IncludeHeader)
                        {
                            string header = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.ImageId");
                            if (string.IsNullOrEmpty(header))
                            {
                                header = "Image ID:";
                            }
                            // LabelID is replaced by the resolved header text, so after this call
                            // it holds display text rather than a resource key.
                            this.LabelID = header;
                            // Example: header "Image ID:" and ID "5" give "Image ID: 5".
                            modalitySeriesType.AppendFormat("{0} ", header);
                        }
                        modalitySeriesType.AppendFormat("{0}", imageId);
                    }
                }
                else if (this.Modality.Equals("PT"))
                {
                    string seriesType = string.Empty;
                    if (imageType != null)
                    {
                        // Example: image type {"ORIGINAL", "PRIMARY", "EMISSION", "AC"} gives
                        // "EMISSION,AC". With series description "WB" the output becomes
                        // "EMISSION,AC/WB".
                        seriesType = this.ImageTypeValue(imageType);
                        if (!string.IsNullOrEmpty(seriesType))
                        {
                            seriesTypeMix.AppendFormat("{0}", seriesType);
                            hasSeriesType = true;
                        }
                    }
                    string seriesDescription = AnnoUtil.GetStringValue(calcImage, originalImage, 0x0008103E);
                    if (seriesDescription != null && seriesDescription.Length > 0)
                    {
                        if (hasSeriesType)
                        {
                            // The slash is written only when both a series type and a description
                            // exist.
                            seriesTypeMix.AppendFormat("/");
                        }
                        seriesTypeMix.AppendFormat("{0}", seriesDescription);
                    }
                    if (!string.IsNullOrEmpty(seriesTypeMix.ToString()))
                    {
                        modalitySeriesType.Append(seriesTypeMix.ToString());
                    }
                }
                else if (this.Modality.Equals("MR"))
                {
                    if (imageType != null)
                    {
                        string seriesType = this.ImageTypeValue(imageType);
                        if (!string.IsNullOrEmpty(seriesType))
                        {
                            modalitySeriesType.AppendFormat("{0}", seriesType);
                        }
                    }
                }
                else if (this.Modality.Equals("CT"))
                {
                    if (image != null)
                    {
                        AnnoUtil.GetSeriesDataObject(image);
                    }
                    else
                    {
                        AnnoUtil.GetSeriesDataObject(originalImage);
                    }

                    string seriesDescription = string.Empty;
                    // CT output is the series description alone, or nothing when it is empty.
                    seriesDescription = AnnoUtil.GetStringValue(calcImage, originalImage, 0x0008103E);
                    if (!string.IsNullOrEmpty(seriesDescription))
                    {
                        modalitySeriesType.Append(seriesDescription);
                    }
                }
            }
            catch (Exception)
            {
                // A failure anywhere in extraction gives an empty string.
                return string.Empty;
            }
            return modalitySeriesType.ToString();
        }

        /// <summary>
        /// Skips the first two image-type values and joins the rest with commas. Empty values are
        /// left out. A comma follows a written value only if more entries remain, so {"A", "B",
        /// "C", "", "D"} gives "C,D".
        /// </summary>
        private string ImageTypeValue(string[] imageTypes)
        {
            // Two or fewer values leave nothing after the skipped pair, so the result is empty.
            if (imageTypes == null || imageTypes.Length <= 2)
            {
                return string.Empty;
            }

            StringBuilder imageTypeSource = new StringBuilder();
            int index = 2;
            while (index < imageTypes.Length)
            {
                bool appended = false;
                if (!string.IsNullOrEmpty(imageTypes[index]))
                {
                    imageTypeSource.AppendFormat("{0}", imageTypes[index]);
                    appended = true;
                }
                ++index;
                if (index < imageTypes.Length)
                {
                    if (appended)
                    {
                        imageTypeSource.AppendFormat(",");
                    }
                }
            }
            return imageTypeSource.ToString();
        }
    }
}
