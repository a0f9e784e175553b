using System.Text;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    /// <summary>
    /// Be compatible with 7.1 EP2.
    /// </summary>
    public class ModalityExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// entry element name
        /// </summary>
        public const string EntryTagName = "ModalityExt";

        /// <summary>
        /// constructor
        /// </summary>
        public ModalityExt()
            : base()
        {
            AddTag(Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags.DicomTags.Modality);
            DicomTag = Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags.DicomTags.Modality;
            this.ValueType = Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation.AnnotationValueType.String;
        }

        /// <summary>
        /// Get Calculated value
        /// </summary>
        /// <param name="images">current image array</param>
        /// <param name="presentationStates">current data base array</param>
        /// <param name="volumes">current volume array</param>
        /// <param name="parameters">last parameter had to contain index into images array</param>
        /// <returns>calculated value</returns>
        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, object[] parameters)
        {
            object[] retval = null;

            int frame = 0;
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // The last parameter must be a string holding the frame index; a non-string,
                    // null or unparsable value falls back to frame 0.
                    frame = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    frame = 0;
                }
            }

            // Only the entry at the frame index is computed; an index out of range returns null.
            // presentationStates and volumes must be at least as long as images.
            for (int i = 0; i < images.Length; i++)
            {
                if (i == frame)
                {
                    retval = new object[1];
                    retval[0] = base.Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
            }

            return retval;
        }
    }
}
