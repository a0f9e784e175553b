using Zentevik.PmsMip.Private.Base.DataAccess.DataObject;
using Zentevik.PmsMip.Private.Interfaces.Utilities;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;

namespace Annotators.Tests
{
    /// <summary>Builds the data objects of a test from the lines of an attribute listing.</summary>
    internal static class Listings
    {
        public static HierarchicalDataObject Parse(params string[] lines)
        {
            return ListingLoader.Parse(lines);
        }

        /// <summary>A patient, study and NM series with one instance and one frame; the lines given are added to the frame.</summary>
        public static HierarchicalDataObject NmFrame(params string[] frameLines)
        {
            var lines = new System.Collections.Generic.List<string>
            {
                "Patient", "(0010,0010) PN DOE^JANE", "(0010,0020) LO PID0001", "(0010,0030) DA 19700315",
                "Study", "(0008,0020) DA 20240315", "(0008,0050) SH ACC123",
                "Series", "(0008,0060) CS NM", "(0020,0011) IS 5", "(0008,103E) LO Bone WB",
                "NMImage", "(0008,0080) LO General Hospital", "(0028,0008) IS 2",
                "NMFrame",
            };
            lines.AddRange(frameLines);
            return ListingLoader.Parse(lines);
        }
    }

    /// <summary>A volume of one original image whose set streams to nothing, or that has no set at all.</summary>
    internal sealed class VolumeWithoutStream : IVolume, IVolumeSet, IDataObjectStreamable
    {
        private readonly bool hasSet;

        public VolumeWithoutStream(IDataObject originalImage, bool hasSet)
        {
            OriginalImages = new[] { originalImage };
            this.hasSet = hasSet;
        }

        public IDataObject[] OriginalImages { get; private set; }

        public IVolumeSet VolumeSet
        {
            get { return hasSet ? this : null; }
        }

        public IVolume[] Volumes
        {
            get { return new IVolume[] { this }; }
        }

        public IDataObject StreamToDataObject()
        {
            return null;
        }
    }
}
