using System;
using Grasshopper.Data;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Provides a structure for passing Global Resolution event arguments for resolving 
  /// external tree access.
  /// </summary>
  public sealed class ResolveGlobalEventArgs : EventArgs
  {
    /// <summary>
    /// Constructs new event arguments.
    /// </summary>
    /// <param name="search">Name/Nickname of parameter to resolve.</param>
    /// <param name="solution">Current document solution</param>
    /// <param name="obj">Object that initiated the resolution.</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="search"/> or <paramref name="solution"/> are <c>null</c>.</exception>
    public ResolveGlobalEventArgs(string search, Solution solution, IDocumentObject obj = null)
    {
      // Search and Solution are required; Object may be null when nothing in particular started
      // the lookup.
      Search = search ?? throw new ArgumentNullException(nameof(search));
      Solution = solution ?? throw new ArgumentNullException(nameof(solution));
      Object = obj;
    }

    /// <summary>
    /// Name/Nickname of parameter to resolve.
    /// </summary>
    public string Search { get; }

    /// <summary>
    /// Current document solution
    /// </summary>
    public Solution Solution { get; }

    /// <summary>
    /// Object that initiated the resolution.
    /// </summary>
    public IDocumentObject Object { get; }

    /// <summary>
    /// Expanded tree containing all the global data. Set this to a value when 
    /// resolving the search request.
    /// </summary>
    public ITree Tree
    {
      // Left null until a handler resolves the search; a null value after raising the event means
      // the lookup failed.
      get;
      set;
    }
  }
}
