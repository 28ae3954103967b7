using Autodesk.Revit.DB;

namespace RebarMorphedServer.ThreadUtils
{
    internal class SingleThreadedMorphedBarsComputationBehavior : MorphedBarsComputationThreadedBehavior
    {
        public override void Execute(ref ThreadedComputationData data)
        {
            MorphedBarThreadedComputationData casted =
                data as MorphedBarThreadedComputationData;

            if (casted == null)
                return;

            // Bars are appended in index order, so BarGeometries position matches bar index.
            for (int i = 0; i < casted.NumberOfbars; i++)
            {
                casted.BarGeometries.Add(
                    ComputeBarAtIndex(casted, i)
                );
            }
        }
    }
}
