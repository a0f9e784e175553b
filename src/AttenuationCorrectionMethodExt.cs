namespace Zentevik.RennoZo.Viewing.Annotators
{
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.RennoZo.InformationModels.Nm;
    using System.Text;
    /// <summary>
    /// Class for fetching Attenuation Correction Method
    /// </summary>
    public class AttenuationCorrectionMethodExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// name 
        /// </summary>
        public const string EntryTagName = "AttenuationCorrectionMethodExt";
        /// <summary>
        /// Constructor
        /// </summary>
        public AttenuationCorrectionMethodExt()
        {
            AddTag(DataElementTags.AttenuationCorrectionMethod);
        }
        /// <summary>
        /// This method return the Attenuation Correction Method Value 
        /// </summary>
        /// <param name="image">Image to get Attenuation Correction Method Value from</param>
        /// <param name="presentationState">
        ///  Not used.
        /// </param>
        /// <param name="volume">
        /// Volume to get Attenuation Correction Method from.
        /// </param>
        /// <param name="parameters">
        ///  Not used.
        ///</param>
        /// <returns>Attenuation Correction Method, prefixed with the modality when several datasets are shown</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder attValue = new StringBuilder();
            string modality = string.Empty;
            string strLabel = string.Empty;
           
            // Starts as the image so the image path needs no streaming; when both image and volume
            // are null, the lookup below receives null and the catch turns any failure into a null
            // result.
            IDataObject dob = image;
            
            IHierarchicalDataObject hdob = null;
           
            if (image != null)
            {
                dob = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return attValue.ToString();
                }

                IVolumeSet volSet = volume.VolumeSet;
                var volSetStreamable = volSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetStreamable != null)
                {
                    
                    dob = volSetStreamable.StreamToDataObject();
                }

                if (dob == null)
                {
                    return attValue.ToString();
                }
                // The first original image of the first volume supplies the hierarchy used to
                // resolve attributes not present on the streamed object; an empty volume set
                // throws here, outside the try.
                hdob = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try
            {
                if (MultiDataViews)
                {
                    // With several datasets shown, each line is prefixed with its modality in
                    // upper case, for example "NM: " or "PT: ".
                    modality = AnnoUtil.GetModality(dob,hdob).ToUpper();
                    attValue.AppendFormat("{0}: ", modality);
                }
                string val;
             
                val = AnnoUtil.GetStringValue(dob, hdob, DataElementTags.AttenuationCorrectionMethod);
                // Null rather than empty tells the annotator there is nothing to show, so no bare
                // modality prefix is displayed.
                if (string.IsNullOrEmpty(val))
                {
                    return null;
                }
                // The label is always empty here, so the text carries a leading space, for example
                // "NM:  FLASH".
                attValue.AppendFormat("{0} {1}", strLabel, val);
            }
            catch (System.Exception)
            {
                return null;         
            }
            return attValue.ToString();
        }

        /// <summary>
        /// This method return the Attenuation Correction Method value
        /// </summary>
        /// <param name="images">images for the volumeset</param>
        /// <param name="presentationStates">presentationStates not for the volumeset</param>
        /// <param name="volumes">volumes of the volumeset</param>
        /// <param name="parameters">parameters</param>
        /// <returns>Attenuation Correction Method value</returns>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            // Only the single-dataset overload sees this flag, so it must be set before the
            // per-dataset call below adds the modality prefix.
            MultiDataViews = images.Length > 1;

            StringBuilder sb = new StringBuilder();

            object[] strValues = null;
            int serveID = 0;
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // The last parameter names the dataset being served; a missing, non-numeric or
                    // non-string value falls back to dataset 0.
                    serveID = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    serveID = 0;
                }
            }

            // Only the served index yields a value; an index outside the image range leaves the
            // result null rather than an empty array.
            for (int i = 0; i < images.Length; ++i)
            {
                if (serveID == i)
                {
                    strValues = new object[1];
                    strValues[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
            }
            return strValues;
        }
    }
}
