/*
 * Carries one block reference read from a DWG for column placement. The block reader in
 * ColumnReadCADUtils fills location, blockName, layerName and parentName; location holds plan X
 * and Y with Z set to 0.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Teigha.Geometry;

namespace ObnoRex.CADMonomer.Column
{
    public class ColumnData
    {
        /// <summary>
        /// 标高
        /// </summary>
        public double height { get; set; }


        public string classid { get; set; }


        public double angle { get; set; }

        public string layerName { get; set; }
        public string blockName { get; set; }
        public string parentName { get; set; }
        public Point3d location { get; set; }

        public double width { get; set; }
        public double thickness { get; set; }
        public string objectId { get; set; }
        public string id { get; set; }
        public string blockId { get; set; }
    }
}
