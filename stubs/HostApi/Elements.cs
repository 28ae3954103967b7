// Stand-in for the host program's API: the application, a document holding elements, each element
// with named faces, and references to those faces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>The shortest curve the host accepts, in feet.</summary>
        public double ShortCurveTolerance => 0.00256;
    }
}

namespace Autodesk.Revit.DB
{
    using Autodesk.Revit.ApplicationServices;

    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int value)
        {
            IntegerValue = value;
        }

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => other != null && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();
    }

    /// <summary>Names one face of one element.</summary>
    public class Reference
    {
        public Reference(ElementId elementId, string faceName)
        {
            ElementId = elementId;
            FaceName = faceName;
        }

        public ElementId ElementId { get; }

        public string FaceName { get; }

        public bool EqualTo(Reference other) => other != null && ElementId.Equals(other.ElementId) && FaceName == other.FaceName;
    }

    public class Element
    {
        private readonly Dictionary<string, Face> faces = new Dictionary<string, Face>();

        public Element(ElementId id)
        {
            Id = id;
        }

        public ElementId Id { get; }

        public void AddFace(string name, Face face) => faces[name] = face;

        public Reference GetFaceReference(string name)
        {
            if (!faces.ContainsKey(name))
            {
                throw new ArgumentException("The element has no face " + name + ".");
            }
            return new Reference(Id, name);
        }

        public Face GetGeometryObjectFromReference(Reference reference)
        {
            return (reference != null && reference.ElementId.Equals(Id) && faces.TryGetValue(reference.FaceName, out Face face)) ? face : null;
        }

        /// <summary>A box with the faces xmin, xmax, ymin, ymax, zmin and zmax.</summary>
        public static Element CreateBox(ElementId id, XYZ min, XYZ max)
        {
            var element = new Element(id);
            XYZ P(double x, double y, double z) => new XYZ(x, y, z);
            double x0 = min.X, y0 = min.Y, z0 = min.Z, x1 = max.X, y1 = max.Y, z1 = max.Z;
            element.AddFace("xmin", PlanarFace.CreatePolygon(new[] { P(x0, y0, z0), P(x0, y0, z1), P(x0, y1, z1), P(x0, y1, z0) }));
            element.AddFace("xmax", PlanarFace.CreatePolygon(new[] { P(x1, y0, z0), P(x1, y1, z0), P(x1, y1, z1), P(x1, y0, z1) }));
            element.AddFace("ymin", PlanarFace.CreatePolygon(new[] { P(x0, y0, z0), P(x1, y0, z0), P(x1, y0, z1), P(x0, y0, z1) }));
            element.AddFace("ymax", PlanarFace.CreatePolygon(new[] { P(x0, y1, z0), P(x0, y1, z1), P(x1, y1, z1), P(x1, y1, z0) }));
            element.AddFace("zmin", PlanarFace.CreatePolygon(new[] { P(x0, y0, z0), P(x0, y1, z0), P(x1, y1, z0), P(x1, y0, z0) }));
            element.AddFace("zmax", PlanarFace.CreatePolygon(new[] { P(x0, y0, z1), P(x1, y0, z1), P(x1, y1, z1), P(x0, y1, z1) }));
            return element;
        }

        /// <summary>An upright cylinder with the side halves side1 (angles 0 to π) and side2 (π to 2π), and bottom and top.</summary>
        public static Element CreateCylinder(ElementId id, XYZ baseCentre, double height, double radius)
        {
            var element = new Element(id);
            XYZ top = baseCentre + XYZ.BasisZ * height;
            element.AddFace("side1", new CylindricalFace(baseCentre, XYZ.BasisZ, XYZ.BasisX, radius, height, 0, Math.PI));
            element.AddFace("side2", new CylindricalFace(baseCentre, XYZ.BasisZ, XYZ.BasisX, radius, height, Math.PI, Math.PI));
            element.AddFace("bottom", new PlanarFace(new List<Curve>
            {
                Arc.Create(baseCentre, radius, 0, Math.PI, XYZ.BasisX, -XYZ.BasisY),
                Arc.Create(baseCentre, radius, Math.PI, 2 * Math.PI, XYZ.BasisX, -XYZ.BasisY)
            }, -XYZ.BasisZ));
            element.AddFace("top", new PlanarFace(new List<Curve>
            {
                Arc.Create(top, radius, 0, Math.PI, XYZ.BasisX, XYZ.BasisY),
                Arc.Create(top, radius, Math.PI, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY)
            }, XYZ.BasisZ));
            return element;
        }
    }

    public class Document
    {
        private readonly Dictionary<ElementId, Element> elements = new Dictionary<ElementId, Element>();

        public Application Application { get; } = new Application();

        public void AddElement(Element element) => elements[element.Id] = element;

        public Element GetElement(ElementId id) => elements.TryGetValue(id, out Element element) ? element : null;

        public IEnumerable<Element> Elements => elements.Values.ToList();
    }
}
