/*
 * Main loads the one scenario file it is given, lets HostRun start the plug-in and drive the
 * chosen server through generation, trim/extend and handle placement, then prints each answer.
 * Server identity and handle names come first, then the bars, the path, the trimmed bars with
 * their hooks and the handle positions. PrintBars and Describe only format curves. The exit code
 * is 2 for a wrong argument count, 1 when generation fails and 0 otherwise, even when a later step
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace HostExample
{
    /// <summary>
    /// Plays the host program's part: reads a scenario file, runs the host's calls on the chosen
    /// rebar server and prints what the server answered.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: HostExample <scenario file>");
                return 2;
            }
            Scenario scenario = Scenario.Load(args[0]);
            HostRun run = HostRun.Run(scenario);
            Console.WriteLine("server: {0} | {1} | {2}", run.Server.GetName(), run.Server.GetVendorId(), run.Server.GetServerId());
            Console.WriteLine("description: {0}", run.Server.GetDescription());
            foreach (int tag in run.CustomHandles)
            {
                Console.WriteLine("handle {0}: {1}", tag, run.HandleNames.TryGetValue(tag, out string name) ? name : "(no name)");
            }
            Console.WriteLine("start handle: {0}, end handle: {1}", run.StartHandle, run.EndHandle);
            // Update sets UpdateData before it can return early, so the server's error message can
            // still be read here; a null message prints as empty.
            if (!run.Generated)
            {
                Console.WriteLine("generate: failed: {0}", run.UpdateData.ErrorMessage ?? "");
                return 1;
            }
            if (scenario.WorkshopOnly)
            {
                // When the server adds bars, GeneratedBars holds only those, so 3 added gives "3
                // bars added, 0 kept". When it adds none, the rebar's bars stay, so 0 added and 3
                // kept gives "0 bars added, the rebar's 3 bars kept".
                Console.WriteLine("workshop-only update: ok, {0} bars added, the rebar's {1} bars kept", run.AddedBars, run.GeneratedBars.Count - run.AddedBars);
            }
            else
            {
                // With given bars the first update counts as generated without calling the server,
                // so this reports the given bars.
                Console.WriteLine((scenario.GivenBars.Count > 0) ? "bars given: {0}" : "generate: ok, {0} bars", run.GeneratedBars.Count);
            }
            PrintBars(run, run.GeneratedBars, false);
            // The path stays null when no bars were added, because the first update passes no
            // path.
            if (run.DistributionPath != null)
            {
                Console.WriteLine("path: {0}", Describe(run.DistributionPath));
            }
            Console.WriteLine(run.Trimmed == true ? "trim/extend: ok" : "trim/extend: failed: " + (run.UpdateData.ErrorMessage ?? ""));
            if (run.Trimmed == true)
            {
                PrintBars(run, run.Bars, true);
            }
            if (!run.PositionsSet)
            {
                Console.WriteLine("handle positions: failed");
            }
            // Positions are printed even when the server reported failure.
            foreach (KeyValuePair<int, XYZ> position in run.Positions)
            {
                Console.WriteLine("handle position {0}: {1}", position.Key, position.Value);
            }
            return 0;
        }

        private static void PrintBars(HostRun run, IList<IList<Curve>> bars, bool hooks)
        {
            for (int i = 0; i < bars.Count; i++)
            {
                Console.WriteLine("bar {0}: {1}", i, Describe(bars[i]));
                // The first argument picks the bar end, 0 for start and 1 for end; the normals are
                // only printed for trimmed bars.
                XYZ start = run.UpdateData.GetHookPlaneNormalForBarIdx(0, i), end = run.UpdateData.GetHookPlaneNormalForBarIdx(1, i);
                if (hooks && (start != null || end != null))
                {
                    Console.WriteLine("hooks {0}: start {1} end {2}", i, start?.ToString() ?? "none", end?.ToString() ?? "none");
                }
            }
        }

        private static string Describe(IList<Curve> curves)
        {
            // Curves are joined with "; ", and any curve that is neither an arc nor a line is
            // labelled a spline.
            return string.Join("; ", curves.Select(curve =>
            {
                string ends = curve.GetEndPoint(0) + " -> " + curve.GetEndPoint(1);
                if (curve is Arc arc)
                {
                    return "arc " + ends + " centre " + arc.Center;
                }
                return (curve is Line ? "line " : "spline ") + ends;
            }));
        }
    }
}
