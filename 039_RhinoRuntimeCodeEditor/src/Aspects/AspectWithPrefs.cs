using System;

using Rhino.Runtime.Code.Serialization;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Base for aspects whose preferences are saved and restored through IAspectPrefs. The Try
  /// wrappers keep a failing override from reaching the caller.
  /// </summary>
  public abstract class AspectWithPrefs : Aspect, IAspectWithPrefs
  {

    /// <summary>
    /// Returns false and logs when StorePrefs throws. Values already written before the throw stay
    /// in prefs.
    /// </summary>
    public bool TryStorePrefs(IAspectPrefs prefs)
    {
      try
      {
        StorePrefs(prefs);
        return true;
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error(
          $"Error storing preferences | {error}"
          );
      }

      return false;
    }

    /// <summary>
    /// Returns false and logs when LoadPrefs throws, so the aspect may be left partly loaded.
    /// </summary>
    public bool TryLoadPrefs(IAspectPrefs prefs)
    {
      try
      {
        LoadPrefs(prefs);
        return true;
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error(
          $"Error loading preferences | {error}"
          );
      }

      return false;
    }

    /// <summary>
    ///   Polls the aspect for any remaining state to be persisted and
    ///   stores them via the given prefs interface.
    /// </summary>
    public virtual void StorePrefs(IAspectPrefs prefs)
    { }

    /// <summary>
    ///   Allows the aspect to initialize or update its own state from
    ///   the given prefs interface data.
    /// </summary>
    public virtual void LoadPrefs(IAspectPrefs prefs)
    { }

  }

}
