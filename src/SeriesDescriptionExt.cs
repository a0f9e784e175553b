/*
 * Builds the series description annotation, read from the image or from the streamed volume set
 * with its first original image. The description is prefixed by the modality when several views
 * share the annotation. The array overload sets MultiDataViews and calculates only the view picked
 * by the last parameter, returning it as a one-element array.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using DITag = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.DITag;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;
using IHierarchicalDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
using IVolume = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume;
using IVolumeSet = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    //--------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// SeriesDescriptionExt: calculator for series description
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //--------------------------------------------------------------------------------------------------------------
    public class SeriesDescriptionExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "SeriesDescriptionExt";
       
        public SeriesDescriptionExt()
        {
            this.AddTag((uint)DITag.SeriesDescription);
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Calculate method for Display Plugin
        /// </summary>
        // Output      : object
        // Scope       : Public
        //-----------------------------------------------------------------------------------------------
        // Input           : IDataObject, IDataObject, IVolume, object[]
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, params object[] parameters)
        {
            StringBuilder result = new StringBuilder();
            IDataObject dObj = null;
            IHierarchicalDataObject origImage = null;

            // The image takes precedence; the volume is read only when no image is given.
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
                string modality;
                // The modality is read only when several views are shown and is written only when
                // headers are also on, giving for example "CT: " followed by the description.
                if (MultiDataViews) {
                    modality = AnnoUtil.GetModality(dObj, origImage).ToUpper();
                    if (IncludeHeader) {
                        result.AppendFormat("{0}: ", modality);
                    }
                }
                // If GetStringValue returns null, AppendFormat writes nothing for it.
                result.AppendFormat("{0}", AnnoUtil.GetStringValue(dObj, origImage, (uint)DITag.SeriesDescription));
            } catch (System.Exception) {
                // Any exception gives null, which differs from the empty string of the early
                // return.
                return null;
            }
            return result.ToString();
        }
        
        /// <summary>
        /// Parses the wanted view from the last parameter, which must be a string holding an
        /// integer; anything else falls back to view 0. Only that view is calculated, and an index
        /// outside the images returns null. Example: two images with last parameter "1" return view
        /// 1's description in a one-element array.
        /// </summary>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, params object[] parameters) {
            MultiDataViews = images.Length > 1;
            object[] resultArr = null;
            int indexOfInterest = 0;
            if (parameters != null && parameters.Length > 0) {
                try {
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
