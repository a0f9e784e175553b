/*
 * Builds the repetition-time and echo-time annotation, such as "TR: 500 / TE: 20". Values come
 * from the image when one is given; otherwise they come from the streamed volume set together with
 * the first original image. Either value may be absent. Any exception while reading returns null.
 */
using System.Text;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using DITag = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.DITag;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;
using IHierarchicalDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
using IVolume = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume;
using IVolumeSet = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    //--------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// RepetitionEchoTimeExt : calculator for repetition and Echo Time
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //--------------------------------------------------------------------------------------------------------------
    public class RepetitionEchoTimeExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        // Type        : Constant
        // Scope       : Public
        //-----------------------------------------------------------------------------------------------
        public const string EntryTagName = "RepetitionEchoTimeExt";
        
        /// <summary>
        /// RepetitionEchoTimeExt
        /// </summary>
        // Input           : None
        // Output          : RepetitionEchoTimeExt new instance
        // Type            : Constructor
        // Scope           : Public
        //-----------------------------------------------------------------------------------------------
        public RepetitionEchoTimeExt()
        {
            // Registers both tags with the base class, repetition time first and echo time second.
            AddTag((uint)(DITag.RepetitionTime));
            AddTag((uint)(DITag.EchoTime));          
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Calculate method for RepetitionEchoTimeExt
        /// Output      : object
        /// Scope       : public
        //-----------------------------------------------------------------------------------------------
        // Input           : IDataObject, IDataObject, IVolume, object[]
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, params object[] parameters)
        {
            StringBuilder result = new StringBuilder();
            IDataObject dObj = image;
            IHierarchicalDataObject origImage = null;
            // The labels stay empty unless IncludeHeader is set, so with headers off the same
            // values read "500 / 20".
            string te = string.Empty;
            string tr = string.Empty;

            if (IncludeHeader) {
                te = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.echotime");
                // Only a null resource falls back to the built-in label; an empty resource string
                // gives no label at all.
                if (te == null) {
                    te = "TE: ";
                }
                tr = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.repetitiontime");
                if (tr == null) {
                    tr = "TR: ";
                }
            }

            if (image != null) {
                dObj = image;
            } else if (volume != null) {
                // With no volume set there is nothing to read, so an empty string, not null, is
                // returned.
                if (volume.VolumeSet == null) {
                    return result.ToString();
                }
                IVolumeSet volumeSet = volume.VolumeSet;
                // A volume set that cannot be streamed leaves dObj as the null image, and the next
                // check turns that into an empty result.
                IDataObjectStreamable volSetStreamable = volumeSet as IDataObjectStreamable;
                if (volSetStreamable != null) {
                    dObj = volSetStreamable.StreamToDataObject();
                }
                if (dObj == null) {
                    return result.ToString();
                }
                // The first original image of the first volume is passed with the streamed data to
                // each lookup below.
                origImage = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try {
                // Sets the base class's Modality property; a failure here, as in any lookup below,
                // makes the whole method return null.
                Modality = AnnoUtil.GetModality(dObj, origImage).ToUpper();
                bool repetitionTimeFound = false;
                bool isFound = false;
                double repetitionTime = AnnoUtil.GetDoubleValue(dObj, origImage, (uint)DITag.RepetitionTime, out isFound);
                if (isFound) {
                    // AppendFormat without a format provider writes the double in the current
                    // culture, so 2.5 can print as "2,5".
                    result.AppendFormat("{0}{1}", tr, repetitionTime);
                    repetitionTimeFound = true;
                }
                isFound = false;
                double echoTime = AnnoUtil.GetDoubleValue(dObj, origImage, (uint)DITag.EchoTime, out isFound);
                if (isFound) {
                    // The separator is written only between two found values; echo time alone
                    // gives "TE: 20".
                    if (repetitionTimeFound) {
                        result.AppendFormat(" / ");
                    }
                    result.AppendFormat("{0}{1}", te, echoTime);
                }
            } catch (System.Exception) {
                // Any exception yields null, which differs from the empty string of the early
                // returns.
                return null;
            }
            return result.ToString();
        }
    }
}
