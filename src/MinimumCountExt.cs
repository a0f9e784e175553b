/*
 * Shows a minimum count read from one of two tags, chosen by modality. Calculate reads from the
 * image or, when it has none, from the streamed volume set and the first original image of the
 * first volume. The number is passed through the base class's FormatOutput. An empty string means
 * the value was not found or there was no data, and null means an exception was thrown.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP1.
    /// It contains Minimum Count.
    /// </summary>
    public class MinimumCountExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "MinimumCountExt";

        public MinimumCountExt()
            : base()
        {
            // Only the NM tag is registered, although Calculate reads the series-level smallest
            // pixel value for every modality that is not NM.
            AddTag(0x00280106u);
            this.LabelID = "string.annotation.MinimumCount";
        }

        /// <summary>
        /// it is functional equaivalence to Zentevik.DorlelioMr.Viewing.Annotators.MinimumCountExt.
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
            uint tagNM = 0x00280106u;
            // This tag is used for every modality other than NM, PT included.
            uint tagOther =
                DicomTags.SmallestPixelValueInSeries;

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

                bool found = false;
                // Compares against the upper-cased modality, so any letter case of NM selects
                // tagNM.
                uint nTag = (Modality == "NM") ? tagNM : tagOther;

                // The value is read as a 16-bit signed or unsigned number and widened to int.
                int minCount = AnnoUtil.GetUInt16OrInt16Value(
                    originalDataObject, firstFrame, nTag, out found);

                if (found)
                {
                    // Only the count text, such as "12", is handed to FormatOutput; this class
                    // builds no header itself, unlike MaximumCountExt.
                    builder.Append(FormatOutput(string.Format("{0}", minCount)));
                }
            }
            catch (Exception)
            {
                // Any exception in the lookup or formatting is reported as null.
                return null;
            }
            return builder.ToString();
        }
    }
}
