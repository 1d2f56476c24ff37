namespace Rhino.Runtime.Code.Editor.Aspects
{
  using Rhino.Runtime.Code.Editor.Commands;

  using System.Collections.Generic;

  /// <summary>
  /// Shared filtering helpers for command prompts.
  /// </summary>
  static class CommandsPromptUtils
  {
    #region Public static methods

    /// <summary>Filters commands by the specified criteria.</summary>
    /// <param name="commands">The commands.</param>
    /// <param name="exposureCutoff">The exposure cutoff.</param>
    /// <param name="group">The group.</param>
    /// <param name="term">The search term.</param>
    /// <returns>The commands that pass the criteria.</returns>
    public static IEnumerable<ICommand> FilterCommands(IEnumerable<ICommand> commands,
      CommandExposure exposureCutoff, string group, string term)
    {
      foreach (var c in commands)
      {
        // A command passes only if its exposure is at or below the cutoff and it can currently
        // execute.
        var filterExposure = c.Exposure <= exposureCutoff && c.CanExecute;
        // A null, empty or whitespace group matches every group; any other value must match
        // exactly.
        var filterGroup = string.IsNullOrWhiteSpace(group ?? string.Empty)
          || c.Group == group;

        if (filterExposure && filterGroup && c.Passes(term)) yield return c;
      }
    }

    #endregion
  }
}
