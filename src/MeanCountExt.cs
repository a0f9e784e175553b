/*
 * Shows the mean pixel value for NM and PT images, taken from AnnoUtil.ImageStatics and formatted
 * to two decimals after an optional header. Calculate reads from the image or, when it has none,
 * from the streamed volume set and the first original image of the first volume. Other modalities,
 * an empty modality or missing statistics give an empty string. An exception gives null.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// It contains Mean Count.
    /// </summary>
    public class MeanCountExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MeanCountExt";

        public MeanCountExt()
            : base()
        {
            // No tag is registered here, because the mean comes from pixel statistics rather than
            // from an attribute.
            this.LabelID = "string.annotation.MeanCount";
        }

        /// <summary>
        /// it is functional equaivalence to Zentevik.DorlelioMr.Viewing.Annotators.MeanCountExt.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="presentationState"></param>
        /// <param name="volume"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder builder = new StringBuilder();
            IDataObject originalDataObject = image;
            IHierarchicalDataObject firstFrame = null;
            string header = string.Empty;

            if (this.IncludeHeader)
            {
                // A null text falls back to "Mean Count: "; the header stays empty when
                // IncludeHeader is false.
                header = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.MeanCount");
                if (header == null)
                {
                    header = "Mean Count: ";
                }
            }

            if (image != null)
            {
                originalDataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return builder.ToString();
                }

                IVolumeSet volumeSet = volume.VolumeSet;
                Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable volSetDataObjectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetDataObjectStreamable != null)
                {
                    originalDataObject = volSetDataObjectStreamable.StreamToDataObject();
                }

                if (originalDataObject == null)
                {
                    return builder.ToString();
                }

                firstFrame = volume.VolumeSet.Volumes[0].OriginalImages[0]
                    as IHierarchicalDataObject;
            }

            try
            {
                Modality = AnnoUtil.GetModality(
                        originalDataObject, firstFrame).ToUpper();
                // The modality check runs only on a non-empty value, and only NM and PT get any
                // output.
                if (!string.IsNullOrEmpty(Modality))
                {
                    if (Modality.Equals("NM") || Modality.Equals("PT"))
                    {
                        // The statistics of the image's pixels; null when it has none.
                        float[] imageStats
                            = AnnoUtil.ImageStatics(originalDataObject);

                        /////////////////////////////////////////
                        //  float[4] = {max, min, mean, total}
                        /////////////////////////////////////////
                        if (imageStats != null && imageStats.Length > 0)
                        {
                            // The mean sits at index 2 of the statistics array. A negative mean is
                            // clamped to 0, so -3.2 is shown as "0.00".
                            float mean = imageStats[2];
                            if (mean < 0)
                            {
                                mean = 0;
                            }

                            // Values below 1 always show two decimals, such as 0.456 as "0.46".
                            // Larger values show as, for example, 1234.567 becoming "1234.57".
                            if (mean < 1)
                            {
                                builder.AppendFormat("{0} {1:0.00}",
                                    header, mean);
                            }
                            else
                            {
                                builder.AppendFormat("{0} {1:###0.00}",
                                    header, mean);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including one thrown while reading the statistics, is reported as
                // null.
                return null;
            }

            return builder.ToString();
        }
    }
}
