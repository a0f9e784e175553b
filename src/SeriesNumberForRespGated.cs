/*
 * Shows the series number only when IsRespGated reports the series as gated, the opposite of the
 * test in SeriesNumberExt's array overload, so for the same inputs at most one of the two returns
 * text. It reuses the inherited single-view Calculate, so label, prefix and format are the same.
 */
using DITag = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.DITag;

using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;
using IDataObjectStreamable = Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
using IHierarchicalDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
using IVolume = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume;
using IVolumeSet = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet;

using CalculatorBase = Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator.CalculatorBase;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class SeriesNumberForRespGated : SeriesNumberExt
    {
        public const string EntryTagName = "SeriesNumberForRespGated";

        public override object[] Calculate(IDataObject[] images, IDataObject[] presentationStates, IVolume[] volumes, params object[] parameters)
        {
            // Tests only the first image and volume, so both arrays must be non-empty.
            if (!this.IsRespGated(images[0], volumes[0]))
            {
                return null;
            }
            MultiDataViews = images.Length > 1;
            object[] resultArr = null;
            int indexOfInterest = 0;
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    // A non-string or non-numeric last parameter falls back to view 0; an index
                    // outside the images returns null.
                    indexOfInterest = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    indexOfInterest = 0;
                }
            }
            for (int i = 0; i < images.Length; i++)
            {
                if (i == indexOfInterest)
                {
                    resultArr = new object[1];
                    resultArr[0] = Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
            }

            return resultArr;
        }
    }
}
