// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): points, and transforms made of
// a rotation about Z and a displacement.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// Holds only a cosine, a sine and a displacement, so unlike AutoCAD's general 4x4 Matrix3d it
    /// can only express a rotation about Z followed by a move, never scaling, mirroring or rotation
    /// about other axes.
    /// </summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point3d TransformBy(Matrix3d leftSide)
        {
            return leftSide.Apply(this);
        }

        // Rounded so that a rotation's rounding errors don't show.
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", Round(X), Round(Y), Round(Z));
        }

        private static double Round(double value)
        {
            return Math.Round(value, 6) + 0.0;
        }

        // Reads "x,y" or "x,y,z".
        internal static bool TryParse(string text, out Point3d point)
        {
            string[] parts = text.Split(',');
            double[] values = new double[3];
            point = new Point3d();
            if (parts.Length < 2 || parts.Length > 3)
            {
                return false;
            }
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }
            point = new Point3d(values[0], values[1], values[2]);
            return true;
        }
    }

    public struct Matrix3d
    {
        private readonly double cos, sin, x, y, z;

        private Matrix3d(double cos, double sin, double x, double y, double z)
        {
            this.cos = cos;
            this.sin = sin;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Matrix3d Identity
        {
            get { return new Matrix3d(1, 0, 0, 0, 0); }
        }

        internal static Matrix3d Displacement(Point3d to)
        {
            return new Matrix3d(1, 0, to.X, to.Y, to.Z);
        }

        internal static Matrix3d RotationAboutZ(double angle)
        {
            return new Matrix3d(Math.Cos(angle), Math.Sin(angle), 0, 0, 0);
        }

        // a * b applies b first.
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            return new Matrix3d(a.cos * b.cos - a.sin * b.sin, a.sin * b.cos + a.cos * b.sin,
                a.cos * b.x - a.sin * b.y + a.x, a.sin * b.x + a.cos * b.y + a.y, a.z + b.z);
        }

        internal Point3d Apply(Point3d p)
        {
            return new Point3d(cos * p.X - sin * p.Y + x, sin * p.X + cos * p.Y + y, p.Z + z);
        }
    }
}
