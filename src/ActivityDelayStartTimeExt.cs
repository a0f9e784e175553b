#region Using Directives
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.RennoZo.InformationModels;
using System;
using System.Text;
#endregion

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// NM specific Annotation calculator for the radiopharmaceutical delay time,
    /// displayed together with the isotope and separated by ','.
    /// </summary>
    public class ActivityDelayStartTimeExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "ActivityDelayStartTimeExt";

        public ActivityDelayStartTimeExt()
        {
            // These are the tags the calculator depends on, the delay time and the isotope-related
            // entry.
            AddTag(0x181072u); // "(0018,1072)"
            AddTag(0x181078u); // "(0018,1078)"
        }
        /// <summary>
        /// Gets the measurement value(s) for the specified image, PresentationState and volume geometry.
        /// </summary>
        /// <param name="image">Image Data Object for which values are to be calculated.</param>
        /// <param name="presentationState">PresentationState for which values are to be calculated.</param>
        /// <param name="volume"> IVolume </param>
        /// <param name="parameters">
        /// Variable length parameters for related to a specific Annotation calculator Implementation.
        /// Applied in Annotation display column width mechanism
        /// </param>
        /// <returns>
        /// A calculated value.
        /// </returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            var sb = new StringBuilder();
            IHierarchicalDataObject imageParent = null;
            IHierarchicalDataObject imageItem = null;

            if ((image != null))
            {
                IHierarchicalDataObject itemImage = image as IHierarchicalDataObject;
                if (itemImage != null)
                    imageParent = itemImage.Parent;
            }
            else if ((volume != null))
            {
                // Without an image, the parent comes from the streamed volume set. The first
                // original image of the first volume stands in for the image, so the volume set
                // must hold at least one volume with one image.
                var item = (volume.VolumeSet as IDataObjectStreamable)?.StreamToDataObject();
                if ((item != null))
                {
                    var itemImage = item as IHierarchicalDataObject;
                    if (itemImage != null)
                        imageParent = itemImage.Parent;

                    imageItem = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
                }
            }
            // A null result means there is nothing to annotate, which is different from an empty
            // string.
            if (imageParent == null)
                return null;

            // Read the parent's DICOM tags.
            try
            {
                // Any failure while reading tags, including a null modality before ToUpper, makes
                // the annotation null instead of throwing.
                string modality = AnnoUtil.GetModality(imageParent, imageItem).ToUpper();
                IHierarchicalDataObject imageObject = null;
                if (image != null)
                {
                    imageObject = (IHierarchicalDataObject)image;
                }
                else
                {
                    imageObject = imageItem;
                }
                if (imageObject != null)
                {
                    string isotopeSymbol = AnnoUtil.GetIsotope(imageObject);

                    // Without an isotope the result is an empty string, even when a delay time
                    // exists and the header is enabled.
                    if (!string.IsNullOrEmpty(isotopeSymbol))
                    {
                        if (MultiDataViews && IncludeHeader)
                        {
                            sb.AppendFormat("{0}: ", modality);
                        }

                        var info = AnnoUtil.GetDoseDelayTime(imageObject);
                        if (info.Length > 0)
                        {
                            // Only the first delay value is shown, followed by the isotope, for
                            // example "30 min, Tc-99m" with the prefix added when several views
                            // are shown.
                            sb.AppendFormat("{0}, {1}", info[0], isotopeSymbol);
                        }
                        else
                        {
                            sb.Append(string.Empty);
                        }
                    }
                }
            }
            catch (Exception) { return null; }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the measurement value(s) for the list of specified images, PresentationStates and volume geometry.
        /// Uses this class's own Calculate(images[i], presentationStates[i], volumes[i], parameters) in the loop
        /// </summary>
        /// <param name="images">Image Data Objects for which values are to be calculated.</param>
        /// <param name="presentationStates">Presentation States for which values are to be calculated.</param>
        /// <param name="volumes">preferred IVolume instead of volume.OriginalImages. </param>
        /// <param name="parameters">
        ///  Variable length parameters for related to a specific Annotation calculator Implementation.
        /// Applied in Annotation display column width mechanism
        /// </param>
        /// <returns>
        /// An array containing the calculated value(s).
        /// </returns>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, params object[] parameters)
        {
            // MultiDataViews must be set before the per-view calls, because it decides whether
            // each string gets the "modality: " prefix.
            MultiDataViews = images.Length > 1 ? true : false;
            var results = new object[images.Length];
            int activeViewNo = -1;
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // The view number is read from the last parameter only. A non-numeric or
                    // non-string value leaves activeViewNo at -1, so no view is treated as active
                    // and every result keeps its own index.
                    activeViewNo = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch { }
            }
            for (int i = 0; i < images.Length; i++)
            { 
                if (i == activeViewNo)
                {
                    // The active view's result goes to slot 0 and view 0's result to the active
                    // view's slot. With three images and active view 2, results end up as
                    // {view2, view1, view0}.
                    results[i] = results[0];
                    results[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
                else
                    results[i] = Calculate(images[i], presentationStates[i], volumes[i], parameters);

            }
            return results;
        }
    };
}
