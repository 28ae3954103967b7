using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using HostExample;
using Xunit;

namespace RebarMorphedServer.Tests
{
    internal static class Host
    {
        /// <summary>
        /// Runs the scenario as the host does, with the settings file written beside the plug-in
        /// while it runs; ';' separates lines in both. beforeUpdate changes a workshop-only
        /// scenario before its workshop-only update.
        /// </summary>
        public static HostRun Run(string scenario, string settings = null, Action<Scenario> change = null, Action<Scenario> beforeUpdate = null)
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
                return HostRun.Run(parsed, beforeUpdate);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The start of each curve of the bar, then the end of the last.
        /// </summary>
        public static List<XYZ> Points(IList<Curve> bar)
        {
            return bar.Select(c => c.GetEndPoint(0)).Concat(new[] { bar[bar.Count - 1].GetEndPoint(1) }).ToList();
        }

        public static void AssertPoint(double x, double y, double z, XYZ point, double tolerance = 1e-6)
        {
            Assert.True(point.IsAlmostEqualTo(new XYZ(x, y, z), tolerance), "expected (" + x + ", " + y + ", " + z + "), got " + point);
        }
    }
}
