/*
 * Builds a text annotation showing an integer read from the image data under a fixed tag. It reads
 * from the image when there is one, and otherwise from the data object streamed out of the
 * volume's volume set. In that second case it also passes along the first original image of the
 * volume set's first volume. The modality is looked up and stored on the base before the value is
 * read. Any failure gives an empty string.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Mathematical;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric;
using Zentevik.PmsMip.Public.Interfaces.DataAccess;
using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo;
using Zentevik.RennoZo.Viewing.Utils;
using Zentevik.PmsMip.Public.Interfaces.Viewing.IPDC;
using Zentevik.PmsMip.Private.Interfaces.Utilities;


namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class TotalCountsExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "TotalCountsExt";
        /// <summary>
        /// Tag passed to AnnoUtil.GetInt32Value; it is only used for the lookup in Calculate.
        /// </summary>
        private uint dicomTag = 0x00180070;

        public TotalCountsExt()
        {
            this.LabelID = "string.annotation.TotalCounts";
        }

        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Stays null when both image and volume are null; the lookups below then run inside
            // the try, so any exception they throw becomes an empty result.
            IDataObject rootDataObject = image;
            IHierarchicalDataObject imageInDS = null;
            if (image != null)
            {
                rootDataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return stringBuilder.ToString();
                }

                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable ds = volumeSet as IDataObjectStreamable;
                if (ds != null)
                {
                    // If the volume set cannot stream itself, rootDataObject keeps the null image
                    // value, and the check below returns an empty string.
                    rootDataObject = ds.StreamToDataObject();
                }

                if (rootDataObject == null)
                {
                    return stringBuilder.ToString();
                }

                // The first original image of the first volume is passed with the streamed root to
                // both lookups; on the image path it stays null.
                imageInDS = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            try
            {
                // Set before the value is read so the base class has the upper-cased modality when
                // FormatOutput runs.
                this.Modality = AnnoUtil.GetModality(rootDataObject, imageInDS).ToUpper();

                bool found;
                Int32 totalCounts = AnnoUtil.GetInt32Value(rootDataObject, imageInDS, dicomTag, out found);
                if (!found)
                {
                    return string.Empty;
                }

                // The count is written as a plain decimal integer, for example 12345 becomes
                // "12345", and then handed to FormatOutput.
                stringBuilder.Append(FormatOutput(string.Format("{0}", totalCounts)));
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return stringBuilder.ToString();
        }
    }
}
