/*
 * The hooks a script instance exposes: one call before a run, one after, and Draw, which receives
 * a DisplayBag and a CancellationToken.
 */
using Grasshopper2.Display;
using System.Threading;

namespace Grasshopper2.Components;

public interface IGH_ScriptInstance
{
  void BeforeRun();
  void AfterRun();
  void Draw(DisplayBag bag, CancellationToken token);
}
