/*
 * Checks ColumnReadCADUtils on written drawings. Arcs on chosen layers are gathered through nested
 * block inserts, with their end points in model-space millimetres. Block inserts are listed with
 * their places, layers and parents, and the drawing services can be started.
 */
using System.Linq;
using ObnoRex.CADMonomer;
using ObnoRex.CADMonomer.Column;
using Xunit;
using static CADMonomer.Tests.Drawing;

namespace CADMonomer.Tests
{
    public class ColumnReadCADUtilsTests
    {
        [Fact]
        public void ArcsBecomeChordsPlacedThroughTheirBlocks()
        {
            string dwg = Write(new[] { "0", "COL", "OTHER" },
                Block("B", Arc("COL", 0, 0, 100, 0, 180) + Insert("0", "C", 10, 0, 1, 1, 90)) + Block("C", Arc("COL", 0, 0, 50, 0, 90)),
                Arc("COL", 0, 0, 1000, 0, 90) + Insert("0", "B", 1000, 0) + Arc("OTHER", 0, 0, 1000, 0, 90));

            var arcs = ColumnReadCADUtils.GetAllEntityByModelSpace_ARC(dwg, out var arcsOut, new[] { "COL" });

            Assert.Same(arcs, arcsOut);
            var ends = arcs.Select(a => (a.CadCurve.GetEndPoint(0), a.CadCurve.GetEndPoint(1)))
                .Select(e => new[] { e.Item1.X, e.Item1.Y, e.Item2.X, e.Item2.Y }.Select(v => System.Math.Round(v, 6)).ToArray());
            // Each curve runs from the arc's end-angle point to its start-angle point; C's quarter
            // arc, turned 90° in B at (10,0), goes from (960,0) to (1010,50).
            Assert.Equal(new[]
            {
                new double[] { 0, 1000, 1000, 0 },
                new double[] { 900, 0, 1100, 0 },
                new double[] { 960, 0, 1010, 50 }
            }, ends);
            // Without a layer list, all four arcs are gathered, the one on OTHER included.
            Assert.Equal(4, ColumnReadCADUtils.GetAllEntityByModelSpace_ARC(dwg, out _).Count);
        }

        [Fact]
        public void BlocksAreListedAtTheirModelSpacePlaces()
        {
            string dwg = Write(new[] { "0", "COL", "WALL" }, Block("B", Insert("COL", "C", 10, 0, 1, 1, 90)) + Block("C", Insert("0", "D", 1, 0)) + Block("D", ""),
                Insert("COL", "B", 100, 0) + Insert("WALL", "B", 0, 500, 1, 1, 90));

            var all = new ColumnReadCADUtils().GetAllBlocksByBlock(dwg);
            var columns = new ColumnReadCADUtils().GetAllBlocksByBlock(dwg, new[] { "COL" });

            // Rotations compose: under the B turned 90°, C is turned as well, so D at (1,0) in C
            // lands at (-1,510).
            Assert.Equal(new[] { "B 100,0 COL *Model_Space", "C 110,0 COL B", "D 110,1 0 C", "B 0,500 WALL *Model_Space", "C 0,510 COL B", "D -1,510 0 C" },
                all.Select(c => $"{c.blockName} {System.Math.Round(c.location.X, 6)},{System.Math.Round(c.location.Y, 6)} {c.layerName} {c.parentName}"));
            // Only inserts on COL are listed, yet the C inside the B inserted on WALL still
            // counts.
            Assert.Equal(new[] { "B", "C", "C" }, columns.Select(c => c.blockName));
        }

        [Fact]
        public void DrawingServicesStart()
        {
            // Passes as long as starting does not throw.
            new CADConvert().start();
        }
    }
}
