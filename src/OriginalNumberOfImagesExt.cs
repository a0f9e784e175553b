/*
 * For PET data only, shows how many original images belong to the displayed series. With an image,
 * the count is the number of children of the image's parent. With only a volume, the count is the
 * length of the first volume's original image list. That count is shown only when the presentation
 * state has a scene whose view geometry is axial. The number passes through FormatOutput, and any
 * exception yields an empty string.
 */
using System;
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using System.Text;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Private.Interfaces.Utilities;

namespace Zentevik.RennoZo.Viewing.Annotators 
{
    public class OriginalNumberOfImagesExt : AnnotatorCalculatorBase 
    {
        // Tag name by MIP system to identify this Annotator.xml entry
        public const string EntryTagName = "OriginalNumberOfImagesExt";

        public OriginalNumberOfImagesExt()
        {
            LabelID = "string.annotation.OriginalNumberOfImages";
        }

        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters) 
        {
            StringBuilder buf = new StringBuilder();
            IDataObject dataObject = image;
            IHierarchicalDataObject volumedataObj = null;
            int noOfImages = 0;
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                // A missing volume set returns empty; if the set is not streamable, dataObject
                // stays the null image, so the check below also returns empty. volumedataObj is a
                // second source for modality.
                if (volume.VolumeSet == null) 
                {
                    return buf.ToString();
                }
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStreamable = volumeSet as IDataObjectStreamable;
                if (dataObjectStreamable != null) 
                {
                    // This is used by late bind volume sets, which we will need to 
                    // convert back into a data object to get modality and iod names.
                    dataObject = dataObjectStreamable.StreamToDataObject();
                }
                if (dataObject == null) 
                {
                    return buf.ToString();
                }
                volumedataObj = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;

                //Without a scene nothing is shown; with a scene only axial planes show this annotator
                IDataObject scene = PresentationAspectUtil.GetScene(presentationState);
                // A scene whose model exists but is not axial ends with an empty string; a scene
                // whose model could not be created is let through.
                if (scene != null)
                {
                    var sceneModel = DataObjectModelFactory.CreateInstance<SceneModel>(scene);
                    if (sceneModel != null && !AnnoUtil.IsAxialPlane(sceneModel.ViewGeometry.Axes))
                    {
                        return String.Empty;
                    }
                }
                else
                {
                    return String.Empty;
                }
            }
            try
            {
                //Get the modality from the dataObject 
                Modality = AnnoUtil.GetModality(dataObject, volumedataObj).ToUpper();

                //Only for PET modality display the Annotator "OriginalNumberOfImagesExt"
                if (Modality.Equals("PT"))
                {
                    // E.g. an image whose parent holds 47 children gives "47" before FormatOutput;
                    // a null parent or a non-hierarchical image throws and is caught below.
                    if (image != null)
                    {
                        IHierarchicalDataObject parent = ((IHierarchicalDataObject)image).Parent;
                        noOfImages = parent.Children.Count;
                    }
                    else
                    {
                        noOfImages = volume.VolumeSet.Volumes[0].OriginalImages.Length;
                    }

                    buf.Append(FormatOutput(String.Format("{0}", noOfImages)));
                }
            }
            catch
            {
                // Exceptions from modality lookup or counting give an empty annotation; any
                // modality other than PT leaves the buffer empty as well.
                return String.Empty;
            }

            return buf.ToString();
        }

    }

}
