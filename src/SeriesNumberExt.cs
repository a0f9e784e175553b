/*
 * Builds the series number annotation, such as "Ser: 12,", from the image or from the streamed
 * volume set. The array overload first asks IsRespGated about the first image or volume and
 * returns null when IsRespGatedSeries is true; SeriesNumberForRespGated handles that case with the
 * opposite test. Otherwise the overload calculates only the view picked by the last parameter. The
 * header label is re-read from the text manager on every call and kept in an instance field.
 */
using System;
using System.Text;
using DITag = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.DITag;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;
using IDataObjectStreamable = Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
using IHierarchicalDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
using IVolume = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume;
using IVolumeSet = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet;
using CalculatorBase = Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator.CalculatorBase;

namespace Zentevik.RennoZo.Viewing.Annotators
{
	//--------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// SeriesNumberExt: calculator for Series Number
	/// </summary>
	// Type        : Class
	// Scope       : Public
	//--------------------------------------------------------------------------------------------------------------
	public class SeriesNumberExt : AnnotatorCalculatorBase
	{
        public const string EntryTagName = "SeriesNumberExt";
        
        /// <summary>
        /// Wraps seriesNumHeader; Calculate reads and writes through both names, which share the
        /// same storage.
        /// </summary>
        private string SeriesNumHeader
        {
            get { return this.seriesNumHeader; }
            set { this.seriesNumHeader = value; }
        }
        private string seriesNumHeader = string.Empty;

       
        public SeriesNumberExt()
        {
            this.AddTag((uint)DITag.SeriesNumber);
        }
	
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, params object[] parameters) {
            // Re-read on each call; a null or empty resource falls back to "Ser: ".
            SeriesNumHeader = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.seriesnumber");
            if (string.IsNullOrEmpty(seriesNumHeader)) {
                seriesNumHeader = "Ser: ";
            }
            StringBuilder result = new StringBuilder();
            IDataObject dObj = null;
            IHierarchicalDataObject origImage = null;

            if (image != null) {
                dObj = image;
            } else if (volume != null) {
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable volSetStreamable = volumeSet as IDataObjectStreamable;
                if (volSetStreamable != null) {
                    dObj = volSetStreamable.StreamToDataObject();
                }
                // A null or non-streamable volume set leaves dObj null and returns an empty
                // string.
                if (dObj == null) {
                    return result.ToString();
                }                
                origImage = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try {
                string modality = AnnoUtil.GetModality(dObj, origImage).ToUpper();
                // The modality prefix depends only on MultiDataViews, not on IncludeHeader.
                if (MultiDataViews) {
                    result.AppendFormat("{0}: ", modality);
                }
                
                //For time bases acquisition modality need not show the SeriesNumber.
                if (modality.Equals("NM"))
                {
                    // Returns only the modality prefix, or "" with a single view, before any
                    // series number is read.
                    return result.ToString();
                }
                
                bool isFound = false;
                int value = AnnoUtil.GetInt32Value(dObj, origImage, (uint)DITag.SeriesNumber, out isFound);
                if (isFound) {
                    // Example: header "Ser: " and value 12 give "Ser: 12,"; the D format prints
                    // the integer without group separators.
                    result.AppendFormat("{0}{1:D},", SeriesNumHeader, value);
                }
                else
                {
                    // A missing series number returns null, not an empty string, even when a
                    // modality prefix was already written.
                    return null;
                }
            } catch (System.Exception) {
                return null;
            }
            return result.ToString();
        }

        /// <summary>
        /// Takes the parent of the given image, or of the volume's first original image when image
        /// is null, and passes it to IsRespGatedSeries; with neither input, the parent passed is
        /// null. It is protected so that the derived calculator can apply the opposite test.
        /// </summary>
        protected bool IsRespGated(IDataObject image, IVolume volume)
        {
            IHierarchicalDataObject parentElement = null;
            if (image != null)
            {
                IHierarchicalDataObject hImage = image as IHierarchicalDataObject;
                parentElement = hImage.Parent;
            }
            else if (volume != null)
            {
                image = CalculatorBase.GetFirstOriginalImage(volume);
                parentElement = ((IHierarchicalDataObject)image).Parent;
            }
            return Zentevik.RennoZo.Viewing.Utils.Utilities.IsRespGatedSeries(parentElement);
        }

        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, params object[] parameters)
        {            
            // Only the first image and volume decide for all views, so both arrays must have at
            // least one element.
            if (this.IsRespGated(images[0], volumes[0]))
            {
                return null;
            }
		    MultiDataViews = images.Length > 1;
		    object[] resultArr = null;
 	        int indexOfInterest = 0;
 	        if (parameters != null && parameters.Length > 0) {
 	            try {
 	                // A non-string or non-numeric last parameter falls back to view 0; an index
 	                // outside the images leaves the result null.
 	                indexOfInterest = int.Parse((string)parameters[parameters.Length-1]);
 	            }
 	            catch {
 	                indexOfInterest = 0;
 	            }
	        }
			 		
 	        for (int i = 0; i < images.Length; i++) {
 	            if (i == indexOfInterest) {
 	                resultArr = new object[1];
 	                resultArr[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
 	            }    			
				
 	        }	
 	        return resultArr;
	    }
	}
}
