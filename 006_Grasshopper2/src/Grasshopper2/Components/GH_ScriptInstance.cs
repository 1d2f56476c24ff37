using System.Threading;

using Grasshopper2.Display;
using Grasshopper2.Types;

using Rhino.Geometry;
using Rhino.Display;

namespace Grasshopper2.Components {
  /// <summary>
  /// Serves as the instance class for a scripted component.
  /// </summary>
  public abstract class GH_ScriptInstance : IGH_ScriptInstance {
    /// <summary>
    /// This method will be called when the scripted component is about to be solved.
    /// This method will be called prior to retrieving input data.
    /// </summary>
    public virtual void BeforeRun() { }
    /// <summary>
    /// This method will be called after computations are completed.
    /// This method will be called after output data is processed.
    /// </summary>
    public virtual void AfterRun() { }

    /// <summary>
    /// Override this method to add preview display for the scripted component.
    /// </summary>
    /// <param name="bag">The display bag to draw into.</param>
    /// <param name="token">Token that signals cancellation.</param>
    public virtual void Draw(DisplayBag bag, CancellationToken token) { }
  }
}
