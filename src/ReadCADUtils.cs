/*
 * Reads DWG files through the Teigha libraries and turns chosen entities into Revit geometry and
 * plain data models. Each public reading method takes the same path: create a Services scope, open
 * an empty Database, read the file into it, start a transaction, then walk either model space
 * alone or every block table record. Each entity is filtered by layer, type or block name and
 * becomes a CADTextModel, CADGeometryModel or WDdata. Coordinates pass through
 * ConverCADPointToRevitPoint and MillimetersToUnits into Revit internal feet. No state is kept
 * between calls, so every call reopens the file; GetCADPath can supply that path from a Revit CAD
 * link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Line = Teigha.DatabaseServices.Line;
using Arc = Teigha.DatabaseServices.Arc;

namespace ObnoRex.CADMonomer
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls; every method builds and
    /// disposes its own Teigha objects.
    /// </summary>
    public class ReadCADUtils
    {
        /// <summary>
        /// Resolves the file behind a Revit CAD link type to a path string that the DWG reading
        /// methods below can take as dwgFile.
        /// </summary>
        public string GetCADPath(ElementId cadLinkTypeID, Document revitDoc)
        {
            // The id must belong to a CADLinkType; for any other element the as-cast yields null
            // and the next line throws NullReferenceException.
            CADLinkType cadLink = revitDoc.GetElement(cadLinkTypeID) as CADLinkType;
            // Takes the link's absolute external reference and turns that model path into an
            // ordinary user-visible path string.
            return ModelPathUtils.ConvertModelPathToUserVisiblePath(
                cadLink.GetExternalFileReference().GetAbsolutePath());
        }

        /// <summary>
        /// Scans model space only, for entities on layers whose name contains "AXIS". Block
        /// references with attributes become text labels, while lightweight polylines, lines and
        /// arcs become geometry models. Both lists come back through the out parameters, and the
        /// text list is also the return value.
        /// </summary>
        public List<CADTextModel> GetAxisInfo(string dwgFile, out List<CADTextModel> cADTextModelsOut,
            out List<CADGeometryModel> listCADGeomodelsOut)
        {
            // The Teigha runtime services must exist before any Database is created, and are
            // disposed only after the database is closed, on leaving the method.
            using Services svs = new Services();
            // Filled as the loop runs; on a file with no matching entities both lists come back
            // empty rather than null.
            List<CADTextModel> cADTextModels = new List<CADTextModel>();
            List<CADGeometryModel> listCADGeomodels = new List<CADGeometryModel>();
            // The first false asks for no default drawing content, so the database starts empty
            // and holds only what ReadDwgFile loads.
            using (Database db = new Database(false, false))
            {
                // Opens the file for reading with FileShare.Read and code-page conversion allowed.
                // A missing or unreadable file throws here, and the using blocks still dispose the
                // database and the services.
                db.ReadDwgFile(dwgFile, FileShare.Read, true, "");
                // The transaction is never committed; disposing it aborts it, which is harmless
                // because every object is only opened for read.
                using (var trans = db.TransactionManager.StartTransaction())
                {
                    //块表
                    using (var blocktable = (BlockTable) db.BlockTableId.GetObject(OpenMode.ForRead, true))
                    {
                        //获取模型空间
                        ObjectId modelId = blocktable[BlockTableRecord.ModelSpace];
                        // Only model space is walked, so entities inside block definitions or on
                        // paper-space layouts are not seen here.
                        using (var model = (BlockTableRecord) modelId.GetObject(OpenMode.ForRead, true))
                        {
                            foreach (ObjectId item in model) //遍历每一个实体
                            {
                                // Created for every entity, but added to the result only when the
                                // entity is a block reference that has attributes.
                                CADTextModel textModel = new CADTextModel();
                                Entity dbj = (Entity) item.GetObject(OpenMode.ForRead, false, false);
                                // String.Contains is case-sensitive, so "S-AXIS-TEXT" passes while
                                // "axis-text" does not.
                                if (dbj.Layer.Contains("AXIS"))
                                {
                                    //实体对象类型判断
                                    if (dbj is BlockReference)
                                    {
                                        BlockReference br = (BlockReference) dbj;
                                        // The label takes the block's insertion point, converted
                                        // from millimetres to feet, and not the position of any
                                        // attribute.
                                        textModel.Location = ConverCADPointToRevitPoint(br.Position);

                                        // Block references without attributes give no label and
                                        // are skipped entirely.
                                        if (br.AttributeCollection.Count != 0)
                                        {
                                            // Steps through the attribute ids attached to the
                                            // reference, in collection order.
                                            System.Collections.IEnumerator ien = br.AttributeCollection.GetEnumerator();
                                            string strAttriValue = "";
                                            while (ien.MoveNext())
                                            {
                                                ObjectId attributeId = (ObjectId) ien.Current;
                                                // Opened through the transaction for read; the last
                                                // argument lets it open even on a locked layer.
                                                AttributeReference attribute =
                                                    trans.GetObject(attributeId, OpenMode.ForRead, false, true) as
                                                        AttributeReference;
                                                // Attribute texts are joined with no separator, so
                                                // attributes "A" and "12" give the label "A12".
                                                strAttriValue += attribute.TextString;
                                                // Overwritten on each pass, so Angel and Layer end
                                                // up holding the last attribute's rotation (in
                                                // radians) and layer.
                                                textModel.Angel = attribute.Rotation;
                                                textModel.Layer = attribute.Layer;
                                            }

                                            textModel.Text = strAttriValue;
                                            cADTextModels.Add(textModel);
                                        }
                                    }
                                    else
                                    {
                                        // Dispatches on the runtime class name. Only these three
                                        // names are handled; circles, splines, old-style 2D/3D
                                        // polylines and every other type fall through and are
                                        // ignored.
                                        switch (dbj.GetRXClass().Name)
                                        {
                                            case "AcDbPolyline": //开放和封闭的多段线
                                                // A lightweight polyline, which stores its vertices
                                                // as 2D points.
                                                Polyline polygon = (Polyline) dbj;

                                                IList<XYZ> points = new List<XYZ>();
                                                // Reads only the vertex positions, from index 0 up
                                                // to NumberOfVertices − 1.
                                                for (int i = 0; i < polygon.NumberOfVertices; i++)
                                                {
                                                    // X and Y are converted from millimetres to feet and
                                                    // Z is set to 0, so the polyline's elevation is not
                                                    // carried over.
                                                    points.Add(new XYZ(MillimetersToUnits(polygon.GetPoint2dAt(i).X),
                                                        MillimetersToUnits(polygon.GetPoint2dAt(i).Y), 0));
                                                }

                                                // Builds a Revit PolyLine through the collected
                                                // vertices in the same order.
                                                PolyLine polyLine = PolyLine.Create(points);

                                                // Only CadPolyLine is set here, so CadCurve stays
                                                // null for polyline entries.
                                                listCADGeomodels.Add(new CADGeometryModel
                                                {
                                                    CadPolyLine = polyLine,
                                                    LayerName = polygon.Layer
                                                });
                                                break;

                                            case "AcDbLine": //直线
                                                Line line = (Line) dbj;
                                                // Both ends keep their Z and go through the
                                                // millimetre-to-feet conversion. Revit's
                                                // Line.CreateBound throws on ends that are too close
                                                // together, and that exception would end the whole
                                                // read.
                                                Autodesk.Revit.DB.Line linecad = Autodesk.Revit.DB.Line.CreateBound(
                                                    ConverCADPointToRevitPoint(line.StartPoint),
                                                    ConverCADPointToRevitPoint(line.EndPoint));
                                                // Only CadCurve is set for lines and arcs, so
                                                // CadPolyLine stays null on these entries.
                                                listCADGeomodels.Add(new CADGeometryModel
                                                {
                                                    CadCurve = linecad,
                                                    LayerName = line.Layer
                                                });
                                                break;

                                            case "AcDbArc": // 圆弧
                                                // Arc angles are read in radians, as the arc stores
                                                // them.
                                                Arc arc = (Arc) dbj;
                                                double start;
                                                double end;
                                                // Arc.Create needs start below end, so an arc
                                                // crossing angle 0, such as 350°→10° in radians,
                                                // keeps its start and gets 2π added to its end.
                                                if (arc.StartAngle > arc.EndAngle)
                                                {
                                                    // Example: start 5.5 and end 0.5 give end 0.5 +
                                                    // 6.2832 = 6.7832, a sweep of about 1.28 radians
                                                    // that passes through 0.
                                                    end = arc.EndAngle + 2 * Math.PI;
                                                    start = arc.StartAngle;
                                                }
                                                else
                                                {
                                                    // When start is already at or below end, both angles
                                                    // are used unchanged.
                                                    start = arc.StartAngle;
                                                    end = arc.EndAngle;
                                                }

                                                // The plane takes the arc's normal as is and its
                                                // centre converted to feet, so the arc stays in its
                                                // own plane.
                                                Plane plane = Plane.CreateByNormalAndOrigin(
                                                    new XYZ(arc.Normal.X, arc.Normal.Y, arc.Normal.Z),
                                                    ConverCADPointToRevitPoint(arc.Center));
                                                // Only the radius is converted to feet; the angles
                                                // remain radians, which is what Arc.Create takes.
                                                Autodesk.Revit.DB.Arc arccad = Autodesk.Revit.DB.Arc.Create(plane,
                                                    MillimetersToUnits(arc.Radius), start, end);
                                                listCADGeomodels.Add(new CADGeometryModel
                                                {
                                                    CadCurve = arccad,
                                                    LayerName = arc.Layer
                                                });

                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The out parameters point to the same list objects that are built above, and the
            // returned list is the very object assigned to cADTextModelsOut.
            listCADGeomodelsOut = listCADGeomodels;
            cADTextModelsOut = cADTextModels;
            return cADTextModels;
        }

        /// <summary>
        /// Collects block references in model space on layers whose name contains LayerName,
        /// matched by block name either loosely (IsAutomatic) or exactly. Each match becomes a
        /// WDdata with its position, width and rotation.
        /// </summary>
        public void GetWindowInfo(string dwgFile, out List<WDdata> wdList, string blockName, string LayerName,
            bool IsAutomatic)
        {
            using Services svs = new Services();
            // Assigned before the file is opened, so a read that finds nothing leaves the caller
            // with an empty list.
            wdList = new List<WDdata>();

            using (Database db = new Database(false, false))
            {
                // Same read-only open as in GetAxisInfo; the services created just above were
                // needed before the Database could exist.
                db.ReadDwgFile(dwgFile, FileShare.Read, true, "");
                using (var trans = db.TransactionManager.StartTransaction())
                {
                    //块表
                    using (var blocktable = (BlockTable) db.BlockTableId.GetObject(OpenMode.ForRead, true))
                    {
                        //获取模型空间
                        ObjectId modelId = blocktable[BlockTableRecord.ModelSpace];
                        // Like GetAxisInfo, only model space is walked.
                        using (var model = (BlockTableRecord) modelId.GetObject(OpenMode.ForRead, true))
                        {
                            foreach (ObjectId id in model) //遍历每一个实体
                            {
                                // Opened for read; the last argument lets entities on locked
                                // layers open too.
                                Entity dbj = (Entity) id.GetObject(OpenMode.ForRead, false, true);
                                // A case-sensitive substring test on the layer name, so "A-WINDOW"
                                // passes for LayerName "WINDOW".
                                if (dbj.Layer.Contains(LayerName))
                                {
                                    //实体对象类型判断
                                    if (dbj is BlockReference)
                                    {
                                        BlockReference br = (BlockReference) dbj;
                                        //通过块参照对象的X轴和Y轴方向上的缩放比例，获取块构件的宽度
                                        double wide = 0;
                                        // The width is read from the reference's scale factors,
                                        // not from its geometry.
                                        Scale3d sca = br.ScaleFactors;
                                        double rotation = br.Rotation;
                                        // Chooses which scale is the width: X when Rotation is
                                        // below 45, Y otherwise. Example: ScaleFactors (1200, 1,
                                        // 1) at Rotation 0 gives wide 1200. This value is the raw
                                        // scale and is not converted to feet, unlike the location.
                                        if (br.Rotation < 45)
                                        {
                                            wide = System.Math.Abs(sca.X);
                                        }
                                        else
                                        {
                                            wide = System.Math.Abs(sca.Y);
                                        }

                                        // The insertion point, converted from millimetres to feet.
                                        XYZ xyz = ConverCADPointToRevitPoint(br.Position);
                                        // IsAutomatic switches from an exact name match to a
                                        // substring match on a shortened key.
                                        if (IsAutomatic)
                                        {
                                            string cadBlockName = "";
                                            // Keeps the first nine characters as the key. Example:
                                            // "WINDOW_C1515" gives "WINDOW_C1", which also matches
                                            // a reference named "WINDOW_C1800". A null blockName
                                            // throws here.
                                            if (blockName.Length > 9)
                                            {
                                                cadBlockName = blockName.Substring(0, 9);
                                            }
                                            else
                                            {
                                                cadBlockName = blockName;
                                            }

                                            // A case-sensitive substring test of the reference's
                                            // block name against the key.
                                            if (br.Name.Contains(cadBlockName))
                                            {
                                                // Rotation is copied raw from the reference; height
                                                // and length are left at 0.
                                                WDdata data = new WDdata
                                                    {location = xyz, wide = wide, blockName = br.Name, Rotation = rotation};
                                                wdList.Add(data);
                                            }
                                        }
                                        else
                                        {
                                            // Exact, case-sensitive comparison; a null blockName
                                            // gives no matches on this branch.
                                            if (br.Name.Equals(blockName))
                                            {
                                                WDdata data = new WDdata
                                                    {location = xyz, wide = wide, blockName = br.Name, Rotation = rotation};
                                                wdList.Add(data);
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

        /// <summary>
        /// Gathers every single-line and multi-line text from every block table record (model
        /// space, paper-space layouts and block definitions) on any layer, with its position, text,
        /// rotation and layer.
        /// </summary>
        public List<CADTextModel> GetCADTextInfo(string dwgFile)
        {
            List<CADTextModel> cADTextModels = new List<CADTextModel>();
            // The Services object lives until the closing brace of this block, after the database
            // has been disposed.
            using (new Services())
            {
                using (Database db = new Database(false, false))
                {
                    db.ReadDwgFile(dwgFile, FileShare.Read, true, "");
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        //块表
                        using (var blocktable = (BlockTable) db.BlockTableId.GetObject(OpenMode.ForRead))
                        {
                            // Walks every record in the block table, not just model space.
                            using (SymbolTableEnumerator enumerator = blocktable.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    //循环获取各个块表下的文字属性
                                    using (var btr = (BlockTableRecord) enumerator.Current.GetObject(OpenMode.ForRead))
                                    {
                                        // Positions are taken as stored inside each record; text
                                        // inside a block definition keeps block-local coordinates,
                                        // and no insertion transform is applied.
                                        foreach (ObjectId item in btr) //遍历每一个实体
                                        {
                                            // The cast to Entity throws if a record holds an
                                            // object that is not an entity.
                                            Entity dbObj = (Entity) item.GetObject(OpenMode.ForRead, false, false);
                                            // A fresh model per entity; only the two text cases
                                            // below add it to the list.
                                            CADTextModel cadTextModel = new CADTextModel();
                                            //实体对象类型判断
                                            switch (dbObj.GetRXClass().Name)
                                            {
                                                // Single-line text uses its Position point,
                                                // converted to feet, with its rotation in radians.
                                                case "AcDbText": //单行文字
                                                    DBText text = (DBText) dbObj;
                                                    cadTextModel.Location = ConverCADPointToRevitPoint(text.Position);
                                                    cadTextModel.Text = text.TextString;
                                                    cadTextModel.Angel = text.Rotation;
                                                    cadTextModel.Layer = text.Layer;
                                                    cADTextModels.Add(cadTextModel);

                                                    break;
                                                // Multi-line text uses its Location point, converted
                                                // to feet, and takes its Text property as the label.
                                                case "AcDbMText": //多行文字
                                                    MText mText = (MText) dbObj;
                                                    cadTextModel.Location = ConverCADPointToRevitPoint(mText.Location);
                                                    cadTextModel.Text = mText.Text;
                                                    cadTextModel.Angel = mText.Rotation;
                                                    cadTextModel.Layer = mText.Layer;
                                                    cADTextModels.Add(cadTextModel);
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

            return cADTextModels;
        }

        /// <summary>
        /// Walks every block table record for block references on layers containing LayerName whose
        /// block name contains a key taken from blockName, and returns only their converted
        /// insertion points.
        /// </summary>
        public List<CADTextModel> GetCADGrid(string dwgFile, string blockName, string LayerName)
        {
            List<CADTextModel> cADTextModels = new List<CADTextModel>();
            using (new Services())
            {
                using (Database db = new Database(false, false))
                {
                    db.ReadDwgFile(dwgFile, FileShare.Read, true, "");
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        //块表
                        using (var blocktable = (BlockTable) db.BlockTableId.GetObject(OpenMode.ForRead))
                        {
                            using (SymbolTableEnumerator enumerator = blocktable.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    using (var btr = (BlockTableRecord) enumerator.Current.GetObject(OpenMode.ForRead))
                                    {
                                        foreach (ObjectId item in btr) //遍历每一个实体
                                        {
                                            // Opened for read, with entities on locked layers
                                            // allowed to open.
                                            Entity dbj = (Entity) item.GetObject(OpenMode.ForRead, false, true);
                                            CADTextModel cadTextModel = new CADTextModel();
                                            //实体对象类型判断
                                            if (dbj.Layer.Contains(LayerName))
                                            {
                                                if (dbj is BlockReference)
                                                {
                                                    BlockReference br = (BlockReference) dbj;
                                                    //通过块参照对象的X轴和Y轴方向上的缩放比例，获取块构件的宽度
                                                    double wide = 0;
                                                    Scale3d sca = br.ScaleFactors;
                                                    if (br.Rotation < 45)
                                                    {
                                                        wide = System.Math.Abs(sca.X);
                                                    }
                                                    else
                                                    {
                                                        wide = System.Math.Abs(sca.Y);
                                                    }

                                                    XYZ xyz = ConverCADPointToRevitPoint(br.Position);


                                                    string cadBlockName = "";
                                                    // When blockName has more than 7 characters, the key
                                                    // is the 6 characters starting at index 1. Example:
                                                    // "A-GRID-01" gives "-GRID-". Names of 7 characters
                                                    // or fewer are used whole.
                                                    if (blockName.Length > 7)
                                                    {
                                                        cadBlockName = blockName.Substring(1, 6);
                                                    }
                                                    else
                                                    {
                                                        cadBlockName = blockName;
                                                    }

                                                    // A case-sensitive substring test of the reference's
                                                    // block name against the key.
                                                    if (br.Name.Contains(cadBlockName))
                                                    {
                                                        // Only Location is set, so Text stays null; under
                                                        // CADTextModel's Text-only equality, all items
                                                        // returned here equal one another.
                                                        cadTextModel.Location = xyz;
                                                        cADTextModels.Add(cadTextModel);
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
            }

            return cADTextModels;
        }


        /// <summary>
        /// Like GetCADTextInfo, but keeps only text whose layer name equals layerName exactly.
        /// </summary>
        public List<CADTextModel> GetCADTextInfoByLayerName(string dwgFile, string layerName)
        {
            List<CADTextModel> cADTextModels = new List<CADTextModel>();
            using (new Services())
            {
                using (Database db = new Database(false, false))
                {
                    db.ReadDwgFile(dwgFile, FileShare.Read, true, "");
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        //块表
                        using (var blocktable = (BlockTable) db.BlockTableId.GetObject(OpenMode.ForRead))
                        {
                            using (SymbolTableEnumerator enumerator = blocktable.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    //循环获取各个块表下的文字属性
                                    using (var btr = (BlockTableRecord) enumerator.Current.GetObject(OpenMode.ForRead))
                                    {
                                        foreach (ObjectId item in btr) //遍历每一个实体
                                        {
                                            // Opened for read, with entities on locked layers
                                            // allowed to open.
                                            Entity dbj = (Entity) item.GetObject(OpenMode.ForRead, false, true);
                                            // Entities that fail to open are skipped before any
                                            // property is read.
                                            if (dbj == null)
                                            {
                                                continue;
                                            }

                                            // Exact, case-sensitive match, so "TEXT" does not
                                            // match "Text" or "TEXT-1".
                                            if (!dbj.Layer.Equals(layerName))
                                            {
                                                continue;
                                            }

                                            // Created only after both filters pass; the switch
                                            // below still adds it only for the two text types.
                                            CADTextModel cadTextModel = new CADTextModel();

                                            //实体对象类型判断
                                            switch (dbj.GetRXClass().Name)
                                            {
                                                // The same field mapping as in GetCADTextInfo, for
                                                // single-line text.
                                                case "AcDbText": //单行文字
                                                    DBText text = (DBText) dbj;
                                                    cadTextModel.Location = ConverCADPointToRevitPoint(text.Position);
                                                    cadTextModel.Text = text.TextString;
                                                    cadTextModel.Angel = text.Rotation;
                                                    cadTextModel.Layer = text.Layer;
                                                    cADTextModels.Add(cadTextModel);

                                                    break;
                                                // The same field mapping as in GetCADTextInfo, for
                                                // multi-line text.
                                                case "AcDbMText": //多行文字
                                                    MText mText = (MText) dbj;
                                                    cadTextModel.Location = ConverCADPointToRevitPoint(mText.Location);
                                                    cadTextModel.Text = mText.Text;
                                                    cadTextModel.Angel = mText.Rotation;
                                                    cadTextModel.Layer = mText.Layer;
                                                    cADTextModels.Add(cadTextModel);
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

            return cADTextModels;
        }

        /// <summary>
        /// Lists the name of every layer record in the drawing's layer table, in table order.
        /// </summary>
        public IList<string> GetLayerName(string dwgFile)
        {
            IList<string> layerNames = new List<string>();
            using (new Services())
            {
                using (Database db = new Database(false, false))
                {
                    db.ReadDwgFile(dwgFile, FileShare.Read, true, "");
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        // The layer table is opened through the transaction, and the using
                        // disposes it before the commit.
                        using (LayerTable acLyrTbl = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable)
                        {
                            // Iterates the ids of all layer records, including any layer that
                            // holds no entities.
                            foreach (ObjectId acObjId in acLyrTbl)
                            {
                                LayerTableRecord acLyrTblRec =
                                    trans.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;
                                // Names are added as stored, with no filtering and no removal of
                                // duplicates.
                                layerNames.Add(acLyrTblRec.Name);
                            }
                        }

                        // Commits the read-only transaction; the other methods simply let theirs
                        // be disposed.
                        trans.Commit();
                    }
                }
            }

            return layerNames;
        }


        /// <summary>
        /// Converts lightweight polylines, lines and arcs from every block table record into
        /// CADGeometryModel values. With layerNames null every layer is included; otherwise only
        /// entities whose layer appears in the array are kept.
        /// </summary>
        public List<CADGeometryModel> GetCADCurves(string dwgFile, string[] layerNames = null)
        {
            // Stays empty when no entity passes the filters.
            List<CADGeometryModel> cadGeometryModels = new List<CADGeometryModel>();
            using (new Services())
            {
                using (Database db = new Database(false, false))
                {
                    db.ReadDwgFile(dwgFile, FileShare.Read, true, "");
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        //块表
                        using (var blocktable = (BlockTable) db.BlockTableId.GetObject(OpenMode.ForRead))
                        {
                            using (SymbolTableEnumerator enumerator = blocktable.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    using (var btr = (BlockTableRecord) enumerator.Current.GetObject(OpenMode.ForRead))
                                    {
                                        foreach (ObjectId item in btr) //遍历每一个实体
                                        {
                                            // Opened for read without forcing open on locked
                                            // layers.
                                            Entity dbj = (Entity) item.GetObject(OpenMode.ForRead, false, false);
                                            CADGeometryModel cadGeometryModel = new CADGeometryModel();

                                            // A null array turns off the layer filter; an empty
                                            // array keeps nothing.
                                            if (layerNames != null)
                                            {
                                                // LINQ Contains on the array, an exact and
                                                // case-sensitive match of each entity's layer name.
                                                if (!layerNames.Contains(dbj.Layer))
                                                {
                                                    continue;
                                                }
                                            }

                                            //实体对象类型判断
                                            switch (dbj.GetRXClass().Name)
                                            {
                                                // The same mapping as in GetAxisInfo: 2D vertices
                                                // become feet with Z set to 0.
                                                case "AcDbPolyline": //开放和封闭的多段线
                                                    Polyline polyline = (Polyline) dbj;

                                                    IList<XYZ> points = new List<XYZ>();
                                                    for (int i = 0; i < polyline.NumberOfVertices; i++)
                                                    {
                                                        points.Add(new XYZ(MillimetersToUnits(polyline.GetPoint2dAt(i).X),
                                                            MillimetersToUnits(polyline.GetPoint2dAt(i).Y), 0));
                                                    }

                                                    // The polyline passes through the vertices in the
                                                    // order they were read.
                                                    PolyLine polyLine = PolyLine.Create(points);

                                                    // Only CadPolyLine is filled for polylines.
                                                    cadGeometryModels.Add(new CADGeometryModel
                                                    {
                                                        CadPolyLine = polyLine,
                                                        LayerName = polyline.Layer
                                                    });
                                                    break;

                                                case "AcDbLine": //直线
                                                    Line line = (Line) dbj;
                                                    // The ends are converted to feet with Z kept; Revit
                                                    // rejects ends that are too close together.
                                                    Autodesk.Revit.DB.Line linecad = Autodesk.Revit.DB.Line.CreateBound(
                                                        ConverCADPointToRevitPoint(line.StartPoint),
                                                        ConverCADPointToRevitPoint(line.EndPoint));
                                                    // Only CadCurve is filled for lines.
                                                    cadGeometryModels.Add(new CADGeometryModel
                                                    {
                                                        CadCurve = linecad,
                                                        LayerName = line.Layer
                                                    });
                                                    break;

                                                case "AcDbArc": // 圆弧
                                                    Arc arc = (Arc) dbj;
                                                    double start;
                                                    double end;
                                                    // An arc that crosses 0 radians gets 2π added to
                                                    // its end, as in GetAxisInfo.
                                                    if (arc.StartAngle > arc.EndAngle)
                                                    {
                                                        // Example: start 6.0 and end 1.0 give end 1.0 +
                                                        // 6.2832 = 7.2832, so the sweep is 1.2832 radians.
                                                        end = arc.EndAngle + 2 * Math.PI;
                                                        start = arc.StartAngle;
                                                    }
                                                    else
                                                    {
                                                        // Angles already in rising order are passed through
                                                        // unchanged.
                                                        start = arc.StartAngle;
                                                        end = arc.EndAngle;
                                                    }

                                                    // The arc's own normal and its converted centre
                                                    // define the plane it is built in.
                                                    Plane plane = Plane.CreateByNormalAndOrigin(
                                                        new XYZ(arc.Normal.X, arc.Normal.Y, arc.Normal.Z),
                                                        ConverCADPointToRevitPoint(arc.Center));
                                                    // The radius is converted to feet, while the angles
                                                    // stay in radians.
                                                    Autodesk.Revit.DB.Arc arccad = Autodesk.Revit.DB.Arc.Create(plane,
                                                        MillimetersToUnits(arc.Radius), start, end);
                                                    // Only CadCurve is filled for arcs.
                                                    cadGeometryModels.Add(new CADGeometryModel
                                                    {
                                                        CadCurve = arccad,
                                                        LayerName = arc.Layer
                                                    });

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

            // Entries come back in block-table order, then in entity order within each record.
            return cadGeometryModels;
        }

        /// <summary>
        /// Every drawing coordinate is treated as millimetres, and the file's own unit setting is
        /// not read. Revit's internal length unit is feet, so 304.8 becomes 1.0.
        /// </summary>
        private double MillimetersToUnits(double value)
        {
            return UnitUtils.ConvertToInternalUnits(value, DisplayUnitType.DUT_MILLIMETERS);
        }

        /// <summary>
        /// Converts each axis separately. Example: (1000, 2000, 0) becomes about (3.2808, 6.5617,
        /// 0).
        /// </summary>
        private XYZ ConverCADPointToRevitPoint(Point3d point)
        {
            return new XYZ(MillimetersToUnits(point.X), MillimetersToUnits(point.Y), MillimetersToUnits(point.Z));
        }


        /// <summary>
        /// 获取dwg里所有块的信息
        /// </summary>
        public void GetAllBlocks(string dwgFile, out List<WDdata> wdList, string blockName = null,
            string LayerName = null)
        {
            // Services is created first and disposed last, also if the read throws.
            using Services svs = new Services();
            // Collects block references from model space into WDdata, optionally limited to layers
            // containing LayerName and to block names containing blockName. A null filter turns
            // that filter off. Rotation is not set here, so it stays 0.
            wdList = new List<WDdata>();

            using (Database db = new Database(false, false))
            {
                // Same read-only open as the other methods.
                db.ReadDwgFile(dwgFile, FileShare.Read, true, "");
                using (var trans = db.TransactionManager.StartTransaction())
                {
                    //块表
                    using (var blocktable = (BlockTable) db.BlockTableId.GetObject(OpenMode.ForRead, true))
                    {
                        //获取模型空间
                        ObjectId modelId = blocktable[BlockTableRecord.ModelSpace];
                        // Only model space is walked.
                        using (var model = (BlockTableRecord) modelId.GetObject(OpenMode.ForRead, true))
                        {
                            foreach (ObjectId id in model) //遍历每一个实体
                            {
                                // Opened for read, with entities on locked layers allowed to open.
                                Entity dbj = (Entity) id.GetObject(OpenMode.ForRead, false, true);
                                // With LayerName null, entities on every layer go on to the type
                                // check.
                                if (LayerName != null)
                                {
                                    // A case-sensitive substring test on the layer name.
                                    if (!dbj.Layer.Contains(LayerName))
                                    {
                                        continue;
                                    }
                                }
                                //实体对象类型判断
                                if (dbj is BlockReference)
                                {
                                    // Only block references are turned into WDdata; every other
                                    // entity type is skipped.
                                    BlockReference br = (BlockReference) dbj;
                                    //通过块参照对象的X轴和Y轴方向上的缩放比例，获取块构件的宽度
                                    double wide = 0;
                                    Scale3d sca = br.ScaleFactors;
                                    // Same width rule as GetWindowInfo: the X scale when Rotation
                                    // is below 45, otherwise Y, kept as the raw scale value.
                                    if (br.Rotation < 45)
                                    {
                                        wide = System.Math.Abs(sca.X);
                                    }
                                    else
                                    {
                                        wide = System.Math.Abs(sca.Y);
                                    }

                                    // The insertion point, converted from millimetres to feet.
                                    XYZ xyz = ConverCADPointToRevitPoint(br.Position);
                                    // With blockName null, every block reference that passed the
                                    // layer filter is added.
                                    if (blockName != null)
                                    {
                                        // A case-sensitive substring test, so "DOOR" matches
                                        // "DOOR_900" and "FDOOR".
                                        if (br.Name.Contains(blockName))
                                        {
                                            // Name, position and width only; Rotation, height and
                                            // length keep their defaults.
                                            WDdata data = new WDdata {location = xyz, wide = wide, blockName = br.Name};
                                            wdList.Add(data);
                                        }
                                    }
                                    else
                                    {
                                        // The same record as above, built when no blockName filter
                                        // is given.
                                        WDdata data = new WDdata {location = xyz, wide = wide, blockName = br.Name};
                                        wdList.Add(data);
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
