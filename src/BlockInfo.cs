using System.Collections.Generic;
using Teigha.Geometry;
namespace ObnoRex.CADMonomer
{
    /// <summary>
    /// 用于存储CAD点的信息 与 Taget中的点相对应
    /// </summary>
    public class Block_XYZ
    {
        public Block_XYZ()
        {

        }
        public Block_XYZ(Point3d point)
        {
            this.X = point.X;
            this.Y = point.Y;
            this.Z = point.Z;
        }
        /// <summary>
        /// Copies the vector's components as if they were a point.
        /// </summary>
        public Block_XYZ(Vector3d point)
        {
            this.X = point.X;
            this.Y = point.Y;
            this.Z = point.Z;
        }
        public Block_XYZ(double _x, double _y, double _z)
        {
            this.X = _x;
            this.Y = _y;
            this.Z = _z;
        }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public override string ToString()
        {
            // Uses current-culture number formatting.
            return string.Format("({0},{1},{2})", X, Y, Z);
        }
    }
    /// <summary>
    /// 基础块信息
    /// </summary>
    public class Block_Base
    {
        /// <summary>
        /// 轴网图块的block名
        /// </summary>
        public string blockName { get; set; }
        /// <summary>
        /// 该Block所在的图层
        /// </summary>
        public string layerName { get; set; }
        /// <summary>
        /// 父块名称
        /// </summary>
        public string parentName { get; set; }
        /// <summary>
        /// 位置
        /// </summary>
        public Block_XYZ location { get; set; }
        public Autodesk.Revit.DB.XYZ RVTLocation { get; set; }
        /// <summary>
        /// 宽
        /// </summary>
        public double wide { get; set; }
        /// <summary>
        /// 长
        /// </summary>
        public double height { get; set; }
        /// <summary>
        /// 图块旋转角度
        /// </summary>
        public double Rotation { get; set; }
        /// <summary>
        /// 图块x比例
        /// </summary>
        public double Proportion_X { get; set; }
        /// <summary>
        /// 图块y比例
        /// </summary>
        public double Proportion_Y { get; set; }
        /// <summary>
        /// 图块z比例
        /// </summary>
        public double Proportion_Z { get; set; }
        /// <summary>
        /// TextString 信息
        /// </summary>
        public string TextString { get; set; }
        /// <summary>
        /// 图块中所包含的图形
        /// </summary>
        public List<CADModel> cADModels { get; set; }
    }
}
