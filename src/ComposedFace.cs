using System.Collections.Generic;
using System.Linq;

namespace RebarMorphedServer
{
    /// <summary>
    /// The faces targeted by one handle, with one offset for the group.
    /// </summary>
    internal class ComposedFace
    {
        public List<DalbezaFace> Faces { get; } = new List<DalbezaFace>();

        public double Offset { get; set; }

        public bool ContainsValidFaces()
        {
            return Faces.Count > 0 && Faces.All(face => face != null && face.Face != null && face.Reference != null);
        }
    }
}
