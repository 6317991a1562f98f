/*
 * Static helpers that turn parsed CAD geometry into Revit geometry and move values between
 * millimetres, metres and Revit's internal feet. ToRvtCurve walks a list of CADModel items and
 * scales each point with MillimetersToFeet, then maps it with CADLocationCovert. The isUnit flag
 * of CADLocationCovert chooses millimetres or metres, and GetInstacneUnit produces such a flag
 * from a link's import unit. The other methods stand alone: point and line transforms, a Teigha
 * arc to CircularArc3d, an arc's sweep in degrees, and an attribute's text from a block reference.
 */
using Teigha.DatabaseServices;
using Autodesk.Revit.DB;
using Teigha.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Teigha.Geometry;
namespace ObnoRex.CADMonomer
{
    public static class CADPublicMethod
    {
        /// <summary>
        /// 将CAD对象转化为Revit曲线
        /// </summary>
        /// <param name="cADModel"></param>
        /// <param name="transform"></param>
        /// <param name="isUnit"></param>
        /// <returns></returns>
        public static List<Autodesk.Revit.DB.Curve> ToRvtCurve(this List<CADModel> cADModel, Autodesk.Revit.DB.Transform transform, bool isUnit)
        {
            List<Autodesk.Revit.DB.Curve> listCurve = new List<Autodesk.Revit.DB.Curve>();
            // For each item only the first non-null member is used, checked in the order CadCurve,
            // CadPolyLine, Arc. An item with none of them adds nothing, so the result can be
            // shorter than the input.
            foreach (var item in cADModel)
            {
                if (item.CadCurve != null)
                {
                    // Only the first and last tessellation points are kept, so any CadCurve
                    // becomes one straight chord between its ends; coordinates are rounded to five
                    // decimals before scaling.
                    var xyzStart = new Autodesk.Revit.DB.XYZ(item.CadCurve.Tessellate().First().X, item.CadCurve.Tessellate().First().Y, item.CadCurve.Tessellate().First().Z);
                    xyzStart = new XYZ(Math.Round(xyzStart.X, 5), Math.Round(xyzStart.Y, 5), Math.Round(xyzStart.Z, 5));
                    var xyzEnd = new Autodesk.Revit.DB.XYZ(item.CadCurve.Tessellate().Last().X, item.CadCurve.Tessellate().Last().Y, item.CadCurve.Tessellate().Last().Z);
                    xyzEnd = new XYZ(Math.Round(xyzEnd.X, 5), Math.Round(xyzEnd.Y, 5), Math.Round(xyzEnd.Z, 5));
                    // Both ends go through MillimetersToFeet, which converts feet to millimetres
                    // (1 becomes 304.8). CADLocationCovert then reads the result as millimetres or
                    // metres and applies the transform.
                    xyzStart = CADLocationCovert(xyzStart.MillimetersToFeet(), transform, isUnit);
                    xyzEnd = CADLocationCovert(xyzEnd.MillimetersToFeet(), transform, isUnit);
                    Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(xyzStart, xyzEnd);
                    listCurve.Add(line);
                }
                else if (item.CadPolyLine != null)
                {
                    // The coordinate list is overwritten in place with converted points, so the
                    // distance checks below compare internal units and the 0.01 tolerance is in
                    // feet.
                    var coordinates = item.CadPolyLine.GetCoordinates();
                    for (int j = 0; j < coordinates.Count; j++)
                    {
                        coordinates[j] = CADLocationCovert(coordinates[j].MillimetersToFeet(), transform, isUnit);
                    }
                    //生成曲线
                    List<Autodesk.Revit.DB.Line> curve = new List<Autodesk.Revit.DB.Line>();
                    for (int i = 0; i < coordinates.Count; i++)
                    {
                        Autodesk.Revit.DB.Line line = null;
                        // The last index only ever closes the loop. Take A, B, C, A2 with A2
                        // within 0.01 of A: i=0 gives A-B and i=1 gives B-C. i=2 is skipped
                        // because C-A2 ends at the closing point, and i=3 gives C-A, so the ring
                        // ends exactly on the first vertex. For an open A, B, C the last index
                        // adds nothing.
                        if (i == coordinates.Count - 1)
                        {//首尾两点为同一点的情况下 生成线
                            if (coordinates[i].DistanceTo(coordinates[0]) < 0.01)
                            {
                                line = Autodesk.Revit.DB.Line.CreateBound(coordinates[i - 1], coordinates[0]);
                            }
                            else
                                continue;
                        }
                        else
                        {
                            // Consecutive points closer than 0.01 ft are skipped, which keeps
                            // duplicate vertices from producing zero-length lines; so is the segment
                            // to a last point that closes the loop.
                            if (coordinates[i].DistanceTo(coordinates[i + 1]) >= 0.01 && (i + 1 < coordinates.Count - 1 || coordinates[i + 1].DistanceTo(coordinates[0]) >= 0.01))
                            {//两点不是同一点的情况下 生成线
                                line = Autodesk.Revit.DB.Line.CreateBound(coordinates[i], coordinates[i + 1]);
                            }
                            else
                                continue;
                        }
                        listCurve.Add(line);
                    }
                }
                else if (item.Arc != null)
                {
                    // End points come from the arc's tessellation, and the radius is measured
                    // after conversion, from the converted centre to the converted start, so it
                    // matches the transformed geometry.
                    XYZ xyzStart = CADLocationCovert(item.Arc.Tessellate().First().MillimetersToFeet(), transform, isUnit);
                    XYZ xyzEnd = CADLocationCovert(item.Arc.Tessellate().Last().MillimetersToFeet(), transform, isUnit);
                    var radius = CADLocationCovert(item.Arc.Center.MillimetersToFeet(), transform, isUnit).DistanceTo(xyzStart);
                    var center = CADLocationCovert(item.Arc.Center.MillimetersToFeet(), transform, isUnit);
                    Autodesk.Revit.DB.Arc arc = null;
                    // Coinciding ends are treated as a full circle in the XY plane at the
                    // converted centre, through the converted start point.
                    if (xyzStart.DistanceTo(xyzEnd) < 0.01)
                    {
                        //------------------绘制圆
                        Autodesk.Revit.DB.Plane plane = null;
                        //创建面
                        plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(XYZ.BasisZ, center);
                        //创建圆
                        arc = Autodesk.Revit.DB.Arc.Create(plane, radius, 0, 2 * Math.PI);

                    }
                    else
                    {
                        // Evaluate with normalized parameter 0.5 gives the point halfway along the
                        // CAD arc, which fixes the side the three-point arc bulges to.
                        var xyzMid = CADLocationCovert(item.Arc.Evaluate(0.5, true).MillimetersToFeet(), transform, isUnit);
                        arc = Autodesk.Revit.DB.Arc.Create(xyzStart, xyzEnd, xyzMid);
                    }
                    listCurve.Add(arc);
                }
            }
            return listCurve;
        }
        /// <summary>
        /// 将CAD点（毫米）转化为Revit点
        /// </summary>
        /// <param name="xYZ"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static XYZ Transform(this XYZ xYZ, Transform transform)
        {
            // Components go from millimetres to feet before the transform: (304.8, 0, 0) becomes
            // (1, 0, 0) and is then passed through transform.OfPoint.
            XYZ retXYZ = transform.OfPoint(new XYZ(xYZ.X.MillimetersToUnits(), xYZ.Y.MillimetersToUnits(), xYZ.Z.MillimetersToUnits()));
            return retXYZ;
        }
        /// <summary>
        /// 将CAD的线转化为Revit的线
        /// </summary>
        /// <param name="line"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Line Transform(this Autodesk.Revit.DB.Line line, Transform transform)
        {
            // Null in gives null out. A line whose transformed ends lie within 0.0001 of each
            // other is also returned as null, so callers must check the result.
            if (line == null)
                return null;
            var transformedLine = line.CreateTransformed(transform) as Autodesk.Revit.DB.Line;
            if (transformedLine.GetEndPoint(0).IsAlmostEqualTo(transformedLine.GetEndPoint(1), 0.0001))
            {
                return null;
            }
            return transformedLine;
        }
        /// <summary>
        /// 转换CAD中的圆弧至CircularArc3d类型的弧
        /// </summary>
        /// <param name="arc">CAD中的圆弧</param>
        /// <returns>CircularArc3d类型的弧</returns>
        public static CircularArc3d ConvertDbArc2GeoArc3d(Teigha.DatabaseServices.Arc arc)
        {
            //获取圆弧的中点
            Point3d midPt = arc.GetPointAtParameter((arc.StartParam + arc.EndParam) / 2);
            //因为CATIA命令绘制圆弧时指的点与CAD中DbArc定义的起点和终点是相反的
            //所以需反向使用startPt及endPt。
            return new CircularArc3d(arc.EndPoint, midPt, arc.StartPoint);
        }
        /// <summary>
        /// 将毫米转化为feet
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double MillimetersToUnits(this Double value)
        {
            // For example 304.8 becomes 1 and 1000 becomes about 3.2808.
            return UnitUtils.Convert(value, DisplayUnitType.DUT_MILLIMETERS, DisplayUnitType.DUT_DECIMAL_FEET);
        }
        /// <summary>
        /// 将feet转化为毫米
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double FootsToUnits(this Double value)
        {
            // Inverse of MillimetersToUnits: 1 becomes 304.8.
            return UnitUtils.Convert(value, DisplayUnitType.DUT_DECIMAL_FEET, DisplayUnitType.DUT_MILLIMETERS);
        }
        /// <summary>
        /// 将CAD点转化为Revit点  CAD中的毫米数据转化为RVT中的feet数据
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.XYZ ConverCADPointToRevitPoint(Teigha.Geometry.Point3d point)
        {
            // Each coordinate is converted separately from millimetres to feet; no transform is
            // applied.
            return new XYZ(point.X.MillimetersToUnits(), point.Y.MillimetersToUnits(), point.Z.MillimetersToUnits());
        }
        /// <summary>
        /// 将feet点转化为毫米点
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static XYZ MillimetersToFeet(this XYZ point)
        {
            // Applies FootsToUnits to each coordinate, converting feet to millimetres: (1, 2, 0)
            // becomes (304.8, 609.6, 0).
            return new XYZ(point.X.FootsToUnits(), point.Y.FootsToUnits(), point.Z.FootsToUnits());
        }
        /// <summary>
        /// 计算弧角度
        /// </summary>
        /// <param name="arc"></param>
        /// <returns></returns>
        public static double GetAngleToArc(Autodesk.Revit.DB.Arc arc)
        {
            // Sweep in degrees as the share of the full circumference the arc covers, rounded to
            // four places. A quarter circle of radius 2 has length π, giving 360·π/(4π) = 90.
            double angle = Math.Round(360 * arc.Length / (2 * Math.PI * arc.Radius), 4);
            return angle;
        }
        /// <summary>
        /// 该图块是否包含粘贴属性 图块可以用几层图块嵌套 所以分开说明
        /// </summary>
        /// <param name="_brf"></param>
        /// <param name="trans"></param>
        /// <param name="seleLayer"></param>
        /// <returns></returns>
        public static bool IsAttributeBloock(BlockReference _brf, Teigha.DatabaseServices.Transaction trans, String seleLayer, out String textString)
        {
            // textString stays null unless a matching attribute is found.
            textString = null;
            //具有属性块
            AttributeCollection attCol = _brf.AttributeCollection;
            // Keeps attributes whose layer equals seleLayer exactly (case-sensitive), so seleLayer
            // must not be null. The query is deferred: Count and First each run it again and
            // reopen every attribute.
            var ids = from ObjectId oid in attCol
                      where seleLayer.Equals(((AttributeReference)trans.GetObject(oid, OpenMode.ForRead)).Layer)
                      select trans.GetObject(oid, OpenMode.ForRead) as AttributeReference;
            if (ids != null && ids.Count() != 0)
            {
                // When several attributes sit on the layer, the text of the first in collection
                // order is returned.
                textString = ids.First().TextString;
                return true;
            }
            return false;
        }
        /// <summary>
        /// CAD转化至revit的坐标系
        /// </summary>
        /// <param name="cadPoint"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.XYZ CADLocationCovert(this Autodesk.Revit.DB.XYZ cadPoint, Autodesk.Revit.DB.Transform transform, bool isUnit)
        {
            Autodesk.Revit.DB.XYZ rvtPoint;
            // isUnit true reads coordinates as millimetres and false as metres before conversion
            // to internal feet. X = 304.8 becomes 1 with isUnit true; X = 1 becomes about 3.2808
            // with isUnit false.
            if (isUnit)
            {
                var x = UnitUtils.ConvertToInternalUnits(cadPoint.X, DisplayUnitType.DUT_MILLIMETERS);
                var y = UnitUtils.ConvertToInternalUnits(cadPoint.Y, DisplayUnitType.DUT_MILLIMETERS);
                var z = UnitUtils.ConvertToInternalUnits(cadPoint.Z, DisplayUnitType.DUT_MILLIMETERS);
                cadPoint = new XYZ(x, y, z);
            }
            else
            {
                var x = UnitUtils.ConvertToInternalUnits(cadPoint.X, DisplayUnitType.DUT_METERS);
                var y = UnitUtils.ConvertToInternalUnits(cadPoint.Y, DisplayUnitType.DUT_METERS);
                var z = UnitUtils.ConvertToInternalUnits(cadPoint.Z, DisplayUnitType.DUT_METERS);
                cadPoint = new XYZ(x, y, z);
            }
            // The transform is applied after unit conversion, so it works on coordinates in
            // internal feet.
            rvtPoint = transform.OfPoint(cadPoint);
            return rvtPoint;
        }
        /// <summary>
        /// 单位转化
        /// </summary>
        /// <param name="importInstance"></param>
        /// <param name="Doc"></param>
        public static bool GetInstacneUnit(ImportInstance importInstance, Autodesk.Revit.DB.Document Doc)
        {
            // The unit is read from the link's CADLinkType rather than the instance, so every
            // instance of the same type gives the same answer.
            CADLinkType cadLink = Doc.GetElement(importInstance.GetTypeId()) as CADLinkType;
            int unitType = cadLink.get_Parameter(BuiltInParameter.IMPORT_UNIT).AsInteger();
            bool isOK = false;
            // Only 2 yields true; 0 and any other value yield false, which makes CADLocationCovert
            // read coordinates as metres.
            switch (unitType)
            {
                case 0:
                    isOK = false;
                    break;
                case 2:
                    isOK = true;
                    break;
            }
            return isOK;
        }
    }
}
