using System;

using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

using Grasshopper2.Doc;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Parameters;

namespace Grasshopper2.Components {
  /// <summary>
  /// Inspector that observes compute iterations.
  /// </summary>
  public sealed class ComponentIterationInspector {
    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentIterationInspector"/> class.
    /// </summary>
    public ComponentIterationInspector(Component component) {
      Component = component ?? throw new ArgumentNullException(nameof(component));
      Start();
    }

    /// <summary>
    /// Gets the iteration inspector's component.
    /// </summary>
    public Component Component { get; }

    /// <summary>
    /// Stops observing compute iterations.
    /// </summary>
    public void Stop() => Component.ComputeIterationsCreated -= IterationsCreated;

    /// <summary>
    /// Starts observing compute iterations.
    /// </summary>
    public void Start() {
      // Unsubscribing first keeps Start idempotent, so calling it twice never attaches the handler
      // twice and never records each batch twice.
      Stop();
      Component.ComputeIterationsCreated += IterationsCreated;
    }

    /// <summary>
    /// The latest iterations observed.
    /// </summary>
    public string Iterations {
      get {
        var iterations = _iterations;
        if (iterations == null) { return "no iterations recorded"; }
        if (iterations.Length == 0) { return "zero iterations"; }

        // Each line lists the coverage of every input, then the coverage of each output, and the
        // output section appears only when there are outputs.
        var lines = new string[iterations.Length];
        for (int i = 0; i < iterations.Length; i++) {
          string line = $"iteration {iterations[i].Index}: ";
          for (int j = 0; j < iterations[i].CountIn; j++) {
            line += $"{(j == 0 ? string.Empty : ", ")}{iterations[i].CoverageIn(j)}";
          }
          if (iterations[i].CountOut > 0) {
            line += " output: ";
            for (int j = 0; j < iterations[i].CountOut; j++) {
              line += $"{(j == 0 ? string.Empty : ", ")}{iterations[i].CoverageOut(j)}";
            }
          }
          lines[i] = line;
        }
        return string.Join(Environment.NewLine, lines).Trim();
      }
    }

    Iteration[] _iterations;
    /// <summary>
    /// Only the most recent batch is kept, and each notification replaces the array wholesale
    /// rather than merging it.
    /// </summary>
    void IterationsCreated(object sender, Iteration[] e) => _iterations = e;
  }
}
