/*
 * Carries one converted drawing curve, as a Revit PolyLine or Curve, plus its layer name.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.CADMonomer
{
    public class CADGeometryModel
    {
        public PolyLine CadPolyLine { get; internal set; }
        public string LayerName { get; internal set; }
        public Curve CadCurve { get; internal set; }
    }
}
