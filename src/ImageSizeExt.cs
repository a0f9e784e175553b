using System;
using System.Text;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// Only NM uses following class.
    /// The following class returns "" in case of non axial plane.
    /// string line3 = ImageSizeExt + "_" + ImageTypeInfoExt;
    /// </summary>
    public class ImageSizeExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "ImageSizeExt";

        public ImageSizeExt()
            : base()
        {
        }

        /// <summary>
        /// It is functional equaivalence to
        /// Zentevik.RennoZo.Viewing.Append.ImageSizeExt.
        /// But it doesn't depend on MR because Matrix didn't exist in NM.
        /// To support Shutterless filter append, it merges "Matrix Size".
        /// </summary>
        /// <param name="image"></param>
        /// <param name="presentationState"></param>
        /// <param name="volume"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            // Whatever is appended here is the whole result; a path that returns early yields an
            // empty string rather than null.
            StringBuilder builder = new StringBuilder();
            IDataObject originalDataObject = image;
            IHierarchicalDataObject firstFrame = null;

            // A supplied image always wins over the volume; the volume is consulted only when
            // image is null.
            if (image != null)
            {
                originalDataObject = image;
            }
            else if (volume != null)
            {
                // Without a volume set there is no data to read, so the annotation is left blank.
                if (volume.VolumeSet == null)
                {
                    return builder.ToString();
                }

                IVolumeSet volumeSet = volume.VolumeSet;
                Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable volSetDataObjectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetDataObjectStreamable != null)
                {
                    // The streamed data object replaces the image-level source for volume display;
                    // if the set cannot stream, originalDataObject stays as it was (null here,
                    // since image was null).
                    originalDataObject = volSetDataObjectStreamable.StreamToDataObject();
                }

                if (originalDataObject == null)
                {
                    return builder.ToString();
                }

                // Indexes the first volume and its first original image without bounds checks; an
                // empty collection throws outside the try block and reaches the caller.
                firstFrame = volume.VolumeSet.Volumes[0].OriginalImages[0]
                    as IHierarchicalDataObject;

                // placing image size value is valid for only axial plane
                // In case of Frame Rendering, "Series" belongs to an axial plane.
                // In case of MIP Rendering,  "Image" belongs to an axial plane.
                // In case of Others Rendering, "Frame" belongs to an axial plane.
                bool checkAxial = false;
                // This branch is switched off by the constant above, so the plane check never runs
                // and non-axial views still get a size.
                if (checkAxial)
                {
                    IDataObject scene = Zentevik.PmsMip.Private.Viewing.Utilities.PresentationAspectUtil.GetScene(presentationState);
                    if (scene != null)
                    {
                        Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.SceneModel sceneModel
                            = Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.DataObjectModelFactory.
                                CreateInstance<Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models.SceneModel>(scene);

                        if (sceneModel != null && AnnoUtil.IsAxialPlane(sceneModel.ViewGeometry.Axes) == false)
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            try
            {
                // GetModality is called with a null firstFrame when an image was passed; ToUpper
                // throws if it returns null, which the catch turns into a null result.
                Modality = AnnoUtil.GetModality(originalDataObject, firstFrame).ToUpper();
                if (Modality == "NM" || Modality == "PT")
                {
                    string imageSizeStr = null;

                    // Series, Image and Frame objects carry the size themselves; any other kind
                    // (for example the streamed volume set) falls back to the first frame.
                    if (originalDataObject.IsKindOfType("Series") ||
                        originalDataObject.IsKindOfType("Image") ||
                        originalDataObject.IsKindOfType("Frame"))
                    {
                        imageSizeStr = AnnoUtil.ImageSize(originalDataObject);
                    }
                    else
                    {
                        imageSizeStr = AnnoUtil.ImageSize(firstFrame);
                    }

                    if (!string.IsNullOrEmpty(imageSizeStr))
                    {
                        builder.AppendFormat("{0}", imageSizeStr);
                    }
                }
            }
            catch (Exception)
            {
                // Null, not an empty string, signals a failed calculation to the caller.
                return null;
            }

            return builder.ToString();
        }
    }
}
