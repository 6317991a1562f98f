/*
 * Runs the command through RevitHost.Program.Main with drawing paths and flags as arguments, and
 * compares what it prints against the expected prompt line and result.
 */
using ObnoRex.CADMonomer;
using Xunit;
using static CADMonomer.Tests.Drawing;

namespace CADMonomer.Tests
{
    /// <summary>
    /// CmdTestCAD, joined as examples/RevitHost joins it.
    /// </summary>
    public class CommandTests
    {
        private static string Run(params string[] args) => Output(() => RevitHost.Program.Main(args));

        [Fact]
        public void CommandShowsTheTextCountOfThePickedLink()
        {
            string other = Write(new[] { "0" }, "", Text("0", 0, 0, "other"));
            // The expected count of 3 is a, b and the TAG block's text, though TAG is never
            // inserted; the first drawing's text is not counted.
            string picked = Write(new[] { "0" }, Block("TAG", Text("0", 0, 0, "in block")), Text("0", 0, 0, "a") + MText("0", 0, 0, "b"));

            Assert.Equal("x: 3\nSucceeded\n", Run(other, picked));
        }

        [Fact]
        public void CommandTurnsAwayWrongPicks()
        {
            string plan = Write(new[] { "0" }, "", Text("0", 0, 0, "a"));

            // With no arguments there is no open document.
            Assert.Equal("提示: 请打开一个文档操作！\nCancelled\n", Run());
            Assert.Equal("提示: 请选择CAD图层！目前选择的图层类型是：Autodesk.Revit.DB.Wall Walls\nCancelled\n", Run(plan, "--other"));
            Assert.Equal("x: 请使用链接CAD功能\nSucceeded\n", Run(plan, "--imported"));
        }
    }
}
