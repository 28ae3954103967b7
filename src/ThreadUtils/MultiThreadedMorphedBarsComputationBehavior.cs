/*
 * Computes every bar on its own task, waits for all of them, then stores each result in bar index
 * order; data of any other type is left untouched.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RebarMorphedServer.ThreadUtils
{
  class MultiThreadedMorphedBarsComputationBehavior : MorphedBarsComputationThreadedBehavior
  {
    public override void Execute(ref ThreadedComputationData data)
    {
      MorphedBarThreadedComputationData mbtcData = data as MorphedBarThreadedComputationData;

      if(mbtcData == null)
      {
        return;
      }
      var tasks = new System.Threading.Tasks.Task<List<Autodesk.Revit.DB.Curve>>[mbtcData.NumberOfbars];
      for (int index = 0; index < mbtcData.NumberOfbars; index++)
      {
        // The index is passed as the task state instead of being captured, so each task keeps its
        // own value while the loop variable changes.
        tasks[index] = System.Threading.Tasks.Task<List<Autodesk.Revit.DB.Curve>>.Factory.StartNew((object idx) =>
        {
          return ComputeBarAtIndex(mbtcData, (int)idx);
        }
                , index);
      }

      //Esperamos a que todas terminen para añadir los resultados.
      System.Threading.Tasks.Task.WaitAll(tasks);

      // WaitAll throws if any task faulted, so this loop runs only when all results exist, and it
      // adds them in index order whatever order the tasks finished in.
      for (int index = 0; index <tasks.Length; index++)
      {
        mbtcData.BarGeometries.Add(tasks[index].Result);
      }
    }
  }
}
