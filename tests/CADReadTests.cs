/*
 * Checks how CADRead walks a written drawing. Block references are followed into their blocks and
 * into nested blocks, so curves, texts and inserts are reported at their model-space places and
 * sorted by the layer each entity is itself on. GetCADEntity builds one model per requested layer,
 * while GetAllEntityByModelSpaceToCar gathers curves, texts and block places for the layers
 * matched by a name part such as 车. CADBlockName finds the name of the block instance that holds a
 * picked Revit curve. Curve points come out in feet, while text and block locations stay in
 * drawing millimetres.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.CADMonomer;
using Xunit;
using RevitLine = Autodesk.Revit.DB.Line;
using static CADMonomer.Tests.Drawing;

namespace CADMonomer.Tests
{
    public class CADReadTests
    {
        private const double Ft = 1 / 304.8;

        /// <summary>
        /// Describes a block place as its name, X,Y rounded to 6 places, and the name of the block
        /// that holds it, which is *Model_Space at top level.
        /// </summary>
        private static string Place(Block_Base b) => $"{b.blockName} {Math.Round(b.location.X, 6)},{Math.Round(b.location.Y, 6)} {b.parentName}";

        [Fact]
        public void GetCADEntityGathersEachLayer()
        {
            string dwg = Write(new[] { "0", "DOOR", "WALL" },
                Block("M_Door", Line("0", 0, 0, 900, 0)) + Block("Tag", Circle("0", 0, 0, 100))
                + Block("Room", Insert("DOOR", "M_Door", 100, 0) + Insert("0", "Wing", 100, 0, 1, 1, 90) + Text("WALL", 10, 0, "inner") + Line("WALL", 0, 0, 1000, 0))
                + Block("Wing", Insert("DOOR", "M_Door", 10, 0, 900, 2100, 90)),
                Insert("DOOR", "M_Door", 1000, 2000, 900, 2100) + Insert("0", "Tag", 0, 0, 1, 1, 0, "WALL=W1") + Insert("0", "Room", 5000, 0)
                + Text("WALL", 0, 0, "t") + MText("WALL", 0, 0, "m") + LwPolyline("WALL", 0, 0, 1000, 0, 1000, 1000)
                + Polyline2d("WALL", 0, 0, 0, 1000) + Line("WALL", 0, 0, 0.5, 0) + Arc("WALL", 0, 0, 1000, 0, 90) + Circle("WALL", 0, 0, 500)
                + Insert("DOOR", "M_Door", 0, 0, 900, 2100, 90));

            // Inserts are expanded where they stand in drawing order, so the M_Door inside Room
            // and the one inside Wing are listed between the first and the last model-space
            // M_Door.
            CADRead.GetCADEntity(dwg, out var models, new[] { "DOOR", "WALL" });

            Assert.Equal(new[] { "DOOR", "WALL" }, models.Select(m => m.LayerName));
            Model door = models[0], wall = models[1];
            // Wing sits in Room at (100,0) turned 90°, so its M_Door at (10,0) lands at (100,10)
            // in Room and at (5100,10) in model space.
            Assert.Equal(new[] { "M_Door 1000,2000 *Model_Space", "M_Door 5100,0 Room", "M_Door 5100,10 Wing", "M_Door 0,0 *Model_Space" }, door.Block_Bases.Select(Place));
            Block_Base top = door.Block_Bases[0];
            // For an unrotated insert, wide and height equal the X and Y scales 900 and 2100, and
            // Proportion_X equals the X scale.
            Assert.Equal((900, 2100, 900, 0.0), (top.wide, top.height, top.Proportion_X, top.Rotation));
            Assert.Equal(2000 * Ft, top.RVTLocation.Y, 6);
            // Both of these inserts are turned 90° by their own rotation and report the scales
            // swapped, width 2100 and height 900, even the one inside Wing, whose total turn is
            // 180°.
            Assert.All(door.Block_Bases.Skip(2), b => Assert.Equal((2100, 900), (b.wide, b.height)));
            Assert.Equal(5100 * Ft, door.Block_Bases[1].RVTLocation.X, 6);
            // M_Door's line is on layer 0, so the DOOR inserts add no curves to DOOR.
            Assert.Empty(door.CADModels);
            // The Tag insert is on layer 0, yet it appears under WALL with text W1 from its
            // attribute written as WALL=W1; the Room and Wing inserts on layer 0 are not listed.
            Assert.Equal("Tag W1", string.Join(";", wall.Block_Bases.Select(b => b.blockName + " " + b.TextString)));
            Assert.Equal(new[] { "inner", "t", "m" }, wall.CADTextTags.Select(t => t.Text));
            // Text locations stay in millimetres: Room's text at (10,0) lies at 5010.
            Assert.Equal(5010, wall.CADTextTags[0].Location.X, 6);
            var curves = wall.CADModels;
            // Room's line comes first because Room is inserted before the model-space curves; its
            // start, 5000 mm, is given in feet.
            Assert.Equal(5000 * Ft, curves[0].CadCurve.GetEndPoint(0).X, 6);
            // The light polyline keeps all three vertices, and the 2D polyline gives its second
            // vertex at 1000 mm, in feet.
            Assert.Equal(3, curves[1].CadPolyLine.GetCoordinates().Count);
            Assert.Equal(1000 * Ft, curves[2].CadPolyLine.GetCoordinates()[1].Y, 6);
            // The 0.5 mm line still gives a model, but one with no CadCurve.
            Assert.Null(curves[3].CadCurve);
            Assert.Equal(1000 * Ft, curves[4].Arc.Radius, 6);
            Assert.Equal(500 * Ft, curves[5].Arc.Radius, 6);
            // Six curves: Tag's circle and M_Door's line, both on layer 0, are not counted.
            Assert.Equal(6, curves.Count);

            // With no layers named, no models are returned.
            CADRead.GetCADEntity(dwg, out var none);
            Assert.Empty(none);
        }

        [Fact]
        public void GetAllEntityByModelSpaceToCarGroupsParkingLayers()
        {
            // P holds a polyline, a text and a Q insert, all on 车位; P itself is inserted once on
            // 车位 and once on WALL.
            string dwg = Write(new[] { "0", "车位", "车道", "WALL" },
                Block("P", LwPolyline("车位", 0, 0, 2500, 0, 2500, 5000) + Text("车位", 10, 0, "P1") + Insert("车位", "Q", 10, 0, 1, 1, 90)) + Block("Q", Text("车位", 5, 0, "Q1")),
                Insert("车位", "P", 1000, 0) + Line("车道", 0, 0, 1000, 0) + Arc("车道", 0, 0, 1000, 350, 10)
                + Line("WALL", 0, 0, 1000, 0) + Text("车道", 0, 0, "lane") + Insert("WALL", "P", 0, 9000));

            CADRead.GetAllEntityByModelSpaceToCar(dwg, out var groups, out var texts, out var blocks, new[] { "车" });

            // The P insert on WALL is not listed, but the Q inside it, being on 车位, is; Q at
            // (10,0) in P lands at X 1010 under the first P.
            Assert.Equal(new[] { "P 1000,0 *Model_Space", "Q 1010,0 P", "Q 10,9000 P" }, blocks.Select(Place));
            // Texts are gathered through both P inserts, in millimetres: Q1 at (5,0) in Q, which
            // is turned 90°, gives X 1010, and X 10 under the P at (0,9000).
            Assert.Equal(new[] { "P1 1010", "Q1 1010", "lane 0", "P1 10", "Q1 10" }, texts.Select(t => $"{t.Text} {Math.Round(t.Location.X, 6)}"));
            // Four groups of one curve each: the first P's polyline, the 车道 line, the 车道 arc and
            // the second P's polyline; the WALL line is left out.
            Assert.Equal(new[] { 1, 1, 1, 1 }, groups.Select(g => g.Count));
            Assert.Equal(1000 * Ft, groups[0][0].CadPolyLine.GetCoordinates()[0].X, 6);
            // The arc runs from 350° to 10° across 0°, so its midpoint lies at X 1000 mm.
            Assert.Equal(1000 * Ft, groups[2][0].Arc.Evaluate(0.5, true).X, 6);
            Assert.Equal(9000 * Ft, groups[3][0].CadPolyLine.GetCoordinates()[0].Y, 6);
        }

        [Fact]
        public void CADBlockNameNamesThePickedBlock()
        {
            var document = new Document();
            var door = new GraphicsStyle(document, "A-DOOR");
            var wall = new GraphicsStyle(document, "A-WALL");
            // Builds a block instance whose element is named with the layer name, a dot and the
            // block name, and which carries the layer's style.
            GeometryInstance Instance(GraphicsStyle layer, string name, params GeometryObject[] content) =>
                new GeometryInstance(new Element(document) { Name = layer.Name + "." + name }, new GeometryElement(content)) { GraphicsStyleId = layer.Id };
            RevitLine leaf = RevitLine.CreateBound(new XYZ(0, 0, 0), new XYZ(3, 0, 0)), nestedLeaf = RevitLine.CreateBound(new XYZ(0, 0, 0), new XYZ(2, 0, 0));
            leaf.GraphicsStyleId = nestedLeaf.GraphicsStyleId = door.Id;
            var drawing = new GeometryInstance(new Element(document) { Name = "plan.dxf" }, new GeometryElement(new GeometryObject[]
            {
                Instance(wall, "Wall", RevitLine.CreateBound(new XYZ(0, 0, 0), new XYZ(1, 0, 0))), Instance(door, "M_Door", leaf),
                Instance(wall, "Room", Instance(door, "M_Door2", nestedLeaf))
            }));
            // The import's geometry is one drawing instance holding a wall instance, an M_Door
            // instance with leaf, and a Room instance that nests M_Door2.
            var import = new ImportInstance(document, new CADLinkType(document, "plan.dxf", 2), true, new GeometryElement(new[] { drawing }));

            Assert.Equal("M_Door", CADRead.CADBlockName(document, new Reference(import, leaf), "M_Door"));
            // For a curve inside a nested instance, the result is that instance's own name,
            // M_Door2, not the name passed in.
            Assert.Equal("M_Door2", CADRead.CADBlockName(document, new Reference(import, nestedLeaf), "M_Door"));
            // A reference to a Wall rather than to an import gives null and prints two lines: one
            // naming the picked type, Autodesk.Revit.DB.Wall Walls, and one naming the expected
            // block M_Door.
            string shown = Output(() => Assert.Null(CADRead.CADBlockName(document, new Reference(new Wall(document)), "M_Door")));
            Assert.Equal("提示: 请选择CAD图层！目前选择的图层类型是：Autodesk.Revit.DB.Wall Walls\n晴川提示: 拾取有误,检查拾取是否是M_Door块。\n", shown);
        }
    }
}
