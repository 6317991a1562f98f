// Stand-in for Teigha.NET's runtime (Teigha.Runtime), which can't be had here: the library's
// services, which need no start-up here, and the class names of the drawing's objects.
using System;

namespace Teigha.Runtime
{
    public class Services : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class RXClass
    {
        internal RXClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
