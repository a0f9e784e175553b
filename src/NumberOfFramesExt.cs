/*
 * Produces the frame-count annotation text for NM and MR data. The constructor adds NM and MR to
 * the ModalityList held by the base class. Calculate picks a data object: the image if one is
 * given, otherwise a data object streamed from the volume set. It stores the modality on the base
 * class and checks it against that list. It then reads the frame count from the data object,
 * falling back to the first original image of the first volume. The result is the count,
 * optionally preceded by a localized header, or an empty string when nothing applies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zentevik.PmsMip.Private.Viewing.Annotators;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
using Zentevik.PmsMip.Public.Interfaces.Viewing.RenderAgent;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class NumberOfFramesExt : AnnotatorCalculatorBase
    {
        // Tag name by MIP system to identify this Annotator.xml entry
        public const string EntryTagName = "NumberOfFramesExt";

        public NumberOfFramesExt()
        {
            AddTag(DicomTags.NumberOfFrames);
            DicomTag = DicomTags.NumberOfFrames;
            ValueType = (int)ValueTypes.Integer;
            LabelID = "string.annotation.NumberOfFrames";

            // ModalityList comes from the base class and may already exist, so entries are
            // appended to it rather than replacing it; Calculate treats a null list as admitting
            // every modality.
            if (ModalityList == null)
            {
                ModalityList = new List<string>();
            }
            ModalityList.Add("NM");
            ModalityList.Add("MR");
        }

        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder buf = new StringBuilder();
            IDataObject dataObject = image;
            IHierarchicalDataObject volumedataObj = null;
           
            if (parameters != null && parameters.Length > 0)
            {
                if (parameters.Length > 1)
                {
                    Convert.ToInt32((string)parameters[1]);
                }
            }

            
            // Stays empty unless IncludeHeader is set; the literal fallback is used only when the
            // text manager returns null, not when it returns an empty string.
            string numOfframesHeader = String.Empty;

            
            if (IncludeHeader) 
            {
                //Get the Header
                numOfframesHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.NumberOfFrames");
                //If header is not there then take it from here
                if (numOfframesHeader == null)
                    numOfframesHeader = "# Frames: ";
            }


            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                // In the volume-only path, a missing volume set ends with an empty string. When
                // the set is not streamable, dataObject is still the null image, so the null check
                // below also returns empty. volumedataObj becomes the second source for modality
                // and frame count.
                if (volume.VolumeSet == null)
                {
                    return buf.ToString();
                }
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStreamable = volumeSet as IDataObjectStreamable;
                if (dataObjectStreamable != null)
                {
                    // This is used by late bind volume sets, which we will need to 
                    // convert back into a data object to get modality and iod names.
                    dataObject = dataObjectStreamable.StreamToDataObject();
                }
                if (dataObject == null)
                {
                    return buf.ToString();
                }
                volumedataObj = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            try
            {
                //Get the modality of the data Object
                Modality = AnnoUtil.GetModality(dataObject, volumedataObj).ToUpper();
                //Check if the Tags exits in the dataObject
                bool tagExistInDataObj = false;
                
                // Modality is stored on the base class before this check; a modality not in the
                // list, such as CT, leaves the buffer empty and yields an empty string.
                if ((ModalityList == null) || (ModalityList != null && ModalityList.Contains(Modality)))
                {
                    // The tag is read from the primary data object first and from volumedataObj
                    // only when absent there; e.g. with IncludeHeader set and no localized text,
                    // 24 frames gives "# Frames: 24".
                    int numFrames = AnnoUtil.NumberOfFrames(dataObject,out tagExistInDataObj);
                    //Modality based no of Frames value 
                    if (!tagExistInDataObj)
                        numFrames = AnnoUtil.NumberOfFrames(volumedataObj, out tagExistInDataObj);


                    //if no valid tags available then show nothing
                    if (!tagExistInDataObj)
                        return string.Empty;
                    else
                    {
                        //buffer appending
                        if (IncludeHeader)
                            buf.AppendFormat("{0}{1}", numOfframesHeader, numFrames);
                        else
                            buf.AppendFormat("{0}", numFrames);
                    }


                }
            }
            catch (Exception)
            {
                // Any exception during modality or frame lookup becomes an empty annotation
                // instead of propagating to the caller.
                return string.Empty;
            }

            return buf.ToString();
        }
    }

}
