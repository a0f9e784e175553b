namespace Zentevik.RennoZo.Viewing.Annotators
{
    using System;
    using System.Text;

    /// <summary>
    /// Class to parse and calculate value of slice thickness
    /// </summary>
    public class SliceThicknessExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Entry xml tag, which is used for mapping to Calculator class.
        /// </summary>
        public new const string EntryTagName = "SliceThicknessExt";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SliceThicknessExt()
        {
            this.AddTag(Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags.DicomTags.SliceThickness);
        }

        /// <summary>
        /// Calculate slice thickness value and return the result
        /// </summary>
        /// <param name="image">Image to calculate</param>
        /// <param name="presentationState">PR tied with the image</param>
        /// <param name="volume">Volume of the image</param>
        /// <param name="parameters">Parameters of calculation</param>
        /// <returns>Value of slice thickness.</returns>
        public override object Calculate(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image, Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject presentationState, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume volume, object[] parameters)
        {
            StringBuilder calculatedValue = new StringBuilder();

            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image4Info = image;

            // Volume does not have containedIn, so use this to keep track and then skip across for the series (and thus study) info
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject containerForStudyInfo = null;

            bool is2DImage = true;

            string sliceThicknessHeader = string.Empty;
            if (this.IncludeHeader)
            {
                sliceThicknessHeader = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.slicethickness");
                if (sliceThicknessHeader == null)
                {
                    sliceThicknessHeader = "SW: "; 
                }
            }

            // An image takes precedence over a volume, so a volume only changes the output when no
            // image is passed.
            if (image != null)
            {
                image4Info = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return calculatedValue.ToString();
                }

                Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet volumeSet = volume.VolumeSet;
                Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable iDataObjectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (iDataObjectStreamable != null)
                {
                    // The volumeset image positions show whole the volume contained hence it choose to stream out the first image
                    // in the volume set for following generating annotations.
                    image4Info = iDataObjectStreamable.StreamToDataObject();
                }

                if (image4Info == null)
                {
                    return calculatedValue.ToString();
                }

                // The first image can be the proxy to be used for 3D data render image.
                containerForStudyInfo = volume.VolumeSet.Volumes[0].OriginalImages[0] as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
                is2DImage = false;
            }

            // Modality is read outside the try block, so an error here reaches the caller instead
            // of returning null.
            string modality = AnnoUtil.GetModality(image4Info, containerForStudyInfo).ToUpper();
            if (this.MultiDataViews && this.IncludeHeader)
            {
                calculatedValue.AppendFormat("{0}: ", modality);
            }

            // The factor 1.0 leaves the value in millimetres; dividing by it keeps the format
            // ready for a different display unit.
            double unitConvertFactor = 1.0; // No conversion... 
            string displayUnits = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.unit.si.millimeter.short");

            try
            {
                if (is2DImage)
                {
                    // Image level content
                    bool ok;
                    double sliceThickness = AnnoUtil.GetDoubleValue(image4Info, containerForStudyInfo, Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags.DicomTags.SliceThickness, out ok);

                    // A missing thickness returns null rather than an empty string, so the overlay
                    // can tell "no value" from an empty label.
                    if (!ok)
                    {
                        return null;
                    }

                    // Two decimals are shown, for example 2.5 becomes "SW: 2.50 mm" when the
                    // fallback label and a millimetre unit are used.
                    calculatedValue.AppendFormat("{0}{1:F2} {2}", sliceThicknessHeader, sliceThickness / unitConvertFactor, displayUnits);
                }
                else
                {
                    // Otherwise series. Overlay can't guarantee having anything other than the series level content, so we need to build the string here.
                    // For NM volume, it is from the spacing information.
                    // For other 3D volume, it is from the slab thickness.
                    calculatedValue.AppendFormat("{0}{1}", sliceThicknessHeader, AnnoUtil.GetSlabThickness(presentationState));
                }
            }
            catch (System.Exception)
            {
                return null;
            }

            return calculatedValue.ToString();
        }

        /// <summary>
        /// Calculate slice thickness value and return the result
        /// </summary>
        /// <param name="images">Array of images to calculate</param>
        /// <param name="presentationStates">Array of PRs tied with the image</param>
        /// <param name="volumes">Array of volumes of the image</param>
        /// <param name="parameters">Parameters of calculation</param>
        /// <returns>Value of slice thickness.</returns>
        public override object[] Calculate(
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject[] images,
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject[] presentationStates,
            Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume[] volumes,
            object[] parameters)
        {
            this.MultiDataViews = images.Length > 1 ? true : false;

            object[] calculatedValues = null;

            int imageIndex = 0;
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // The last parameter, when it is a numeric string, chooses the image; any
                    // parse or cast failure falls back to the first image.
                    imageIndex = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    imageIndex = 0;
                }
            }

            // Only the chosen index is calculated; an index outside the array leaves the result
            // null.
            for (int i = 0; i < images.Length; i++)
            {
                if (i == imageIndex)
                {
                    calculatedValues = new object[1];
                    calculatedValues[0] = this.Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
            }

            return calculatedValues;
        }
    }
}
