/*
 * Carries one isoline result and its index; the constructor starts with no curve, no exception
 * flag and an empty message.
 */
using Autodesk.Revit.DB;

namespace RebarMorphedServer.ThreadUtils
{
  public class ComputeIsolineTaskResult
  {
    public ComputeIsolineTaskResult()
    {
      this.isoline = null;
      this.throwedException = false;
      this.errorMessage = "";
    }

    public DalbezaCurve isoline;
    public bool throwedException;
    public string errorMessage;
    public int isolineIdx;
  }
}
