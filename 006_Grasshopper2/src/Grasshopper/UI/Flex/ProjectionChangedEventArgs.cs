/*
 * Carries the projection before and after a change, exactly as given.
 */
using System;
namespace Grasshopper.UI.Flex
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
