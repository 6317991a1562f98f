// Part of the stand-in for Teigha.NET: reads a drawing from its ASCII DXF form into the database.
// Layers come from TABLES, block definitions (name, base point, entities) from BLOCKS, model and
// paper space (group 67 = 1) from ENTITIES. LINE, ARC, CIRCLE, LWPOLYLINE, 2D POLYLINE, TEXT,
// MTEXT and INSERT with its ATTRIBs are read; other types are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    internal static class DxfReader
    {
        private const double Degrees = Math.PI / 180;

        /// <summary>
        /// One object of the file: its type (group 0) and the group code/value pairs that follow.
        /// </summary>
        private class Record
        {
            public string Type;
            public readonly List<KeyValuePair<int, string>> Pairs = new List<KeyValuePair<int, string>>();

            public IEnumerable<string> All(int code) => Pairs.Where(p => p.Key == code).Select(p => p.Value);

            public string S(int code) => All(code).FirstOrDefault();

            public double D(int code, double missing = 0) => S(code) == null ? missing : Number(S(code));

            public Point3d P(int code) => new Point3d(D(code), D(code + 10), D(code + 20));

            /// <summary>
            /// Turns a point given in the object's own coordinate system (normal 210/220/230) into world coordinates.
            /// </summary>
            public Point3d World(int code, Vector3d normal)
            {
                Point3d p = P(code);
                return Geo.Add(Geo.Add(Geo.Add(new Point3d(), Geo.AxisX(normal), p.X), Geo.AxisY(normal), p.Y), normal, p.Z);
            }

            public Vector3d Normal() => Geo.Unit(new Vector3d(D(210), D(220), D(230, 1)));
        }

        private static double Number(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

        public static void Read(string fileName, BlockTable blocks, LayerTable layers)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("The drawing file does not exist: " + fileName, fileName);
            string[] lines = File.ReadAllLines(fileName);
            var records = new List<Record>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (!int.TryParse(lines[i].Trim(), out int code))
                    throw new InvalidDataException("The drawing is not an ASCII DXF file: " + fileName);
                if (code == 0)
                    records.Add(new Record { Type = lines[i + 1].Trim() });
                else if (records.Count > 0)
                    records[records.Count - 1].Pairs.Add(new KeyValuePair<int, string>(code, lines[i + 1]));
            }
            if (!records.Any(r => r.Type == "SECTION"))
                throw new InvalidDataException("The drawing is not an ASCII DXF file: " + fileName);

            string section = null;
            BlockTableRecord block = null;
            for (int i = 0; i < records.Count; i++)
            {
                Record r = records[i];
                if (r.Type == "SECTION")
                    section = r.S(2);
                else if (r.Type == "ENDSEC")
                    section = null;
                else if (section == "TABLES" && r.Type == "LAYER" && !layers.Records.Any(l => l.Name == r.S(2)))
                    layers.Records.Add(new LayerTableRecord { Name = r.S(2) });
                else if (section == "BLOCKS" && r.Type == "BLOCK")
                {
                    block = Block(blocks, r.S(2));
                    block.Origin = r.P(10);
                }
                else if (section == "BLOCKS" && r.Type == "ENDBLK")
                    block = null;
                else if (section == "BLOCKS" && block != null)
                    AddEntity(block, blocks, records, ref i);
                else if (section == "ENTITIES")
                    AddEntity(Block(blocks, r.D(67) == 1 ? BlockTableRecord.PaperSpace : BlockTableRecord.ModelSpace), blocks, records, ref i);
            }
        }

        private static BlockTableRecord Block(BlockTable blocks, string name)
        {
            var block = (BlockTableRecord)blocks.Records.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
            if (block == null)
                blocks.Records.Add(block = new BlockTableRecord { Name = name });
            return block;
        }

        /// <summary>
        /// Reads the entity at records[i] into the owner. A POLYLINE takes its VERTEXes and an INSERT
        /// its ATTRIBs, up to their SEQEND, and i is moved past them.
        /// </summary>
        private static void AddEntity(BlockTableRecord owner, BlockTable blocks, List<Record> records, ref int i)
        {
            Record r = records[i];
            Vector3d normal = r.Normal();
            Entity entity = null;
            switch (r.Type)
            {
                case "LINE":
                    entity = new Line { StartPoint = r.P(10), EndPoint = r.P(11) };
                    break;
                case "ARC":
                    entity = new Arc { Center = r.World(10, normal), Radius = r.D(40), Normal = normal, StartAngle = r.D(50) * Degrees, EndAngle = r.D(51) * Degrees };
                    break;
                case "CIRCLE":
                    entity = new Circle { Center = r.World(10, normal), Radius = r.D(40), Normal = normal };
                    break;
                case "LWPOLYLINE":
                    // Bulges (group 42), elevation (group 38) and the normal are not read here, so
                    // every segment is straight and lies at z 0. Teigha's Polyline keeps all
                    // three.
                    entity = new Polyline { Vertices = r.All(10).Zip(r.All(20), (x, y) => new Point2d(Number(x), Number(y))).ToList() };
                    break;
                case "POLYLINE":
                    // Vertex bulges (group 42) are not read either, so arc segments come out
                    // straight, unlike a drawing loaded by Teigha.
                    var vertices = Following(records, ref i, "VERTEX")
                        .Select(v => new Vertex2d { Position = new Point3d(v.D(10), v.D(20), r.D(30)), Layer = v.S(8) ?? "0", Owner = owner })
                        .ToList();
                    // Flags 8, 16 and 64 mark 3D polylines and meshes, which are skipped.
                    if (((int)r.D(70) & (8 | 16 | 64)) == 0)
                        entity = new Polyline2d { Vertices = vertices };
                    break;
                case "TEXT":
                    entity = new DBText { Position = r.P(10), TextString = r.S(1) ?? "", Rotation = r.D(50) * Degrees };
                    break;
                case "MTEXT":
                    // Group 50 is in radians here; without it, 11/21 gives the text's direction.
                    entity = new MText
                    {
                        Location = r.P(10),
                        Contents = string.Concat(r.All(3)) + r.S(1),
                        Rotation = r.S(50) != null ? r.D(50) : Math.Atan2(r.D(21), r.D(11, 1))
                    };
                    break;
                case "INSERT":
                    var reference = new BlockReference
                    {
                        Table = blocks,
                        Name = r.S(2),
                        Position = r.P(10),
                        ScaleFactors = new Scale3d(r.D(41, 1), r.D(42, 1), r.D(43, 1)),
                        Rotation = r.D(50) * Degrees
                    };
                    if (r.D(66) == 1)
                        reference.Attributes.AddRange(Following(records, ref i, "ATTRIB").Select(a => new AttributeReference
                        {
                            Position = a.P(10), TextString = a.S(1) ?? "", Rotation = a.D(50) * Degrees, Layer = a.S(8) ?? "0", Owner = owner
                        }));
                    entity = reference;
                    break;
            }
            if (entity == null)
                return;
            entity.Layer = r.S(8) ?? "0";
            entity.Owner = owner;
            owner.Entities.Add(entity);
        }

        private static List<Record> Following(List<Record> records, ref int i, string type)
        {
            var found = new List<Record>();
            while (i + 1 < records.Count && records[i + 1].Type == type)
                found.Add(records[++i]);
            if (i + 1 < records.Count && records[i + 1].Type == "SEQEND")
                i++;
            return found;
        }
    }
}
