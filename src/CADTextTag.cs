/*
 * Holds one text item read from a drawing (position, string, angle and layer), with equality based
 * on the text alone.
 */
using System;

namespace ObnoRex.CADMonomer
{
    public class CADTextTag
    {
        /// <summary>
        /// Location位置信息
        /// </summary>
        public Block_XYZ Location { get; set; }
        public Autodesk.Revit.DB.XYZ RVTLocation { get; set; }
        /// <summary>
        /// TextString信息
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// 角度
        /// </summary>
        public double Angel { get; set; }
        /// <summary>
        /// 作用域图层
        /// </summary>
        public string Layer { get; set; }
        /// <summary>
        /// Tags with the same Text are equal whatever their location, angle or layer. GetHashCode
        /// also hashes Text, so Distinct or a HashSet keeps one tag per string.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CADTextTag)
            {
                var xres = (obj as CADTextTag);
                return this.Text == xres.Text;
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Text == null ? 0 : Text.GetHashCode();
        }
    }
}
