namespace Zentevik.RennoZo.Viewing.Annotators
{
    using System;
    using System.Text;
    using Zentevik.PmsMip.Private.Base.Utilities.Dicom;
    using Zentevik.PmsMip.Private.Base.Utilities.Logging;
    using Zentevik.PmsMip.Private.Interfaces.Utilities;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

    /// <summary>
    /// Calculates/Generates the Post Processing extension to be displayed in the info blobs.
    /// </summary>
    public class PostProcessingExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Only Calculate is overridden. The tag value is formatted by the base FormatOutput.
        /// </summary>
        public new const string EntryTagName = "PostProcessingExt";

        /// <summary>
        /// Constructor that can be used to register the necessary tags. Default tag used is 0x185021.
        /// Also registers the LabelID.
        /// </summary>
        public PostProcessingExt()
            : base()
        {
            AddTag(0x00185021u);
            DicomTag = 0x00185021u;
            LabelID = "string.annotation.postprocessing";
        }

        /// <summary>
        /// Calculator of the extension
        /// </summary>
        /// <param name="image">Current image data object</param>
        /// <param name="presentationState">Current presentation state</param>
        /// <param name="volume">Current volume</param>
        /// <param name="parameters">Calculation parameters</param>
        /// <returns>Information to be rendered in info blobs</returns>
        public override object Calculate(
          IDataObject image,
          IDataObject presentationState,
          IVolume volume,
          object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            // dataObject stays null when both image and volume are null, and the later null access
            // is absorbed by the catch.
            IDataObject dataObject = image;
            IHierarchicalDataObject hierarchicalDataObject = null;

            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return sb.ToString();
                }

                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStreamable = volumeSet as
                    IDataObjectStreamable;
                if (dataObjectStreamable != null)
                {
                    // The volume set streamed to a data object supplies the tag. If it cannot
                    // stream, nothing is shown.
                    dataObject = dataObjectStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return sb.ToString();
                }

                hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0]
                    as IHierarchicalDataObject;
            }

            try
            {
                // Modality is set before formatting, since FormatOutput may depend on it.
                Modality = AnnoUtil.GetModality(
                    dataObject,
                    hierarchicalDataObject).ToUpper();

                string value = AnnoUtil.GetStringValue(dataObject, hierarchicalDataObject, DicomTag);
                // Missing or empty values give an empty string so the blob line stays blank.
                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }

                sb.Append(FormatOutput(value));
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return sb.ToString();
        }
    }
}
