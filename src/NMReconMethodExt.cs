/*
 * Builds the reconstruction-method annotation text from image header data. Calculate uses the
 * given image or, failing that, the volume set streamed to a data object, plus the first original
 * image of the first volume as a second tag source. The modality then picks which tag is read: a
 * single string for PT, or a string array for NM, with an optional header in front.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// This Class calculates the reconstruction method to be displayed in the annotator.
    /// </summary>
    public class NMReconMethodExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// The class name of this annotator calculator.
        /// </summary>
        public const string EntryTagName = "NMReconMethodExt";
        /// <summary>
        /// Constructor.
        /// </summary>
        public NMReconMethodExt()
        {
            LabelID = "string.pmsSpect.annotation.reconstructionmethodname";
        }

        /// <summary>
        /// Calculate the value to be displayed in annotator.
        /// </summary>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder sBuilder = new StringBuilder();
            IDataObject imgDO = null;
            IHierarchicalDataObject tempHDO = null;
            if (image != null)
            {
                imgDO = image;
            }
            else if (volume != null)
            {
                IVolumeSet volset = volume.VolumeSet;
                IDataObjectStreamable convertor = volset as IDataObjectStreamable;
                if (convertor != null)
                {
                    imgDO = convertor.StreamToDataObject();
                }
                // Tag lookups below search this image whenever the passed image lacks the tag, so
                // in the volume case it is the only place those searches can succeed.
                tempHDO = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try
            {
                // Uppercasing lets a stored "pt" still match "PT"; a null modality makes ToUpper
                // throw, which the catch turns into an empty result.
                Modality = AnnoUtil.GetModality(imgDO, tempHDO).ToUpper();
                bool foundTag = false;
                if (Modality == "PT")
                {
                    uint valTag = 0x00541103;
                    IDataObject tagHolder = AnnoUtil.FindTagAnywhere(image, valTag);
                    // Fall back to the volume's original image when the passed image is null or
                    // lacks the tag.
                    if (tagHolder == null)
                        tagHolder = AnnoUtil.FindTagAnywhere(tempHDO, valTag);
                    if (tagHolder != null)
                    {
                        string result = DAIUtil.GetStringValue(tagHolder, valTag, ref foundTag);
                        if (foundTag)
                        {
                            // Trimming stops a doubled colon, e.g. a header "Method: " becomes
                            // "Method" and then "Method: " plus the value.
                            if (IncludeHeader && !string.IsNullOrEmpty(Header))
                                sBuilder.Append(Header.TrimEnd(new char[] { ':', ' ' }) + ": ");
                            sBuilder.Append(result);
                        }
                    }
                }
                else if (Modality == "NM")
                {
                    uint valTag = 0x00181210;
                    IDataObject tagHolder = AnnoUtil.FindTagAnywhere(image, valTag);
                    if (tagHolder == null)
                        tagHolder = AnnoUtil.FindTagAnywhere(tempHDO, valTag);
                    if (tagHolder != null)
                    {
                        string[] result = DAIUtil.GetStringArrayValue(tagHolder, valTag, ref foundTag);
                        if (foundTag)
                        {
                            if (IncludeHeader && !string.IsNullOrEmpty(Header))
                            {
                                sBuilder.Append(Header.TrimEnd(new char[] { ':', ' ' }) + ": ");
                            }
                            // Each value gets a trailing space, so ["A","B"] gives "A B " with a
                            // space at the end.
                            for (int i = 0; i < result.Length; i++)
                            {
                                sBuilder.Append(result[i] + " ");
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception yields an empty string rather than partly built text.
                return string.Empty;
            }
            // Empty when the modality is neither PT nor NM or the tag is not found.
            return sBuilder.ToString();   
        }
    }

}
