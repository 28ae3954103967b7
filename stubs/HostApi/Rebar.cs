// Stand-in for the host program's API: the rebar update data that the host hands to a free-form
// rebar server, and the server interface. The host side (constraints, bars, flags) is set by the
// program that plays the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    using Autodesk.Revit.DB.ExternalService;

    public enum RebarLayoutRule
    {
        Single,
        FixedNumber,
        MaximumSpacing,
        NumberWithSpacing,
        MinimumClearSpacing
    }

    public enum RebarFreeFormValidationResult
    {
        Success,
        EmptyBar,
        CurvesNotConnected,
        CurveTooShort
    }

    /// <summary>Which handle of the rebar a constraint holds: a custom one, or the start or end handle the server declared.</summary>
    public enum RebarHandleKind
    {
        Custom,
        StartOfBar,
        EndOfBar
    }

    /// <summary>One target of a constraint: a face of an element and the bar's offset from it.</summary>
    public class RebarConstraintTarget
    {
        public RebarConstraintTarget(Element element, Reference reference, double offset)
        {
            Element = element;
            Reference = reference;
            Offset = offset;
        }

        public Element Element { get; }
        public Reference Reference { get; }
        public double Offset { get; }
    }

    public class RebarConstraint
    {
        private readonly int handleTag;
        private readonly bool toCover;
        private readonly List<RebarConstraintTarget> targets;

        public RebarConstraint(int handleTag, RebarHandleKind handleKind, bool toCover, IEnumerable<RebarConstraintTarget> targets)
        {
            this.handleTag = handleTag;
            HandleKind = handleKind;
            this.toCover = toCover;
            this.targets = targets.ToList();
        }

        public RebarHandleKind HandleKind { get; }

        public int NumberOfTargets => targets.Count;

        public int GetCustomHandleTag() => handleTag;

        public bool IsToCover() => toCover;

        public Reference GetTargetHostFaceReference(int targetIndex) => targets[targetIndex].Reference;

        public Element GetTargetElement(int targetIndex) => targets[targetIndex].Element;

        /// <summary>The signed distance from the target face to the bar's centre line, along the face's outward normal: negative is inside the host.</summary>
        public double GetDistanceToTargetHostFace(int targetIndex) => targets[targetIndex].Offset;
    }

    /// <summary>What the host knows of the rebar being updated.</summary>
    public class RebarUpdateCurvesData
    {
        private readonly Dictionary<(int, int), XYZ> hookNormals = new Dictionary<(int, int), XYZ>();
        private List<IList<Curve>> bars = new List<IList<Curve>>();

        public RebarUpdateCurvesData(Document document, IList<RebarConstraint> constraints)
        {
            Document = document;
            Constraints = constraints;
        }

        private Document Document { get; }
        private IList<RebarConstraint> Constraints { get; }

        public RebarLayoutRule LayoutRule { get; set; } = RebarLayoutRule.Single;
        public int BarsNumber { get; set; } = 1;
        public double Spacing { get; set; }
        public double BarDiameter { get; set; } = 0.0417;
        public double BendingRadius => BarDiameter * 2.0;

        /// <summary>Set by the host when only the workshop instructions of the rebar changed.</summary>
        public bool OnlyWorkshopInstructionsChanged { get; set; }

        public string ErrorMessage { get; set; }

        public Document GetDocument() => Document;

        public IList<RebarConstraint> GetCustomConstraints() => Constraints;

        public RebarLayoutRule GetLayoutRule() => LayoutRule;

        public int GetBarsNumber() => BarsNumber;

        /// <summary>The number of bars the rebar has now.</summary>
        public int GetNumberOfBars() => bars.Count;

        public IList<Curve> GetBarGeometry(int barIndex) => bars[barIndex].ToList();

        /// <summary>Host side: the rebar's bars after a generation or a trim.</summary>
        public void SetBars(IEnumerable<IList<Curve>> newBars) => bars = newBars.Select(b => (IList<Curve>)b.ToList()).ToList();

        public XYZ GetHookPlaneNormalForBarIdx(int end, int barIdx) => hookNormals.TryGetValue((end, barIdx), out XYZ normal) ? normal : null;

        public void SetHookPlaneNormalForBarIdx(int end, int barIdx, XYZ normal) => hookNormals[(end, barIdx)] = normal;
    }

    public class RebarCurvesData
    {
        private readonly RebarUpdateCurvesData updateData;
        private readonly List<IList<Curve>> addedBars = new List<IList<Curve>>();
        private IList<Curve> distributionPath;

        public RebarCurvesData(RebarUpdateCurvesData updateData)
        {
            this.updateData = updateData;
        }

        public RebarUpdateCurvesData GetRebarUpdateCurvesData() => updateData;

        /// <summary>Adds one bar when its curves are connected end to start and none is too short.</summary>
        public RebarFreeFormValidationResult AddBarGeometry(IList<Curve> curves)
        {
            if (curves == null || curves.Count == 0)
            {
                return RebarFreeFormValidationResult.EmptyBar;
            }
            double shortest = updateData.GetDocument().Application.ShortCurveTolerance;
            for (int i = 0; i < curves.Count; i++)
            {
                if (curves[i] == null || curves[i].Length < shortest)
                {
                    return RebarFreeFormValidationResult.CurveTooShort;
                }
                if (i > 0 && !curves[i - 1].GetEndPoint(1).IsAlmostEqualTo(curves[i].GetEndPoint(0)))
                {
                    return RebarFreeFormValidationResult.CurvesNotConnected;
                }
            }
            addedBars.Add(curves.Select(c => c.Clone()).ToList());
            return RebarFreeFormValidationResult.Success;
        }

        public RebarFreeFormValidationResult AddBarGeometry(CurveLoop curveLoop) => AddBarGeometry(curveLoop.ToList());

        public IList<Curve> GetAddedBarGeometry(int barIndex) => addedBars[barIndex].ToList();

        public int GetNumberOfAddedBars() => addedBars.Count;

        public void ClearAllAddedBarGeometry() => addedBars.Clear();

        public void SetDistributionPath(IList<Curve> distributionPath) => this.distributionPath = distributionPath.ToList();

        public IList<Curve> GetDistributionPath() => distributionPath;
    }

    /// <summary>The rebar's bars, handed to the server to trim or extend; the server writes them back.</summary>
    public class RebarTrimExtendData
    {
        private readonly RebarUpdateCurvesData updateData;
        private readonly List<IList<Curve>> bars;

        public RebarTrimExtendData(RebarUpdateCurvesData updateData)
        {
            this.updateData = updateData;
            bars = Enumerable.Range(0, updateData.GetNumberOfBars()).Select(updateData.GetBarGeometry).ToList();
        }

        public RebarUpdateCurvesData GetRebarUpdateCurvesData() => updateData;

        public int GetNumberOfBars() => bars.Count;

        public IList<Curve> GetCurvesForBar(int barIndex) => bars[barIndex].ToList();

        public void SetCurvesForBar(int barIndex, IList<Curve> curves) => bars[barIndex] = curves.ToList();
    }

    public class RebarHandlesData
    {
        private readonly List<int> customHandles = new List<int>();

        public void AddCustomHandle(int handleTag) => customHandles.Add(handleTag);

        public void SetStartHandle(int handleTag) => StartHandle = handleTag;

        public void SetEndHandle(int handleTag) => EndHandle = handleTag;

        public IList<int> GetCustomHandles() => customHandles.ToList();

        public int StartHandle { get; private set; } = -1;

        public int EndHandle { get; private set; } = -1;
    }

    public class RebarHandleNameData
    {
        private readonly int handleTag;

        public RebarHandleNameData(int handleTag)
        {
            this.handleTag = handleTag;
        }

        public int GetCustomHandleTag() => handleTag;

        public void SetCustomHandleName(string name) => Name = name;

        public string Name { get; private set; }
    }

    public class RebarHandlePositionData
    {
        private readonly IList<IList<Curve>> bars;
        private readonly IList<Curve> distributionPath;
        private readonly Dictionary<int, XYZ> positions = new Dictionary<int, XYZ>();

        public RebarHandlePositionData(IList<IList<Curve>> bars, IList<Curve> distributionPath)
        {
            this.bars = bars;
            this.distributionPath = distributionPath;
        }

        public int GetNumberOfBars() => bars.Count;

        public IList<Curve> GetBarGeometry(int barIndex) => bars[barIndex].ToList();

        public IList<Curve> GetDistributionPath() => distributionPath;

        public void SetPosition(int handleTag, XYZ position) => positions[handleTag] = position;

        public IDictionary<int, XYZ> GetPositions() => new SortedDictionary<int, XYZ>(positions);
    }

    public interface IRebarUpdateServer : IExternalServer
    {
        bool GenerateCurves(RebarCurvesData data);

        bool GetCustomHandleName(RebarHandleNameData handleNameData);

        bool GetCustomHandles(RebarHandlesData data);

        bool GetHandlesPosition(RebarHandlePositionData data);

        bool TrimExtendCurves(RebarTrimExtendData data);
    }
}
