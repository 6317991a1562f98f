/*
 * Carries one block reference read from a drawing: its name, its insertion point in feet, its
 * width from a scale factor, and its rotation.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.CADMonomer
{
    public class WDdata  //提取的门或者窗的数据包括块的名字，块的位置信息（XYZ）块在X轴还是Y轴方向上的放大比例，这样获取到块的宽度信息；
    {
        public string blockName { get; set; }

        public XYZ location { get; set; }

        public double wide { get; set; }

        public double height { get; set; }

        public double length { get; set; }

        public double Rotation { get; set; }
    }
}
