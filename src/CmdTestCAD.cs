/*
 * A Revit external command that asks the user to pick a linked CAD drawing and finds its file path
 * through ReadCADUtils. It then reports how many text items GetCADTextInfo reads from that file.
 * Execute stores the application and document in fields, and CreateModelCurveArray works on the
 * model through doc. In manual transaction mode any helper that edits the model has to run inside
 * a Transaction.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Convert = System.Convert;
using Grid = Autodesk.Revit.DB.Grid;

namespace ObnoRex.CADMonomer
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual), Journaling(JournalingMode.NoCommandData)]
    public class CmdTestCAD : IExternalCommand
    {
        #region <<成员变量>>
        private Application app;
        private Document doc;
        #endregion
        #region <<方法>>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region <<获取Application，Document, 检测是否选中了CAD图，获取Cad的Unit  获取链接CAD的路径 >>
            // Each level is checked in turn, so no null is dereferenced; without a document the
            // command returns Cancelled and leaves the model untouched.
            if (commandData.Application == null || commandData.Application.ActiveUIDocument == null || commandData.Application.ActiveUIDocument.Document == null)
            {
                TaskDialog.Show("提示", "请打开一个文档操作！");
                return Result.Cancelled;
            }
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            app = commandData.Application.Application;
            doc = uiDoc.Document;
            #region <<选中CAD图纸>>
            // PointOnElement lets the user click geometry inside the drawing, and the reference
            // resolves to the whole ImportInstance element.
            Reference reference = uiDoc.Selection.PickObject(ObjectType.PointOnElement, "请选择CAD轴网图层！");
            Element element = doc.GetElement(reference);
            ImportInstance importInstance = element as ImportInstance;
            //是不是CAd图纸
            if (!(element is ImportInstance))
            {
                TaskDialog.Show("提示", "请选择CAD图层！目前选择的图层类型是：" + element.ToString() + " " + element.Category.Name);
                return Result.Cancelled;
            }
            //是不是链接CAD
            if (!importInstance.IsLinked)
            {
                // An imported rather than linked drawing gets a message, but the command still
                // returns Succeeded.
                TaskDialog.Show("x", "请使用链接CAD功能");
                return Result.Succeeded;
            }
            #endregion
            #endregion
            // The path comes from the type of the picked instance, so with several drawings linked
            // the picked one is read.
            ElementId id = importInstance.GetTypeId();
            ReadCADUtils readCADUtils = new ReadCADUtils();
            string str = readCADUtils.GetCADPath(id, doc);
            var list = readCADUtils.GetCADTextInfo(str);
            // Only the count is shown; the items themselves are not kept.
            TaskDialog.Show("x", list.Count + "");
            return Result.Succeeded;
        }

        #region CAD仅提取图形数据
        /// <summary>
        /// 在该层上创建 曲线 并组合
        /// </summary>
        /// <param name="curveArray"></param>
        /// <param name="normal"></param>
        /// <param name="point"></param>
        private void CreateModelCurveArray(CurveArray curveArray, XYZ normal, XYZ point)
        {
            // An empty array opens no transaction and is left as it is.
            if (curveArray.Size > 0)
            {
                Transaction tx = new Transaction(doc);
                tx.Start("绘制模型线");
                // Any failure while building the sketch plane or curves is swallowed and the
                // transaction is still committed. The array is cleared afterwards either way, so
                // the caller can refill it.
                try
                {
                    Plane plane = Plane.CreateByNormalAndOrigin(normal, point);
                    SketchPlane sketchPlane = SketchPlane.Create(doc, plane);
                    ModelCurveArray modelCurveArray = doc.Create.NewModelCurveArray(curveArray, sketchPlane);
                }
                catch
                {
                }
                tx.Commit();
                curveArray.Clear();
            }
        }
        /// <summary>
        /// 创建新的线
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        private Autodesk.Revit.DB.Line TransformLine(Transform transform, Autodesk.Revit.DB.Line line)
        {
            // Both end points are mapped through the transform and a new bound line is built from
            // them.
            XYZ p = transform.OfPoint(line.GetEndPoint(0));
            XYZ q = transform.OfPoint(line.GetEndPoint(1));
            return Autodesk.Revit.DB.Line.CreateBound(p, q);
        }
        private Autodesk.Revit.DB.Line createXLine(double startX, double endX, double yPoint)
        {
            // Line parallel to X at z = 0: createXLine(0, 10, 5) runs from (0, 5, 0) to (10, 5,
            // 0).
            return Line.CreateBound(new XYZ(startX, yPoint, 0), new XYZ(endX, yPoint, 0));
        }
        private Autodesk.Revit.DB.Line createYLine(double startY, double endY, double xPoint)
        {
            // Line parallel to Y at z = 0: createYLine(0, 10, 5) runs from (5, 0, 0) to (5, 10,
            // 0).
            return Line.CreateBound(new XYZ(xPoint, startY, 0), new XYZ(xPoint, endY, 0));
        }
        #endregion
        /// <summary>
        /// добавление плана на указанный вид и этаж
        /// </summary>
        /// <param name="RevitDoc"></param>
        /// <param name="level"></param>
        private void CreateView(Document RevitDoc, Level level)
        {
            ElementClassFilter viewFamilyTypeFilter = new ElementClassFilter(typeof(ViewFamilyType));
            FilteredElementCollector collector = new FilteredElementCollector(RevitDoc);
            collector = collector.WherePasses(viewFamilyTypeFilter);
            // One plan is created on the level for every floor-plan or structural-plan view type,
            // so several such types give several views. The caller must have a transaction open.
            foreach (ViewFamilyType v in collector)
            {
                if (v.ViewFamily == ViewFamily.FloorPlan || v.ViewFamily == ViewFamily.StructuralPlan)
                {
                    ViewPlan viewPlan = ViewPlan.Create(RevitDoc, v.Id, level.Id);
                }
            }
        }
        #endregion
    }
}
