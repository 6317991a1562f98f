using System.Collections.Generic;

namespace ObnoRex.CADMonomer
{
    /// <summary>
    /// Cad基础数据类
    /// </summary>
    public class Model
    {
        /// <summary>
        /// 图层名称找不到的Block中都有什么信息
        /// </summary>
        public string LayerName { get; set; }
        /// <summary>
        /// 所有符号类型
        /// </summary>
        public List<Block_Base> Block_Bases { get; set; }
        /// <summary>
        /// 所有CAD模型线 信息
        /// </summary>
        public List<CADModel> CADModels { get; set; }
        /// <summary>
        /// 所有Revit文字信息
        /// </summary>
        public List<CADTextTag> CADTextTags { get; set; }

    }
}
