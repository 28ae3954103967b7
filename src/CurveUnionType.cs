/*
 * Classifies an ordered pair of curves by line or arc kind, with Else for other combinations.
 */
namespace RebarMorphedServer
{
    public enum CurveUnionType
    {
        LineLine,
        LineArc,
        ArcLine,
        ArcArc,
        Else,
    }
}
