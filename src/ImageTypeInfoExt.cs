/*
 * Builds a one-line NM, PT or MR annotation from the image type values and the series description,
 * and returns an empty string for every other modality that has no series description. Calculate
 * takes its data object from the image or, failing that, from the streamed volume set plus the
 * first original image of the first volume. Both sources go together to each AnnoUtil lookup. What
 * the line shows depends on the upper-cased modality. An empty string means nothing to show, and
 * null means an exception was thrown.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// Only NM uses following class.
    /// </summary>
    public class ImageTypeInfoExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "ImageTypeInfoExt";

        public ImageTypeInfoExt()
            : base()
        {
        }

        /// <summary>
        /// it is functional equaivalence to
        /// Zentevik.RennoZo.Viewing.Append.ImageTypeInfoExt.
        /// But it doesn't depend on MR because Image Type didn't exist in NM.
        /// To support Shutterless filter append, it merges "Image Type".
        /// (MR can separate both the MR Filter and the image type.)
        /// </summary>
        /// <param name="image"></param>
        /// <param name="presentationState"></param>
        /// <param name="volume"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder builder = new StringBuilder();
            // Starts as the image, so when image and volume are both null it stays null and the
            // lookups below run against null.
            IDataObject originalDataObject = image;
            IHierarchicalDataObject firstFrame = null;

            if (image != null)
            {
                originalDataObject = image;
            }
            else if (volume != null)
            {
                // A missing volume set gives an empty string, not null, so callers can tell
                // "nothing to show" from a failure.
                if (volume.VolumeSet == null)
                {
                    return builder.ToString();
                }

                IVolumeSet volumeSet = volume.VolumeSet;
                Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable volSetDataObjectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetDataObjectStreamable != null)
                {
                    // If the volume set is not streamable, originalDataObject keeps its earlier
                    // value, which is null on this branch, and the check below returns an empty
                    // string.
                    originalDataObject = volSetDataObjectStreamable.StreamToDataObject();
                }

                if (originalDataObject == null)
                {
                    return builder.ToString();
                }

                // The as-cast gives null when the first original image is not hierarchical;
                // AnnoUtil receives it next to originalDataObject either way.
                firstFrame = volume.VolumeSet.Volumes[0].OriginalImages[0]
                    as IHierarchicalDataObject;
            }

            try
            {
                Modality = AnnoUtil.GetModality(originalDataObject, firstFrame).ToUpper();

                string[] imageTypeInfo = AnnoUtil.GetStringArrayValue(
                        originalDataObject, firstFrame,
                        Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags.DicomTags.ImageType);
                bool added = false;

                if (Modality.ToUpper().Equals("NM") || Modality.ToUpper().Equals("PT"))
                {
                    // NM and PT show only the third image type value. For example,
                    // ["ORIGINAL","PRIMARY","EMISSION"] with series description "Bone" gives
                    // "EMISSION / Bone", and an array of two values gives just "Bone".
                    int index = 2;

                    if (imageTypeInfo != null && index < imageTypeInfo.Length)
                    {
                        builder.AppendFormat("{0}", imageTypeInfo[index]);
                        added = true;
                    }

                    string seriesDescription = AnnoUtil.GetStringValue(originalDataObject, firstFrame,
                            0x0008103Eu);

                    if (seriesDescription != null && seriesDescription.Length > 0)
                    {
                        if (added)
                        {
                            builder.AppendFormat(" / ");
                        }

                        builder.AppendFormat("{0}", seriesDescription);
                    }
                }
                else if (Modality.ToUpper().Equals("MR"))
                {
                    if (imageTypeInfo != null)
                    {
                        // MR joins every value from index 2 on, with single spaces. For example,
                        // ["A","B","C","D"] gives "C D", and a series description "T1" makes it "C
                        // D / T1".
                        for (int index = 2; index < imageTypeInfo.Length; )
                        {
                            builder.AppendFormat("{0}", imageTypeInfo[index]);
                            added = true;

                            index++;
                            if (index < imageTypeInfo.Length)
                            {
                                builder.AppendFormat(" ");
                            }
                        }
                    }

                    string seriesDescription = AnnoUtil.GetStringValue(originalDataObject, firstFrame,
                             0x0008103Eu);

                    if (seriesDescription != null && seriesDescription.Length > 0)
                    {
                        if (added)
                        {
                            builder.AppendFormat(" / ");
                        }

                        builder.AppendFormat("{0}", seriesDescription);
                    }
                }
                else
                {
                    // Other modalities never show image type values; the series description
                    // appears only when the image type array itself was found.
                    if (imageTypeInfo != null)
                    {
                        added = false;
                        string seriesDescription = AnnoUtil.GetStringValue(originalDataObject, firstFrame,
                                0x0008103Eu);

                        if (seriesDescription != null && seriesDescription.Length > 0)
                        {
                            builder.AppendFormat("{0}", seriesDescription);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in the lookups or formatting is reported as null rather than
                // partial text.
                return null;
            }
            return builder.ToString();
        }
    }
}
