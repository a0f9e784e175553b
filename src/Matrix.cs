using System;
using TransformationMatrix = Zentevik.PmsMip.Private.Viewing.Base.Geo3D.TransformationMatrix;

namespace Zentevik.RennoZo.Viewing.Utils.Matrix
{
    /// <summary>
    /// Matrix helpers for the viewing geometry.
    /// </summary>
    public static class Matrix
    {
        /// <summary>
        /// Below this cosine of the second angle the rotation is taken as gimbal locked.
        /// </summary>
        private const double GimbalLockCosine = 1e-9;

        /// <summary>
        /// Decomposes the rotation part (upper 3x3, columns normalised first so that a scale does not
        /// count) of a transformation matrix into Euler angles in degrees: angles[0] about X, angles[1]
        /// about Y and angles[2] about Z, with R = Rz(angles[2]) * Ry(angles[1]) * Rx(angles[0]) (the X
        /// rotation applied first). A coronal view turned by t about the patient's long axis gives
        /// (-90, 0, t). In gimbal lock (angles[1] = +/-90) angles[2] is 0 and angles[0] takes the rest.
        /// A null or too short angle array is replaced by a new one.
        /// </summary>
        /// <param name="matrix">The transformation matrix; null gives zero angles.</param>
        /// <param name="angles">Receives the three angles.</param>
        public static void Matrix2EulerAngles(TransformationMatrix matrix, ref double[] angles)
        {
            if (angles == null || angles.Length < 3)
            {
                angles = new double[3];
            }
            angles[0] = 0.0;
            angles[1] = 0.0;
            angles[2] = 0.0;
            if (matrix == null)
            {
                return;
            }

            double[,] r = new double[3, 3];
            for (int column = 0; column < 3; column++)
            {
                double length = Math.Sqrt((matrix[0, column] * matrix[0, column]) + (matrix[1, column] * matrix[1, column]) + (matrix[2, column] * matrix[2, column]));
                for (int row = 0; row < 3; row++)
                {
                    r[row, column] = length > 0.0 ? matrix[row, column] / length : 0.0;
                }
            }

            double sineY = Math.Max(-1.0, Math.Min(1.0, -r[2, 0]));
            double angleY = Math.Asin(sineY);
            double angleX;
            double angleZ;
            if (Math.Cos(angleY) > GimbalLockCosine)
            {
                angleX = Math.Atan2(r[2, 1], r[2, 2]);
                angleZ = Math.Atan2(r[1, 0], r[0, 0]);
            }
            else
            {
                // Only the sum (or difference) of the X and Z angles is defined; Z is taken as 0.
                angleZ = 0.0;
                angleX = sineY > 0.0 ? Math.Atan2(r[0, 1], r[1, 1]) : Math.Atan2(-r[0, 1], r[1, 1]);
            }

            angles[0] = ToDegrees(angleX);
            angles[1] = ToDegrees(angleY);
            angles[2] = ToDegrees(angleZ);
        }

        private static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }
    }
}
