/*
 * Creates a Teigha Services instance in a using block and returns at once, disposing it on exit.
 */
#region namespace

using Teigha;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

#endregion

namespace ObnoRex.CADMonomer
{
    public class CADConvert
    {
        public void start()
        {
            using (Services services = new Services())
            {
                return;
            }
        }
    }
}
