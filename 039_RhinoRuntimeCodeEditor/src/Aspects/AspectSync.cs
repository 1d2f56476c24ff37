/*
 * Sends an aspect to each Posted handler except those whose target is that aspect, so the sender
 * skips its own post.
 */
using System;
using System.Linq;


namespace Rhino.Runtime.Code.Editor.Aspects
{

  public class AspectSync<TAspect> where TAspect : IAspect
  {

    public event AspectEventHandler<TAspect> Posted;

    public void Post(TAspect aspect)
    {
      if (aspect == null)
      {
        return;
      }

      try
      {
        var invocations = Posted?.GetInvocationList();
        foreach (var invocation in invocations ?? Enumerable.Empty<Delegate>())
        {
          if (invocation.Target != (object)aspect)
          {
            // A throwing handler ends the loop, and the later handlers miss this post.
            invocation.DynamicInvoke(aspect);
          }
        }
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error(
          $"Error posting sync to subscribed aspects | {error}"
          );
      }
    }

  }

}
