/*
 * Combines the reconstruction diameter and the slice thickness into one annotation, such as "RD:
 * 350.00 mm / SW: 5.00 mm". For a plain image the thickness comes from the slice thickness tag. On
 * the volume path it comes from the slab thickness held by the presentation state. The multi-view
 * Calculate sets MultiDataViews, parses a view index and computes only that view, so the
 * single-view method can prefix the modality when several views share one line.
 */
namespace Zentevik.RennoZo.Viewing.Annotators
{
    using System;
    using System.Text;
    using Zentevik.PmsMip.Private.Base.Utilities.Logging;
    using Zentevik.PmsMip.Private.Interfaces.Utilities;
    using Zentevik.PmsMip.Private.Viewing.ResourceManager;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags;
    using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

    /// <summary>
    /// Calculates the Reconstruction Diameter and Slice Thickness that can be displayed in Info Blobs
    /// </summary>
    public class ReconDiameterSliceThicknessExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// Declared with new, so it hides the base class EntryTagName.
        /// </summary>
        public new const string EntryTagName = "ReconDiameterSliceThicknessExt";

        /// <summary>
        /// Constructor for the extension.
        /// </summary>
        public ReconDiameterSliceThicknessExt()
            :base()
        { }

        /// <summary>
        /// Calculator of the Reconstruction Diameter Slice Thickness tag extension.
        /// </summary>
        /// <param name="image">Current image data object</param>
        /// <param name="presentationState">Current presentation state</param>
        /// <param name="volume">Current volume</param>
        /// <param name="parameters">Calculation parameters</param>
        /// <returns>Reconstruction Diameter and Slice Thickness as xx.xx mm (yy.yy mm) formatted string</returns>
        public override object Calculate(
            IDataObject image,
            IDataObject presentationState,
            IVolume volume,
            object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            IDataObject dataObject = image;
            IHierarchicalDataObject hierarchicalDataObject = null;

            // True for plain images and false once a volume path is taken.
            bool isImage = true;

            // A factor of 1 leaves both values in their stored units when divided below.
            double metricFactor = 1;
            string unitText = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.unit.si.millimeter.short");
            if (string.IsNullOrEmpty(unitText))
            {
                unitText = "mm";
            }
            // Headers stay empty without IncludeHeader, so the output then carries no labels.
            string sliceThicknessHeader = string.Empty; string reconDiameterHeader = string.Empty;
            if (IncludeHeader)
            {
                sliceThicknessHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.slicethickness");
                reconDiameterHeader = DisplayEnvironment.Instance.TextManager.GetText("string.annotation.recondiameter");
                // The fallbacks apply only to null, not to empty text. They carry their own ": "
                // because the format below adds no separator after the header.
                if (sliceThicknessHeader == null)
                {
                    sliceThicknessHeader = "SW: ";
                }
                if(reconDiameterHeader == null)
                {
                    reconDiameterHeader = "RD: ";
                }
            }
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                // Early exits on the volume path return an empty string. When no value at all is
                // found, the result is null instead.
                if (volume.VolumeSet == null)
                {
                    return sb.ToString();
                }

                IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable dataObjectStreamable = volumeSet as
                    IDataObjectStreamable;
                if (dataObjectStreamable != null)
                {
                    dataObject = dataObjectStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return sb.ToString();
                }

                hierarchicalDataObject = volume.VolumeSet.Volumes[0].OriginalImages[0]
                    as IHierarchicalDataObject;
                // Switches the thickness lookup to the presentation state's slab thickness.
                isImage = false;
            }

            try
            {
                // Kept local and used only for the multi-view prefix.
                string modality = AnnoUtil.GetModality(dataObject, hierarchicalDataObject).ToUpper();
                bool found = false;
                bool hasValue = false;
                double value = AnnoUtil.GetDoubleValue(
                            dataObject,
                            hierarchicalDataObject,
                            DicomTags.ReconstructionDiameter,
                            out hasValue);

                if (hasValue)
                {
                    value = value / metricFactor;
                    // For example, header "RD: " and a value of 350 give "RD: 350.00 mm".
                    sb.AppendFormat("{0}{1:F2} {2}", reconDiameterHeader, value, unitText);
                    found = true;
                }

                // Reset so the diameter lookup's result cannot carry over into the thickness
                // check.
                hasValue = false;
                double sliceThickness = 0.0;
                object slabThickness;
                if (isImage)
                {
                    sliceThickness = AnnoUtil.GetDoubleValue(
                                dataObject,
                                hierarchicalDataObject,
                                DicomTags.SliceThickness,
                                out hasValue);
                    if (hasValue)
                    {
                        sliceThickness = sliceThickness / metricFactor;
                        if (found)
                        {
                            // The separator is added only when a diameter was written first.
                            // Thickness alone reads, for example, "SW: 5.00 mm".
                            sb.AppendFormat(" / ");
                        }

                        sb.AppendFormat("{0}{1:F2} {2}", sliceThicknessHeader, sliceThickness, unitText);
                    }
                }
                else
                {
                    slabThickness = AnnoUtil.GetSlabThickness(presentationState);
                    if (slabThickness != null)
                    {
                        if (found)
                        {
                            sb.AppendFormat(" / ");
                        }

                        // The slab thickness object is appended through its own string form, with
                        // no F2 formatting and no unit.
                        sb.AppendFormat("{0}{1}", sliceThicknessHeader, slabThickness);
                    }
                }

                string text = sb.ToString();
                if (string.IsNullOrEmpty(text))
                {
                    // Neither value found gives null.
                    return null;
                }

                // MultiDataViews is set by the multi-view method and stays on the instance. With
                // headers, the text then reads, for example, "CT: RD: 350.00 mm / SW: 5.00 mm".
                if (MultiDataViews && IncludeHeader)
                {
                    sb = new StringBuilder();
                    sb.AppendFormat("{0}: {1}", modality, text);
                }
            }
            catch (Exception)
            {
                // Any exception gives null.
                return null;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Calculates a set of values for multiple views
        /// </summary>
        /// <param name="images">Array of current image data objects</param>
        /// <param name="presentationStates">Array of current presentation state data objects</param>
        /// <param name="volumes">Array of volumes</param>
        /// <param name="parameters">Calculation parameters</param>
        /// <returns>Reconstruction Diameter and Slice Thickness as xx.xx mm (yy.yy mm) formatted string. Or null if unavailable for the specified image and presentation state.</returns>
        public override object[] Calculate(
            IDataObject[] images,
            IDataObject[] presentationStates,
            IVolume[] volumes,
            object[] parameters)
        {
            // Set before the per-view call so that the single-view Calculate can decide whether to
            // add the modality prefix.
            MultiDataViews = images.Length > 1;
            StringBuilder sb = new StringBuilder();
            object[] output = null;
            int index = 0;
            if (parameters != null)
            {
                if (parameters.Length > 0)
                {
                    try
                    {
                        // The last parameter must be a string holding an integer. Anything else is
                        // caught and falls back to view 0.
                        index = Int32.Parse((string)parameters[parameters.Length - 1]);
                    }
                    catch
                    {
                        //Ignoring casting error for integral types
                        index = 0;
                    }
                }
            }

            for (int i = 0; i < images.Length; i++)
            {
                // Only the view at the parsed index is computed. For example, with three views and
                // a last parameter of "2", only view 2 is calculated and returned as a one-element
                // array.
                if (i == index)
                {
                    output = new object[1];
                    output[0] = Calculate(
                       images[i],
                       presentationStates[i],
                       volumes[i],
                       parameters);
                }
            }

            // Stays null when the index matches no view, which includes the case of zero images.
            return output;
        }
    }
}
