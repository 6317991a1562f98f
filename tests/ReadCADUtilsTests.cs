/*
 * Checks ReadCADUtils and CADRead against small drawings from Drawing: layers, texts, curves, axis
 * labels, windows, grids, blocks and link paths. Drawings are written in millimetres and read back
 * in feet. Expected positions are therefore multiples of Ft; for example, 1000 becomes 3.2808.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.CADMonomer;
using Xunit;
using static CADMonomer.Tests.Drawing;

namespace CADMonomer.Tests
{
    public class ReadCADUtilsTests
    {
        private readonly ReadCADUtils reader = new ReadCADUtils();

        [Fact]
        public void GetLayerNameListsEveryLayerInTableOrder()
        {
            string dwg = Write(new[] { "0", "AXIS", "WALL" }, "", Line("WALL", 0, 0, 1000, 0));

            Assert.Equal(new[] { "0", "AXIS", "WALL" }, reader.GetLayerName(dwg));
        }

        [Fact]
        public void GetCADTextInfoReadsTextsOfEveryBlockRecordInFeet()
        {
            string dwg = Write(new[] { "0", "TXT" }, Block("TAG", Text("TXT", 10, 20, "inner")),
                Text("TXT", 1000, 2000, "A1") + MText("TXT", 0, 0, "B2") + Insert("TXT", "TAG", 5000, 0));

            var texts = reader.GetCADTextInfo(dwg);

            // Entity texts come first in drawing order, then block texts. "inner" appears once
            // although TAG is inserted, so block content is read per block record, not per
            // reference.
            Assert.Equal(new[] { "A1", "B2", "inner" }, texts.Select(t => t.Text));
            // 1000 / 304.8 = 3.2808 and 2000 / 304.8 = 6.5617.
            Assert.Equal(3.2808, texts[0].Location.X, 4);
            Assert.Equal(6.5617, texts[0].Location.Y, 4);
            Assert.Equal("TXT", texts[1].Layer);
        }

        /// <summary>
        /// Converts millimetres to feet: 1 / 304.8.
        /// </summary>
        private const double Ft = 1 / 304.8;

        [Fact]
        public void ArcsCrossingZeroKeepTheirSpanInGetCADCurvesAndGetCADEntity()
        {
            // The first arc runs from 350° to 10°, across zero. Its midpoint must lie at 0°, which
            // is (1000*Ft, 0), and not at 180°. The second arc has its midpoint at 45°.
            string dwg = Write(new[] { "0", "ARC" }, "", Arc("ARC", 0, 0, 1000, 350, 10) + Arc("ARC", 0, 0, 1000, 30, 60));

            var curves = reader.GetCADCurves(dwg).Select(g => (Curve)g.CadCurve).ToList();
            // Only the ARC layer is asked for, so models[0] holds its arcs.
            CADRead.GetCADEntity(dwg, out var models, new[] { "ARC" });
            var arcs = models[0].CADModels.Select(m => (Curve)m.Arc).ToList();

            foreach (var read in new[] { curves, arcs })
            {
                // Normalized parameter 0.5 is the arc's angular midpoint.
                XYZ crossing = read[0].Evaluate(0.5, true), plain = read[1].Evaluate(0.5, true);
                Assert.Equal(1000 * Ft, crossing.X, 6);
                Assert.Equal(0, crossing.Y, 6);
                Assert.Equal(Math.Cos(Math.PI / 4) * 1000 * Ft, plain.X, 6);
                Assert.Equal(Math.Sin(Math.PI / 4) * 1000 * Ft, plain.Y, 6);
            }
        }

        [Fact]
        public void GetCADPathGivesTheLinkedFile()
        {
            var document = new Document();
            // A second link is created so that the path must come from the given Id and not from
            // the first link.
            new CADLinkType(document, "/plans/a.dxf", 2);
            var link = new CADLinkType(document, "/plans/b.dxf", 2);

            Assert.Equal("/plans/b.dxf", reader.GetCADPath(link.Id, document));
            Assert.Equal("/plans/b.dxf", CADRead.GetCADPath(link.Id, document));
        }

        [Fact]
        public void GetAxisInfoReadsLabelsAndLinesOfAxisLayers()
        {
            // Only the insert with attributes yields a label, and its "A" and "1" join into "A1"
            // at the insert point. Nothing on the lowercase "axis" layer is read, so layer
            // matching here is case sensitive.
            string dwg = Write(new[] { "0", "AXIS", "DIM-AXIS", "axis" }, Block("BUBBLE", Circle("0", 0, 0, 400)),
                Insert("AXIS", "BUBBLE", 1000, 2000, 1, 1, 0, "AXIS=A", "AXIS=1") + Insert("AXIS", "BUBBLE", 3000, 0)
                + Line("DIM-AXIS", 0, 0, 5000, 0) + Arc("AXIS", 0, 0, 1000, 350, 10) + LwPolyline("AXIS", 0, 0, 1000, 0, 1000, 1000)
                + Line("axis", 0, 0, 1000, 0) + Insert("axis", "BUBBLE", 0, 0, 1, 1, 0, "axis=B"));

            var texts = reader.GetAxisInfo(dwg, out var textsOut, out var geometry);

            Assert.Same(texts, textsOut);
            var label = Assert.Single(texts);
            Assert.Equal("A1", label.Text);
            Assert.Equal(3.2808, label.Location.X, 4);
            Assert.Equal(6.5617, label.Location.Y, 4);
            // Curves keep drawing order: the DIM-AXIS line, then the AXIS arc and polyline.
            Assert.Equal(new[] { "DIM-AXIS", "AXIS", "AXIS" }, geometry.Select(g => g.LayerName));
            Assert.Equal(5000 * Ft, geometry[0].CadCurve.Length, 6);
            Assert.Equal(1000 * Ft, geometry[1].CadCurve.Evaluate(0.5, true).X, 6);
            Assert.Equal(3, geometry[2].CadPolyLine.GetCoordinates().Count);
        }

        [Fact]
        public void GetWindowInfoMatchesExactNamesOrTheirFirstNineCharacters()
        {
            // The first insert has X scale 900 and a 90° rotation, which are read back as width
            // and radians.
            string dwg = Write(new[] { "0", "WINDOW" }, Block("M_Window_900", "") + Block("M_Window_1200", "") + Block("C1", "") + Block("C12", ""),
                Insert("WINDOW", "M_Window_900", 1000, 0, 900, 1, 90) + Insert("WINDOW", "M_Window_1200", 2000, 0, 1200)
                + Insert("0", "M_Window_900", 0, 0) + Insert("WINDOW", "C12", 0, 0));

            // Exact mode skips the same block on layer 0.
            reader.GetWindowInfo(dwg, out var exact, "M_Window_900", "WINDOW", false);
            // Automatic mode compares the first nine characters, "M_Window_", so M_Window_1200
            // matches too.
            reader.GetWindowInfo(dwg, out var automatic, "M_Window_900", "WINDOW", true);
            // "C1" is shorter than nine characters yet matches C12, and layer "WIN" matches WINDOW
            // as a part of it.
            reader.GetWindowInfo(dwg, out var shortName, "C1", "WIN", true);

            var window = Assert.Single(exact);
            Assert.Equal("M_Window_900", window.blockName);
            Assert.Equal(1000 * Ft, window.location.X, 6);
            Assert.Equal(900, window.wide);
            Assert.Equal(Math.PI / 2, window.Rotation, 6);
            Assert.Equal(new[] { "M_Window_900", "M_Window_1200" }, automatic.Select(w => w.blockName));
            Assert.Equal(new[] { "C12" }, shortName.Select(w => w.blockName));
        }

        [Fact]
        public void GetCADTextInfoByLayerNameKeepsOneLayerAndPlainText()
        {
            string dwg = Write(new[] { "0", "TXT", "TXT2" }, Block("TAG", Text("TXT", 10, 20, "inner")),
                MText("TXT", 1000, 0, @"{\fArial;Room}\P101 \S1/2;") + Text("TXT2", 0, 0, "other"));

            // TXT2 is left out although it contains "TXT", so the layer must match exactly. The
            // block text on TXT is kept.
            var texts = reader.GetCADTextInfoByLayerName(dwg, "TXT");

            Assert.Equal(new[] { "Room\n101 1/2", "inner" }, texts.Select(t => t.Text));
            Assert.Equal(1000 * Ft, texts[0].Location.X, 6);
        }

        [Fact]
        public void GetCADGridFindsBlocksByASliceOfTheName()
        {
            string dwg = Write(new[] { "0", "AXIS-GRID", "WALL" }, Block("AXIS_NO2", "") + Block("BUB", ""),
                Insert("AXIS-GRID", "AXIS_NO2", 1000, 0) + Insert("AXIS-GRID", "BUB", 0, 1000) + Insert("WALL", "AXIS_NO2", 0, 0));

            // "GRID" matches layer AXIS-GRID as a part of it, so the AXIS_NO2 insert on WALL is
            // excluded.
            var grid = reader.GetCADGrid(dwg, "XAXIS_NO1", "GRID");
            var shortName = reader.GetCADGrid(dwg, "BUB", "GRID");

            Assert.Equal(1000 * Ft, Assert.Single(grid).Location.X, 6);
            Assert.Equal(1000 * Ft, Assert.Single(shortName).Location.Y, 6);
        }

        [Fact]
        public void GetCADCurvesFiltersByExactLayerNames()
        {
            string dwg = Write(new[] { "0", "WALL", "WALL2" }, Block("B", Line("WALL", 0, 0, 100, 0)),
                Line("WALL", 0, 0, 1000, 0) + LwPolyline("WALL2", 0, 0, 1000, 0) + Arc("WALL2", 0, 0, 1000, 0, 90) + Text("WALL", 0, 0, "t"));

            // The line inside block B counts as well, while the text and the WALL2 curves do not.
            var wall = reader.GetCADCurves(dwg, new[] { "WALL" });
            var all = reader.GetCADCurves(dwg);

            Assert.Equal(2, wall.Count);
            Assert.Equal(100 * Ft, wall[1].CadCurve.Length, 6);
            // All four curves are returned, block line included, and the polyline comes second.
            Assert.Equal(4, all.Count);
            Assert.NotNull(all[1].CadPolyLine);
        }

        [Fact]
        public void GetAllBlocksFiltersByNameAndLayerParts()
        {
            string dwg = Write(new[] { "0", "DOOR", "WINDOW" }, Block("M_Door", "") + Block("M_Window", ""),
                Insert("DOOR", "M_Door", 1000, 0, 900) + Insert("WINDOW", "M_Window", 0, 0) + Insert("DOOR", "M_Window", 0, 0));

            reader.GetAllBlocks(dwg, out var all);
            // "Window" matches M_Window on either layer.
            reader.GetAllBlocks(dwg, out var windows, "Window");
            // A null name means no name filter, and "OO" picks the DOOR layer.
            reader.GetAllBlocks(dwg, out var onDoor, null, "OO");

            Assert.Equal(3, all.Count);
            // Width is read from the insert's X scale, 900.
            Assert.Equal(900, all[0].wide);
            Assert.Equal(1000 * Ft, all[0].location.X, 6);
            Assert.Equal(2, windows.Count);
            Assert.Equal(new[] { "M_Door", "M_Window" }, onDoor.Select(b => b.blockName));
        }
    }
}
