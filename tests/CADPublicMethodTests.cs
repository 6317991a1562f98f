/*
 * Checks the public helpers that bring drawing data into Revit. Curves read from a written drawing
 * become Revit lines and arcs, and points and single curves are moved by a Revit Transform. Unit
 * helpers convert between millimetres, metres and feet. Drawings are written to a file by the
 * Drawing helpers and read back, through CADRead or through the Teigha Database, before the
 * helpers run. The last test asks whether an import instance counts as millimetres.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.CADMonomer;
using Teigha.DatabaseServices;
using Xunit;
using static CADMonomer.Tests.Drawing;
using Arc = Autodesk.Revit.DB.Arc;
using Line = Autodesk.Revit.DB.Line;

namespace CADMonomer.Tests
{
    public class CADPublicMethodTests
    {
        /// <summary>
        /// Feet per millimetre: 1000 mm gives 1000 * Ft ≈ 3.281 ft.
        /// </summary>
        private const double Ft = 1 / 304.8;

        /// <summary>
        /// Compares only X and Y, each to 3 decimal places, so Z is never checked.
        /// </summary>
        private static void AssertAt(double x, double y, XYZ point)
        {
            Assert.Equal(x, point.X, 3);
            Assert.Equal(y, point.Y, 3);
        }

        [Fact]
        public void ToRvtCurveTurnsModelsIntoRevitCurves()
        {
            // The first polyline repeats its vertex (1000,0) and the last one closes back on
            // (0,0); with the line, arc and circle this gives eight Revit curves.
            string dwg = Write(new[] { "0", "L" }, "", Drawing.Line("L", 0, 0, 1000, 0) + LwPolyline("L", 0, 0, 1000, 0, 1000, 0, 1000, 1000)
                + Drawing.Arc("L", 0, 0, 1000, 0, 90) + Circle("L", 0, 0, 500) + LwPolyline("L", 0, 0, 1000, 0, 1000, 1000, 0, 0));
            CADRead.GetCADEntity(dwg, out var models, new[] { "L" });
            Transform shift = Transform.CreateTranslation(new XYZ(10, 0, 0));

            // true reads the drawing as millimetres and false as metres; in both cases the 10 ft
            // shift is added after the unit conversion.
            var curves = models[0].CADModels.ToRvtCurve(shift, true);
            var metres = models[0].CADModels.ToRvtCurve(shift, false);

            // The repeated vertex yields no zero-length segment, so that polyline gives two lines
            // and curves[2] runs from (1000,0) to (1000,1000); the circle comes out as an Arc.
            Assert.Equal(new[] { typeof(Line), typeof(Line), typeof(Line), typeof(Arc), typeof(Arc), typeof(Line), typeof(Line), typeof(Line) }, curves.Select(c => c.GetType()));
            AssertAt(10 + 1000 * Ft, 0, curves[0].GetEndPoint(1));
            AssertAt(10 + 1000 * Ft, 0, curves[2].GetEndPoint(0));
            AssertAt(10 + 1000 * Ft, 1000 * Ft, curves[2].GetEndPoint(1));
            // Halfway along the quarter arc of radius 1000 is its 45° point, (√0.5·1000,
            // √0.5·1000) mm, here moved 10 ft in X.
            AssertAt(10 + Math.Sqrt(0.5) * 1000 * Ft, Math.Sqrt(0.5) * 1000 * Ft, curves[3].Evaluate(0.5, true));
            AssertAt(10, 0, ((Arc)curves[4]).Center);
            Assert.Equal(500 * Ft, ((Arc)curves[4]).Radius, 6);
            AssertAt(10, 0, curves[7].GetEndPoint(1));
            AssertAt(10 + 1000 / 0.3048, 0, metres[0].GetEndPoint(1));
            Assert.Equal(500 / 0.3048, ((Arc)metres[4]).Radius, 6);
        }

        [Fact]
        public void HelpersMoveDrawingDataIntoRevitCoordinates()
        {
            Transform shift = Transform.CreateTranslation(new XYZ(1, 0, 0));

            // A point is converted from millimetres before the shift: (304.8, 609.6) mm is (1, 2)
            // ft, plus 1 ft in X. A Line is only shifted, with no conversion, and a null Line
            // gives null.
            AssertAt(2, 2, new XYZ(304.8, 609.6, 0).Transform(shift));
            AssertAt(2, 0, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(1, 0, 0)).Transform(shift).GetEndPoint(1));
            Assert.Null(((Line)null).Transform(shift));
            AssertAt(1 + 1000 * Ft, 0, new XYZ(1000, 0, 0).CADLocationCovert(shift, true));
            AssertAt(1 + 1 / 0.3048, 0, new XYZ(1, 0, 0).CADLocationCovert(shift, false));
            // MillimetersToUnits divides by 304.8 and FootsToUnits multiplies by it;
            // MillimetersToFeet on an XYZ also multiplies, turning (1, 2) into (304.8, 609.6).
            Assert.Equal(1, 304.8.MillimetersToUnits(), 9);
            Assert.Equal(304.8, 1.0.FootsToUnits(), 9);
            AssertAt(304.8, 609.6, new XYZ(1, 2, 0).MillimetersToFeet());
            AssertAt(1, 0, CADPublicMethod.ConverCADPointToRevitPoint(new Teigha.Geometry.Point3d(304.8, 0, 0)));
            // An arc spanning 0 to π/2 is reported as 90, in degrees.
            Assert.Equal(90, CADPublicMethod.GetAngleToArc(Arc.Create(Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, 0)), 2, 0, Math.PI / 2)));

            using (var db = new Database(false, false))
            {
                db.ReadDwgFile(Write(new[] { "0" }, "", Drawing.Arc("0", 0, 0, 1000, 0, 90)), FileShare.Read, true, "");
                var space = (BlockTableRecord)((BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead);
                // The returned arc starts at the drawing arc's end point (0,1000) and ends at its
                // start point (1000,0), and it stays in millimetres.
                var arc = CADPublicMethod.ConvertDbArc2GeoArc3d((Teigha.DatabaseServices.Arc)space.First().GetObject(OpenMode.ForRead));
                Assert.Equal((0, 1000, 1000, 0), (Math.Round(arc.StartPoint.X, 6), Math.Round(arc.StartPoint.Y, 6), Math.Round(arc.EndPoint.X, 6), Math.Round(arc.EndPoint.Y, 6)));
            }
        }

        [Fact]
        public void GetInstacneUnitTellsMillimetreLinks()
        {
            var document = new Document();
            var millimetres = new ImportInstance(document, new CADLinkType(document, "a.dxf", 2), true);
            var detected = new ImportInstance(document, new CADLinkType(document, "b.dxf", 0), true);

            // A link type made with 2 counts as millimetres; one made with 0 does not.
            Assert.True(CADPublicMethod.GetInstacneUnit(millimetres, document));
            Assert.False(CADPublicMethod.GetInstacneUnit(detected, document));
        }
    }
}
