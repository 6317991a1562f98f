/*
 * Reads a DWG file through Teigha and turns its model-space content into two kinds of results: arc
 * entities, as straight Revit lines joining their end points, and block reference insertion
 * points, as ColumnData records. Both readers open the file read-only, walk the model space and
 * recurse into block definitions. They compose each nested insert's transform with its parent's,
 * so nested geometry lands in world coordinates. An optional layer-name array filters what is
 * kept; when it is null or empty every layer counts.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Curve = Autodesk.Revit.DB.Curve;

namespace ObnoRex.CADMonomer.Column
{
    public class ColumnReadCADUtils
    {
        /// <summary>
        /// Never assigned here, so it keeps the default Matrix3d value; the arc readers use it as a
        /// sentinel meaning no block transform has been picked up yet, and skip transforming when
        /// the current matrix equals it.
        /// </summary>
        static Matrix3d transfromZero;


        /// <summary>
        /// Builds a geometric three-point arc through the database arc's end point, the point at
        /// its mid parameter and its start point. The order is reversed, so the result starts where
        /// the source arc ends; for an arc from (0,0) to (10,0) the result's StartPoint is (10,0).
        /// </summary>
        private static CircularArc3d ConvertDbArc2GeoArc3d(Teigha.DatabaseServices.Arc arc)
        {
            // The mean of StartParam and EndParam lies halfway along the arc, which fixes which of
            // the two possible arcs through the end points is meant.
            Point3d point3d = arc.GetPointAtParameter((arc.StartParam + arc.EndParam) / 2);
            return new CircularArc3d(arc.EndPoint, point3d, arc.StartPoint);

        }


        /// <summary>
        /// Fills the out list and also returns that same list instance, so callers may use either.
        /// Each model-space entity starts with the sentinel transform; top-level arcs therefore
        /// keep their stored coordinates, and only entities inside block references get
        /// transformed.
        /// </summary>
        public static List<CADGeometryModel> GetAllEntityByModelSpace_ARC(string dwgFile, out List<CADGeometryModel> listCADModels, string[] CurveLayerNames = null)
        {
            listCADModels = new List<CADGeometryModel>();
            using Services services = new Services();
            // Services is declared before the database, so it is disposed after it, when the
            // method returns.
            using (Database database = new Database(false, false))
            {
                database.ReadDwgFile(dwgFile, FileShare.Read, true, "");

                using (Teigha.DatabaseServices.Transaction trans = database.TransactionManager.StartTransaction())
                {
                    using (BlockTable blockTable = (BlockTable)database.BlockTableId.GetObject(OpenMode.ForRead, true))
                    {
                        using (BlockTableRecord blockTableRecord = (BlockTableRecord)blockTable[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead, true))
                        {
                            foreach (ObjectId item in blockTableRecord)
                            {
                                Entity tempEntity = (Entity)item.GetObject(OpenMode.ForRead, false, false);
                                collectionCurvesByEntity_ARC(tempEntity, transfromZero, CurveLayerNames, listCADModels);

                            }
                        }
                    }
                }
            }
            return listCADModels;
        }

        /// <summary>
        /// 收集圆弧
        /// </summary>
        private static void collectionCurvesByEntity_ARC(Entity entity, Matrix3d cur_transfrom,
            string[] LayerNames = null, List<CADGeometryModel> listCADModels = null)
        {
            // A block reference's own transform becomes current only when none was inherited, so a
            // top-level insert uses its BlockTransform while a nested call keeps the composed
            // matrix passed in.
            if (entity is BlockReference)
            {
                BlockReference bk = entity as BlockReference;
                if (cur_transfrom == transfromZero)
                {
                    cur_transfrom = bk.BlockTransform;
                }
                // The opened definition record is disposed in the finally block even if handling a
                // child entity throws.
                BlockTableRecord blockobj = bk.BlockTableRecord.GetObject(OpenMode.ForRead, false, false) as BlockTableRecord;
                try
                {
                    foreach (ObjectId id in blockobj)
                    {
                        Entity child_entity = id.GetObject(OpenMode.ForRead, false, false) as Entity;
                        BlockReference child_bk = child_entity as BlockReference;
                        if (child_bk != null)
                        {
                            Matrix3d child_cur_transfrom = child_bk.BlockTransform;
                            if (cur_transfrom != transfromZero)
                            {
                                // Parent times child maps the child definition's coordinates into
                                // the parent definition and then into world space; a parent insert
                                // shifted by (1000,0,0) holding a child shifted by (50,0,0) gives
                                // a total shift of (1050,0,0).
                                child_cur_transfrom = cur_transfrom * child_cur_transfrom;
                            }
                            collectionCurvesByEntity_ARC(child_entity, child_cur_transfrom, LayerNames, listCADModels);
                        }
                        else
                        {
                            // Non-block children go on with the parent's matrix, since their
                            // coordinates are expressed in that block definition.
                            collectionCurves_arc(child_entity, cur_transfrom, LayerNames, listCADModels);
                        }
                    }
                }
                finally
                {
                    if (blockobj != null)
                        blockobj.Dispose();
                }
            }
            else
            {
                // Entities lying directly in model space arrive with the sentinel and are not
                // transformed.
                collectionCurves_arc(entity, cur_transfrom, LayerNames, listCADModels);
            }
        }

        /// <summary>
        /// Keeps only arcs that pass the layer filter; every other entity type just has its class
        /// name written to the console.
        /// </summary>
        private static void collectionCurves_arc(Entity tempEntity, Matrix3d cur_transfrom,
            string[] LayerNames = null, List<CADGeometryModel> listCADModels = null)
        {
            if (LayerNames != null && LayerNames.Length != 0) //只得到指定图层的
            {
                if (!LayerNames.Contains(tempEntity.Layer))
                    return;
            }
            // Matches on the runtime class name string rather than the .NET type, so only entities
            // reporting exactly AcDbArc are taken.
            switch (tempEntity.GetRXClass().Name)
            {
                case "AcDbArc":
                    Teigha.DatabaseServices.Arc cadArc = (Teigha.DatabaseServices.Arc)tempEntity;
                    // GetTransformedCopy leaves the database arc untouched and places a copy using
                    // the accumulated block transforms.
                    if (cur_transfrom != transfromZero)
                        cadArc = cadArc.GetTransformedCopy(cur_transfrom) as Teigha.DatabaseServices.Arc;
                    Teigha.Geometry.Curve3d curveConverted = ConvertDbArc2GeoArc3d(cadArc);

                    Autodesk.Revit.DB.XYZ startPoint = new Autodesk.Revit.DB.XYZ(curveConverted.StartPoint.X, curveConverted.StartPoint.Y, curveConverted.StartPoint.Z);
                    Autodesk.Revit.DB.XYZ endPoint = new Autodesk.Revit.DB.XYZ(curveConverted.EndPoint.X, curveConverted.EndPoint.Y, curveConverted.EndPoint.Z);
                    // Only the two end points survive: the arc becomes its chord, running from the
                    // source arc's end to its start. Coordinates pass straight from the DWG
                    // without MillimetersToUnits, so they stay in drawing units.
                    Curve line = Autodesk.Revit.DB.Line.CreateBound(startPoint, endPoint);  //这种方式是直线状态

                    // The layer is read from the transformed copy.
                    listCADModels.Add(new CADGeometryModel { CadCurve = line, LayerName = cadArc.Layer });

                    break;
                default:
                    System.Console.WriteLine(tempEntity.GetRXClass().Name);
                    break;

            }
        }

        /// <summary>
        /// Revit stores lengths internally in feet, so 304.8 mm converts to 1.0.
        /// </summary>
        private static double MillimetersToUnits(double value)
        {
            return UnitUtils.ConvertToInternalUnits(value, DisplayUnitType.DUT_MILLIMETERS);
        }

        /// <summary>
        /// Scales every coordinate, Z included, treating DWG values as millimetres; (3048, 0, 0)
        /// becomes (10, 0, 0) in internal units.
        /// </summary>
        private static Autodesk.Revit.DB.XYZ ConverCADPointToRevitPoint(Teigha.Geometry.Point3d point)
        {
            return new Autodesk.Revit.DB.XYZ(MillimetersToUnits(point.X), MillimetersToUnits(point.Y), MillimetersToUnits(point.Z));
        }

        /// <summary>
        /// 获取基础柱
        /// </summary>
        /// <param name="dwgFile"></param>
        /// <param name="LayerNames"></param>
        /// <returns></returns>
        public List<ColumnData> GetAllBlocksByBlock(string dwgFile, string[] LayerNames = null)
        {
            using Services services = new Services();
            // Unlike the arc reader, only block references in model space are considered; other
            // top-level entities are ignored.
            List<ColumnData> listWD = new List<ColumnData>();
            using (Database database = new Database(false, false))
            {
                database.ReadDwgFile(dwgFile, FileShare.Read, true, "");

                using (Teigha.DatabaseServices.Transaction trans = database.TransactionManager.StartTransaction())
                {
                    using (BlockTable blockTable = (BlockTable)database.BlockTableId.GetObject(OpenMode.ForRead, true))
                    {
                        using (BlockTableRecord blockTableRecord = (BlockTableRecord)blockTable[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead, true))
                        {
                            foreach (ObjectId item in blockTableRecord)
                            {
                                Entity tempEntity = (Entity)item.GetObject(OpenMode.ForRead, false, false);
                                //转换和插入块
                                BlockReference bk = tempEntity as BlockReference;

                                // A top-level insert is recorded only when it passes the layer
                                // filter, with its insertion point flattened to Z = 0; Name gives
                                // the referenced block definition and BlockName the block owning
                                // the reference, here model space.
                                if (bk != null)
                                {
                                    if (LayerNames != null && LayerNames.Length != 0) //只得到指定图层的
                                    {
                                        if (LayerNames.Contains(tempEntity.Layer))
                                        {
                                            listWD.Add(new ColumnData() { location = new Point3d(bk.Position.X, bk.Position.Y, 0), blockName = bk.Name, layerName = bk.Layer, parentName = bk.BlockName });
                                        }
                                    }
                                    else
                                    {
                                        listWD.Add(new ColumnData() { location = new Point3d(bk.Position.X, bk.Position.Y, 0), blockName = bk.Name, layerName =bk.Layer, parentName = bk.BlockName});

                                    }

                                    // Recursion into the definition runs whether or not the insert
                                    // itself passed the filter, so nested blocks on a listed layer
                                    // are found even inside parents on other layers.
                                    collectionBlocks(bk, bk.BlockTransform, listWD, LayerNames);

                                }

                            }
                        }
                    }
                }
            }

            return listWD;
        }


        /// <summary>
        /// Walks one block definition depth-first, recording each nested block reference that
        /// passes the layer filter and then descending into it with the composed transform.
        /// Non-block entities in the definition are skipped.
        /// </summary>
        private void collectionBlocks(BlockReference bk, Matrix3d cur_transfrom,List<ColumnData> wdList,string[] LayerNames=null)
        {
            if (cur_transfrom == Matrix3d.Identity)
            {
                cur_transfrom = bk.BlockTransform;
            }


            // The third argument opens the record even if it lies on a locked layer; the record is
            // disposed in the finally block.
            BlockTableRecord blockobj = bk.BlockTableRecord.GetObject(OpenMode.ForRead, false,true) as BlockTableRecord;
            try
            {
                foreach (ObjectId id in blockobj)
                {

                    Entity child_entity = (Entity)id.GetObject(OpenMode.ForRead, false, false);

                    BlockReference child_bk = child_entity as BlockReference;

                    if (child_bk != null)
                    {
                        // Position is stored in the parent definition's coordinates, so it is
                        // mapped to world space with the parent's accumulated matrix; with the
                        // parent inserted unrotated and unscaled at (1000,0), a child at (200,50)
                        // is recorded at (1200,50).
                        Point3d position = child_bk.Position.TransformBy(cur_transfrom);
                        if (LayerNames != null && LayerNames.Length != 0) //只得到指定图层的
                        {
                            if (LayerNames.Contains(child_entity.Layer))
                            {


                                wdList.Add(new ColumnData() { location = new Point3d(position.X, position.Y, 0), blockName = child_bk.Name, layerName = child_bk.Layer, parentName = child_bk.BlockName });

                            }
                        }
                        else
                        {
                            wdList.Add(new ColumnData() { location = new Point3d(position.X,position.Y,0), blockName = child_bk.Name, layerName = child_bk.Layer, parentName = child_bk.BlockName });


                        }




                        // Each level multiplies in the child's transform, so deeper inserts land
                        // correctly; a definition inserted twice yields a separate record for each
                        // placement.
                        Matrix3d child_cur_transfrom = cur_transfrom * child_bk.BlockTransform;
                        collectionBlocks(child_bk, child_cur_transfrom, wdList, LayerNames);
                    }
                }
            }
            finally
            { if (blockobj != null) blockobj.Dispose(); }
        }

    }
}
