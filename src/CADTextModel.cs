using System;
using Autodesk.Revit.DB;

namespace ObnoRex.CADMonomer
{
    public class CADTextModel
    {
        public XYZ Location { get; set; }
        public string Text { get; set; }
        public double Angel { get; set; }
        public string Layer { get; set; }

        /// <summary>
        /// Equality compares Text only, so two labels with equal text at different spots are equal.
        /// GetHashCode follows Text to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CADTextModel)
            {
                return this.Text == (obj as CADTextModel).Text;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            return Text == null ? 0 : Text.GetHashCode();
        }
    }
}
