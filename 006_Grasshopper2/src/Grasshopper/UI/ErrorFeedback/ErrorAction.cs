/*
 * An immutable remedy offered on an error. It holds a required name and info text, shown on the
 * button and its tooltip, a required callback, and a Terminal flag.
 */
using System;

namespace Grasshopper.UI.ErrorFeedback
{
  public sealed class ErrorAction
  {
    #region properties

    public string Name { get; }
    public string Info { get; }
    public bool Terminal { get; }

    public Action Action { get; }

    #endregion


    #region construction

    public ErrorAction(string name, string info, bool terminal, Action action)
    {
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentException("Name must be specified.");

      if (string.IsNullOrWhiteSpace(info))
        throw new ArgumentException("Info must be specified.");
      
      Name = name;
      Info = info;
      Terminal = terminal;
      Action = action ?? throw new ArgumentNullException(nameof(action));
    }
    #endregion
  }
}
