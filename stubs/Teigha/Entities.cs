// Stand-in for Teigha.NET's drawing entities (Teigha.DatabaseServices), which can't be had here.
// It holds only the members that this project calls. Angles are in radians; transformed copies
// move the points, scale the radius and turn the angles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public abstract class Entity : DBObject
    {
        internal BlockTableRecord Owner { get; set; }

        public string Layer { get; internal set; }

        /// <summary>
        /// The name of the block record that holds this entity.
        /// </summary>
        public string BlockName => Owner.Name;

        public Entity GetTransformedCopy(Matrix3d transform)
        {
            var copy = (Entity)MemberwiseClone();
            copy.TransformBy(transform);
            return copy;
        }

        /// <summary>
        /// Only the overrides below move anything, so Line, Vertex2d and BlockReference keep this
        /// body and a transformed copy of any of them throws NotSupportedException in this stub,
        /// whereas the drawing library transforms lines and block references.
        /// </summary>
        internal virtual void TransformBy(Matrix3d transform) =>
            throw new NotSupportedException(ClassName + " can't be transformed here.");
    }

    public class Line : Entity
    {
        public Point3d StartPoint { get; internal set; }
        public Point3d EndPoint { get; internal set; }
    }

    public class Circle : Entity
    {
        public Point3d Center { get; internal set; }
        public double Radius { get; internal set; }
        public Vector3d Normal { get; internal set; }

        internal override void TransformBy(Matrix3d transform)
        {
            Vector3d axisX = transform.Apply(Geo.AxisX(Normal));
            Center = Center.TransformBy(transform);
            Radius *= Geo.Length(axisX);
            Normal = Geo.Unit(Geo.Cross(axisX, transform.Apply(Geo.AxisY(Normal))));
        }
    }

    public class Arc : Entity
    {
        public Point3d Center { get; internal set; }
        public double Radius { get; internal set; }
        public Vector3d Normal { get; internal set; }
        public double StartAngle { get; internal set; }
        public double EndAngle { get; internal set; }

        public double StartParam => StartAngle;
        public double EndParam => EndAngle < StartAngle ? EndAngle + 2 * Math.PI : EndAngle;
        public Point3d StartPoint => GetPointAtParameter(StartParam);
        public Point3d EndPoint => GetPointAtParameter(EndParam);

        public Point3d GetPointAtParameter(double value) =>
            Geo.Add(Geo.Add(Center, Geo.AxisX(Normal), Radius * Math.Cos(value)), Geo.AxisY(Normal), Radius * Math.Sin(value));

        internal override void TransformBy(Matrix3d transform)
        {
            Point3d start = StartPoint.TransformBy(transform), end = EndPoint.TransformBy(transform);
            Vector3d axisX = transform.Apply(Geo.AxisX(Normal));
            Center = Center.TransformBy(transform);
            Radius *= Geo.Length(axisX);
            Normal = Geo.Unit(Geo.Cross(axisX, transform.Apply(Geo.AxisY(Normal))));
            StartAngle = Geo.Angle(Center, Normal, start);
            EndAngle = Geo.Angle(Center, Normal, end);
        }
    }

    /// <summary>
    /// A light polyline; its vertices are 2D points.
    /// </summary>
    public class Polyline : Entity
    {
        internal List<Point2d> Vertices { get; set; }

        public int NumberOfVertices => Vertices.Count;

        public Point2d GetPoint2dAt(int index) => Vertices[index];

        internal override void TransformBy(Matrix3d transform) =>
            Vertices = Vertices.Select(v => new Point3d(v.X, v.Y, 0).TransformBy(transform)).Select(p => new Point2d(p.X, p.Y)).ToList();
    }

    public class Polyline2d : Entity, IEnumerable<ObjectId>
    {
        internal List<Vertex2d> Vertices { get; set; }

        internal override string ClassName => "AcDb2dPolyline";

        public Point3d VertexPosition(Vertex2d vertex) => vertex.Position;

        public IEnumerator<ObjectId> GetEnumerator() => Vertices.Select(v => v.Id).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void TransformBy(Matrix3d transform) =>
            Vertices = Vertices.Select(v => new Vertex2d { Position = v.Position.TransformBy(transform), Layer = v.Layer, Owner = v.Owner }).ToList();
    }

    public class Vertex2d : Entity
    {
        internal Point3d Position { get; set; }

        internal override string ClassName => "AcDb2dVertex";
    }

    public class DBText : Entity
    {
        public Point3d Position { get; internal set; }
        public string TextString { get; internal set; }
        public double Rotation { get; internal set; }

        internal override string ClassName => "AcDbText";

        internal override void TransformBy(Matrix3d transform)
        {
            Position = Position.TransformBy(transform);
            Rotation = Geo.Turn(transform, Rotation);
        }
    }

    public class AttributeReference : DBText
    {
        internal override string ClassName => "AcDbAttribute";
    }

    public class MText : Entity
    {
        private static readonly Regex Codes = new Regex(@"\\[ACFfHQTWpc][^;]*;|\\S([^;]*?)[\^/#]([^;]*);|\\P|\\~|\\[LlOoKkX]|\\(.)|[{}]");

        internal string Contents { get; set; }

        public Point3d Location { get; internal set; }
        public double Rotation { get; internal set; }

        /// <summary>
        /// The contents without formatting codes: \P becomes a new line, a stack a/b.
        /// </summary>
        public string Text => Codes.Replace(Contents, m =>
            m.Value == @"\P" ? "\n" : m.Value == @"\~" ? " " : m.Groups[3].Success ? m.Groups[3].Value
            : m.Groups[1].Success ? m.Groups[1].Value + "/" + m.Groups[2].Value : "");

        internal override void TransformBy(Matrix3d transform)
        {
            Location = Location.TransformBy(transform);
            Rotation = Geo.Turn(transform, Rotation);
        }
    }

    public class BlockReference : Entity
    {
        internal BlockTable Table { get; set; }
        internal List<AttributeReference> Attributes { get; } = new List<AttributeReference>();

        /// <summary>
        /// The name of the block that is inserted.
        /// </summary>
        public string Name { get; internal set; }
        public Point3d Position { get; internal set; }
        public double Rotation { get; internal set; }
        public Scale3d ScaleFactors { get; internal set; }

        /// <summary>
        /// The block record that is inserted.
        /// </summary>
        public ObjectId BlockTableRecord => Table[Name];

        public AttributeCollection AttributeCollection => new AttributeCollection(Attributes.Select(a => a.Id).ToList());

        /// <summary>
        /// Maps the block's coordinates to its owner's: p goes to Position + R(Rotation) S(ScaleFactors) (p - base point).
        /// </summary>
        public Matrix3d BlockTransform
        {
            get
            {
                double cos = Math.Cos(Rotation), sin = Math.Sin(Rotation);
                double xx = cos * ScaleFactors.X, xy = -sin * ScaleFactors.Y, yx = sin * ScaleFactors.X, yy = cos * ScaleFactors.Y;
                Point3d b = ((BlockTableRecord)Table.Find(Name)).Origin;
                return new Matrix3d(new[]
                {
                    xx, xy, 0, Position.X - xx * b.X - xy * b.Y,
                    yx, yy, 0, Position.Y - yx * b.X - yy * b.Y,
                    0, 0, ScaleFactors.Z, Position.Z - ScaleFactors.Z * b.Z,
                    0, 0, 0, 1
                });
            }
        }
    }

    public class AttributeCollection : IEnumerable
    {
        private readonly List<ObjectId> ids;

        internal AttributeCollection(List<ObjectId> ids)
        {
            this.ids = ids;
        }

        public int Count => ids.Count;

        public IEnumerator GetEnumerator() => ids.GetEnumerator();
    }
}
