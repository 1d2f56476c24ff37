using System;

namespace Grasshopper.Components
{
  /// <summary>
  /// Provides iteration information about Compute calls of a <see cref="Component"/>.
  /// </summary>
  public sealed class ComponentIterationInspector
  {
    private Iteration[] _iterations;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentIterationInspector"/> for a
    /// given <see cref="Component"/>.
    /// </summary>
    public ComponentIterationInspector(Component component)
    {
      // Listening starts at construction, so Stop must be called to detach this inspector from the
      // component's event.
      Component = component ?? throw new ArgumentNullException(nameof(component));
      Start();
    }

    /// <summary>
    /// Gets the <see cref="Component"/> this inspector observes.
    /// </summary>
    public Component Component { get; }

    /// <summary>
    /// Stops listening for iteration changes on the <see cref="Component"/>.
    /// </summary>
    public void Stop()
    {
      Component.ComputeIterationsCreated -= IterationsCreated;
    }

    /// <summary>
    /// Starts listening for iteration changes on the <see cref="Component"/>.
    /// </summary>
    public void Start()
    {
      // Detaching first keeps the handler from being subscribed twice, so calling Start repeatedly
      // still records each Compute only once.
      Stop();
      Component.ComputeIterationsCreated += IterationsCreated;
    }

    /// <summary>
    /// The last iterations computed by the <see cref="Component"/>, or a description if no changes were recorded.
    /// </summary>
    public string Iterations
    {
      get
      {
        // The field is read once into a local because the event handler can swap the array while
        // this text is being built.
        var iterations = _iterations;
        if (iterations is null)
          return "no iterations recorded";
        if (iterations.Length == 0)
          return "zero iterations";

        var lines = new string[iterations.Length];
        for (var j = 0; j < iterations.Length; j++)
        {
          var line = $"iteration {iterations[j].Index}: ";
          for (var i = 0; i < iterations[j].CountIn; i++)
          {
            line = line + (i == 0 ? string.Empty : ", ") + iterations[j].CoverageIn(i);
          }
          if (iterations[j].CountOut > 0)
          {
            line += " output: ";
            for (var i = 0; i < iterations[j].CountOut; i++)
            {
              line = line + (i == 0 ? string.Empty : ", ") + iterations[j].CoverageOut(i);
            }
          }
          lines[j] = line;
        }
        // Each line holds the iteration index, then the input coverages and, only when there are
        // outputs, the output coverages, all separated by ", ".
        return string.Join(Environment.NewLine, lines).Trim();
      }
    }

    private void IterationsCreated(object sender, Iteration[] e)
    {
      // Only the most recent set is kept; each Compute replaces the array rather than adding to
      // it.
      _iterations = e;
    }
  }
}
