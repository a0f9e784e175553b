/*
 * Produces a combined line holding the KVP value and an exposure value, such as "120.00 kV / 50
 * mAs". Calculate reads from the image or, when it has none, from the streamed volume set and the
 * first original image of the first volume. Each part is added only when its attribute is found.
 * An empty string means nothing to show, and null means an exception was thrown.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// It contains KVP/mAs annotation.
    /// It is used to support shutterless filter annotation.
    /// </summary>
    public class KvpExposureExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "KvpExposureExt";
        public KvpExposureExt()
            : base()
        {
        }

        /// <summary>
        /// it is functional equaivalence to Zentevik.DorlelioMr.Viewing.Annotators.KvpExposureExt.
        /// To support Shutterless filter, it shows KVP and mAs simultaneously.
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
            string kvpUnit = string.Empty;
            string masUnit = string.Empty;

            // Units are only looked up when a header is wanted. A null text falls back to "kV" or
            // "mAs", and without a header both units stay empty.
            if (this.IncludeHeader)
            {
                kvpUnit = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.kvpexposure");
                if (kvpUnit == null)
                {
                    kvpUnit = "kV";
                }

                masUnit = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.masexposure");
                if (masUnit == null)
                {
                    masUnit = "mAs";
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
                    // A non-streamable volume set leaves originalDataObject null here, which the
                    // next check turns into an empty string.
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

                double maxKvp = 0.0;
                bool found = false;
                bool added = false;

                // found is reset for each lookup, so a missing KVP leaves out the KVP part without
                // affecting the exposure part. For example, 120 is written as "120.00" because of
                // the F2 format.
                maxKvp = AnnoUtil.GetDoubleValue(
                    originalDataObject, firstFrame, DicomTags.KVP, out found);
                if (found)
                {
                    builder.AppendFormat("{0:F2} {1}",
                        maxKvp, kvpUnit);
                    added = true;
                }

                int exposure = 0;
                found = false;

                // The exposure is read as an int, and " / " goes before it only when the KVP part
                // was written. Exposure alone gives "50 mAs" with no separator.
                exposure = AnnoUtil.GetInt32Value(
                    originalDataObject, firstFrame, 0x00181152u, out found);
                if (found)
                {
                    if (added)
                    {
                        builder.AppendFormat(" / ");
                    }

                    builder.AppendFormat("{0} {1}",
                        exposure, masUnit);
                }
            }
            catch (Exception)
            {
                // Any failure in the lookups returns null instead of a half-built string.
                return null;
            }
            return builder.ToString();
        }
    }
}
