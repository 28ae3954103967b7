#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

#endregion

namespace RebarMorphedServer
{
   /// <summary>
   /// Finds the curves where two triangulated faces cross. Mesh and pair state is held in static
   /// fields, so concurrent calls would overwrite each other.
   /// </summary>
   public static class MeshIntersection
   {
    private static Mesh mesh1;
    private static Mesh mesh2;
    private const int MaxDepth = 18;

    private static HashSet<KeyValuePair<int, int>> triangleIntersections;

    public static List<Curve> CalculateIntersection(IntersectionInfo InputFaces)
    {
      // Both faces are triangulated and moved by their transforms into one shared frame before any
      // comparison; a face that cannot be triangulated gives null.
      mesh1 = InputFaces.FirstFace.Triangulate();
      if (mesh1 == null)
      {
        return null;
      }
      mesh1 = mesh1.get_Transformed(InputFaces.FirstFace.Transform);
      mesh2 = InputFaces.SecondFace.Triangulate();
      if (mesh2 == null)
      {
        return null;
      }
      mesh2 = mesh2.get_Transformed(InputFaces.SecondFace.Transform);

      // Every triangle index of both meshes starts in the root; splitting begins with X, because
      // the axis that follows Z is X.
      Octree octree = BuildOctree(
          Enumerable.Range(0, mesh1.NumTriangles).ToList(),
          Enumerable.Range(0, mesh2.NumTriangles).ToList(),
          0,
          Axis.Z);

      // GetCurves returns null when no segment is found, and that null is passed on to
      // ConnectCurves.
      List<DalbezaCurve> edges = GetCurves(octree);

      return CurveCalculations.ConnectCurves(edges);
    }

    /// <summary>
    /// Método utilizado para construir el octree que utilizaremos para computar las líneas de intersección.
    /// </summary>
    /// <param name="m1Indices">Índices de triángulos que pertenecen a la primera malla</param>
    /// <param name="m2Indices">Índices de triángulos que pertenecen a la segunda malla</param>
    /// <param name="currentDepth">profundidad actual del octree</param>
    /// <param name="parentSplitAxis">Eje del plano de corte del octree</param>
    private static Octree BuildOctree(List<int> m1Indices,List<int> m2Indices, int currentDepth, Axis parentSplitAxis)
    {
      Octree octree = new Octree();
      // A node becomes a leaf at depth 18, or when both meshes have fewer than 10 triangles in it;
      // leaf pairs are later tested against each other in full.
      if (currentDepth >= MaxDepth || (m1Indices.Count < 10 && m2Indices.Count <10))
      {
        octree.M1Indices = m1Indices;
        octree.M2Indices = m2Indices;
        octree.Children = null;
        return octree;
      }

      // Computing summatory of coordinates of axes as we will need them to compute the cut value for the octree in that axis.
      double splitValue = 0;
      // The split value is the mean of the first vertex's coordinate over all triangles of both
      // meshes. The axis checked is the one that follows parentSplitAxis: Z gives X, X gives Y, Y
      // gives Z.
      foreach (int index in m1Indices)
      {
        try
        {
          switch (parentSplitAxis)
          {
            case Axis.Z:
              splitValue += mesh1.get_Triangle(index).get_Vertex(0).X;
              break;

            case Axis.X:
              splitValue += mesh1.get_Triangle(index).get_Vertex(0).Y;
              break;
            case Axis.Y:
              splitValue += mesh1.get_Triangle(index).get_Vertex(0).Z;
              break;
          }
        }
        catch (Exception ex)
        {
          throw ex;
        }
      }
      foreach (int index in m2Indices)
      {
        try
        {
          switch (parentSplitAxis)
          {
            case Axis.Z:
              splitValue += mesh2.get_Triangle(index).get_Vertex(0).X;
              break;

            case Axis.X:
              splitValue += mesh2.get_Triangle(index).get_Vertex(0).Y;
              break;
            case Axis.Y:
              splitValue += mesh2.get_Triangle(index).get_Vertex(0).Z;
              break;
          }
        }
        catch (Exception ex)
        {
          throw ex;
        }
      }

      // Cannot divide by zero: leaves are taken first, and a node only recurses when both lists
      // are non-empty.
      splitValue /= m1Indices.Count + m2Indices.Count;

      var below_m1TriangleIndices = new List<int>();
      var above_m1TriangleIndices = new List<int>();
      var below_m2TriangleIndices = new List<int>();
      var above_m2TriangleIndices = new List<int>();

      foreach (int index in m1Indices)
      {
        MeshTriangle triangle = mesh1.get_Triangle(index);
        XYZ v0 = triangle.get_Vertex(0);
        XYZ v1 = triangle.get_Vertex(1);
        XYZ v2 = triangle.get_Vertex(2);

        switch (parentSplitAxis)
        {
          case Axis.Z:
            if (v0.X > splitValue && v1.X > splitValue && v2.X > splitValue)
            {
              above_m1TriangleIndices.Add(index);
            }
            else if (v0.X < splitValue && v1.X < splitValue && v2.X < splitValue)
            {
              below_m1TriangleIndices.Add(index);
            }
            else
            {
              // A triangle touching or crossing the split value goes to both halves, so no pair
              // that may cross is lost; the same pair can therefore show up in several leaves.
              above_m1TriangleIndices.Add(index);
              below_m1TriangleIndices.Add(index);
            }
            break;

          case Axis.X:
            if (v0.Y > splitValue && v1.Y > splitValue && v2.Y > splitValue)
            {
              above_m1TriangleIndices.Add(index);
            }
            else if (v0.Y < splitValue && v1.Y < splitValue && v2.Y < splitValue)
            {
              below_m1TriangleIndices.Add(index);
            }
            else
            {
              above_m1TriangleIndices.Add(index);
              below_m1TriangleIndices.Add(index);
            }
            break;
          case Axis.Y:
            if (v0.Z > splitValue && v1.Z > splitValue && v2.Z > splitValue)
            {
              above_m1TriangleIndices.Add(index);
            }
            else if (v0.Z < splitValue && v1.Z < splitValue && v2.Z < splitValue)
            {
              below_m1TriangleIndices.Add(index);
            }
            else
            {
              above_m1TriangleIndices.Add(index);
              below_m1TriangleIndices.Add(index);
            }
            break;
        }
      }
      foreach (int index in m2Indices)
      {
        MeshTriangle triangle = mesh2.get_Triangle(index);
        XYZ v0 = triangle.get_Vertex(0);
        XYZ v1 = triangle.get_Vertex(1);
        XYZ v2 = triangle.get_Vertex(2);

        switch (parentSplitAxis)
        {
          case Axis.Z:
            if (v0.X > splitValue && v1.X > splitValue && v2.X > splitValue)
            {
              above_m2TriangleIndices.Add(index);
            }
            else if (v0.X < splitValue && v1.X < splitValue && v2.X < splitValue)
            {
              below_m2TriangleIndices.Add(index);
            }
            else
            {
              above_m2TriangleIndices.Add(index);
              below_m2TriangleIndices.Add(index);
            }
            break;

          case Axis.X:
            if (v0.Y > splitValue && v1.Y > splitValue && v2.Y > splitValue)
            {
              above_m2TriangleIndices.Add(index);
            }
            else if (v0.Y < splitValue && v1.Y < splitValue && v2.Y < splitValue)
            {
              below_m2TriangleIndices.Add(index);
            }
            else
            {
              above_m2TriangleIndices.Add(index);
              below_m2TriangleIndices.Add(index);
            }
            break;

          case Axis.Y:
            if (v0.Z > splitValue && v1.Z > splitValue && v2.Z > splitValue)
            {
              above_m2TriangleIndices.Add(index);
            }
            else if (v0.Z < splitValue && v1.Z < splitValue && v2.Z < splitValue)
            {
              below_m2TriangleIndices.Add(index);
            }
            else
            {
              above_m2TriangleIndices.Add(index);
              below_m2TriangleIndices.Add(index);
            }
            break;
        }
      }

      //Cycle of splitting axis

      Axis newSplitAxis = Axis.X;
      if (parentSplitAxis == Axis.X)
      {
        newSplitAxis = Axis.Y;
      }
      if (parentSplitAxis == Axis.Y)
      {
        newSplitAxis = Axis.Z;
      }

      //Recursively create children
      if (below_m1TriangleIndices.Count > 0 && below_m2TriangleIndices.Count > 0)
      {
        octree.Children.Add(BuildOctree(below_m1TriangleIndices, below_m2TriangleIndices, currentDepth + 1, newSplitAxis));
      }

      if (above_m1TriangleIndices.Count > 0 && above_m2TriangleIndices.Count > 0)
      {
        octree.Children.Add(BuildOctree(above_m1TriangleIndices, above_m2TriangleIndices, currentDepth + 1, newSplitAxis));
      }

      return octree;
    }
    /// <summary>
    /// Método recursivo utilizado para recorrer el octree y cargar en el hashset de pares todas las posibles
    /// combinaciones de índices por medio del cruze cartesiano. Si hay dos triángulos con índices espaciales muy cercanos
    /// no pasan el test de intersección y serán descartados.
    /// </summary>
    /// <param name="octree">árbol octree a recorrer</param>
    private static void LoadIndices(Octree octree)
    {
      if (octree.Children != null && octree.Children.Count > 0)
      {
        foreach (Octree child in octree.Children)
        {
          LoadIndices(child);
        }
      }
      else
      {
        foreach (var M1Index in octree.M1Indices)
        {
          foreach (var M2Index in octree.M2Indices)
          {
            triangleIntersections.Add(new KeyValuePair<int, int>(M1Index, M2Index));
          }
        }
      }
    }

    private static List<DalbezaCurve> GetCurves(Octree octree)
    {
      // Reset on every call so pairs from an earlier pair of faces do not remain.
      triangleIntersections = new HashSet<KeyValuePair<int, int>>();
      LoadIndices(octree);

      var intersectionLines = new List<DalbezaCurve>();
      foreach (KeyValuePair<int, int> indexSet in triangleIntersections)
      {
        try
        {
          MeshTriangle triangle1 = mesh1.get_Triangle(indexSet.Key);
          MeshTriangle triangle2 = mesh2.get_Triangle(indexSet.Value);

          // Quick rejection test applied before planes are built.
          if (!MeshTriangleUtils.CanIntersectTriangle(triangle1, triangle2))
          {
            continue;
          }

          Plane plane1 = Plane.CreateByThreePoints(triangle1.get_Vertex(0),
              triangle1.get_Vertex(1),
              triangle1.get_Vertex(2));
          Plane plane2 = Plane.CreateByThreePoints(triangle2.get_Vertex(0),
              triangle2.get_Vertex(1),
              triangle2.get_Vertex(2));
          Line intersectionLineOfTwoPlanes = null;

          IntersectionResult3D result3d = Intersect2Planes(plane1, plane2, out intersectionLineOfTwoPlanes);

          if (result3d == IntersectionResult3D.Intersect)
          {
            DalbezaCurve smallIntersection = IntersectLineWithTriangles(triangle1,
                triangle2,
                intersectionLineOfTwoPlanes);

            if(smallIntersection != null)
            {
              intersectionLines.Add(smallIntersection);
            }
           
          }
        }
        catch
        {
          // Ignore and move on
        }
      }

      // Null, not an empty list, when nothing crosses.
      if (intersectionLines.Count == 0)
      {
        return null;
      }

      return intersectionLines;
    
    }

    /// <summary>
    /// Funcón para resolver la intersección de dos planos utilizando álgebra lineal sencilla.
    /// </summary>
    /// <param name="p1">Primer plano de intersección</param>
    /// <param name="p2">Segundo plano de intersección</param>
    /// <param name="l">Referencia en la que se guardará la línea de intersección</param>
    /// <returns>Si los planos son coincidentes retornará IntersectionResult3D.Coincide,
    /// si los planos son paralelos retornará IntersectionResult3D.Disjoint, en cualquier otro caso
    /// retornará IntersectionResult3D.Intersect y estableceŕa el valor de la línea de intersección</returns>
    private static IntersectionResult3D Intersect2Planes(Plane p1, Plane p2,out Line l)
    {
      l = null;
      XYZ planeIntersection = p1.Normal.CrossProduct(p2.Normal);
      // Absolute values of the direction vector; their sum within the tolerance means the normals
      // are parallel.
      double ax = planeIntersection.X > 0 ? planeIntersection.X : -planeIntersection.X;
      double ay = planeIntersection.Y > 0 ? planeIntersection.Y : -planeIntersection.Y;
      double az = planeIntersection.Z > 0 ? planeIntersection.Z : -planeIntersection.Z;

      if ((ax + ay + az) < DoubleUtils.GetTolerance())
      {
        XYZ locationVector = p2.Origin - p1.Origin;
        double det = p1.Normal.DotProduct(locationVector);

        // Exact zero test: nearly coincident planes are reported as Disjoint.
        if (det == 0)
        {
          return IntersectionResult3D.Coincide; //planes are coincident
        }
        else
        {
          return IntersectionResult3D.Disjoint; //planes are parallel
        }
      }

      // The point is found by setting the coordinate with the largest direction component to zero,
      // which keeps the divisor as large as possible.
      int maxCoord;
      if (ax > ay)
      {
        if (ax > az)
        {
          maxCoord = 1;
        }
        else
        {
          maxCoord = 3;
        }
      }
      else
      {
        if (ay > az)
        {
          maxCoord = 2;
        }
        else
        {
          maxCoord = 3;
        }
      }

      XYZ resultPoint = XYZ.Zero;
      double d1;
      double d2;

      // Plane constants d in n·p + d = 0.
      d1 = -p1.Normal.DotProduct(p1.Origin);
      d2 = -p2.Normal.DotProduct(p2.Origin);

      switch (maxCoord)
      {
        case 1:
          resultPoint = new XYZ(0, (d2 * p1.Normal.Z - d1 * p2.Normal.Z) / planeIntersection.X, (d1 * p2.Normal.Y - d2 * p1.Normal.Y) / planeIntersection.X);
          break;

        case 2:
          resultPoint = new XYZ((d1 * p2.Normal.Z - d2 * p1.Normal.Z) / planeIntersection.Y, 0, (d2 * p1.Normal.X - d1 * p2.Normal.X) / planeIntersection.Y);
          break;

        case 3:
          resultPoint = new XYZ((d2 * p1.Normal.Y - d1 * p2.Normal.Y) / planeIntersection.Z, (d1 * p2.Normal.X - d2 * p1.Normal.X) / planeIntersection.Z, 0);
          break;
      }

      // The line is unbound, so triangle edges are later intersected against the whole line.
      l = Line.CreateUnbound(resultPoint, planeIntersection);
      return IntersectionResult3D.Intersect;
    }

    /// <summary>
    /// Calcular la intersección de dos triángulos dada su línea de intersección.
    /// </summary>
    /// <param name="triangle1">Triángulo del primer mesh</param>
    /// <param name="triangle2">Triángulo del segundo mesh</param>
    /// <param name="planeIntersection">Línea generada por la intersección de los planos que yacen sobre los dos triángulos</param>
    /// <returns>En caso de intersección devolverá una línea.</returns>

    private static DalbezaCurve IntersectLineWithTriangles(MeshTriangle triangle1,
        MeshTriangle triangle2,
        Line planeIntersection)
    {
      XYZ[] minmax = new XYZ[4];
      DalbezaCurve firstMeshIntersection = null;
      DalbezaCurve secondMeshIntersection = null;

      Line[] triangle1Lines = new Line[3];

      triangle1Lines[0] = Line.CreateBound(triangle1.get_Vertex(0), triangle1.get_Vertex(1));
      // Edges 1 and 2 run from vertex 2, and edge 2 closes the triangle back to vertex 0.
      triangle1Lines[1] = Line.CreateBound(triangle1.get_Vertex(2), triangle1.get_Vertex(1));
      triangle1Lines[2] = Line.CreateBound(triangle1.get_Vertex(2), triangle1.get_Vertex(0));

      IntersectionResultArray[] revitTriangle1Isections = new IntersectionResultArray[3];

      SetComparisonResult IntersectResult = triangle1Lines[0].Intersect(planeIntersection, out revitTriangle1Isections[0]);

      bool resultFound = false;

      // Overlap on an edge means that edge lies along the line, so the whole edge becomes the
      // segment.
      if (IntersectResult == SetComparisonResult.Overlap)
      {
        firstMeshIntersection = MeshTriangleUtils.GetDalbezaLine(triangle1Lines[0]);
        resultFound = true;

      }
      else
      {
        IntersectResult = triangle1Lines[1].Intersect(planeIntersection, out revitTriangle1Isections[1]);
        if (IntersectResult == SetComparisonResult.Overlap)
        {
          firstMeshIntersection = MeshTriangleUtils.GetDalbezaLine(triangle1Lines[1]);
          resultFound = true;
        }
        else
        {
          IntersectResult = triangle1Lines[2].Intersect(planeIntersection, out revitTriangle1Isections[2]);
          if (IntersectResult == SetComparisonResult.Overlap)
          {
            firstMeshIntersection = MeshTriangleUtils.GetDalbezaLine(triangle1Lines[2]);
            resultFound = true;
          }
        }
      }

      // Otherwise the segment is built from the points where the line pierces the edges, taking
      // the first point of each result.
      if (!resultFound)
      {
        //Se recupera el resultado guardado en las iteraciones anteriores
        if (revitTriangle1Isections[0] != null && revitTriangle1Isections[0].Size > 0)
        {
          minmax[0] = revitTriangle1Isections[0].get_Item(0).XYZPoint;
        }
        if (revitTriangle1Isections[1] != null && revitTriangle1Isections[1].Size > 0)
        {
          if (minmax[0] == null)
          {
            minmax[0] = revitTriangle1Isections[1].get_Item(0).XYZPoint;
          }
          else
          {
            minmax[1] = revitTriangle1Isections[1].get_Item(0).XYZPoint;
          }
        }
        // The third edge is used only when fewer than two distinct points were found; a line
        // through a vertex hits two edges at the same point.
        if (minmax[1] == null || minmax[1].IsAlmostEqualTo(minmax[0]))
        {
          if (revitTriangle1Isections[2] != null && revitTriangle1Isections[2].Size > 0)
          {
            minmax[1] = revitTriangle1Isections[2].get_Item(0).XYZPoint;
            revitTriangle1Isections[2] = null;
          }
        }

        try
        {
          //Si tengo dos puntos definidos y no son iguales los guardo en un DalbezaCurve

          if (minmax[0] == null || minmax[1] == null)
          {
            return null;
          }

          // Equal points, such as a touch at a vertex, leave the result null and return null
          // below.
          if (!minmax[0].IsAlmostEqualTo(minmax[1]))
          {
            firstMeshIntersection = DalbezaCurve.CreateBound(minmax[0], minmax[1]);
          }
        }
        catch
        {
          return null;
        }

      }

      if (firstMeshIntersection == null)
      {
        return null;
      }
      Line[] triangle2Lines = new Line[3];

      triangle2Lines[0] = Line.CreateBound(triangle2.get_Vertex(0), triangle2.get_Vertex(1));
      triangle2Lines[1] = Line.CreateBound(triangle2.get_Vertex(2), triangle2.get_Vertex(1));
      triangle2Lines[2] = Line.CreateBound(triangle2.get_Vertex(2), triangle2.get_Vertex(0));


      IntersectionResultArray[] revitTriangle2Isections = new IntersectionResultArray[3];

      // Same steps for the second triangle, putting its points in minmax slots 2 and 3.
      IntersectResult = triangle2Lines[0].Intersect(planeIntersection, out revitTriangle2Isections[0]);

      resultFound = false;

      if (IntersectResult == SetComparisonResult.Overlap)
      {
        secondMeshIntersection = MeshTriangleUtils.GetDalbezaLine(triangle2Lines[0]);
        resultFound = true;

      }
      else
      {
        IntersectResult = triangle2Lines[1].Intersect(planeIntersection, out revitTriangle2Isections[1]);
        if (IntersectResult == SetComparisonResult.Overlap)
        {
          secondMeshIntersection = MeshTriangleUtils.GetDalbezaLine(triangle2Lines[1]);
          resultFound = true;
        }
        else
        {
          IntersectResult = triangle2Lines[2].Intersect(planeIntersection, out revitTriangle2Isections[2]);
          if (IntersectResult == SetComparisonResult.Overlap)
          {
            secondMeshIntersection = MeshTriangleUtils.GetDalbezaLine(triangle2Lines[2]);
            resultFound = true;
          }
        }
      }

      if (!resultFound)
      {
        //Se recupera el resultado guardado en las iteraciones anteriores
        if (revitTriangle2Isections[0] != null && revitTriangle2Isections[0].Size > 0)
        {
          minmax[2] = revitTriangle2Isections[0].get_Item(0).XYZPoint;
        }
        if (revitTriangle2Isections[1] != null && revitTriangle2Isections[1].Size > 0)
        {
          if (minmax[2] == null)
          {
            minmax[2] = revitTriangle2Isections[1].get_Item(0).XYZPoint;
          }
          else
          {
            minmax[3] = revitTriangle2Isections[1].get_Item(0).XYZPoint;
          }
        }
        if (minmax[3] == null || minmax[3].IsAlmostEqualTo(minmax[2]))
        {
          if (revitTriangle2Isections[2] != null && revitTriangle2Isections[2].Size > 0)
          {
            minmax[3] = revitTriangle2Isections[2].get_Item(0).XYZPoint;
            revitTriangle2Isections[2] = null;
          }
        }

        try
        {
          //Si tengo dos puntos definidos y no son iguales los guardo en un DalbezaCurve

          if (minmax[2] == null || minmax[3] == null)
          {
            return null;
          }

          if (!minmax[2].IsAlmostEqualTo(minmax[3]))
          {
            secondMeshIntersection = DalbezaCurve.CreateBound(minmax[2], minmax[3]);

          }
        }
        catch
        {
          return null;
        }
      }
      if(secondMeshIntersection == null)
      {
        return null;
      }
      //Computo del resultado final.
      return Intersect2D_2Segments(firstMeshIntersection, secondMeshIntersection);
    }


    /// <summary>
    /// Función que calcula la intersección de dos líneas en dos dimensiones en caso de que existan
    /// Este caso sólo pasaŕa en el caso de que los dos planos sean iguales, es decir estén exactamente sobre la
    /// misma altura del eje Z.
    /// Dos líneas sobre líneas paralelas no pasaŕan este test y serán descartadas.
    /// </summary>
    /// <param name="S1">Primera línea</param>
    /// <param name="S2">Segunda línea.</param>
    /// <returns>Devolverá la sección generada por el cruce de las dos líneas.</returns>
    private static DalbezaCurve Intersect2D_2Segments(DalbezaCurve S1, DalbezaCurve S2)
    {
      XYZ S1_start = S1.GetEndPoint(0);
      XYZ S1_end = S1.GetEndPoint(1);
      XYZ S2_start = S2.GetEndPoint(0);
      XYZ S2_end = S2.GetEndPoint(1);


      // Max of the lower ends and Min of the upper ends, compared lexicographically by X, then Y,
      // then Z within tolerance, which is valid because both segments lie on one line.
      XYZ max1 = Max(Min(S1_start, S1_end), Min(S2_start, S2_end)); //the later point of the starting points
      XYZ min1 = Min(Max(S1_start, S1_end), Max(S2_start, S2_end)); //the earlier point of the ending points
      
      // Reference equality holds because Min returns one of its own arguments; the overlap must
      // also have non-zero length.
      if (max1 == Min(max1, min1) && !max1.IsAlmostEqualTo(min1))
      {
        return DalbezaCurve.CreateBound(max1, min1);
      }
      return null;
    }

    /// <summary>
    /// Decide cuál de los puntos es más bajo en todos los ejes. Se prioriza primero la X, luego la Y y por último la Z
    /// </summary>
    /// <param name="p"> punto 1</param>
    /// <param name="q"> punto 2</param>
    /// <returns>Devuelve el punto con coordenadas más bajas</returns>
    private static XYZ Min(XYZ p, XYZ q)
    {
      // Lexicographic comparison within tolerance; when points are equal within tolerance, p is
      // returned.
      if (p.X - q.X > DoubleUtils.GetTolerance())
        return q;
      if (q.X - p.X > DoubleUtils.GetTolerance())
        return p;
      if (p.Y - q.Y > DoubleUtils.GetTolerance())
        return q;
      if (q.Y - p.Y > DoubleUtils.GetTolerance())
        return p;
      if (p.Z - q.Z > DoubleUtils.GetTolerance())
        return q;
      return p;
    }

    /// <summary>
    /// Decide cuál de los puntos es más alto en todos los ejes. Se prioriza primero la X, luego la Y y por último la Z
    /// </summary>
    /// <param name="p"> punto 1</param>
    /// <param name="q"> punto 2</param>
    /// <returns>Devuelve el punto con coordenadas más altas</returns>
    private static XYZ Max(XYZ p, XYZ q)
    {
      // When points are equal within tolerance, q is returned.
      if (p.X - q.X > DoubleUtils.GetTolerance())
        return p;
      if (q.X - p.X > DoubleUtils.GetTolerance())
        return q;
      if (p.Y - q.Y > DoubleUtils.GetTolerance())
        return p;
      if (q.Y - p.Y > DoubleUtils.GetTolerance())
        return q;
      if (p.Z - q.Z > DoubleUtils.GetTolerance())
        return p;
      return q;
    }
  }


  /// <summary>
  /// Node holding triangle indices of both meshes; only leaves keep indices, and inner nodes keep
  /// the default empty lists.
  /// </summary>
  public class Octree
  {
    public Octree()
    {
      Children = new List<Octree>();
      M1Indices = new List<int>();
      M2Indices = new List<int>();
    }

    public List<Octree> Children { get; set; }

    public List<int> M1Indices { get; set; }
    public List<int> M2Indices { get; set; }
  }
}
