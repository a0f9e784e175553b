namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Private.Base.Utilities.Logging;
    using Zentevik.PmsMip.Private.Viewing.ResourceManager;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

    /// <summary>
    /// Calculates the Recon Scale Factor  that can be displayed in Info Blobs
    /// </summary>
    public class ReconScaleFactorExt : DicomValueCalculatorBase
    {
        /// <summary>
        /// Only Tag is set here. The value is read through nested sequences in Calculate instead of
        /// through the base lookup.
        /// </summary>
        public new const string EntryTagName = "ReconScaleFactorExt";

        /// <summary>
        /// Constructor for the Recon Scale Factor extension. Default tag used is 0x409096.
        /// </summary>
        public ReconScaleFactorExt()
            : base()
        {
            Tag = 0x00409096u;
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
            string result = null;
            IDataObject dataObject = image;

            if (image != null)
            {
                // The scale factor is read from the image's parent object, so the image must be an
                // IHierarchicalDataObject or the cast throws.
                dataObject = ((IHierarchicalDataObject)image).Parent;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return null;
                }

                dataObject = ((IHierarchicalDataObject)volume.VolumeSet.Volumes[0].OriginalImages[0]).Parent;
            }

            if (dataObject != null)
            {
                // Takes the first item of 0x00409094, then the first item of 0x00409096, then the
                // first value of 0x00409225.
                IDataObject[] dataObjects = ((IDataObjectReadAccess)dataObject).GetDataObject(0x00409094u);
                IDataObject[] pmsProcessingDescSequences;
                double[] pmsScaleFactorArray;
                if (dataObjects != null && dataObjects.Length > 0)
                {
                    pmsProcessingDescSequences = ((IDataObjectReadAccess)dataObjects[0]).GetDataObject(0x00409096u);

                    if (pmsProcessingDescSequences != null && pmsProcessingDescSequences.Length > 0)
                    {
                        pmsScaleFactorArray = ((IDataObjectReadAccess)pmsProcessingDescSequences[0]).GetDouble(0x00409225u);
                        // Only the first value is shown, and it is formatted with the current
                        // culture; an item without one gives no value.
                        if (pmsScaleFactorArray != null && pmsScaleFactorArray.Length > 0)
                        {
                            result = pmsScaleFactorArray[0].ToString();
                        }
                    }
                }

                string scaleFactorText = DisplayEnvironment.Instance.TextManager.GetText("string.pmsSpect.annotation.ScaleFactor");
                // Without label text the bare number is returned. With no value, null is returned.
                if (scaleFactorText != null && result != null)
                {
                    return string.Format("{0} = {1}", scaleFactorText, result);
                }
            }

            return result;
        }
    }
}
