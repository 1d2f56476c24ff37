using System;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents a general Grasshopper Document-related event.
  /// </summary>
  public class SolutionEventArgs : EventArgs
  {
    public SolutionEventArgs(Solution solution)
    {
      // Solution is not checked for null; Document and SolutionId then throw
      // NullReferenceException when read.
      this.Solution = solution;
    }

    /// <summary>
    /// Gets the Grasshopper Document associated with this event.
    /// </summary>
    public Document Document { get { return this.Solution.Document; } }

    public Solution Solution{ get; }

    /// <summary>
    /// Gets the SolutionId associated with this event.
    /// </summary>
    public SolutionId SolutionId { get { return this.Solution.Id; } }
  }

  /// <summary>
  /// Represents a Solution event, with SolutionId as a reference.
  /// </summary>
  public class SolutionIdEventArgs : EventArgs
  {
    public SolutionIdEventArgs(Document document, SolutionId id)
    {
      // SolutionId.None and other ids that are not positive are rejected, as is a null document.
      if (!id.IsValid)
        throw new ArgumentException("SolutionIdEventArgs may only be constructed using a valid id.");

      Document = document ?? throw new ArgumentNullException(nameof(document));
      Id = id;
    }

    /// <summary>
    /// Gets the Grasshopper Document associated with this event.
    /// </summary>
    public Document Document { get; }

    /// <summary>
    /// Gets the SolutionId associated with this event.
    /// </summary>
    public SolutionId Id { get; }
  }

  /// <summary>
  /// Represents a General Document Solution Exception event.
  /// </summary>
  public class SolutionExceptionEventArgs : SolutionEventArgs
  {
    /// <summary>
    /// Exception is stored as given and may be null.
    /// </summary>
    public SolutionExceptionEventArgs(Solution solution, Exception exception) : base(solution)
    {
      Exception = exception;
    }

    /// <summary>
    /// Gets the exception thrown during Grasshopper Document Solution.
    /// </summary>
    public Exception Exception { get; }
  }
}
