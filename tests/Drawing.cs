/*
 * Builds minimal ASCII DXF files from group code/value pieces and captures console output for the
 * tests. Each piece builder returns text ending in '|'. Write places these pieces into the TABLES,
 * BLOCKS and ENTITIES sections, turns every '|' into a newline and saves the result under a fresh
 * temporary name. Insert sets code 66 only when attributes follow and splits each attribute on
 * '='. Test parallelization is disabled because Output swaps Console.Out, which the whole process
 * shares.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CADMonomer.Tests
{
    /// <summary>
    /// Writes small ASCII DXF drawings for the tests. Each piece is group code/value pairs joined by '|'.
    /// </summary>
    internal static class Drawing
    {
        /// <summary>
        /// Each layer becomes one LAYER entry with flags 70 set to 0. For example, layers {"0"}
        /// give "0|LAYER|2|0|70|0|". The blocks and entities arguments go straight before
        /// "0|ENDSEC", so they must be empty or end with '|'.
        /// </summary>
        public static string Write(string[] layers, string blocks, string entities)
        {
            string text = "0|SECTION|2|TABLES|0|TABLE|2|LAYER|" + string.Concat(layers.Select(l => "0|LAYER|2|" + l + "|70|0|"))
                + "0|ENDTAB|0|ENDSEC|0|SECTION|2|BLOCKS|" + blocks + "0|ENDSEC|0|SECTION|2|ENTITIES|" + entities + "0|ENDSEC|0|EOF";
            // A new Guid on each call gives every drawing its own file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
            // Names and texts must not contain '|', since each one becomes a line break. The
            // trailing newline ends the EOF line.
            File.WriteAllText(path, text.Replace('|', '\n') + "\n");
            return path;
        }

        /// <summary>
        /// What the action writes to standard output, where the host's dialogs go.
        /// </summary>
        public static string Output(Action action)
        {
            var output = new StringWriter();
            // The current writer is kept so it can be put back afterwards.
            TextWriter standard = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restoring in finally means a throwing action still leaves the console as it was.
                Console.SetOut(standard);
            }
            // Carriage returns are stripped so expected strings can use '\n' on any platform.
            return output.ToString().Replace("\r", "");
        }

        /// <summary>
        /// Block headers always sit on layer 0. Invariant formatting keeps '.' as the decimal point
        /// in any culture, as DXF values need.
        /// </summary>
        public static string Block(string name, string entities, double x = 0, double y = 0) =>
            FormattableString.Invariant($"0|BLOCK|8|0|2|{name}|70|0|10|{x}|20|{y}|30|0|{entities}0|ENDBLK|");

        public static string Line(string layer, double x1, double y1, double x2, double y2) =>
            FormattableString.Invariant($"0|LINE|8|{layer}|10|{x1}|20|{y1}|30|0|11|{x2}|21|{y2}|31|0|");

        public static string Arc(string layer, double x, double y, double r, double start, double end) =>
            FormattableString.Invariant($"0|ARC|8|{layer}|10|{x}|20|{y}|30|0|40|{r}|50|{start}|51|{end}|");

        public static string Circle(string layer, double x, double y, double r) =>
            FormattableString.Invariant($"0|CIRCLE|8|{layer}|10|{x}|20|{y}|30|0|40|{r}|");

        /// <summary>
        /// xy holds flat x,y pairs, and the vertex count is xy.Length / 2. For example, (0,0,
        /// 1000,0, 1000,1000) gives 3 vertices, and an odd trailing value is dropped.
        /// </summary>
        public static string LwPolyline(string layer, params double[] xy) =>
            $"0|LWPOLYLINE|8|{layer}|90|{xy.Length / 2}|70|0|" + string.Concat(Enumerable.Range(0, xy.Length / 2).Select(i => FormattableString.Invariant($"10|{xy[2 * i]}|20|{xy[2 * i + 1]}|")));

        /// <summary>
        /// Code 66 set to 1 says that VERTEX entities follow, one per pair, until SEQEND.
        /// </summary>
        public static string Polyline2d(string layer, params double[] xy) =>
            $"0|POLYLINE|8|{layer}|66|1|10|0|20|0|30|0|70|0|" + string.Concat(Enumerable.Range(0, xy.Length / 2).Select(i => FormattableString.Invariant($"0|VERTEX|8|{layer}|10|{xy[2 * i]}|20|{xy[2 * i + 1]}|30|0|"))) + "0|SEQEND|";

        /// <summary>
        /// Height is fixed at 250 and the angle goes in code 50.
        /// </summary>
        public static string Text(string layer, double x, double y, string text, double angle = 0) =>
            FormattableString.Invariant($"0|TEXT|8|{layer}|10|{x}|20|{y}|30|0|40|250|1|{text}|50|{angle}|");

        public static string MText(string layer, double x, double y, string text) =>
            FormattableString.Invariant($"0|MTEXT|8|{layer}|10|{x}|20|{y}|30|0|40|250|1|{text}|");

        /// <summary>
        /// A block reference; each attribute is "layer=text".
        /// </summary>
        public static string Insert(string layer, string block, double x, double y, double scaleX = 1, double scaleY = 1, double angle = 0, params string[] attributes) =>
            FormattableString.Invariant($"0|INSERT|8|{layer}|66|{(attributes.Length > 0 ? 1 : 0)}|2|{block}|10|{x}|20|{y}|30|0|41|{scaleX}|42|{scaleY}|43|1|50|{angle}|")
            + (attributes.Length == 0 ? "" : string.Concat(attributes.Select(a => FormattableString.Invariant($"0|ATTRIB|8|{a.Split('=')[0]}|10|{x}|20|{y}|30|0|40|250|1|{a.Split('=')[1]}|2|TAG|70|0|"))) + "0|SEQEND|");
    }
}
