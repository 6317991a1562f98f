using System;
using Autodesk.Revit.DB;

namespace ObnoRex.CADMonomer.Column
{
    /// <summary>
    /// 从CAD读取出的线数据
    /// </summary>
    public class CADGeometryModel
    {
        /// <summary>
        /// 多线段集合
        /// </summary>
        public PolyLine CadPolyLine { get; internal set; }

        /// <summary>
        /// 图层名
        /// </summary>
        public string LayerName { get; internal set; }

        /// <summary>
        /// 线 弧线 圆等集合
        /// </summary>
        public Autodesk.Revit.DB.Curve CadCurve { get; internal set; }
    }

    /// <summary>
    /// CAD轴网名
    /// </summary>
    public class CADTextModel
    {
        /// <summary>
        /// Equality compares only Text; location, angle and layer are ignored.
        /// </summary>
        public XYZ Location { get; set; }
        public string Text { get; set; }
        public double Angel { get; set; }
        public string Layer { get; set; }

        /// <summary>
        /// GetHashCode follows Text too, so equal texts meet in sets and dictionaries.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CADTextModel)
            {
                return this.Text == (obj as CADTextModel).Text;
            }
            else
            {
                return base.Equals(obj);
            }

        }

        public override int GetHashCode()
        {
            return Text == null ? 0 : Text.GetHashCode();
        }
    }
}
