/*
 * Names the three coordinate axes, numbered from one rather than zero.
 */
namespace RebarMorphedServer
{
    public enum Axis
    {
        X = 1,
        Y = 2,
        Z = 3
    }
}
