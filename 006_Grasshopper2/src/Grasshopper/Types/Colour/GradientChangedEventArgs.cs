using System;

namespace Grasshopper.Types.Colour
{
  /// <summary>
  /// A <see cref="GradientChangedEventArgs"/> class is passed with GradientForm.GradientChanged events.
  /// </summary>
  public class GradientChangedEventArgs : EventArgs
  {
    #region members

    /// <summary>
    /// Once set, nothing here resets it, so suppression is one-way.
    /// </summary>
    bool _suppress;

    #endregion members

    #region constructors

    public GradientChangedEventArgs(Gradient oldGradient, Gradient newGradient, bool intermediate)
    {
      // Both gradients are required, so handlers may read OldGradient and NewGradient without null
      // checks.
      if (oldGradient == null) throw new ArgumentNullException("oldGradient");
      if (newGradient == null) throw new ArgumentNullException("newGradient");

      OldGradient = oldGradient;
      NewGradient = newGradient;
      Intermediate = intermediate;
      _suppress = false;
    }

    #endregion constructors

    #region properties

    public Gradient OldGradient { get; }

    public Gradient NewGradient { get; }

    #endregion properties

    #region methods

    /// <summary>
    /// Suppresses the gradient change.
    /// Subsequent calls to this method have no effect.
    /// </summary>
    public void SuppressChange()
    {
      _suppress = true;
    }

    /// <summary>
    /// Handlers set this through SuppressChange; a raiser reads it after the handlers run.
    /// </summary>
    public bool IsSuppressed => _suppress;

    /// <summary>
    /// Gets a value indicating whether this event change is intermediate (in-progress) or final.
    /// </summary>
    public bool Intermediate { get; }

    #endregion methods
  }
}
