/*
 * Numbers bar handles from zero: host surface, distribution path pieces, set orientation, and bar
 * start and end.
 */
namespace RebarMorphedServer
{
    enum barHandleTransversal
    {
        HostSurface = 0,
        DistributionPath1 = 1,
        DistributionPath2 = 2,
        StartDistribPath = 3,
        EndDistribPath = 4,
        SetOrientation = 5,
        BarStart = 6,
        BarEnd = 7
    }
}
