using System;
using System.IO;
using Autodesk.Revit.DB;
using HostExample;
using Xunit;

namespace RebarMorphedServer.Tests
{
    internal static class Host
    {
        /// <summary>
        /// Runs the scenario as the host does, with the settings file written beside the plug-in
        /// while it runs; ';' separates lines in both.
        /// </summary>
        public static HostRun Run(string scenario, string settings = null, Action<Scenario> change = null)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "FreeFormDebugIni.txt");
            try
            {
                if (!string.IsNullOrEmpty(settings))
                {
                    File.WriteAllText(file, settings.Replace(";", "\n") + "\n");
                }
                Scenario parsed = Scenario.Parse(scenario.Replace(";", "\n"));
                change?.Invoke(parsed);
                return HostRun.Run(parsed);
            }
            finally
            {
                File.Delete(file);
            }
        }

        public static void AssertPoint(double x, double y, double z, XYZ point, double tolerance = 1e-6)
        {
            Assert.True(point.IsAlmostEqualTo(new XYZ(x, y, z), tolerance), "expected (" + x + ", " + y + ", " + z + "), got " + point);
        }
    }
}
