using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
namespace ObnoRex.CADMonomer
{
    /// <summary>
    /// CAD数据类
    /// </summary>
    public class CADModel
    {
        /// <summary>
        /// 弧线
        /// </summary>
        public Arc Arc { get; set; }
        /// <summary>
        /// CAD 折线
        /// </summary>
        public PolyLine CadPolyLine { get; internal set; }
        /// <summary>
        /// 图层名
        /// </summary>
        public string LayerName { get; internal set; }
        /// <summary>
        /// 线
        /// </summary>
        public Curve CadCurve { get; internal set; }
    }
}
