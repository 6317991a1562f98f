using System.Linq;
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
    }
}
