/*
 * Builds the series date and time annotation for one view or for several. The single-view
 * Calculate reads both values from the image, or from the streamed volume set and its first
 * original image, then formats them and joins them with a space. The array overload runs it for
 * every view and reorders the results so that the requested view comes first. Any exception while
 * reading gives null for that view.
 */
using System;
using System.Text;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Base.Utilities.Dicom;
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
    /// SeriesDateTimeExt: calculator for Series Date and Series Time
    /// </summary>
    // Type        : Class
    // Scope       : Public
    //--------------------------------------------------------------------------------------------------------------
    public class SeriesDateTimeExt : AnnotatorCalculatorBase
    {
        public const string EntryTagName = "SeriesDateTimeExt";
       
        public SeriesDateTimeExt()
        {
            this.AddTag(0u);
            // Time is registered before date, while Calculate writes the date first.
            this.AddTag((uint)DITag.SeriesTime);
            this.AddTag((uint)DITag.SeriesDate);
        }
        // Input           : IDataObject, IDataObject, IVolume, object[]
        public override object Calculate(IDataObject image, IDataObject presentationState, IVolume volume, params object[] parameters)
        {
            StringBuilder result = new StringBuilder();
            IDataObject dObj = null;
            IHierarchicalDataObject origImage = null;

            // dObj may stay null on this path because there is no early return; the two tag blocks
            // below check for that and are skipped.
            if (image != null) {
                dObj = image;
            } else if (volume != null) {
                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable volSetStreamable = volumeSet as IDataObjectStreamable;
                if (volSetStreamable != null) {
                    dObj = volSetStreamable.StreamToDataObject();
                }
                // The ?. guards only a null VolumeSet; origImage feeds only the modality lookup,
                // because date and time are searched in dObj alone.
                origImage = volume.VolumeSet?.Volumes[0].OriginalImages[0] as IHierarchicalDataObject;
            }
            try {
                string modality = AnnoUtil.GetModality(dObj, origImage).ToUpper();
                bool valueFoundPrev = false;

                // The prefix, such as "MR: ", is written only when several views are shown and
                // headers are on.
                if (MultiDataViews && IncludeHeader) {
                    result.AppendFormat("{0}: ", modality);
                }
                if (dObj != null) {
                    // FindTagInHierarchy searches dObj's hierarchy for the element holding the
                    // tag; a missing element or empty value writes nothing for the date.
                    IDataObject dateElement = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.FindTagInHierarchy(dObj, (uint)DITag.SeriesDate);
                    if (dateElement != null) {
                        string strValue = DAIUtil.GetStringRepresentationOfValue(dateElement, (uint)DITag.SeriesDate);
                        if (!string.IsNullOrEmpty(strValue)) {
                            result.AppendFormat("{0}", DateTimeFormatter.DicomDateToString(strValue, true));
                            valueFoundPrev = true;
                        }
                    }
                }
                if (dObj != null) {
                    IDataObject timeElement = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.FindTagInHierarchy(dObj, (uint)DITag.SeriesTime);
                    if (timeElement != null) {
                        string strValue = DAIUtil.GetStringRepresentationOfValue(timeElement, (uint)DITag.SeriesTime);
                        if (!string.IsNullOrEmpty(strValue)) {
                            // The space is written only after a date, so a time alone gives just
                            // the time, and a date with no time gives just the date.
                            if (valueFoundPrev) {
                                result.AppendFormat(" {0}", DateTimeFormatter.DicomTimeToString(strValue, true));
                            } else {
                                result.AppendFormat("{0}", DateTimeFormatter.DicomTimeToString(strValue, true));
                            }
                        }
                    }
                }
            } catch (System.Exception) {
                // Any exception, including one from the modality lookup, yields null for this view
                // rather than partial text.
                return null;
            }
            return result.ToString();
        }
                
        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Calculate method for Display Plugin
        /// </summary>
        // Output      : object[]
        // Scope       : Public
        //-----------------------------------------------------------------------------------------------
        // Input           : IDataObject[], IDataObject[], IVolume[], object[]
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, params object[] parameters) {
            // Every view is calculated and the result has one element per image. The view whose
            // index was parsed from the parameters is written to slot 0, and view 0's result to
            // that view's slot.
            MultiDataViews = images.Length > 1;
            // One slot per image; every view is calculated.
            object[] resultArr = new object[images.Length];
            // Stays -1 when there are no parameters or parsing fails, so the results then keep
            // image order.
            int existingIndexOfInterest = -1;
            int indexOfInterest = 0;
            if (parameters != null && parameters.Length > 0) {
                try {
                    indexOfInterest = int.Parse((string)parameters[parameters.Length-1]);
                    existingIndexOfInterest = indexOfInterest;
                }
                catch {
                    indexOfInterest = 0;
                }
            }            
            for (int i = 0; i < images.Length; i++) {
                if (i == existingIndexOfInterest) {
                    // Example with three images and index 2: slots 0 and 1 get views 0 and 1, then
                    // slot 2 takes view 0's result from slot 0 and slot 0 takes view 2's, giving
                    // [view2, view1, view0]. Index 0 leaves the order unchanged, and an index
                    // beyond the views never matches.
                    resultArr[i] = resultArr[0];
                    resultArr[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
                else
                {
                    resultArr[i] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
            }
            return resultArr;
        }
    }
}
