/*
 * Shows a maximum count read from one of two tags, chosen by modality. Calculate reads from the
 * image or, when it has none, from the streamed volume set and the first original image of the
 * first volume. With IncludeHeader set, it puts a localized or default header before the number.
 * An empty string means the value was not found or there was no data, and null means an exception
 * was thrown.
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
    /// It contains Maximum Count.
    /// </summary>
    public class MaximumCountExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MaximumCountExt";

        public MaximumCountExt()
            : base()
        {
            // Only the NM tag is registered here, although Calculate reads the other tag for
            // non-NM modalities.
            AddTag(0x00280107u);
            this.LabelID = "string.annotation.MaximumCount";
        }

        /// <summary>
        /// it is functional equaivalence to Zentevik.DorlelioMr.Viewing.Annotators.MaximumCountExt.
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
            // 0x00280107u is used when the modality is NM, and 0x00280109u for every other
            // modality, PT included.
            uint tagNM = 0x00280107u;
            uint tagOther = 0x00280109u;

            if (this.IncludeHeader)
            {
                // A null text falls back to "Maximum Count: ". An empty text is kept as it is.
                header = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.MaximumCount");
                if (header == null)
                {
                    header = "Maximum Count: ";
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

                // The comparison uses the upper-cased modality, so "nm" also selects the NM tag.
                uint nTag = (Modality == "NM") ? tagNM : tagOther;
                bool found = false;

                // The value is read as either a 16-bit unsigned or a 16-bit signed number and
                // widened to int.
                int maxCount = AnnoUtil.GetUInt16OrInt16Value(
                    originalDataObject, firstFrame, nTag, out found);

                // For example, a found count of 4095 with a header gives the header, a space and
                // then "4095"; without a header it gives just "4095".
                if (found)
                {
                    if (this.IncludeHeader)
                    {
                        builder.AppendFormat("{0} {1}", header, maxCount);
                    }
                    else
                    {
                        builder.AppendFormat("{0}", maxCount);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception returns null, which is distinct from the empty string for a
                // missing value.
                return null;
            }
            return builder.ToString();
        }
    }
}
