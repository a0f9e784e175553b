using System;
using Zentevik.PmsMip.Private.Base.Utilities.DataAccess;
using Zentevik.PmsMip.Private.Viewing.Utilities;
using Zentevik.PmsMip.Public.Interfaces.Viewing.Utilities;
using Zentevik.PmsMip.Public.Viewing.Foundation.Types.Geometric;
using Zentevik.PmsMip.Public.Viewing.Foundation.Utilities.Models;
using EulerMatrix = Zentevik.RennoZo.Viewing.Utils.Matrix.Matrix;
using IDataObject = Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject;
using IVolume = Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume;
using TransformationMatrix = Zentevik.PmsMip.Private.Viewing.Base.Geo3D.TransformationMatrix;

namespace Zentevik.RennoZo.Viewing.Utils
{
    /// <summary>
    /// Geometry of NM volume views: slab limits and position, MIP rotation angles, slice counting of
    /// reformatted (MPR) views, and zoom and pan. Distances are in mm in patient coordinates.
    /// </summary>
    public static class NmViewGeometryUtil
    {
        /// <summary>
        /// The name under which a viewer holds its volumes (an IVolume or an IVolume[]).
        /// </summary>
        public const string VolumesAttachment = "Volumes";

        /// <summary>Rows (0028,0010).</summary>
        private const uint RowsTag = 0x00280010;

        /// <summary>Columns (0028,0011).</summary>
        private const uint ColumnsTag = 0x00280011;

        /// <summary>Pixel Spacing (0028,0030): spacing between rows \ between columns.</summary>
        private const uint PixelSpacingTag = 0x00280030;

        /// <summary>
        /// The thinnest slab worth showing in the viewer: the smallest voxel size (slice spacing or pixel
        /// spacing) of the volumes attached to it under <see cref="VolumesAttachment"/>; 0 when the viewer
        /// holds no volume with a known spacing.
        /// </summary>
        /// <param name="viewer">The viewer.</param>
        /// <returns>The minimal slab thickness.</returns>
        public static double GetMinimalSlabThickness(IAttachmentContainer viewer)
        {
            if (viewer == null)
            {
                return 0.0;
            }
            object attached = viewer.GetAttachment(VolumesAttachment);
            IVolume[] volumes = attached as IVolume[];
            if (volumes == null && attached is IVolume)
            {
                volumes = new IVolume[] { (IVolume)attached };
            }
            if (volumes == null)
            {
                return 0.0;
            }

            double minimum = double.PositiveInfinity;
            foreach (IVolume volume in volumes)
            {
                VolumeBox box = VolumeBox.FromVolume(volume);
                if (box == null)
                {
                    continue;
                }
                foreach (double spacing in new[] { box.SliceSpacing, box.RowSpacing, box.ColumnSpacing })
                {
                    if (spacing > 0.0 && spacing < minimum)
                    {
                        minimum = spacing;
                    }
                }
            }
            return double.IsPositiveInfinity(minimum) ? 0.0 : minimum;
        }

        /// <summary>
        /// The position of the slab along the view direction: the signed distance of the slab centre
        /// (projection plane plus the slab's centre offset) from the patient origin. For an axial view this
        /// is the z coordinate of the slab centre. NaN for a null geometry.
        /// </summary>
        /// <param name="geometry">The frame geometry.</param>
        /// <returns>The slab position.</returns>
        public static double GetProjectionPlaneDistance(FrameGeometryModel geometry)
        {
            if (geometry == null)
            {
                return double.NaN;
            }
            return SlabCenterDistance(geometry);
        }

        /// <summary>
        /// The Euler angles (degrees, see Matrix.Matrix2EulerAngles) of the projection plane: for a MIP
        /// turning about the patient's long axis, (-90, 0, t) with t the turn from the anterior view.
        /// Zero angles for a null geometry.
        /// </summary>
        /// <param name="geometry">The frame geometry of the MIP.</param>
        /// <returns>The three angles.</returns>
        public static double[] GetAnglesForMIP(FrameGeometryModel geometry)
        {
            double[] angles = new double[3];
            if (geometry == null)
            {
                return angles;
            }
            TransformationMatrix3d planeMatrix = geometry.ProjectionPlane.TransformationMatrix;
            TransformationMatrix matrix = new TransformationMatrix();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    matrix[row, column] = planeMatrix[row, column];
                }
            }
            EulerMatrix.Matrix2EulerAngles(matrix, ref angles);
            return angles;
        }

        /// <summary>
        /// The pin of the data view that carries the view geometry: the viewer model's geometry pin when
        /// it has a presentation state in the selected cell, else the first pin that has one; null when no
        /// data view has one (or for a null model).
        /// </summary>
        /// <param name="viewerModel">The viewer model.</param>
        /// <returns>The geometry pin.</returns>
        public static string GetGeometryPin(ViewerModel viewerModel)
        {
            if (viewerModel == null)
            {
                return null;
            }
            string pin = viewerModel.GetGeometryPin();
            if (!string.IsNullOrEmpty(pin) && viewerModel.DataViewsModel.PresentationState(pin, viewerModel.SelectedPoint) != null)
            {
                return pin;
            }
            foreach (string candidate in viewerModel.DataViewsModel.Pins)
            {
                if (viewerModel.DataViewsModel.PresentationState(candidate, viewerModel.SelectedPoint) != null)
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Slice number and count of a cardiac (short axis) reformat: the volume is cut in slices across
        /// the view direction, each as thick as the slab but at least one slice spacing, counted from the
        /// side the view direction comes from; the slice number is the one holding the slab centre. Both
        /// stay 0 when the volume geometry is unknown. No registration applies: the reorientation is made
        /// in the volume's own frame of reference.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <param name="geometry">The frame geometry of the view.</param>
        /// <param name="sliceNumber">Receives the 1-based slice number (outside 1..count when the slab lies outside the volume).</param>
        /// <param name="numberOfSlices">Receives the number of slices.</param>
        public static void GetNumberOfFramesForCardiacMPR(IVolume volume, FrameGeometryModel geometry, ref int sliceNumber, ref int numberOfSlices)
        {
            VolumeBox box = VolumeBox.FromVolume(volume);
            if (box == null || geometry == null)
            {
                sliceNumber = 0;
                numberOfSlices = 0;
                return;
            }
            double step = Math.Max(box.SliceSpacing, geometry.SlabLowerUpper.Length);
            CountSlices(box, geometry, null, step, ref sliceNumber, ref numberOfSlices);
        }

        /// <summary>
        /// Slice number and count of a reformatted (MPR) view: the volume, moved into the viewer's frame of
        /// reference by the registration, is cut in slices one slice spacing apart across the view
        /// direction; the count is the number of such slices the volume spans and the slice number the one
        /// holding the slab centre (1 on the side the view direction comes from). Both stay 0 when the
        /// volume geometry is unknown.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <param name="geometry">The frame geometry of the view.</param>
        /// <param name="registration">From the volume's frame of reference to the viewer's; null is the identity.</param>
        /// <param name="sliceNumber">Receives the 1-based slice number (outside 1..count when the slab lies outside the volume).</param>
        /// <param name="numberOfSlices">Receives the number of slices.</param>
        public static void GetNumberOfFramesForMPR(IVolume volume, FrameGeometryModel geometry, TransformationMatrix3d registration, ref int sliceNumber, ref int numberOfSlices)
        {
            VolumeBox box = VolumeBox.FromVolume(volume);
            if (box == null || geometry == null)
            {
                sliceNumber = 0;
                numberOfSlices = 0;
                return;
            }
            CountSlices(box, geometry, registration, box.SliceSpacing, ref sliceNumber, ref numberOfSlices);
        }

        /// <summary>
        /// The zoom factor and pan of the view geometry of the geometry pin's data view in the selected
        /// cell. Zoom is the visible size at zoom 1 over the visible size now: the reference extent over the
        /// extent (frame), the reference view distance over the view distance (cone), the reference width
        /// over the x extent (ribbon). Pan is the in-plane position of the projection plane origin (frame),
        /// the centre of the y extent (ribbon) or zero (cone). Both are left unchanged when there is no such
        /// view geometry.
        /// </summary>
        /// <param name="viewerModel">The viewer model.</param>
        /// <param name="zoomFactor">Receives the zoom factor.</param>
        /// <param name="panning">Receives the pan.</param>
        public static void GetVolumeZoomPan(ViewerModel viewerModel, ref double zoomFactor, ref Vector3d panning)
        {
            if (viewerModel == null)
            {
                return;
            }
            PresentationStateModel presentationState = viewerModel.DataViewsModel.PresentationState(GetGeometryPin(viewerModel), viewerModel.SelectedPoint);
            SceneModel scene = presentationState == null ? null : presentationState.Scene;
            ViewGeometryModel geometry = scene == null ? null : scene.ViewGeometry;

            FrameGeometryModel frame = geometry as FrameGeometryModel;
            ConeGeometryModel cone = geometry as ConeGeometryModel;
            RibbonGeometryModel ribbon = geometry as RibbonGeometryModel;
            if (frame != null && frame.Extent.Width > 0.0)
            {
                zoomFactor = frame.ReferenceExtent.Width / frame.Extent.Width;
                Plane3d plane = frame.ProjectionPlane;
                Vector3d origin = plane.Origin - new Point3d(0.0, 0.0, 0.0);
                panning = new Vector3d(origin.Dot(plane.XAxis), origin.Dot(plane.YAxis), 0.0);
            }
            else if (cone != null && cone.ViewDistance != 0.0)
            {
                zoomFactor = Math.Abs(cone.ReferenceViewDistance / cone.ViewDistance);
                panning = new Vector3d(0.0, 0.0, 0.0);
            }
            else if (ribbon != null && ribbon.XExtent > 0.0)
            {
                zoomFactor = ribbon.ReferenceExtent.Width / ribbon.XExtent;
                panning = new Vector3d(0.0, ribbon.YExtent.Center, 0.0);
            }
        }

        /// <summary>The signed distance of the slab centre from the patient origin along the view direction.</summary>
        private static double SlabCenterDistance(FrameGeometryModel geometry)
        {
            Plane3d plane = geometry.ProjectionPlane;
            return (plane.Origin - new Point3d(0.0, 0.0, 0.0)).Dot(plane.Normal) + geometry.SlabLowerUpper.Center;
        }

        /// <summary>Projects the (registered) volume box on the view direction and counts slices of the step.</summary>
        private static void CountSlices(VolumeBox box, FrameGeometryModel geometry, TransformationMatrix3d registration, double step, ref int sliceNumber, ref int numberOfSlices)
        {
            sliceNumber = 0;
            numberOfSlices = 0;
            if (!(step > 0.0))
            {
                return;
            }
            Vector3d direction = geometry.ProjectionPlane.Normal;
            double lowest = double.PositiveInfinity;
            double highest = double.NegativeInfinity;
            foreach (Point3d corner in box.Corners())
            {
                Point3d point = registration == null ? corner : registration.Transform(corner);
                double distance = (point - new Point3d(0.0, 0.0, 0.0)).Dot(direction);
                lowest = Math.Min(lowest, distance);
                highest = Math.Max(highest, distance);
            }
            numberOfSlices = (int)Math.Round((highest - lowest) / step) + 1;
            sliceNumber = (int)Math.Round((SlabCenterDistance(geometry) - lowest) / step) + 1;
        }

        /// <summary>
        /// The box a volume fills: the first original image's position and orientation, its rows and
        /// columns times the pixel spacing, and the stack from the first to the last original image.
        /// </summary>
        private sealed class VolumeBox
        {
            private Point3d origin;
            private Vector3d rowExtent;
            private Vector3d columnExtent;
            private Vector3d stackExtent;

            public double SliceSpacing { get; private set; }

            public double RowSpacing { get; private set; }

            public double ColumnSpacing { get; private set; }

            /// <summary>The box of the volume; null when it has no image or the first image no position.</summary>
            public static VolumeBox FromVolume(IVolume volume)
            {
                IDataObject[] images = volume == null ? null : volume.OriginalImages;
                if (images == null || images.Length == 0 || images[0] == null)
                {
                    return null;
                }
                IDataObject first = images[0];
                Point3d origin = ViewGeometryUtil.GetImagePosition(first);
                if (double.IsNaN(origin.X) || double.IsNaN(origin.Y) || double.IsNaN(origin.Z))
                {
                    return null;
                }
                Vector3d[] axes = ViewGeometryUtil.GetImageOrientation(first);
                double[] pixelSpacing = DAIUtil.GetDoubleArrayValue(DAIUtil.FindTagInHierarchy(first, PixelSpacingTag), PixelSpacingTag);
                int rows = DAIUtil.GetInt32Value(DAIUtil.FindTagInHierarchy(first, RowsTag), RowsTag);
                int columns = DAIUtil.GetInt32Value(DAIUtil.FindTagInHierarchy(first, ColumnsTag), ColumnsTag);

                VolumeBox box = new VolumeBox();
                box.origin = origin;
                box.RowSpacing = pixelSpacing != null && pixelSpacing.Length > 0 ? pixelSpacing[0] : 0.0;
                box.ColumnSpacing = pixelSpacing != null && pixelSpacing.Length > 1 ? pixelSpacing[1] : box.RowSpacing;
                box.rowExtent = axes[0] * (Math.Max(columns - 1, 0) * box.ColumnSpacing);
                box.columnExtent = axes[1] * (Math.Max(rows - 1, 0) * box.RowSpacing);
                box.SliceSpacing = ViewGeometryUtil.GetSliceSpacing(first, images.Length > 1 ? images[1] : first);

                Point3d last = ViewGeometryUtil.GetImagePosition(images[images.Length - 1]);
                box.stackExtent = images.Length > 1 && !double.IsNaN(last.X) ? last - origin : new Vector3d(0.0, 0.0, 0.0);
                return box;
            }

            /// <summary>The eight corners of the box.</summary>
            public Point3d[] Corners()
            {
                Point3d[] corners = new Point3d[8];
                for (int i = 0; i < 8; i++)
                {
                    Point3d corner = origin;
                    if ((i & 1) != 0)
                    {
                        corner = corner + rowExtent;
                    }
                    if ((i & 2) != 0)
                    {
                        corner = corner + columnExtent;
                    }
                    if ((i & 4) != 0)
                    {
                        corner = corner + stackExtent;
                    }
                    corners[i] = corner;
                }
                return corners;
            }
        }
    }
}
