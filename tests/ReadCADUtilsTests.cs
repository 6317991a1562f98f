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

            Assert.Equal(new[] { "A1", "B2", "inner" }, texts.Select(t => t.Text));
            Assert.Equal(3.2808, texts[0].Location.X, 4);
            Assert.Equal(6.5617, texts[0].Location.Y, 4);
            Assert.Equal("TXT", texts[1].Layer);
        }

        private const double Ft = 1 / 304.8;

        [Fact]
        public void ArcsCrossingZeroKeepTheirSpanInGetCADCurvesAndGetCADEntity()
        {
            string dwg = Write(new[] { "0", "ARC" }, "", Arc("ARC", 0, 0, 1000, 350, 10) + Arc("ARC", 0, 0, 1000, 30, 60));

            var curves = reader.GetCADCurves(dwg).Select(g => (Curve)g.CadCurve).ToList();
            CADRead.GetCADEntity(dwg, out var models, new[] { "ARC" });
            var arcs = models[0].CADModels.Select(m => (Curve)m.Arc).ToList();

            foreach (var read in new[] { curves, arcs })
            {
                XYZ crossing = read[0].Evaluate(0.5, true), plain = read[1].Evaluate(0.5, true);
                Assert.Equal(1000 * Ft, crossing.X, 6);
                Assert.Equal(0, crossing.Y, 6);
                Assert.Equal(Math.Cos(Math.PI / 4) * 1000 * Ft, plain.X, 6);
                Assert.Equal(Math.Sin(Math.PI / 4) * 1000 * Ft, plain.Y, 6);
            }
        }
    }
}
