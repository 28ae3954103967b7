using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    /// <summary>
    /// The hook plane normals of one bar: end 0 is the bar start, end 1 the bar end.
    /// </summary>
    internal class BarHooks
    {
        private readonly XYZ[] hooks = new XYZ[2];

        public XYZ GetHook(int end)
        {
            return hooks[end];
        }

        public void SetHook(XYZ normal, int end)
        {
            hooks[end] = normal;
        }
    }
}
