/*
 * Names which pairing of ends, first or last of each, is nearest, or that the calculation failed.
 */
namespace RebarMorphedServer
{
    public enum ShortestDistance
    {
        FirstFirst,
        FirstLast,
        LastFirst,
        LastLast,
        FailedToCalculate
    }
}
