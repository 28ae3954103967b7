/*
 * Classifies a curve as a line, an arc or anything else.
 */
namespace RebarMorphedServer
{
    public enum CurveType
    {
        Line,
        Arc,
        Else,
    }
}
