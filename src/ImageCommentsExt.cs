/*
 * Shows the comment text that belongs to the current frame of a 2D image. It first looks up the
 * SOP class UID anywhere in the object's hierarchy to decide whether to read the frame number from
 * 0x2001107C; otherwise the frame number stays 0. It then finds the object holding the parallel
 * arrays 0x00286020 and 0x00286022. Every string whose matching entry in the first array equals
 * the frame number is concatenated. Volumes give an empty string, and a missing input gives null.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating image comments
    /// </summary>
    public class ImageCommentsExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "ImageCommentsExt";

        /// <summary>
        /// constructor
        /// </summary>
        public ImageCommentsExt() :
            base()
        {
            // Registers 0x00204000 as the calculator's tag, read as long text.
            this.AddTag(0x00204000);
            this.DicomTag = 0x00204000;
            this.ValueType = MipAttributeValueType.LONG_TEXT_STRING;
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
            StringBuilder result = new StringBuilder();
            // Setup up for extraction.
            bool is3D = false;
            IDataObject calcImage = null;
            IHierarchicalDataObject originalImage = null;
            // For a 2D image, calcImage is the image itself and originalImage stays null.
            if (image != null)
            {
                //Obtain the image object.
                calcImage = image;
                var tempObj = image as IHierarchicalDataObject;
                if (tempObj != null)
                {
                    var parentDataObject = tempObj.Parent;
                }
            }
            else if (volume != null)
            {
                // Indicate we are dealing with a 3d image.
                is3D = true;
                //Obtain the image object.
                var volumeSet = volume.VolumeSet;
                if (volumeSet is Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable)
                {
                    calcImage = (volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable).StreamToDataObject();
                }
                // The null-conditional only guards a missing volume set; indexing still needs
                // non-empty collections. The value is not reached by any later code, because the
                // 3D path returns just below.
                originalImage = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            // Validate extraction conditions
            if (is3D)
            {
                // No 3D functionality implemented yet
                return result.ToString();
            }
            // calcImage is null only when neither input was given, or when streaming produced
            // nothing; both cases give null.
            if ((calcImage != null))
            {
                // Extraction
                try
                {
                    // Determine modality
                    this.Modality = AnnoUtil.GetModality(calcImage, originalImage).ToUpper();
                    // Frame number
                    int frameNumber = 0;
                    // Stays false for unlisted UIDs as well as for the three explicit false cases,
                    // so those cases and the default behave the same.
                    bool isFrameNumberValid = false;
                    string sopClassUID = string.Empty;

                    // Returns the object in calcImage's hierarchy that carries the tag, or null,
                    // so the UID can come from an ancestor.
                    var sopClassUidDataObject = DAIUtil.FindTagInHierarchy(calcImage, 0x00080016);
                    if (sopClassUidDataObject != null)
                    {
                        sopClassUID = DAIUtil.GetStringValue(sopClassUidDataObject, 0x00080016);
                        // The first six listed UIDs turn on the frame-number lookup. The last
                        // three, and every other value, leave it off.
                        switch (sopClassUID)
                        {
                            case "1.2.840.10008.5.1.4.1.1.20":
                            {
                                isFrameNumberValid = true;
                                break;
                            }
                            case "1.2.840.10008.5.1.4.1.1.128":
                            {
                                isFrameNumberValid = true;
                                break;
                            }
                            case "1.2.840.10008.5.1.4.1.1.7.1":
                            {
                                isFrameNumberValid = true;
                                break;
                            }
                            case "1.2.840.10008.5.1.4.1.1.7.2":
                            {
                                isFrameNumberValid = true;
                                break;
                            }
                            case "1.2.840.10008.5.1.4.1.1.7.3":
                            {
                                isFrameNumberValid = true;
                                break;
                            }
                            case "1.2.840.10008.5.1.4.1.1.7.4":
                            {
                                isFrameNumberValid = true;
                                break;
                            }
                            case "1.2.840.10008.5.1.4.1.1.481.1":
                            case "1.2.840.10008.5.1.4.1.1.3.1":
                            case "1.2.840.10008.5.1.4.1.1.3":
                            {
                                isFrameNumberValid = false;
                                break;
                            }
                            default:
                            {
                                // Do Nothing.
                                break;
                            }
                        }
                    }

                    if (isFrameNumberValid)
                    {
                        // When the lookup is off, frameNumber stays 0, so only entries whose frame
                        // value is 0 match.
                        frameNumber = (int)DAIUtil.GetUInt32Value(calcImage, 0x2001107C);
                    }

                    // Determine Image Comments
                    var imageCommentsDataObject = DAIUtil.FindTagInHierarchy(calcImage, 0x00286020);
                    if (imageCommentsDataObject != null)
                    {
                        // Both arrays are read from the same object and paired by index.
                        var frameNumbersList = DAIUtil.GetUInt16ArrayValue(imageCommentsDataObject, 0x00286020);

                        var imageComments = DAIUtil.GetStringArrayValue(imageCommentsDataObject, 0x00286022);
                        if ((null != frameNumbersList) && (frameNumbersList.Length > 0))
                        {
                            if ((null != imageComments) && (imageComments.Length > 0))
                            {
                                // Every matching index is appended with no separator. Example:
                                // frames {1, 2, 1}, comments {"a", "b", "c"} and frame number 1
                                // give "ac". If the comment array is shorter than the frame array,
                                // the indexing throws and the catch returns null.
                                for (int index = 0; index < frameNumbersList.Length; index++)
                                {
                                    if (frameNumbersList[index] == frameNumber)
                                    {
                                        result.AppendFormat("{0}", imageComments[index]);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure during extraction gives null rather than partial text.
                    return null;
                }
            }
            else
            {
                return null;
            }
            return result.ToString();
        }
    }
}
