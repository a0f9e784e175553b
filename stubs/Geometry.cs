// A plain stand-in for the viewer host: its geometric and mathematical value types (vectors, points, planes,
// 4x4 transformation matrices, sizes, ranges, view orientations), the registration transformation contract and
// the geometry read from image attributes (ViewGeometryUtil). It is not the product.
using System;
using System.Collections;
using System.Globalization;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Interfaces.Applications.Framework;
using Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Volume;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric;

namespace Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric
{
    /// <summary>A direction or displacement in patient coordinates (mm).</summary>
    public struct Vector3d
    {
        /// <summary>Largest sine of the angle between two vectors that still counts as parallel (about 0.06 degrees).</summary>
        public const double ParallelTolerance = 1e-3;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        public double Length
        {
            get { return Math.Sqrt((X * X) + (Y * Y) + (Z * Z)); }
        }

        public double Dot(Vector3d other)
        {
            return (X * other.X) + (Y * other.Y) + (Z * other.Z);
        }

        public Vector3d Cross(Vector3d other)
        {
            return new Vector3d(
                (Y * other.Z) - (Z * other.Y),
                (Z * other.X) - (X * other.Z),
                (X * other.Y) - (Y * other.X));
        }

        /// <summary>The unit vector of the same direction; the zero vector stays zero.</summary>
        public Vector3d Normalized()
        {
            double length = Length;
            return length > 0.0 ? new Vector3d(X / length, Y / length, Z / length) : this;
        }

        /// <summary>True when both vectors lie on one line, pointing the same or the opposite way.</summary>
        public bool IsParallel(Vector3d other)
        {
            double lengths = Length * other.Length;
            if (!(lengths > 0.0))
            {
                return false;
            }
            return Cross(other).Length / lengths < ParallelTolerance;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3d operator -(Vector3d a)
        {
            return new Vector3d(-a.X, -a.Y, -a.Z);
        }

        public static Vector3d operator *(Vector3d a, double factor)
        {
            return new Vector3d(a.X * factor, a.Y * factor, a.Z * factor);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }

    /// <summary>A position in patient coordinates (mm).</summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        /// <summary>The distance to the plane along its normal, positive on the side the normal points to.</summary>
        public double SignedDistanceTo(Plane3d plane)
        {
            return (this - plane.Origin).Dot(plane.Normal);
        }

        /// <summary>The distance to the plane (never negative).</summary>
        public double DistanceTo(Plane3d plane)
        {
            return Math.Abs(SignedDistanceTo(plane));
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Point3d operator +(Point3d a, Vector3d b)
        {
            return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }

    /// <summary>A width and height (mm), e.g. the visible area of a view.</summary>
    public struct Size2d
    {
        public Size2d(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public static Size2d operator /(Size2d size, double factor)
        {
            return new Size2d(size.Width / factor, size.Height / factor);
        }

        public static Size2d operator *(Size2d size, double factor)
        {
            return new Size2d(size.Width * factor, size.Height * factor);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} x {1}", Width, Height);
        }
    }

    /// <summary>
    /// An immutable 4x4 homogeneous transformation acting on column vectors: [row, column], the upper 3x3 part
    /// rotates (and scales), column 3 translates. A plane's matrix holds its x axis, y axis, normal and origin
    /// as columns 0 to 3.
    /// </summary>
    public class TransformationMatrix3d
    {
        private readonly double[,] elements;

        /// <summary>A matrix from 4x4 elements (copied).</summary>
        public TransformationMatrix3d(double[,] elements)
        {
            if (elements == null || elements.GetLength(0) != 4 || elements.GetLength(1) != 4)
            {
                throw new ArgumentException("A 4x4 array is needed.", "elements");
            }
            this.elements = (double[,])elements.Clone();
        }

        /// <summary>The matrix whose columns are the three axes and the origin.</summary>
        public TransformationMatrix3d(Vector3d xAxis, Vector3d yAxis, Vector3d zAxis, Point3d origin)
            : this(new double[,]
            {
                { xAxis.X, yAxis.X, zAxis.X, origin.X },
                { xAxis.Y, yAxis.Y, zAxis.Y, origin.Y },
                { xAxis.Z, yAxis.Z, zAxis.Z, origin.Z },
                { 0.0, 0.0, 0.0, 1.0 }
            })
        {
        }

        public static TransformationMatrix3d Identity
        {
            get { return new TransformationMatrix3d(Vector3dX, Vector3dY, Vector3dZ, new Point3d(0.0, 0.0, 0.0)); }
        }

        private static Vector3d Vector3dX
        {
            get { return new Vector3d(1.0, 0.0, 0.0); }
        }

        private static Vector3d Vector3dY
        {
            get { return new Vector3d(0.0, 1.0, 0.0); }
        }

        private static Vector3d Vector3dZ
        {
            get { return new Vector3d(0.0, 0.0, 1.0); }
        }

        public double this[int row, int column]
        {
            get { return elements[row, column]; }
        }

        /// <summary>Column 0, 1 or 2 as a vector.</summary>
        public Vector3d GetAxis(int column)
        {
            return new Vector3d(elements[0, column], elements[1, column], elements[2, column]);
        }

        /// <summary>Column 3 as a point.</summary>
        public Point3d Translation
        {
            get { return new Point3d(elements[0, 3], elements[1, 3], elements[2, 3]); }
        }

        public Point3d Transform(Point3d point)
        {
            return new Point3d(
                (elements[0, 0] * point.X) + (elements[0, 1] * point.Y) + (elements[0, 2] * point.Z) + elements[0, 3],
                (elements[1, 0] * point.X) + (elements[1, 1] * point.Y) + (elements[1, 2] * point.Z) + elements[1, 3],
                (elements[2, 0] * point.X) + (elements[2, 1] * point.Y) + (elements[2, 2] * point.Z) + elements[2, 3]);
        }

        /// <summary>Transforms a direction: the translation does not apply.</summary>
        public Vector3d Transform(Vector3d vector)
        {
            return new Vector3d(
                (elements[0, 0] * vector.X) + (elements[0, 1] * vector.Y) + (elements[0, 2] * vector.Z),
                (elements[1, 0] * vector.X) + (elements[1, 1] * vector.Y) + (elements[1, 2] * vector.Z),
                (elements[2, 0] * vector.X) + (elements[2, 1] * vector.Y) + (elements[2, 2] * vector.Z));
        }

        /// <summary>this * other: other is applied first.</summary>
        public TransformationMatrix3d Multiply(TransformationMatrix3d other)
        {
            double[,] result = new double[4, 4];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += elements[row, k] * other.elements[k, column];
                    }
                    result[row, column] = sum;
                }
            }
            return new TransformationMatrix3d(result);
        }

        /// <summary>The inverse of the affine transformation; null when the 3x3 part is singular.</summary>
        public TransformationMatrix3d Inverse()
        {
            double[,] m = elements;
            double c00 = (m[1, 1] * m[2, 2]) - (m[1, 2] * m[2, 1]);
            double c01 = (m[1, 2] * m[2, 0]) - (m[1, 0] * m[2, 2]);
            double c02 = (m[1, 0] * m[2, 1]) - (m[1, 1] * m[2, 0]);
            double determinant = (m[0, 0] * c00) + (m[0, 1] * c01) + (m[0, 2] * c02);
            if (Math.Abs(determinant) < 1e-12)
            {
                return null;
            }
            double[,] r = new double[4, 4];
            r[0, 0] = c00 / determinant;
            r[0, 1] = ((m[0, 2] * m[2, 1]) - (m[0, 1] * m[2, 2])) / determinant;
            r[0, 2] = ((m[0, 1] * m[1, 2]) - (m[0, 2] * m[1, 1])) / determinant;
            r[1, 0] = c01 / determinant;
            r[1, 1] = ((m[0, 0] * m[2, 2]) - (m[0, 2] * m[2, 0])) / determinant;
            r[1, 2] = ((m[0, 2] * m[1, 0]) - (m[0, 0] * m[1, 2])) / determinant;
            r[2, 0] = c02 / determinant;
            r[2, 1] = ((m[0, 1] * m[2, 0]) - (m[0, 0] * m[2, 1])) / determinant;
            r[2, 2] = ((m[0, 0] * m[1, 1]) - (m[0, 1] * m[1, 0])) / determinant;
            for (int row = 0; row < 3; row++)
            {
                r[row, 3] = -((r[row, 0] * m[0, 3]) + (r[row, 1] * m[1, 3]) + (r[row, 2] * m[2, 3]));
            }
            r[3, 3] = 1.0;
            return new TransformationMatrix3d(r);
        }
    }

    /// <summary>
    /// A plane: an origin and two in-plane axes (the view's x and y directions); the normal is x cross y. Its
    /// transformation matrix maps plane coordinates to patient coordinates.
    /// </summary>
    public class Plane3d
    {
        private readonly TransformationMatrix3d matrix;

        public Plane3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Vector3d x = xAxis.Normalized();
            Vector3d y = yAxis.Normalized();
            matrix = new TransformationMatrix3d(x, y, x.Cross(y).Normalized(), origin);
        }

        public Plane3d(TransformationMatrix3d matrix)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }
            this.matrix = matrix;
        }

        public TransformationMatrix3d TransformationMatrix
        {
            get { return matrix; }
        }

        public Point3d Origin
        {
            get { return matrix.Translation; }
        }

        public Vector3d XAxis
        {
            get { return matrix.GetAxis(0).Normalized(); }
        }

        public Vector3d YAxis
        {
            get { return matrix.GetAxis(1).Normalized(); }
        }

        public Vector3d Normal
        {
            get { return matrix.GetAxis(2).Normalized(); }
        }
    }
}

namespace Zentevik.PmsMip.Public.Viewing.Foundation.Types.Mathematical
{
    /// <summary>An immutable closed interval [Lower, Upper].</summary>
    public class Range
    {
        public Range(double lower, double upper)
        {
            Lower = Math.Min(lower, upper);
            Upper = Math.Max(lower, upper);
        }

        /// <summary>A range from two bounds given in any order.</summary>
        public Range(double[] lowerUpper)
            : this(Bound(lowerUpper, 0), Bound(lowerUpper, 1))
        {
        }

        public double Lower { get; private set; }

        public double Upper { get; private set; }

        public double Center
        {
            get { return (Lower + Upper) / 2.0; }
        }

        public double Length
        {
            get { return Upper - Lower; }
        }

        public static Range FromLengthAndCenter(double length, double center)
        {
            double half = Math.Abs(length) / 2.0;
            return new Range(center - half, center + half);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Lower, Upper);
        }

        private static double Bound(double[] lowerUpper, int index)
        {
            if (lowerUpper == null || lowerUpper.Length != 2)
            {
                throw new ArgumentException("Two bounds are needed.", "lowerUpper");
            }
            return lowerUpper[index];
        }
    }
}

namespace Zentevik.PmsMip.Public.Viewing.Foundation.Types
{
    /// <summary>
    /// How a view shows the patient. The four axial orientations name the patient position for which the view's
    /// x and y axes are the standard image axes: HEADFIRST_SUPINE x = +X, y = +Y; FEETFIRST_SUPINE x = -X, y = +Y;
    /// HEADFIRST_PRONE x = -X, y = -Y; FEETFIRST_PRONE x = +X, y = -Y (patient coordinates LPS).
    /// </summary>
    public enum ViewOrientation
    {
        OBLIQUE = 0,
        HEADFIRST_SUPINE = 1,
        HEADFIRST_PRONE = 2,
        FEETFIRST_SUPINE = 3,
        FEETFIRST_PRONE = 4,
        CORONAL = 5,
        SAGITTAL = 6
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Base.Geo3D
{
    /// <summary>A mutable 4x4 matrix, identity when made; [row, column] as in TransformationMatrix3d.</summary>
    public class TransformationMatrix
    {
        private readonly double[,] elements = new double[4, 4];

        public TransformationMatrix()
        {
            for (int i = 0; i < 4; i++)
            {
                elements[i, i] = 1.0;
            }
        }

        public double this[int row, int column]
        {
            get { return elements[row, column]; }
            set { elements[row, column] = value; }
        }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Display
{
    /// <summary>A transformation between two frames of reference (a registration).</summary>
    public interface ITransformation
    {
        TransformationMatrix3d TransformationMatrix { get; }
    }

    /// <summary>A fixed transformation.</summary>
    public class Transformation : ITransformation
    {
        public Transformation(TransformationMatrix3d matrix)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }
            TransformationMatrix = matrix;
        }

        public TransformationMatrix3d TransformationMatrix { get; private set; }
    }
}

namespace Zentevik.PmsMip.Private.Viewing.Utilities
{
    /// <summary>
    /// Image geometry from the image attributes: Image Position (Patient) (0020,0032), Image Orientation
    /// (Patient) (0020,0037), Spacing Between Slices (0018,0088), Slice Thickness (0018,0050) and Frame of
    /// Reference UID (0020,0052). Each is searched on the object, then up its parents; at each level an item
    /// of the Detector Information Sequence (0054,0022) (where NM keeps them) also counts. An NM frame that does
    /// not hold its own position is placed along the normal by its slice: the Slice Vector (0054,0080) value of
    /// the frame, else its place among the frames of its image.
    /// </summary>
    public static class ViewGeometryUtil
    {
        private const uint ImagePositionTag = 0x00200032;
        private const uint ImageOrientationTag = 0x00200037;
        private const uint SpacingBetweenSlicesTag = 0x00180088;
        private const uint SliceThicknessTag = 0x00180050;
        private const uint FrameOfReferenceUidTag = 0x00200052;
        private const uint DetectorInformationSequenceTag = 0x00540022;
        private const uint SliceVectorTag = 0x00540080;

        /// <summary>The image position; a point of NaN coordinates when the image has none.</summary>
        public static Point3d GetImagePosition(IDataObject image)
        {
            IDataObject holder;
            double[] values = FindValues(image, ImagePositionTag, out holder);
            if (values == null || values.Length < 3)
            {
                return new Point3d(double.NaN, double.NaN, double.NaN);
            }
            Point3d position = new Point3d(values[0], values[1], values[2]);

            IHierarchicalDataObject frame = image as IHierarchicalDataObject;
            if (!ReferenceEquals(holder, image) && frame != null && frame.IsKindOfType("Frame") && frame.Parent != null
                && !IsItemOf(holder, image))
            {
                int slice = GetFrameSliceIndex(frame);
                double spacing = GetSpacingAttribute(image);
                if (slice > 0 && spacing > 0.0)
                {
                    Vector3d[] axes = GetImageOrientation(image);
                    position = position + (axes[0].Cross(axes[1]).Normalized() * (slice * spacing));
                }
            }
            return position;
        }

        /// <summary>The row and column directions; the axial ones, (1,0,0) and (0,1,0), when the image has none.</summary>
        public static Vector3d[] GetImageOrientation(IDataObject image)
        {
            IDataObject holder;
            double[] values = FindValues(image, ImageOrientationTag, out holder);
            if (values == null || values.Length < 6)
            {
                return new Vector3d[] { new Vector3d(1.0, 0.0, 0.0), new Vector3d(0.0, 1.0, 0.0) };
            }
            return new Vector3d[]
            {
                new Vector3d(values[0], values[1], values[2]).Normalized(),
                new Vector3d(values[3], values[4], values[5]).Normalized()
            };
        }

        /// <summary>
        /// The distance between the planes of two images along the first image's normal; when the positions do not
        /// give one, the Spacing Between Slices, else the Slice Thickness, of the first image; 0 when none is known.
        /// </summary>
        public static double GetSliceSpacing(IDataObject image1, IDataObject image2)
        {
            if (image1 != null && image2 != null)
            {
                Vector3d[] axes = GetImageOrientation(image1);
                Vector3d normal = axes[0].Cross(axes[1]).Normalized();
                double distance = Math.Abs((GetImagePosition(image2) - GetImagePosition(image1)).Dot(normal));
                if (distance > 1e-6)
                {
                    return distance;
                }
            }
            return GetSpacingAttribute(image1);
        }

        /// <summary>The Frame of Reference UID of the volume's first original image; null when there is none.</summary>
        public static string GetFrameOfReference(IApplicationContext context, IVolume volume)
        {
            if (volume == null || volume.OriginalImages == null || volume.OriginalImages.Length == 0)
            {
                return null;
            }
            IDataObject holder = DAIUtil.FindTagInHierarchy(volume.OriginalImages[0], FrameOfReferenceUidTag);
            string uid = DAIUtil.GetStringValue(holder, FrameOfReferenceUidTag);
            return string.IsNullOrEmpty(uid) ? null : uid.Trim();
        }

        /// <summary>Spacing Between Slices, else Slice Thickness, searched up the hierarchy; 0 when none.</summary>
        internal static double GetSpacingAttribute(IDataObject image)
        {
            IDataObject holder;
            double[] spacing = FindValues(image, SpacingBetweenSlicesTag, out holder);
            if (spacing != null && spacing.Length > 0 && spacing[0] > 0.0)
            {
                return spacing[0];
            }
            double[] thickness = FindValues(image, SliceThicknessTag, out holder);
            return thickness != null && thickness.Length > 0 && thickness[0] > 0.0 ? thickness[0] : 0.0;
        }

        /// <summary>The 0-based slice of an NM frame: Slice Vector value - 1, else its place among its siblings.</summary>
        private static int GetFrameSliceIndex(IHierarchicalDataObject frame)
        {
            IList siblings = frame.Parent.Children;
            int index = siblings == null ? -1 : siblings.IndexOf(frame);
            if (index < 0)
            {
                return 0;
            }
            int[] sliceVector = DAIUtil.GetInt32ArrayValue(frame.Parent, SliceVectorTag);
            if (sliceVector != null && index < sliceVector.Length && sliceVector[index] > 0)
            {
                return sliceVector[index] - 1;
            }
            return index;
        }

        private static bool IsItemOf(IDataObject item, IDataObject dataObject)
        {
            IHierarchicalDataObject hierarchical = item as IHierarchicalDataObject;
            return hierarchical != null && ReferenceEquals(hierarchical.Parent, dataObject);
        }

        /// <summary>The values of the tag on the object or an ancestor (or a detector item of one); null when absent.</summary>
        private static double[] FindValues(IDataObject dataObject, uint tag, out IDataObject holder)
        {
            for (IDataObject current = dataObject; current != null; current = (current as IHierarchicalDataObject)?.Parent)
            {
                if (current.HasAttribute(tag))
                {
                    holder = current;
                    return DAIUtil.GetDoubleArrayValue(current, tag);
                }
                IDataObject[] items = DAIUtil.GetDataObjectArrayValue(current, DetectorInformationSequenceTag);
                if (items != null)
                {
                    foreach (IDataObject item in items)
                    {
                        if (item != null && item.HasAttribute(tag))
                        {
                            holder = item;
                            return DAIUtil.GetDoubleArrayValue(item, tag);
                        }
                    }
                }
            }
            holder = null;
            return null;
        }
    }
}
