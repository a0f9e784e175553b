/*
 * Produces the heart-rate annotation from attribute 0x00181088. The value is read from the
 * displayed image or, for a volume, from a data object streamed out of the volume set. For Frame
 * objects the value is read from the parent object instead. Only a positive value is printed,
 * either bare or after a localized header when IncludeHeader is set; anything else gives an empty
 * string.
 */
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using System;
using System.Text;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Implements the functionality of an annotation calculator for calculating the heart rate
    /// information.
    /// </summary>
    public class HeartRateExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName
        /// </summary>
        public const string EntryTagName = "HeartRateExt";

        /// <summary>
        /// Constructor
        /// </summary>
        public HeartRateExt()
        {
            // Registers the tag and sets it as the calculator's DICOM tag, read as an integer
            // string.
            this.AddTag(0x00181088);
            this.DicomTag = 0x00181088;
            this.ValueType = MipAttributeValueType.INTEGER_STRING;

            this.LabelID = "string.annotation.units.si.beatsperminute.short";
        }

        /// <summary>
        /// Format it for output tag
        /// </summary>
        /// <param name="image">image</param>
        /// <param name="presentationState">presentationState</param>
        /// <param name="volume">volume</param>
        /// <param name="parameters">parameters</param>
        /// <returns>formated result</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder result = new StringBuilder();
            int heartRate = 0;
            IDataObject calcImage = null;
            IHierarchicalDataObject originalImage = null;
            string heartRateHeader = string.Empty;

            // The header is fetched only when it will be printed. Only a null lookup falls back to
            // the English text; an empty string is kept as it is.
            if (this.IncludeHeader)
            {
                heartRateHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.units.si.beatsperminute.short");
                if (heartRateHeader == null)
                {
                    heartRateHeader = "Beats Per Minute";
                }
            }

            // from image object.
            if (image != null)
            {
                //Obtain the image object.
                calcImage = image;
            }

            //from volume
            else if (volume != null)
            {
                //Obtain the image object.
                var volumeSet = volume.VolumeSet;
                // Only a streamable volume set can provide a data object. If it is not streamable,
                // or streaming yields null, the result is null.
                if (volumeSet is Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable)
                {
                    calcImage = (volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable).StreamToDataObject();
                }
                if (calcImage == null)
                {
                    return null;
                }
                // Needs at least one volume with at least one original image. This line is outside
                // the try, so an empty collection propagates as an exception.
                originalImage = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }

            // Extraction
            try
            {
                // Determine modality
                this.Modality = AnnoUtil.GetModality(calcImage, originalImage).ToUpper();
                // Picks the object that holds the attribute: the parent for a Frame, the object
                // itself for anything else.
                IDataObject dataObject = null;
                if (calcImage.IsKindOfType("Frame"))
                {
                    dataObject = Zentevik.PmsMip.Private.Viewing.Utilities.Data.DataUtil.SafeGetParent(calcImage);
                }
                else if (calcImage.IsKindOfType("MFImage"))
                {
                    dataObject = calcImage;
                }
                else
                {
                    dataObject = calcImage;
                }

                // Zero or negative values count as missing, so they print nothing.
                bool foundover0 = false;
                if (dataObject.HasAttribute(0x00181088))
                {
                    heartRate = DAIUtil.GetInt32Value(dataObject, 0x00181088);
                    if (heartRate > 0)
                    {
                        foundover0 = true;
                    }
                }

                // Determine Heart Rate
                if (foundover0)
                {
                    if (this.IncludeHeader)
                    {
                        // Example: a value of 72 gives "header: 72" here, or "72" without a
                        // header.
                        result.AppendFormat("{0}: {1}", heartRateHeader, heartRate);
                    }
                    else
                    {
                        result.AppendFormat("{0}", heartRate);
                    }
                }
            }
            catch (Exception)
            {
                // Any read failure gives an empty string. This includes the case where neither
                // image nor volume was given: calcImage is then null, and its first use inside the
                // try throws.
                return string.Empty;
            }
            return result.ToString();
        }
    }
}
