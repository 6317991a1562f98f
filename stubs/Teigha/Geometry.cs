// Stand-in for Teigha.NET's geometry (Teigha.Geometry), which can't be had here. It holds only the
// members that this project calls, and computes them for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teigha.Geometry
{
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

        public Point3d TransformBy(Matrix3d leftSide) => leftSide.Apply(this);
    }

    public struct Point2d
    {
        internal Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public struct Vector3d
    {
        internal Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Scale3d
    {
        internal Scale3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// An affine 4x4 matrix. The default value is all zeros, which this project's callers use as
    /// "no transform".
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] rows;

        internal Matrix3d(double[] rowMajor)
        {
            rows = rowMajor;
        }

        private double this[int i] => rows == null ? 0 : rows[i];

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        /// <summary>
        /// The ordinary matrix product, as in the drawing library: a point transformed by a * b goes
        /// through b first and then a.
        /// </summary>
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var product = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        product[4 * i + j] += a[4 * i + k] * b[4 * k + j];
            return new Matrix3d(product);
        }

        public static bool operator ==(Matrix3d a, Matrix3d b) => Enumerable.Range(0, 16).All(i => a[i] == b[i]);

        public static bool operator !=(Matrix3d a, Matrix3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Matrix3d other && this == other;

        public override int GetHashCode()
        {
            Matrix3d m = this;
            return Enumerable.Range(0, 16).Aggregate(0, (h, i) => h * 31 + m[i].GetHashCode());
        }

        internal Point3d Apply(Point3d p) => new Point3d(Row(0, p.X, p.Y, p.Z, 1), Row(1, p.X, p.Y, p.Z, 1), Row(2, p.X, p.Y, p.Z, 1));

        internal Vector3d Apply(Vector3d v) => new Vector3d(Row(0, v.X, v.Y, v.Z, 0), Row(1, v.X, v.Y, v.Z, 0), Row(2, v.X, v.Y, v.Z, 0));

        private double Row(int i, double x, double y, double z, double w) =>
            this[4 * i] * x + this[4 * i + 1] * y + this[4 * i + 2] * z + this[4 * i + 3] * w;
    }

    public class Point3dCollection : List<Point3d>
    {
    }

    public abstract class Curve3d
    {
        public Point3d StartPoint { get; protected set; }
        public Point3d EndPoint { get; protected set; }
    }

    public abstract class LinearEntity3d : Curve3d
    {
    }

    public class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d(Point3d point1, Point3d point2)
        {
            StartPoint = point1;
            EndPoint = point2;
        }

        /// <summary>
        /// Moves this segment itself.
        /// </summary>
        public LineSegment3d TransformBy(Matrix3d leftSide)
        {
            StartPoint = StartPoint.TransformBy(leftSide);
            EndPoint = EndPoint.TransformBy(leftSide);
            return this;
        }
    }

    /// <summary>
    /// The arc through three points, from the first to the last.
    /// </summary>
    public class CircularArc3d : Curve3d
    {
        public CircularArc3d(Point3d startPoint, Point3d pointOnArc, Point3d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }
    }

    /// <summary>
    /// Vector arithmetic that the drawing's entities share.
    /// </summary>
    internal static class Geo
    {
        internal static Vector3d Sub(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        internal static Point3d Add(Point3d p, Vector3d v, double k) => new Point3d(p.X + k * v.X, p.Y + k * v.Y, p.Z + k * v.Z);

        internal static Vector3d Scale(Vector3d v, double k) => new Vector3d(k * v.X, k * v.Y, k * v.Z);

        internal static Vector3d Cross(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        internal static double Length(Vector3d v) => Math.Sqrt(Dot(v, v));

        internal static Vector3d Unit(Vector3d v) => Scale(v, 1 / Length(v));

        /// <summary>
        /// The X axis of the plane with this unit normal, by the drawing format's arbitrary-axis rule.
        /// </summary>
        internal static Vector3d AxisX(Vector3d normal) =>
            Unit(Cross(Math.Abs(normal.X) < 1.0 / 64 && Math.Abs(normal.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1), normal));

        internal static Vector3d AxisY(Vector3d normal) => Cross(normal, AxisX(normal));

        /// <summary>
        /// The angle of a point around a centre in the plane with this normal, from 0 to 2π.
        /// </summary>
        internal static double Angle(Point3d centre, Vector3d normal, Point3d point)
        {
            Vector3d v = Sub(point, centre);
            double angle = Math.Atan2(Dot(v, AxisY(normal)), Dot(v, AxisX(normal)));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        /// <summary>
        /// The direction of a planar angle after the transform, from 0 to 2π.
        /// </summary>
        internal static double Turn(Matrix3d transform, double angle)
        {
            Vector3d v = transform.Apply(new Vector3d(Math.Cos(angle), Math.Sin(angle), 0));
            double turned = Math.Atan2(v.Y, v.X);
            return turned < 0 ? turned + 2 * Math.PI : turned;
        }
    }
}
