/*
 * Parses a line-based scenario text into the model's elements, the server name, the layout
 * settings, the handle targets and any given bars, keyed by the first word of each line. HostRun
 * reads these properties for each update and calls CreateConstraints with the start and end handle
 * tags that the server declared, so the same targets turn into different constraint kinds
 * depending on the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace HostExample
{
    /// <summary>One target line of a scenario: a face of an element and the bar's offset from it.</summary>
    public class ScenarioTarget
    {
        /// <summary>
        /// Targets sharing a tag form one constraint for that handle.
        /// </summary>
        public int Tag;
        public int ElementId;
        public string Face;
        public double Offset;
        /// <summary>
        /// Set only when a sixth word equal to "cover" follows the offset.
        /// </summary>
        public bool Cover;
    }

    /// <summary>
    /// A scenario file: the elements of the model, the server to use, the rebar's layout and the
    /// faces its handles are constrained to. Lengths are in feet.
    /// </summary>
    public class Scenario
    {
        public Document Document { get; } = new Document();
        public string Server { get; private set; }
        public RebarLayoutRule Layout { get; private set; } = RebarLayoutRule.Single;
        public int Bars { get; private set; } = 1;
        public double Spacing { get; private set; }
        /// <summary>
        /// Used unless a diameter line replaces it.
        /// </summary>
        public double Diameter { get; private set; } = 0.0417;
        public bool WorkshopOnly { get; private set; }
        public List<ScenarioTarget> Targets { get; } = new List<ScenarioTarget>();
        /// <summary>
        /// When not empty, these stand for the rebar's existing bars, and the first update skips
        /// generation.
        /// </summary>
        public List<IList<Curve>> GivenBars { get; } = new List<IList<Curve>>();

        public static Scenario Load(string path) => Parse(File.ReadAllText(path));

        public static Scenario Parse(string text)
        {
            var scenario = new Scenario();
            foreach (string raw in text.Split('\n'))
            {
                // Text after '#' is a comment, and Trim also drops the '\r' left by Windows line
                // ends.
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                // A null separator splits on any whitespace, and RemoveEmptyEntries folds runs of
                // spaces.
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // Invariant culture makes '.' the decimal mark whatever the machine locale is; a
                // missing word throws an index exception.
                double D(int i) => double.Parse(w[i], CultureInfo.InvariantCulture);
                switch (w[0])
                {
                    case "box":
                        // The box takes an id and then two points of three numbers each.
                        scenario.Document.AddElement(Element.CreateBox(new ElementId(int.Parse(w[1])), new XYZ(D(2), D(3), D(4)), new XYZ(D(5), D(6), D(7))));
                        break;
                    case "cylinder":
                        // The difference of the fifth and fourth numbers is passed on, e.g. 1 and
                        // 4 give 3, and the sixth number is passed last.
                        scenario.Document.AddElement(Element.CreateCylinder(new ElementId(int.Parse(w[1])), new XYZ(D(2), D(3), D(4)), D(5) - D(4), D(6)));
                        break;
                    case "server":
                        // The name may contain spaces; its words are rejoined with single spaces
                        // and later matched against the server's name or id.
                        scenario.Server = string.Join(" ", w.Skip(1));
                        break;
                    case "layout":
                        // Enum.Parse is case-sensitive here and throws on an unknown rule name.
                        scenario.Layout = (RebarLayoutRule)Enum.Parse(typeof(RebarLayoutRule), w[1]);
                        break;
                    case "bars":
                        scenario.Bars = int.Parse(w[1]);
                        break;
                    case "spacing":
                        scenario.Spacing = D(1);
                        break;
                    case "diameter":
                        scenario.Diameter = D(1);
                        break;
                    case "target":
                        scenario.Targets.Add(new ScenarioTarget { Tag = int.Parse(w[1]), ElementId = int.Parse(w[2]), Face = w[3], Offset = D(4), Cover = w.Length > 5 && w[5] == "cover" });
                        break;
                    case "bar":
                        // Each three numbers make one point and leftover numbers are ignored, e.g.
                        // "bar 0 0 0 1 0 0 1 1 0" gives 3 points and so 2 lines.
                        var points = Enumerable.Range(0, (w.Length - 1) / 3).Select(i => new XYZ(D(3 * i + 1), D(3 * i + 2), D(3 * i + 3))).ToList();
                        scenario.GivenBars.Add(points.Skip(1).Select((p, i) => (Curve)Line.CreateBound(points[i], p)).ToList());
                        break;
                    case "workshop-only":
                        scenario.WorkshopOnly = true;
                        break;
                    default:
                        // Any unknown keyword stops parsing.
                        throw new FormatException("Unknown statement: " + line);
                }
            }
            return scenario;
        }

        /// <summary>One constraint a handle tag, its targets in file order; the start and end handles the server declared are told apart.</summary>
        public IList<RebarConstraint> CreateConstraints(int startHandle, int endHandle)
        {
            // GroupBy keeps tags in order of first appearance and targets in file order within
            // each group.
            return Targets.GroupBy(t => t.Tag).Select(group =>
            {
                RebarHandleKind kind = group.Key == startHandle ? RebarHandleKind.StartOfBar : group.Key == endHandle ? RebarHandleKind.EndOfBar : RebarHandleKind.Custom;
                var targets = group.Select(t =>
                {
                    Element element = Document.GetElement(new ElementId(t.ElementId));
                    return new RebarConstraintTarget(element, new Reference(new ElementId(t.ElementId), t.Face), t.Offset);
                });
                // The constraint takes cover when any of its targets is marked cover.
                return new RebarConstraint(group.Key, kind, group.Any(t => t.Cover), targets);
            }).ToList();
        }
    }
}
