/*
 * Produces the frame-comment annotation text for one image. The calculator registers the frame
 * comments tag with its base class. Calculate picks the image's frame number from a private tag
 * for some SOP classes, or uses 0 for the rest. It then prints the comment whose entry in the
 * frame number list matches that number.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using System;
    using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
    using Zentevik.PmsMip.Private.Interfaces.Utilities;
    using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

    /// <summary>
    /// use the frame comments showing in the image information panel.
    /// </summary>
    public class FrameCommentsExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName: This is the name for this calculator in the Annotator.
        /// </summary>
        public const string EntryTagName = "FrameCommentsExt";

        /// <summary>
        /// constructor of the FrameCommentsExt class.
        /// </summary>
        public FrameCommentsExt()
        {
            // existing DICOM dictionary tag (0028, 6022)
            const uint newTag = 0x00286022u;
            // Registers the comments tag. The shown Calculate also reads the frame number list tag
            // (0028, 6020), which is not registered here.
            this.AddTag(newTag);

            this.DicomTag = newTag;
            // DicomTag and ValueType are not read by the Calculate override below.
            this.ValueType = (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.VT_SHORT_STRING;
        }

        /// <summary>
        /// calculate the annotation.
        /// </summary>
        /// <param name="image">the image</param>
        /// <param name="presentationState">the presentation state</param>
        /// <param name="volume">the volume</param>
        /// <param name="parameters">the parameter information</param>
        /// <returns>the frame comments of the matching frame number</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();

            // Records that the volume branch ran. The method then returns early, so a volume never
            // gets a frame comment.
            bool volumeExists = false;
            IDataObject dataObject = null;
            IHierarchicalDataObject dharch = null;
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                volumeExists = true;
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable objectStreamable = volumeSet as IDataObjectStreamable;
                if (objectStreamable != null)
                {
                    dataObject = objectStreamable.StreamToDataObject();
                }

                // Read only when the set streamed an object, so a null or empty set reaches the
                // check below.
                if (dataObject != null)
                {
                    dharch = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
                }
            }

            // Any call with a null image and a non-null volume returns an empty string, even if
            // the volume streamed a data object.
            if (volumeExists)
            {
                return text.ToString();
            }

            // Reached here, dataObject is non-null only when image is non-null.
            if (dataObject != null)
            {
                try
                {
                    // Both modality and the SOP class lookup use image. In this path, dharch is
                    // always null.
                    this.Modality = AnnoUtil.GetModality(image, dharch).ToUpper();

                    // Stays 0 unless the SOP class is in the first case group, so only list
                    // entries numbered 0 can match.
                    int sopClassSpecificFrameNumber = 0;
                    bool needGetSopClassSpecificFrameNumber = false;
                    string sopClassUID = string.Empty;

                    IDataObject sopClassUIDDo = DAIUtil.FindTagInHierarchy(image, 0x00080016u);

                    if (sopClassUIDDo != null)
                    {
                        sopClassUID = DAIUtil.GetStringValue(sopClassUIDDo, 0x00080016u);

                        // The first group of UIDs reads the frame number. The second group and any
                        // unlisted UID keep 0.
                        switch (sopClassUID)
                        {
                            case "1.2.840.10008.5.1.4.1.1.20":
                            case "1.2.840.10008.5.1.4.1.1.128":
                            case "1.2.840.10008.5.1.4.1.1.7.1":
                            case "1.2.840.10008.5.1.4.1.1.7.2":
                            case "1.2.840.10008.5.1.4.1.1.7.3":
                            case "1.2.840.10008.5.1.4.1.1.7.4":
                                needGetSopClassSpecificFrameNumber = true;
                                break;
                            case "1.2.840.10008.5.1.4.1.1.481.1":
                            case "1.2.840.10008.5.1.4.1.1.3.1":
                            case "1.2.840.10008.5.1.4.1.1.3":
                                //// no specific					
                                break;
                        }
                    }

                    if (needGetSopClassSpecificFrameNumber)
                    {
                        sopClassSpecificFrameNumber = (int)DAIUtil.GetUInt32Value(image, 0x2001107Cu);
                    }

                    IDataObject frameCommentsDo = DAIUtil.FindTagInHierarchy(dataObject, 0x00286020u);

                    if (frameCommentsDo != null)
                    {
                        //// read multi-valued US
                        ushort[] frameNumbers = DAIUtil.GetUInt16ArrayValue(frameCommentsDo, 0x00286020u);
                        //// read multi-valued comments
                        string[] frameComments = DAIUtil.GetStringArrayValue(frameCommentsDo, 0x00286022u);

                        // Both lists must be non-empty, or no text is added and the result is an
                        // empty string.
                        if (frameNumbers != null && frameNumbers.Length > 0 && frameComments != null && frameComments.Length > 0)
                        {
                            for (int i = 0; i < frameNumbers.Length; ++i)
                            {
                                // Example: with frame numbers {1, 3}, comments {"a", "b"} and
                                // frame number 3, the result is "b". If several entries match,
                                // their comments are joined with no separator. A comments list
                                // shorter than the matching index throws, and the catch below
                                // turns that into null.
                                if (frameNumbers[i] == sopClassSpecificFrameNumber)
                                {
                                    text.AppendFormat("{0}", frameComments[i]);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception in the lookup yields null, not an empty string.
                    return null;
                }
            }
            else
            {
                // Only when both image and volume are null.
                return null;
            }

            // Empty when no entry matched.
            return text.ToString();
        }
    }
}
