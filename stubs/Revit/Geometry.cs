// Stand-in for the Revit API's geometry (Autodesk.Revit.DB), the host program's, which can't be
// had here. It holds only the members that this project calls, and computes them for real in
// Revit's internal unit, the foot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public double DistanceTo(XYZ source) => Minus(source).Length;

        public bool IsAlmostEqualTo(XYZ source, double tolerance) => DistanceTo(source) <= tolerance;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", X, Y, Z);

        internal XYZ Plus(XYZ v) => new XYZ(X + v.X, Y + v.Y, Z + v.Z);

        internal XYZ Minus(XYZ v) => new XYZ(X - v.X, Y - v.Y, Z - v.Z);

        internal XYZ Times(double k) => new XYZ(k * X, k * Y, k * Z);

        internal double Dot(XYZ v) => X * v.X + Y * v.Y + Z * v.Z;

        internal XYZ Cross(XYZ v) => new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        internal double Length => Math.Sqrt(Dot(this));

        internal XYZ Unit() => Times(1 / Length);
    }

    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_MILLIMETERS,
        DUT_DECIMAL_FEET
    }

    public static class UnitUtils
    {
        private static double FeetPer(DisplayUnitType unit) =>
            unit == DisplayUnitType.DUT_MILLIMETERS ? 1 / 304.8 : unit == DisplayUnitType.DUT_METERS ? 1 / 0.3048 : 1;

        public static double Convert(double value, DisplayUnitType currentDisplayUnit, DisplayUnitType desiredDisplayUnit) =>
            value * FeetPer(currentDisplayUnit) / FeetPer(desiredDisplayUnit);

        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit) => value * FeetPer(displayUnit);
    }

    public class Transform
    {
        private readonly XYZ origin, basisX, basisY, basisZ;

        private Transform(XYZ origin)
        {
            this.origin = origin;
            basisX = new XYZ(1, 0, 0);
            basisY = new XYZ(0, 1, 0);
            basisZ = new XYZ(0, 0, 1);
        }

        /// <summary>
        /// Only translations can be made here, so the basis stays the identity; Revit's Transform
        /// can also rotate and scale.
        /// </summary>
        public static Transform CreateTranslation(XYZ vector) => new Transform(vector);

        public XYZ OfPoint(XYZ point) => origin.Plus(OfVector(point));

        internal XYZ OfVector(XYZ vec) => basisX.Times(vec.X).Plus(basisY.Times(vec.Y)).Plus(basisZ.Times(vec.Z));
    }

    /// <summary>
    /// Its X and Y directions follow the drawing format's arbitrary-axis rule, so a drawing's arc
    /// angles keep their meaning.
    /// </summary>
    public class Plane
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Origin = origin;
            XVec = (Math.Abs(normal.X) < 1.0 / 64 && Math.Abs(normal.Y) < 1.0 / 64 ? new XYZ(0, 1, 0) : XYZ.BasisZ).Cross(normal).Unit();
            YVec = normal.Cross(XVec);
        }

        internal XYZ Origin { get; }
        internal XYZ XVec { get; }
        internal XYZ YVec { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal.Unit(), origin);
    }

    public abstract class GeometryObject
    {
        /// <summary>
        /// The style (for an import, the drawing's layer) that the object is drawn with; the host sets it.
        /// </summary>
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract double Length { get; }

        public XYZ GetEndPoint(int index) => Evaluate(index, true);

        /// <summary>
        /// The point at that fraction of the curve when normalized, else at that raw parameter.
        /// </summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);

        /// <summary>
        /// Points along the curve from its start to its end.
        /// </summary>
        public abstract IList<XYZ> Tessellate();

        public abstract Curve CreateTransformed(Transform transform);
    }

    public class Line : Curve
    {
        /// <summary>
        /// Revit's shortest curve, in feet.
        /// </summary>
        internal const double ShortCurveTolerance = 0.00256;

        private readonly XYZ start, end;

        private Line(XYZ start, XYZ end)
        {
            this.start = start;
            this.end = end;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) < ShortCurveTolerance)
                throw new ArgumentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2);
        }

        public override double Length => start.DistanceTo(end);

        public override XYZ Evaluate(double parameter, bool normalized) =>
            start.Plus(end.Minus(start).Times(normalized ? parameter : parameter / Length));

        public override IList<XYZ> Tessellate() => new List<XYZ> { start, end };

        public override Curve CreateTransformed(Transform transform) => new Line(transform.OfPoint(start), transform.OfPoint(end));
    }

    /// <summary>
    /// The points at angle a are Center + Radius (cos a XVec + sin a YVec), from the start angle to the end angle.
    /// </summary>
    public class Arc : Curve
    {
        private readonly XYZ xVec, yVec;
        private readonly double startAngle, endAngle;

        private Arc(XYZ center, double radius, XYZ xVec, XYZ yVec, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            this.xVec = xVec;
            this.yVec = yVec;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
        }

        public XYZ Center { get; }
        public double Radius { get; }

        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
        {
            if (!(endAngle > startAngle))
                throw new ArgumentException("The end angle must be greater than the start angle.");
            return new Arc(plane.Origin, radius, plane.XVec, plane.YVec, startAngle, endAngle);
        }

        /// <summary>
        /// The arc from end0 to end1 that passes through pointOnArc.
        /// </summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0.Minus(pointOnArc), b = end1.Minus(pointOnArc), ab = a.Cross(b);
            if (ab.Length < 1e-9)
                throw new ArgumentException("The three points lie on one line.");
            XYZ center = pointOnArc.Plus(b.Times(a.Dot(a)).Minus(a.Times(b.Dot(b))).Cross(ab).Times(1 / (2 * ab.Dot(ab))));
            XYZ normal = pointOnArc.Minus(end0).Cross(end1.Minus(pointOnArc)).Unit();
            XYZ xVec = end0.Minus(center).Unit(), yVec = normal.Cross(xVec), toEnd = end1.Minus(center);
            double sweep = Math.Atan2(toEnd.Dot(yVec), toEnd.Dot(xVec));
            return new Arc(center, end0.DistanceTo(center), xVec, yVec, 0, sweep <= 0 ? sweep + 2 * Math.PI : sweep);
        }

        public override double Length => Radius * (endAngle - startAngle);

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double angle = normalized ? startAngle + parameter * (endAngle - startAngle) : parameter;
            return Center.Plus(xVec.Times(Radius * Math.Cos(angle))).Plus(yVec.Times(Radius * Math.Sin(angle)));
        }

        public override IList<XYZ> Tessellate()
        {
            // Steps are at most 5 degrees (π/36), with at least two segments: a half circle of π
            // gives 36 segments and 37 points. Revit picks its own spacing from its tolerance.
            int segments = Math.Max(2, (int)Math.Ceiling((endAngle - startAngle) / (Math.PI / 36)));
            return Enumerable.Range(0, segments + 1).Select(i => Evaluate((double)i / segments, true)).ToList();
        }

        public override Curve CreateTransformed(Transform transform)
        {
            XYZ x = transform.OfVector(xVec);
            return new Arc(transform.OfPoint(Center), Radius * x.Length, x.Unit(), transform.OfVector(yVec).Unit(), startAngle, endAngle);
        }
    }

    public class PolyLine : GeometryObject
    {
        private readonly List<XYZ> coordinates;

        private PolyLine(IList<XYZ> coordinates)
        {
            this.coordinates = coordinates.ToList();
        }

        public static PolyLine Create(IList<XYZ> coordinates) => new PolyLine(coordinates);

        public IList<XYZ> GetCoordinates() => coordinates.ToList();
    }

    public class Options
    {
        /// <summary>
        /// Nothing reads this in this stub; in Revit, setting it true makes the returned geometry
        /// carry references.
        /// </summary>
        public bool ComputeReferences { get; set; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        public GeometryElement(IEnumerable<GeometryObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// An instance of a symbol's geometry; for an import, one per drawing and one per block in it.
    /// </summary>
    public class GeometryInstance : GeometryObject
    {
        public GeometryInstance(Element symbol, GeometryElement symbolGeometry)
        {
            Symbol = symbol;
            SymbolGeometry = symbolGeometry;
        }

        public Element Symbol { get; }
        public GeometryElement SymbolGeometry { get; }
    }
}
