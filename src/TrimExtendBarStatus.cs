/*
 * Reports which bar ends were resolved: start, end, both or neither.
 */
namespace RebarMorphedServer
{
    public enum TrimExtendBarStatus
    {
        StartResolved,
        EndResolved,
        BothResolved,
        NoneResolved
    }
}
