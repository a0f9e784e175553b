// A plain stand-in for the viewer host: volumes, the value-type names the calculators use (each mapped by
// meaning into the stored representations of Representation) and the host's DICOM tag constants.
// It is not the product.
using Zentevik.PmsMip.Private.Base.Utilities.Dicom;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.PmsMip.Private.Interfaces.Utilities
{
    /// <summary>Something that can stream itself to a data object.</summary>
    public interface IDataObjectStreamable
    {
        IDataObject StreamToDataObject();
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.Volume
{
    using Zentevik.PmsMip.Private.Interfaces.Utilities;

    /// <summary>A volume built from original images.</summary>
    public interface IVolume
    {
        IVolumeSet VolumeSet { get; }
        IDataObject[] OriginalImages { get; }
    }

    /// <summary>The volumes of one data set.</summary>
    public interface IVolumeSet
    {
        IVolume[] Volumes { get; }
    }

    /// <summary>A volume set of one volume that streams to the data object of its first original image.</summary>
    public class Volume : IVolume, IVolumeSet, IDataObjectStreamable
    {
        public Volume(IDataObject[] originalImages)
        {
            OriginalImages = originalImages;
        }

        public IDataObject[] OriginalImages { get; private set; }

        public IVolumeSet VolumeSet
        {
            get { return this; }
        }

        public IVolume[] Volumes
        {
            get { return new IVolume[] { this }; }
        }

        public IDataObject StreamToDataObject()
        {
            return OriginalImages.Length > 0 ? OriginalImages[0] : null;
        }
    }

    public enum ValueType
    {
        ValueTypeUnsignedShort = Representation.UInt16,
        ValueTypeIntegerString = Representation.Int32,
        ValueTypeDecimalString = Representation.Float,
        ValueTypeLongString = Representation.String,
        ValueTypeUnsignedLong = Representation.UInt32,
        ValueTypeStringArray = Representation.StringArray,
        ValueTypeShortStringArray = Representation.ShortStringArray,
        VT_INTEGER = Representation.Int32,
        VT_DOUBLE = Representation.Float,
        VT_STRING = Representation.String,
        VT_SHORT_STRING = Representation.String
    }

    public enum CalculatorValueType
    {
        Int32 = Representation.Int32,
        Uint16 = Representation.UInt16,
        Uint32 = Representation.UInt32,
        Float = Representation.Float,
        String = Representation.String,
        Sequence = Representation.Sequence,
        AttributeName = 20,
        Attribute = 21,
        AttributeText = 22
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.RenderAgent
{
    public enum ValueTypes
    {
        Integer = Representation.Int32,
        Decimal = Representation.Float,
        String = Representation.String,
        PatientName = Representation.String
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.Annotation
{
    public static class AnnotationValueType
    {
        public const int Int = Representation.Int32;
        public const int Float = Representation.Float;
        public const int String = Representation.String;
        public const int DataObject = Representation.Sequence;
        public const int StringDoubleArrayCouple = Representation.StringDoubleArrayCouple;
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject
{
    public static class MipAttributeValueType
    {
        public const int INTEGER_STRING = Representation.Int32;
        public const int SIGNED_LONG = Representation.Int32;
        public const int UNSIGNED_LONG = Representation.UInt32;
        public const int LONG_TEXT_STRING = Representation.String;
    }

    /// <summary>DICOM tags by name.</summary>
    public enum DITag : uint
    {
        SeriesDate = 0x00080021,
        SeriesTime = 0x00080031,
        SeriesDescription = 0x0008103E,
        SequenceName = 0x00180024,
        RepetitionTime = 0x00180080,
        EchoTime = 0x00180081,
        RotationDirection = 0x00181140,
        SeriesNumber = 0x00200011,
        SamplesPerPixel = 0x00280002,
        RtImagePlane = 0x3002000C
    }
}

namespace Zentevik.PmsMip.Public.Interfaces.DataAccess.Tags
{
    /// <summary>DICOM tags by name.</summary>
    public static class DicomTags
    {
        public const uint ImageType = 0x00080008;
        public const uint Modality = 0x00080060;
        public const uint InstitutionName = 0x00080080;
        public const uint PatientName = 0x00100010;
        public const uint PatientID = 0x00100020;
        public const uint PatientBirthday = 0x00100030;
        public const uint PatientAge = 0x00101010;
        public const uint SliceThickness = 0x00180050;
        public const uint KVP = 0x00180060;
        public const uint ReconstructionDiameter = 0x00181100;
        public const uint ParallelAcquisitionTechnique = 0x00189078;
        public const uint MetaboliteMapDescription = 0x00189080;
        // Not a standard attribute: a private sequence of the stand-in's choosing.
        public const uint MSPCPreparationSequence = 0x20051080;
        public const uint NumberOfFrames = 0x00280008;
        public const uint SmallestPixelValueInSeries = 0x00280108;
        public const uint NumberOfFramesInRotation = 0x00540053;
        public const uint NumberOfTimeSlots = 0x00540071;
        public const uint NumberOfSlices = 0x00540081;
    }
}

namespace Zentevik.PmsMip.Private.Interfaces
{
    /// <summary>NumberOfSlices is read as the shown PET slice: the private (2001,10DE), as the parallel slice-number code reads it.</summary>
    public enum DASStandardTags : uint
    {
        NumberOfSlices = 0x200110DE,
        NumberOfTimeSlices = 0x00540101,
        NumberOfMRSpectroscopyGroups = 0x20011014
    }
}
