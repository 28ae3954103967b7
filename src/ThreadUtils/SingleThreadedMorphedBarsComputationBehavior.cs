/*
 * Computes the morphed bar geometries one at a time on the calling thread, appending the
 * ComputeBarAtIndex result for each index to BarGeometries.
 */
using Autodesk.Revit.DB;

namespace RebarMorphedServer.ThreadUtils
{
    internal class SingleThreadedMorphedBarsComputationBehavior : MorphedBarsComputationThreadedBehavior
    {
        public override void Execute(ref ThreadedComputationData data)
        {
            MorphedBarThreadedComputationData mbtcData =
                data as MorphedBarThreadedComputationData;

            if (mbtcData == null)
                return;

            // Ascending index order keeps BarGeometries aligned with bar indices.
            for (int i = 0; i < mbtcData.NumberOfbars; i++)
            {
                mbtcData.BarGeometries.Add(
                    ComputeBarAtIndex(mbtcData, i)
                );
            }
        }
    }
}
