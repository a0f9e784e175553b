/*
 * Produces the content date and time annotation, with an optional label and, in multi-dataset
 * views, a modality prefix. The array overload picks the one dataset being served, sets
 * MultiDataViews from the dataset count and calls the single overload. That overload resolves a
 * data object from the image or the streamed volume set. It reads the date and time from the first
 * nested data object that carries a content date and joins them with an " @ " separator; no value
 * and any exception both give null.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{

    using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
    using Zentevik.PmsMip.Private.Interfaces.Utilities;
    using Zentevik.PmsMip.Private.Viewing.ResourceManager;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
    using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Formatters;
    using Zentevik.RennoZo.InformationModels.Nm;
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Class for fetching Content Date/Time
    /// </summary>
    public class ContentDateTimeExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// name 
        /// </summary>
        public const string EntryTagName = "ContentDateTimeExt";

        /// <summary>
        /// Constructor
        /// </summary>
        public ContentDateTimeExt()
        {
            // Both tags are passed to AddTag because the text combines the two values.
            AddTag(DataElementTags.ContentDate);
            AddTag(DataElementTags.ContentTime);
        }

        /// <summary>
        /// This method return the image Content DateTime
        /// </summary>
        /// <param name="image">Image to get Content DateTime from</param>
        /// <param name="presentationState">
        ///  Not used.
        /// </param>
        /// <param name="volume">
        /// Volume to get Content DateTime from.
        /// </param>
        /// <param name="parameters">
        ///  Not used.
        ///</param>
        /// <returns>Content DateTime in the format "date @ time", optionally preceded by the label</returns>
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, object[] parameters)
        {
            StringBuilder contentDtime = new StringBuilder();
            IDataObject dataObject = image;

            IHierarchicalDataObject hierarchicalDataObject = null;
            string labelContentDateTime = string.Empty;
            // The label is looked up only when a header is wanted; a missing or empty text falls
            // back to the fixed English label.
            if (IncludeHeader)
            {
                labelContentDateTime = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.ContentDateTime");
                if (string.IsNullOrEmpty(labelContentDateTime))
                {
                    labelContentDateTime = "Content Date/Time:";
                }
            }

            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return contentDtime.ToString();
                }

                IVolumeSet volSet = volume.VolumeSet;
                var volSetStreamable = volSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (volSetStreamable != null)
                {

                    dataObject = volSetStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return contentDtime.ToString();
                }
                hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try
            {
                string modality = AnnoUtil.GetModality(dataObject, hierarchicalDataObject).ToUpper();

                StringBuilder sbDate = new StringBuilder();
                List<IDataObject> outlist = new List<IDataObject>();
                // Collects the nested data objects matched for the content date; only the first
                // one that actually has the attribute is used, because every path inside the loop
                // ends in break.
                DAIUtil.FindTagInNestedDataObjects(dataObject, DataElementTags.ContentDate, outlist);
                if (null != outlist && outlist.Count > 0)
                {
                    foreach (IDataObject dataObj in outlist)
                    {
                        if (dataObj.HasAttribute(DataElementTags.ContentDate))
                        {
                            //get date 
                            string strDate = string.Empty;
                            strDate = AttributeFormatter.GetTextForAttribute(dataObj, DataElementTags.ContentDate, AttributeFormat.Text);
                            if (!string.IsNullOrEmpty(strDate))
                            {
                                sbDate.Append(strDate);
                            }
                            else
                            {
                                // Appends nothing, so an empty date leaves the builder empty and
                                // no separator is later written before the time.
                                sbDate.Append("");
                            }

                            //get time
                            strDate = AttributeFormatter.GetTextForAttribute(dataObj, DataElementTags.ContentTime, AttributeFormat.Text);
                            // A missing time ends the loop with only the date kept, so the result
                            // is the date text alone.
                            if (string.IsNullOrEmpty(strDate))
                            {
                                //OverlayDataPlane is created for collimator preview annotation wich creates invalid
                                //c.time=numeric.0
                                break;
                            }

                            // The separator is written only when a date precedes it: date D and
                            // time T give "D @ T", while an empty date with time T gives just "T".
                            if (!string.IsNullOrEmpty(sbDate.ToString()))
                            {
                                sbDate.Append(" @ ");
                            }
                            sbDate.Append(strDate);
                            break;
                        }
                    }
                }

                // Returns null, not an empty string, when no nested object yielded a date or a
                // time.
                if (string.IsNullOrEmpty(sbDate.ToString()))
                {
                    return null;
                }
                // Only the labelled multi-dataset form carries the modality, as in "PT: <label>
                // <date @ time>"; without a header both view kinds produce the bare date/time
                // text.
                if (MultiDataViews)
                {
                    if (IncludeHeader)
                    {
                        contentDtime.AppendFormat("{0}: {1} {2}", modality, labelContentDateTime, sbDate.ToString());
                    }
                    else
                    {
                        contentDtime.AppendFormat("{0}", sbDate.ToString());
                    }
                }
                else
                {
                    if (IncludeHeader)
                    {
                        contentDtime.AppendFormat("{0} {1}", labelContentDateTime, sbDate.ToString());
                    }
                    else
                    {
                        contentDtime.AppendFormat("{0}", sbDate.ToString());
                    }
                }

            }
            catch (System.Exception)
            {
                return null;
            }
            return contentDtime.ToString();
        }

        /// <summary>
        /// This method return the content datetime value
        /// </summary>
        /// <param name="images">images for the volumeset</param>
        /// <param name="presentationStates">presentationStates not for the volumeset</param>
        /// <param name="volumes">volumes of the volumeset</param>
        /// <param name="parameters">parameters</param>
        /// <returns>content datetime value</returns>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            // Set before the per-dataset call so that the single overload adds the modality prefix
            // when more than one dataset is shown.
            MultiDataViews = images.Length > 1;

            StringBuilder sb = new StringBuilder();

            object[] strValues = null;
            int serveID = 0;
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // The last parameter names the served dataset as a numeric string; a
                    // non-string or unparsable value lands in the catch and falls back to dataset
                    // 0.
                    serveID = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    serveID = 0;
                }
            }

            // Only the index equal to serveID is computed: with parameters ending in "1" and two
            // images, only the second is evaluated. A serveID outside 0..Length-1 matches nothing,
            // and the method returns null.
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
