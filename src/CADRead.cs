/*
 * Reads CAD geometry in two ways: from a user's pick on a CAD import inside Revit, and by opening
 * the DWG file itself with Teigha. GetCADPath, GetCADDwg, CADBlockName and GetCADBlockName work on
 * the Revit side: they resolve a link's file path, and they find the block GeometryInstance behind
 * a picked reference and its name. GetCADEntity and GetAllEntityByModelSpaceToCar open the DWG and
 * walk model space. RecursiveBlockTable and collectionBlocksToCar descend into block definitions,
 * multiplying block transforms level by level and handing every non-block entity to
 * CollectionRXClass or collectionCurves. Those two convert text, polylines, lines, arcs and
 * circles into Revit-side records, and blocks become Block_Base entries sized from their scale
 * factors. RecursiveBlockTable gets its transaction through the static trans_Public, which only
 * GetCADEntity assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Teigha.DatabaseServices;
using Teigha.Geometry;

using Entity = Teigha.DatabaseServices.Entity;
using Line = Teigha.DatabaseServices.Line;
using Arc = Teigha.DatabaseServices.Arc;
using Curve = Autodesk.Revit.DB.Curve;
using Transaction = Teigha.DatabaseServices.Transaction;


namespace ObnoRex.CADMonomer
{
    /// <summary>
    /// CAD读取类
    /// </summary>
    public static class CADRead
    {
        #region CAD图元操作
        /// <summary>
        /// Holds the transaction of the GetCADEntity run in progress, so that RecursiveBlockTable
        /// can pass it to IsAttributeBloock without an extra parameter. It is assigned when each
        /// GetCADEntity transaction starts and is never cleared, so RecursiveBlockTable only works
        /// while that transaction is open. Being static, it is shared by every call.
        /// </summary>
        private static Transaction trans_Public;

        /// <summary>
        /// Resolves a CAD link type to the file path shown to users. It asks the link for its
        /// external file reference, takes the absolute model path and converts that path to text.
        /// </summary>
        public static string GetCADPath(ElementId cadLinkTypeID, Document revitDoc)
        {
            // The as-cast gives null for any element that is not a CADLinkType, and the next line
            // dereferences it, so callers must pass the id of a link type.
            CADLinkType link = revitDoc.GetElement(cadLinkTypeID) as CADLinkType;
            return ModelPathUtils.ConvertModelPathToUserVisiblePath(link.GetExternalFileReference().GetAbsolutePath());
        }

        //根据选择的CAD块获取CAD块名称
        public static GeometryInstance GetCADDwg(Document doc, Reference r)
        {
            //根据选择的模型线获取CAD文件
            Element elem = doc.GetElement(r);
            // Only a pick on an ImportInstance passes this check. Any other pick shows a prompt
            // naming the element and its category, then returns null.
            if (elem as ImportInstance == null)
            {
                TaskDialog.Show("提示", "请选择CAD图层！目前选择的图层类型是：" + elem + " " + elem.Category.Name);
                return null;
            }
            //遍历所有的导入实例GeometryInstance
            GeometryElement gelem = elem.get_Geometry(new Options() { ComputeReferences = true });
            // The picked geometry object and its GraphicsStyleId, the CAD layer style, are the
            // keys for the search below. A block instance qualifies when it carries the same style
            // id and its symbol geometry contains an object whose hash code equals that of the
            // picked object.
            GeometryObject geoObj = elem.GetGeometryObjectFromReference(r);//几何对象
            GeometryInstance selectedGeometryInstance = null;
            Category lineStyleCate = null;
            ElementId graStyleId = null;
            // A pick without a graphics style skips the whole search and returns null.
            if (geoObj.GraphicsStyleId != ElementId.InvalidElementId)
            {
                graStyleId = geoObj.GraphicsStyleId;
                GraphicsStyle lineStyle = doc.GetElement(geoObj.GraphicsStyleId) as GraphicsStyle;
                // When the style id does not resolve to a GraphicsStyle, the search is also
                // skipped and null is returned.
                if (lineStyle != null)
                {
                    lineStyleCate = lineStyle.GraphicsStyleCategory;//线样式（该CAD块对应的图层名称）
                    // The import's top-level geometry holds GeometryInstance objects, and their
                    // symbol geometry is searched two levels deep. The first level checks direct
                    // child instances on the picked layer. The second level checks the child
                    // instances of children that sit on other layers.
                    foreach (GeometryObject item in gelem)
                    {
                        var gi = item as GeometryInstance;


                        if (gi != null)
                        {
                            foreach (var insObj in gi.SymbolGeometry)
                            {//遍历每一个GeometryInstance

                                bool sameLayer = true;
                                // First level: a child instance on the picked layer is accepted
                                // when its symbol geometry holds the picked object. The break
                                // leaves only the scan of gi.SymbolGeometry, so the outer loop
                                // keeps running and a later match replaces an earlier one.
                                if (insObj is GeometryInstance && insObj.GraphicsStyleId.IntegerValue == graStyleId.IntegerValue)
                                {//若相同图名
                                    sameLayer = false;
                                    if (insObj is GeometryInstance)
                                    {
                                        //找到包含拾取时比例信息CAD块的几何体
                                        IEnumerable<GeometryObject> ObjectEnums = (insObj as GeometryInstance).SymbolGeometry.Where(x =>
                                            x.GetHashCode() == geoObj.GetHashCode());
                                        // A single hash match is enough to select this instance.
                                        if (ObjectEnums != null && ObjectEnums.Count() > 0)
                                        {
                                            selectedGeometryInstance = insObj as GeometryInstance;
                                            break;
                                        }
                                    }
                                }
                                else if (sameLayer && insObj is GeometryInstance)
                                {//若不相同图名，重新遍历该CAD图块
                                    GeometryInstance sameBlock = insObj as GeometryInstance;
                                    foreach (var subGeo in sameBlock.SymbolGeometry)
                                    {//遍历
                                        if (subGeo is GeometryInstance  //类型一致
                                        && subGeo.GraphicsStyleId.IntegerValue == graStyleId.IntegerValue)
                                        { //图层名一致
                                            if (subGeo is GeometryInstance)
                                            {
                                                //找到包含拾取时比例信息CAD块的几何体
                                                IEnumerable<GeometryObject> ObjectEnums = (subGeo as GeometryInstance).SymbolGeometry.Where(x =>
                                                  x.GetHashCode() == geoObj.GetHashCode());
                                                if (ObjectEnums != null && ObjectEnums.Count() > 0)
                                                {
                                                    selectedGeometryInstance = subGeo as GeometryInstance;
                                                    // This break ends only the scan of sameBlock; the
                                                    // scan of the enclosing symbol geometry continues.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Null when no instance at either level matched.
            return selectedGeometryInstance;
        }

        //根据选择的CAD块获取CAD块名称
        public static string CADBlockName(Document Doc, Reference reference, string block)
        {
            // Delegates the search to GetCADDwg. A pick that is not on a CAD import therefore
            // shows two prompts: GetCADDwg's prompt, then this one, which names the expected kind
            // of block from the block argument.
            GeometryInstance CurrentGI = CADRead.GetCADDwg(Doc, reference);
            if (CurrentGI == null)
            {
                TaskDialog.Show("晴川提示", "拾取有误,检查拾取是否是" + block + "块。");
                return null;
            }
            // The name comes from the matched instance's symbol, not from the picked object.
            return CADRead.GetCADBlockName(Doc, CurrentGI);
        }

        //根据选择的CAD块获取CAD块名称
        public static string GetCADBlockName(Document doc, GeometryInstance blockGeo)
        {
            // The block name is the symbol name with the style name and a following dot removed.
            // For example, style "S" and symbol "S.Door" give "Door". Replace removes every
            // occurrence, not only a leading one. The instance's style id must resolve to a
            // GraphicsStyle, because lineStyle is dereferenced without a check.
            GraphicsStyle lineStyle = doc.GetElement(blockGeo.GraphicsStyleId) as GraphicsStyle;
            string styleName = lineStyle.Name;
            return blockGeo.Symbol.Name.Replace(styleName + ".", "");
        }

        /// <summary>
        /// 根据CAD图层名获得该图层的所有实体信息
        /// </summary>
        /// <param name="dwgFile">CAD文件名</param>
        /// <param name="LayerNames">需要获取实体的CAD图层名</param>
        public static void GetCADEntity(string dwgFile, out List<Model> model, string[] LayerNames = null)
        {
            // The out list is created before any check, so callers always receive a list. With
            // null or empty layer names it stays empty and the DWG is never opened.
            model = new List<Model>();
            if (LayerNames == null || LayerNames.Length == 0) { return; }

            using Teigha.Runtime.Services services = new Teigha.Runtime.Services();
            // 读取CAD文档
            using (Database database = new Database(false, false))
            {
                // The Teigha runtime services created above must exist before the Database is
                // built and read. The file is opened with shared read access.
                database.ReadDwgFile(dwgFile, System.IO.FileShare.Read, true, "");

                // Entities and nested block records are opened through this transaction, so every
                // helper that reads objects must run before it is disposed.
                using (Transaction trans = database.TransactionManager.StartTransaction())
                {
                    // This is published before any block is walked, because RecursiveBlockTable
                    // reads the transaction only from this field.
                    trans_Public = trans;
                    // The block table is opened for reading, and the true flag also admits an
                    // erased table.
                    BlockTable bt = (BlockTable)database.BlockTableId.GetObject(OpenMode.ForRead, true);
                    //遍历模型空间的扩多个块信息
                    try
                    {
                        using (BlockTableRecord btl = (BlockTableRecord)bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead, true))
                        {
                            // Model space is scanned once per requested layer, so n layer names
                            // cost n full passes. Each pass adds one Model, in the order of
                            // LayerNames, and a repeated name yields a repeated Model.
                            foreach (var item in LayerNames)
                            {
                                Model cADModel = new Model();
                                List<Block_Base> blocks = new List<Block_Base>();
                                List<CADTextTag> cADTextModel_TXTs = new List<CADTextTag>();
                                List<CADModel> listCADModelsInBlock = new List<CADModel>();
                                foreach (ObjectId entId in btl)
                                {
                                    // Erased entities are not opened here, because openErased is
                                    // false.
                                    Entity tempEntity = (Entity)entId.GetObject(OpenMode.ForRead, false);
                                    //查找到BlockReference类型的图元
                                    if (tempEntity is BlockReference)
                                    {
                                        BlockReference nestBlock = tempEntity as BlockReference;

                                        string value;
                                        // IsAttributeBloock runs for every block reference. A
                                        // block on the requested layer, or one it accepts, is
                                        // recorded whole and its contents are not searched. Any
                                        // other block is opened by RecursiveBlockTable with its
                                        // own BlockTransform as the starting matrix.
                                        bool isAttributeBlock = CADPublicMethod.IsAttributeBloock(nestBlock, trans, item, out value);

                                        //如果拓扑或者嵌套的图层没有要分割的图层，或者，需要查看嵌套块的属性是否是需要的块。
                                        if (item.Equals(nestBlock.Layer) | isAttributeBlock)
                                        {
                                            double blockWide, blockHeight;
                                            // Example: a Rotation of π/2 with scale (2, 3, 1)
                                            // gives wide 3 and height 2. A Rotation of 0.5 keeps
                                            // wide 2 and height 3. Any angle from π/4 upward,
                                            // including values close to 2π, takes the swapped
                                            // branch.
                                            double angle = nestBlock.Rotation;
                                            Scale3d scale = nestBlock.ScaleFactors;

                                            // The swap of scale X and Y into width and height
                                            // depends on Rotation, in radians. At or above 45° the
                                            // block counts as turned, so width is taken from Y and
                                            // height from X.
                                            if (angle < Math.PI / 4) { blockWide = Math.Abs(scale.X); blockHeight = Math.Abs(scale.Y); }
                                            else { blockWide = Math.Abs(scale.Y); blockHeight = Math.Abs(scale.X); }

                                            // Top-level blocks keep the raw signed scale factors
                                            // next to the absolute wide and height. Their Position
                                            // is used as stored, because model-space entities have
                                            // no parent matrix.
                                            Block_Base blockBase = new Block_Base()
                                            {
                                                Rotation = angle,
                                                wide = blockWide,
                                                height = blockHeight,
                                                blockName = nestBlock.Name,
                                                layerName = nestBlock.Layer,
                                                parentName = nestBlock.BlockName,

                                                Proportion_X = scale.X,
                                                Proportion_Y = scale.Y,
                                                Proportion_Z = scale.Z,
                                            };
                                            // location keeps the DWG coordinates with Z dropped.
                                            // RVTLocation is the same insertion point passed
                                            // through ConverCADPointToRevitPoint, which keeps its
                                            // Z.
                                            blockBase.location = new Block_XYZ(nestBlock.Position.X, nestBlock.Position.Y, 0);
                                            blockBase.RVTLocation = CADPublicMethod.ConverCADPointToRevitPoint(nestBlock.Position);
                                            if (value != null)
                                            {
                                                // The attribute value is stored only when
                                                // IsAttributeBloock produced one; otherwise
                                                // TextString keeps its default.
                                                blockBase.TextString = value;
                                            }
                                            ;
                                            blocks.Add(blockBase);
                                        }
                                        else
                                        {
                                            // 用递归的方式获取各个CAD块，并且获得块的名字
                                            RecursiveBlockTable(nestBlock, nestBlock.BlockTransform, blocks, cADTextModel_TXTs, listCADModelsInBlock, item);
                                        }

                                    }
                                    else
                                    {
                                        // Loose model-space entities are passed transfromZero,
                                        // which CollectionRXClass reads as "take the entity as
                                        // stored". CollectionRXClass also drops every entity that
                                        // is not on the current layer.
                                        CollectionRXClass(tempEntity, transfromZero, item, listCADModelsInBlock, cADTextModel_TXTs);
                                    }
                                }
                                // A layer with no matching entities still produces a Model, with
                                // three empty lists.
                                cADModel.LayerName = item;
                                cADModel.Block_Bases = blocks;
                                cADModel.CADTextTags = cADTextModel_TXTs;
                                cADModel.CADModels = listCADModelsInBlock;
                                model.Add(cADModel);
                            }
                        }
                    }
                    finally
                    {
                        // The block table is disposed explicitly here. The transaction and the
                        // database are disposed by their using blocks afterwards, in reverse
                        // order.
                        bt?.Dispose();
                    }
                }
            }
            // services is disposed on leaving the method, after the database block, also when an
            // exception escapes it.
        }

        /// <summary>
        /// 根据图元类型不同调用不同的CAD信息集合方法
        /// </summary>
        /// <param name="tempEntity"> CAD图元 </param>
        private static void CollectionRXClass(Entity tempEntity, Matrix3d cur_transfrom, string LayerName, List<CADModel> cADModels, List<CADTextTag> cADTextTags)
        {

            // The layer comparison is exact and case-sensitive. Unlike collectionCurves, no
            // grouping of layer names is applied here.
            if (!LayerName.Equals(tempEntity.Layer))
                return;

            // Only the six listed class names are converted. Any other entity, including one whose
            // class derives from these, reaches the default branch.
            switch (tempEntity.GetRXClass().Name)
            {
                case "AcDbText":
                    // The cast matches the RX class name checked by the case label.
                    DBText textobj = (DBText)tempEntity;

                    // transfromZero marks "no parent transform". Any other matrix produces a
                    // transformed copy, so the entity in the database is left unchanged.
                    if (cur_transfrom != transfromZero)
                    {
                        //根据块的嵌套关系转换空间点
                        textobj = textobj.GetTransformedCopy(cur_transfrom) as DBText;
                    }

                    // Unlike block records, the text's Location keeps the DWG Z coordinate.
                    CADTextTag cAD = new CADTextTag()
                    {
                        Location = new Block_XYZ(textobj.Position.X, textobj.Position.Y, textobj.Position.Z),
                        RVTLocation = CADPublicMethod.ConverCADPointToRevitPoint(textobj.Position),
                        Text = textobj.TextString,
                        Angel = textobj.Rotation,
                        Layer = textobj.Layer
                    };
                    cADTextTags.Add(cAD);
                    break;

                case "AcDbMText":
                    // MText is handled like DBText, but its insertion point is read from Location
                    // instead of Position.
                    MText mTextobj = (MText)tempEntity;

                    if (cur_transfrom != transfromZero)
                    {
                        //根据块的嵌套关系转换空间点
                        mTextobj = mTextobj.GetTransformedCopy(cur_transfrom) as MText;
                    }
                    CADTextTag mText = new CADTextTag()
                    {
                        Location = new Block_XYZ(mTextobj.Location.X, mTextobj.Location.Y, mTextobj.Location.Z),
                        RVTLocation = CADPublicMethod.ConverCADPointToRevitPoint(mTextobj.Location),
                        Text = mTextobj.Text,
                        Angel = mTextobj.Rotation,
                        Layer = mTextobj.Layer
                    };
                    cADTextTags.Add(mText);
                    break;

                // Lightweight polylines are transformed as whole copies before their vertices are
                // read.
                case "AcDbPolyline":
                    //先判断是否该图元存在该图层上
                    Polyline line2dObj = (Polyline)tempEntity;

                    if (cur_transfrom != transfromZero)
                    {
                        //根据块的嵌套关系转换空间点
                        line2dObj = line2dObj.GetTransformedCopy(cur_transfrom) as Polyline;
                    }

                    //公制转英制
                    IList<XYZ> pointLine = new List<XYZ>();
                    // Only vertex positions are read, each through GetPoint2dAt in the polyline's
                    // own 2D coordinates, scaled by MillimetersToUnits and with Z set to 0. Bulges
                    // are not read, so every segment becomes straight in the Revit PolyLine.
                    for (int i = 0; i < line2dObj.NumberOfVertices; i++)
                    {
                        pointLine.Add(new XYZ(
                            CADPublicMethod.MillimetersToUnits(line2dObj.GetPoint2dAt(i).X),
                            CADPublicMethod.MillimetersToUnits(line2dObj.GetPoint2dAt(i).Y),
                            0));
                    }

                    PolyLine polyLine = PolyLine.Create(pointLine);
                    cADModels.Add(new CADModel { CadPolyLine = polyLine, LayerName = line2dObj.Layer });
                    break;

                case "AcDb2dPolyline":
                    //先判断是否该图元存在该图层上
                    Polyline2d line2dObj2 = (Polyline2d)tempEntity;

                    if (cur_transfrom != transfromZero)
                    {
                        //根据块的嵌套关系转换空间点
                        line2dObj2 = line2dObj2.GetTransformedCopy(cur_transfrom) as Polyline2d;
                    }

                    // Vertices of the old-style 2D polyline are separate database objects. They
                    // are opened through the active transaction, so this case needs the caller's
                    // transaction to still be open.
                    Point3dCollection point3DCollection = new Point3dCollection();
                    foreach (ObjectId objId in line2dObj2)
                    {
                        Vertex2d vertex = (Vertex2d)objId.GetObject(OpenMode.ForRead);

                        point3DCollection.Add(line2dObj2.VertexPosition(vertex));
                    }
                    //公制转英制
                    List<XYZ> points2d = new List<XYZ>();
                    foreach (Point3d item2 in point3DCollection)
                    {
                        // Unlike AcDbPolyline, these points pass through
                        // ConverCADPointToRevitPoint and keep the Z that VertexPosition returns.
                        points2d.Add(CADPublicMethod.ConverCADPointToRevitPoint(item2));
                    }

                    PolyLine polyLine2d = PolyLine.Create(points2d);
                    cADModels.Add(new CADModel
                    {
                        CadPolyLine = polyLine2d,
                        LayerName = line2dObj2.Layer
                    });

                    break;

                //判断图元是不是线
                case "AcDbLine":
                    Line lineObj = (Line)tempEntity;
                    // The line is copied into a geometry-only LineSegment3d, which TransformBy
                    // changes in place, so no database copy of the Line is made.
                    LineSegment3d lineSegment = new LineSegment3d(lineObj.StartPoint, lineObj.EndPoint);
                    if (cur_transfrom != transfromZero)
                    {
                        //根据块的嵌套关系转换空间点
                        lineSegment.TransformBy(cur_transfrom);
                    }
                    Point3d startPoint = new Point3d();
                    Point3d endPoint = new Point3d();
                    // 计算Line的StartPoint和EndPoint
                    if (lineSegment is LinearEntity3d)
                    {
                        // LineSegment3d derives from LinearEntity3d, so this branch supplies the
                        // endpoints after any transform.
                        var line = lineSegment as LinearEntity3d;
                        startPoint = line.StartPoint;
                        endPoint = line.EndPoint;
                    }
                    Autodesk.Revit.DB.Line line1 = null;
                    // The length is measured after conversion to Revit coordinates, and
                    // Double_precision is compared in those same units.
                    var lineLength = CADPublicMethod.ConverCADPointToRevitPoint(startPoint).DistanceTo(CADPublicMethod.ConverCADPointToRevitPoint(endPoint));
                    // A length below the threshold, or exactly equal to it, leaves line1 null. A
                    // CADModel is still added with CadCurve null, so readers of the CADModels list
                    // must handle null curves.
                    if (lineLength < Double_precision)
                    {
                        line1 = null;
                    }
                    else if (lineLength > Double_precision)
                    {
                        line1 = Autodesk.Revit.DB.Line.CreateBound(CADPublicMethod.ConverCADPointToRevitPoint(startPoint), CADPublicMethod.ConverCADPointToRevitPoint(endPoint));
                    }
                    cADModels.Add(new CADModel { CadCurve = line1, LayerName = lineObj.Layer });
                    break;

                case "AcDbArc":
                    Arc arcObj = (Arc)tempEntity;//dwg的圆弧
                    // Arcs are transformed as a whole copy when a parent matrix applies, so the
                    // center, radius and angles below all come from the copy.
                    if (cur_transfrom != transfromZero) arcObj = arcObj.GetTransformedCopy(cur_transfrom) as Arc;
                    double stAngle;
                    // The DWG start angle becomes the Revit start parameter and the end angle the
                    // end; an end below the start (an arc crossing 0) gets 2π added.
                    double endAngle;
                    // Example: StartAngle 3.0 and EndAngle 1.0 give Arc.Create(..., 3.0, 1.0 + 2π).
                    if (arcObj.StartAngle > arcObj.EndAngle) { endAngle = arcObj.EndAngle + 2 * Math.PI; stAngle = arcObj.StartAngle; }
                    else { endAngle = arcObj.EndAngle; stAngle = arcObj.StartAngle; }

                    // The plane is built from the arc's normal and center, both passed through the
                    // point converter. The radius is scaled on its own by MillimetersToUnits, and
                    // the ordered angles are passed in radians.
                    Autodesk.Revit.DB.Arc revitArc = Autodesk.Revit.DB.Arc.Create(
                        Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(
                        CADPublicMethod.ConverCADPointToRevitPoint(new Point3d(arcObj.Normal.X, arcObj.Normal.Y, arcObj.Normal.Z)),
                        CADPublicMethod.ConverCADPointToRevitPoint(arcObj.Center)),
                        CADPublicMethod.MillimetersToUnits(arcObj.Radius), stAngle, endAngle);
                    cADModels.Add(new CADModel { Arc = revitArc, LayerName = arcObj.Layer });

                    break;

                case "AcDbCircle":
                    Circle circleObj = (Circle)tempEntity;//dwg的画圆
                    if (cur_transfrom != transfromZero) circleObj = circleObj.GetTransformedCopy(cur_transfrom) as Circle;
                    // A circle becomes a full Revit arc from 0 to 2π, on a plane built the same
                    // way as for arcs.
                    Autodesk.Revit.DB.Arc revitCircle = Autodesk.Revit.DB.Arc.Create(
                        Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(
                        CADPublicMethod.ConverCADPointToRevitPoint(new Point3d(circleObj.Normal.X, circleObj.Normal.Y, circleObj.Normal.Z)),
                        CADPublicMethod.ConverCADPointToRevitPoint(circleObj.Center)),
                        CADPublicMethod.MillimetersToUnits(circleObj.Radius), 0, 2 * Math.PI);
                    cADModels.Add(new CADModel { Arc = revitCircle, LayerName = circleObj.Layer });

                    break;

                default:
                    // Unsupported entities are written to the console by class name and are
                    // otherwise dropped.
                    System.Console.WriteLine(tempEntity.GetRXClass().Name);
                    break;
            }
        }

        /// <summary>
        /// Sentinel matrix compared against the incoming matrix in CollectionRXClass and
        /// collectionCurves. Top-level callers pass this exact value to mean that entities are
        /// taken as stored; any other matrix is applied.
        /// </summary>
        private static Matrix3d transfromZero = new Matrix3d();

        /// <summary>
        /// This is the minimum Revit-side length for creating a line. The value equals 1 / 304.8,
        /// the same divisor collectionBlocksToCar uses to turn block positions into RVTLocation.
        /// </summary>
        private const double Double_precision = 0.0032808398950131233;

        /// <summary>
        /// 递归获取CAD中的块信息，
        /// </summary>
        /// <param name="bk">CAD图元块，可以先转成块，然后根据块的名字和矩阵属性确定位置</param>
        private static void RecursiveBlockTable(BlockReference bk, Matrix3d cur_transfrom, List<Block_Base> blocks, List<CADTextTag> cADTextTags, List<CADModel> cADModels, string LayerName = null)
        {
            // When the incoming matrix is the identity, the block's own BlockTransform is used
            // instead. For example, a nested level whose accumulated product happens to be the
            // identity continues with the child's transform alone.
            if (cur_transfrom == Matrix3d.Identity)
            {
                cur_transfrom = bk.BlockTransform;
            }

            // The block definition is opened with openErased false and forceOpenOnLockedLayer
            // true, and it is disposed in the finally block after the scan.
            BlockTableRecord btl = bk.BlockTableRecord.GetObject(OpenMode.ForRead, false, true) as BlockTableRecord;
            try
            {
                foreach (ObjectId objId in btl)
                {
                    // Every object in the definition is opened as an Entity, which needs the
                    // transaction stored by GetCADEntity to still be active.
                    Entity tempEntity = (Entity)objId.GetObject(OpenMode.ForRead, false);
                    // 若得到图元为块图元，证明为子块,递归查找
                    if (tempEntity is BlockReference)
                    {

                        BlockReference blockEntity = tempEntity as BlockReference;

                        // Nested positions are moved into model space with the accumulated matrix
                        // of the parents. For example, a child at (10, 0) inside a parent inserted
                        // at (100, 50), with no rotation or scaling, lands at (110, 50).
                        Point3d position = blockEntity.Position.TransformBy(cur_transfrom);

                        //要拆分哪个图层
                        bool isAttributeBlock = CADPublicMethod.IsAttributeBloock(blockEntity, trans_Public, LayerName, out string value);

                        //如果拓扑或者嵌套的图层没有要分割的图层，或者，需要查看嵌套块的属性是否是需要的块。
                        if (LayerName.Equals(blockEntity.Layer) | isAttributeBlock)
                        {
                            // A matched nested block is recorded without descending into it.
                            // Unlike top-level blocks it gets no Proportion values, but width and
                            // height follow the same π/4 swap rule.
                            double blockWide = 0, blockHeight = 0;
                            double angle = blockEntity.Rotation;
                            Scale3d scale = blockEntity.ScaleFactors;

                            if (angle < Math.PI / 4) { blockWide = Math.Abs(scale.X); blockHeight = Math.Abs(scale.Y); }
                            else { blockWide = Math.Abs(scale.Y); blockHeight = Math.Abs(scale.X); }

                            Block_Base blockBase = new Block_Base()
                            {
                                Rotation = angle,
                                location = new Block_XYZ(position.X, position.Y, 0),
                                RVTLocation = CADPublicMethod.ConverCADPointToRevitPoint(position),
                                wide = blockWide,
                                height = blockHeight,
                                blockName = blockEntity.Name,
                                layerName = blockEntity.Layer,
                                parentName = blockEntity.BlockName,
                            };
                            if (value != null)
                            {
                                blockBase.TextString = value;
                            }
                            blocks.Add(blockBase);
                        }
                        else
                        {
                            //transfrom为叠加的转换矩阵，因为旋转位置变化了，后边的图元会出偏差
                            Matrix3d tempTransform = cur_transfrom * blockEntity.BlockTransform;

                            //递归调用方法，按块的叠加转换矩阵规整后边需要处理的坐标数据等
                            RecursiveBlockTable(blockEntity, tempTransform, blocks, cADTextTags, cADModels, LayerName);

                        }
                    }
                    else
                    {
                        // Non-block entities receive the accumulated matrix, which
                        // CollectionRXClass applies unless it equals transfromZero.
                        CollectionRXClass(tempEntity, cur_transfrom, LayerName, cADModels, cADTextTags);
                    }
                }
            }
            finally
            {
                btl?.Dispose();
            }
        }
        #endregion

        #region CAD图元操作 To Car
        /// <summary>
        /// 获得CAD文件中的所有图元，并且统一按图层信息组成每层的集合数组。
        /// 调整方案为根据传入的图层名称，获得该图层的所有图元信息，这样避免信息太多卡死
        /// </summary>
        /// <param name="dwgFile">CAD文件地址</param>
        /// <param name="listCADModelsInBlock">CAD图元数据，可以读出任一图层的所有CAD图元</param>
        /// <param name="LayerNames">需要读取CAD的图层。</param>
        public static void GetAllEntityByModelSpaceToCar(string dwgFile, out List<List<CADModel>> listCADModelsInBlock,
            out List<CADTextTag> cADTextModel_TXTs, out List<Block_Base> blockbaseList, string[] LayerNames = null)
        {
            // All three out lists are created before the file is read. Curves are grouped by
            // model-space entity: each block or loose entity that yields at least one curve adds
            // its own inner list. Texts and blocks go into the flat shared lists.
            listCADModelsInBlock = new List<List<CADModel>>();
            cADTextModel_TXTs = new List<CADTextTag>();
            blockbaseList = new List<Block_Base>();

            using Teigha.Runtime.Services services = new Teigha.Runtime.Services();
            //读取CAD的类
            using (Database database = new Database(false, false))
            {
                // Unlike GetCADEntity, this method stores no transaction in trans_Public, and it
                // scans model space once no matter how many layer names are given.
                database.ReadDwgFile(dwgFile, System.IO.FileShare.Read, true, "");
                using (Transaction trans = database.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)database.BlockTableId.GetObject(OpenMode.ForRead, true);

                    try
                    {
                        // Model space is opened through the transaction and disposed by its using
                        // block before the block table is disposed in finally.
                        using (BlockTableRecord btl = (BlockTableRecord)bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead, true))
                        {
                            foreach (ObjectId entId in btl)
                            {
                                //这列表统一集合后给面板筛选数据
                                List<CADModel> listCADModels = new List<CADModel>();
                                //遍历CAD所有的图元
                                Entity tempEntity = (Entity)entId.GetObject(OpenMode.ForRead, false);
                                //增加对于图层为空的处理，
                                if (LayerNames != null && LayerNames.Length != 0)
                                {
                                    // With null or empty LayerNames every entity is skipped, and
                                    // all three lists stay empty, because the filter check wraps
                                    // all the work.
                                    if (tempEntity is BlockReference)
                                    {
                                        BlockReference nestBlock = tempEntity as BlockReference;

                                        string tempEntityLayerName;
                                        // Any layer whose name contains 车 is looked up as the
                                        // single name 车, so passing 车 in LayerNames selects all
                                        // such layers at once. Other layers must match an entry
                                        // exactly.
                                        if (nestBlock.Layer.Contains("车"))
                                        {
                                            tempEntityLayerName = "车";
                                        }
                                        else
                                        {
                                            tempEntityLayerName = nestBlock.Layer;
                                        }
                                        if (LayerNames.Contains(tempEntityLayerName))
                                        {
                                            // Example of the size rule: a Rotation of π/2 with
                                            // ScaleFactors (-2, 3, 1) gives wide 3 and height 2,
                                            // while Proportion_X keeps the signed -2.
                                            double blockWide = 0, blockHeight = 0;
                                            double angle = nestBlock.Rotation;
                                            Scale3d scale = nestBlock.ScaleFactors;

                                            if (angle < Math.PI / 4) { blockWide = Math.Abs(scale.X); blockHeight = Math.Abs(scale.Y); }
                                            else { blockWide = Math.Abs(scale.Y); blockHeight = Math.Abs(scale.X); }

                                            blockbaseList.Add(new Block_Base()
                                            {
                                                Rotation = angle,
                                                location = new Block_XYZ(nestBlock.Position.X, nestBlock.Position.Y, 0),
                                                RVTLocation = CADPublicMethod.ConverCADPointToRevitPoint(nestBlock.Position),
                                                wide = blockWide,
                                                height = blockHeight,
                                                blockName = nestBlock.Name,
                                                layerName = nestBlock.Layer,
                                                parentName = nestBlock.BlockName,

                                                Proportion_X = scale.X,
                                                Proportion_Y = scale.Y,
                                                Proportion_Z = scale.Z,
                                            });
                                        }

                                        //递归调用方法，重新获得CAD空间内置块中的图元和信息
                                        collectionBlocksToCar(nestBlock, nestBlock.BlockTransform, blockbaseList, listCADModels, cADTextModel_TXTs, LayerNames);
                                        // The block is descended into whether or not it matched
                                        // the layer filter, so a matched block can add both its
                                        // own entry and the entries of blocks inside it. Its inner
                                        // curve list is kept only when it received at least one
                                        // curve.
                                        if (listCADModels.Count == 0) continue;
                                        listCADModelsInBlock.Add(listCADModels);
                                    }
                                    else //其他图元
                                    {
                                        // Loose entities are passed transfromZero, so they are
                                        // converted as stored; collectionCurves repeats the layer
                                        // filter on them.
                                        collectionCurves(tempEntity, transfromZero, LayerNames, cADTextModel_TXTs, listCADModels);

                                        if (listCADModels.Count == 0) continue;
                                        listCADModelsInBlock.Add(listCADModels);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        bt?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 根据图元类型不同调用不同的CAD信息集合方法
        /// </summary>
        /// <param name="tempEntity"> CAD图元 </param>
        private static void collectionCurves(Entity tempEntity, Matrix3d cur_transfrom, string[] LayerNames = null,
           List<CADTextTag> cADTextModel_TXTs = null, List<CADModel> listCADModels = null)
        {
            //需要分割的图层存在于要读取的图层中，则进行分割操作与读取操作，否则，抛弃
            if (LayerNames != null && LayerNames.Length != 0)
            {
                // The layer filter is skipped entirely when LayerNames is null or empty, so every
                // entity is converted. When names are given, the same 车 grouping used for blocks
                // applies.
                string tempEntityLayerName;
                if (tempEntity.Layer.Contains("车"))
                {
                    tempEntityLayerName = "车";
                }
                else
                {
                    tempEntityLayerName = tempEntity.Layer;
                }

                if (!LayerNames.Contains(tempEntityLayerName)) return;
            }

            ///根据图元类型不同，调用不同的方法，获得CAD信息集合cADTextModel_TXTs
            ///文本类型图元
            CADTextTag cad = new CADTextTag();
            // One CADTextTag is created per call and filled only for text entities. The text list
            // and the curve list default to null, so callers must pass both whenever text or a
            // curve can reach this switch.
            switch (tempEntity.GetRXClass().Name)
            {
                case "AcDbText"://DBText
                    DBText textobj = (DBText)tempEntity;

                    if (cur_transfrom != transfromZero)
                    {
                        //根据block嵌套关系重新转换点坐标
                        textobj = textobj.GetTransformedCopy(cur_transfrom) as DBText;
                    }
                    cad.Location = new Block_XYZ(textobj.Position.X, textobj.Position.Y, textobj.Position.Z);
                    cad.RVTLocation = CADPublicMethod.ConverCADPointToRevitPoint(textobj.Position);
                    cad.Text = textobj.TextString;
                    cad.Angel = textobj.Rotation;
                    cad.Layer = textobj.Layer;
                    cADTextModel_TXTs.Add(cad);
                    break;

                case "AcDbMText":
                    // MText takes its point from Location and its content from Text, and otherwise
                    // fills the same tag as DBText.
                    MText mTextobj = (MText)tempEntity;

                    if (cur_transfrom != transfromZero)
                    {
                        //根据块的嵌套关系转换空间点
                        mTextobj = mTextobj.GetTransformedCopy(cur_transfrom) as MText;
                    }
                    cad.Location = new Block_XYZ(mTextobj.Location.X, mTextobj.Location.Y, mTextobj.Location.Z);
                    cad.RVTLocation = CADPublicMethod.ConverCADPointToRevitPoint(mTextobj.Location);
                    cad.Text = mTextobj.Text;
                    cad.Angel = mTextobj.Rotation;
                    cad.Layer = mTextobj.Layer;
                    cADTextModel_TXTs.Add(cad);
                    break;

                //三种线
                case "AcDbPolyline":
                    Polyline polyObj_1 = (Polyline)tempEntity;
                    if (cur_transfrom != transfromZero)
                    {
                        polyObj_1 = polyObj_1.GetTransformedCopy(cur_transfrom) as Polyline;
                    }
                    //公制转英制
                    IList<XYZ> point3d_1 = new List<XYZ>();
                    // Vertex handling matches CollectionRXClass, so bulges and elevation are not
                    // carried into the Revit PolyLine.
                    for (int i = 0; i < polyObj_1.NumberOfVertices; i++)
                    {
                        point3d_1.Add(new XYZ(
                            CADPublicMethod.MillimetersToUnits(polyObj_1.GetPoint2dAt(i).X),
                            CADPublicMethod.MillimetersToUnits(polyObj_1.GetPoint2dAt(i).Y), 0));
                    }


                    PolyLine polyline_1 = PolyLine.Create(point3d_1);

                    listCADModels.Add(new CADModel { CadPolyLine = polyline_1, LayerName = polyObj_1.Layer });
                    break;
                case "AcDb2dPolyline":
                    Polyline2d polyObj_2 = (Polyline2d)tempEntity;
                    if (cur_transfrom != transfromZero)
                    {
                        polyObj_2 = polyObj_2.GetTransformedCopy(cur_transfrom) as Polyline2d;
                    }

                    // Reading the Vertex2d objects needs the transaction opened by
                    // GetAllEntityByModelSpaceToCar to still be active.
                    Point3dCollection point3DCollection_2 = new Point3dCollection();
                    foreach (ObjectId objId in polyObj_2)
                    {
                        Vertex2d vertex = (Vertex2d)objId.GetObject(OpenMode.ForRead);

                        point3DCollection_2.Add(polyObj_2.VertexPosition(vertex));
                    }
                    //公制转英制
                    List<XYZ> points2d = new List<XYZ>();
                    foreach (Point3d item2 in point3DCollection_2)
                    {
                        points2d.Add(CADPublicMethod.ConverCADPointToRevitPoint(item2));
                    }
                    PolyLine polyline_2 = PolyLine.Create(points2d);

                    listCADModels.Add(new CADModel { CadPolyLine = polyline_2, LayerName = polyObj_2.Layer });

                    break;

                //判断图元是不是线
                case "AcDbLine":
                    Line lineObj = (Line)tempEntity;
                    LineSegment3d lineSegment = new LineSegment3d(lineObj.StartPoint, lineObj.EndPoint);
                    if (cur_transfrom != transfromZero)
                    {
                        //根据块的嵌套关系转换空间点
                        lineSegment.TransformBy(cur_transfrom);
                    }

                    Point3d startPoint = new Point3d();
                    Point3d endPoint = new Point3d();
                    // 计算Line的StartPoint和EndPoint
                    if (lineSegment is LinearEntity3d)
                    {
                        var line = lineSegment as LinearEntity3d;
                        startPoint = line.StartPoint;
                        endPoint = line.EndPoint;
                    }
                    Autodesk.Revit.DB.Line line1 = null;
                    var lineLength = CADPublicMethod.ConverCADPointToRevitPoint(startPoint).DistanceTo(CADPublicMethod.ConverCADPointToRevitPoint(endPoint));

                    // As in CollectionRXClass, a line whose converted length is at or below
                    // Double_precision is still recorded, with CadCurve null.
                    if (lineLength < Double_precision)
                    {
                        line1 = null;
                    }
                    else if (lineLength > Double_precision)
                    {
                        line1 = Autodesk.Revit.DB.Line.CreateBound(CADPublicMethod.ConverCADPointToRevitPoint(startPoint), CADPublicMethod.ConverCADPointToRevitPoint(endPoint));
                    }
                    listCADModels.Add(new CADModel { CadCurve = line1, LayerName = lineObj.Layer });
                    break;

                case "AcDbArc":
                    Arc arcObj = (Arc)tempEntity;//dwg的圆弧

                    if (cur_transfrom != transfromZero) arcObj = arcObj.GetTransformedCopy(cur_transfrom) as Arc;

                    double stAngle;
                    double endAngle;
                    // The same ordering as in CollectionRXClass is used, so Arc.Create receives
                    // the start angle first and an end angle above it.
                    if (arcObj.StartAngle > arcObj.EndAngle) { endAngle = arcObj.EndAngle + 2 * Math.PI; stAngle = arcObj.StartAngle; }
                    else { endAngle = arcObj.EndAngle; stAngle = arcObj.StartAngle; }

                    Autodesk.Revit.DB.Arc revitArc = Autodesk.Revit.DB.Arc.Create(
                        Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(
                        CADPublicMethod.ConverCADPointToRevitPoint(new Point3d(arcObj.Normal.X, arcObj.Normal.Y, arcObj.Normal.Z)),
                        CADPublicMethod.ConverCADPointToRevitPoint(arcObj.Center)),
                        CADPublicMethod.MillimetersToUnits(arcObj.Radius), stAngle, endAngle);

                    listCADModels.Add(new CADModel { Arc = revitArc, LayerName = arcObj.Layer });
                    break;

                case "AcDbCircle":
                    Circle circleObj = (Circle)tempEntity;//dwg的画圆
                    if (cur_transfrom != transfromZero) circleObj = circleObj.GetTransformedCopy(cur_transfrom) as Circle;
                    Autodesk.Revit.DB.Arc revitCircle = Autodesk.Revit.DB.Arc.Create(
                        Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(
                        CADPublicMethod.ConverCADPointToRevitPoint(new Point3d(circleObj.Normal.X, circleObj.Normal.Y, circleObj.Normal.Z)),
                        CADPublicMethod.ConverCADPointToRevitPoint(circleObj.Center)),
                        CADPublicMethod.MillimetersToUnits(circleObj.Radius), 0, 2 * Math.PI);


                    listCADModels.Add(new CADModel { Arc = revitCircle, LayerName = circleObj.Layer });
                    break;

                default:
                    // Other classes are reported on the console and are added to neither list.
                    System.Console.WriteLine(tempEntity.GetRXClass().Name);
                    break;
            }
        }

        /// <summary>
        /// 递归获取CAD中的块信息，如果存在嵌套或者阵列块，那就返回最低级子块，如果是单纯块，则正常返回。
        /// </summary>
        /// <param name="bk">CAD图元块，可以先转成块，然后根据块的名字和矩阵属性确定位置</param>
        /// <param name="wdList">返回结果</param>
        private static void collectionBlocksToCar(BlockReference bk, Matrix3d cur_transfrom, List<Block_Base> wdList, List<CADModel> listCADModelsInBlock,
            List<CADTextTag> cADTextModel_TXTs, string[] LayerNames = null)
        {
            // As in RecursiveBlockTable, an identity matrix is swapped for bk.BlockTransform
            // before any child is positioned.
            if (cur_transfrom == Matrix3d.Identity)
            {
                cur_transfrom = bk.BlockTransform;
            }

            // The block definition is disposed in finally, even when a child throws during the
            // scan.
            BlockTableRecord btl = bk.BlockTableRecord.GetObject(OpenMode.ForRead, false, true) as BlockTableRecord;
            try
            {
                foreach (ObjectId objId in btl)
                {
                    // Erased children are not opened, because openErased is false.
                    Entity tempEntity = (Entity)objId.GetObject(OpenMode.ForRead, false);
                    // 若得到图元为块图元，证明为子块,递归查找
                    BlockReference blockEntity = tempEntity as BlockReference;
                    if (blockEntity != null)
                    {
                        //增加图层判断逻辑，只有提取的图层和CAD的图层相同时，或者存在于递归图层中的时候，才进行算法处理，否则跳过该图元
                        Point3d position = blockEntity.Position.TransformBy(cur_transfrom);
                        // With layer names given, a child block is recorded only when its layer,
                        // after 车 grouping, is listed, and then without RVTLocation or Proportion
                        // values. Without names, every child block is recorded, with RVTLocation
                        // set to its position divided by 304.8; for example, (3048, 609.6) becomes
                        // (10, 2).
                        if (LayerNames != null && LayerNames.Length != 0)
                        {
                            string tempEntityLayerName = null;
                            if (blockEntity.Layer.Contains("车"))
                            {
                                tempEntityLayerName = "车";
                            }
                            else
                            {
                                tempEntityLayerName = blockEntity.Layer;
                            }

                            if (LayerNames.Contains(tempEntityLayerName))
                            {
                                double blockWide = 0, blockHeight = 0;
                                double angle = blockEntity.Rotation;
                                Scale3d scale = blockEntity.ScaleFactors;

                                if (angle < Math.PI / 4) { blockWide = Math.Abs(scale.X); blockHeight = Math.Abs(scale.Y); }
                                else { blockWide = Math.Abs(scale.Y); blockHeight = Math.Abs(scale.X); }

                                wdList.Add(new Block_Base()
                                {
                                    Rotation = angle,
                                    location = new Block_XYZ(position.X, position.Y, 0),
                                    wide = blockWide,
                                    height = blockHeight,
                                    blockName = blockEntity.Name,
                                    layerName = blockEntity.Layer,
                                    parentName = blockEntity.BlockName,
                                });
                            }
                        }
                        else
                        {
                            double blockWide = 0, blockHeight = 0;
                            double angle = blockEntity.Rotation;
                            Scale3d scale = blockEntity.ScaleFactors;

                            if (angle < Math.PI / 4) { blockWide = Math.Abs(scale.X); blockHeight = Math.Abs(scale.Y); }
                            else { blockWide = Math.Abs(scale.Y); blockHeight = Math.Abs(scale.X); }

                            // This branch also keeps the signed scale factors, as top-level blocks
                            // do.
                            wdList.Add(new Block_Base()
                            {
                                Rotation = angle,
                                location = new Block_XYZ(position.X, position.Y, 0),
                                RVTLocation = new XYZ(position.X / 304.8, position.Y / 304.8, 0),
                                wide = blockWide,
                                height = blockHeight,
                                blockName = blockEntity.Name,
                                layerName = blockEntity.Layer,
                                parentName = blockEntity.BlockName,

                                Proportion_X = scale.X,
                                Proportion_Y = scale.Y,
                                Proportion_Z = scale.Z,
                            });
                        }
                        //transfrom为叠加的转换矩阵，因为旋转位置变化了，后边的图元会出偏差
                        Matrix3d tempTransform = cur_transfrom * blockEntity.BlockTransform;

                        //递归调用方法，重新获得CAD空间内置块中的图元和信息
                        collectionBlocksToCar(blockEntity, tempTransform, wdList, listCADModelsInBlock, cADTextModel_TXTs, LayerNames);
                    }
                    else
                    {
                        // Every child block is descended into whether or not it was recorded,
                        // using the matrix cur_transfrom * BlockTransform. Non-block children
                        // receive the accumulated matrix, so their coordinates land in model
                        // space.
                        collectionCurves(tempEntity, cur_transfrom, LayerNames, cADTextModel_TXTs, listCADModelsInBlock);
                    }
                }
            }
            finally
            {
                btl?.Dispose();
            }
        }
        #endregion
    }
}
