/*
 * Pairs the projection before and after a change; neither argument is null-checked, so either may
 * be null.
 */
using System;

namespace Grasshopper2.UI.Flex
{
  public class ProjectionChangedEventArgs : EventArgs
  {
    public ProjectionChangedEventArgs(Projection oldProjection, Projection newProjection)
    {
      OldProjection = oldProjection;
      NewProjection = newProjection;
    }

    public Projection OldProjection { get; }

    public Projection NewProjection { get; }
  }
}
