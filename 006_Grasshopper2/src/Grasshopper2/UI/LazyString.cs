using System;
using System.Threading.Tasks;

namespace Grasshopper2.UI;

/// <summary>
/// Represents a string that may be computed asynchronously. Provides a placeholder
/// with animated dots (e.g., "Computing." → "Computing.." → "Computing...") while the
/// final text is computed in the background.
/// </summary>
public sealed class LazyString
{
  /// <summary>
  /// Initializes a new instance with a final, immediate string value.
  /// </summary>
  /// <param name="final">The final string value.</param>
  public LazyString(string final)
  {
    // A null string is stored as empty, so Computed is always true for this constructor and
    // Display never starts a task.
    Final = final ?? string.Empty;
  }

  /// <summary>
  /// Initializes a new instance with a placeholder and a function to compute the final value.
  /// The computation is deferred until the first call to <see cref="Display"/>.
  /// </summary>
  /// <param name="placeholder">The placeholder string with trailing dots (e.g., "Computing...").</param>
  /// <param name="computeFinal">Function to compute the final string value.</param>
  /// <exception cref="ArgumentNullException">Thrown if computeFinal is null.</exception>
  public LazyString(string placeholder, Func<string> computeFinal)
  {
    // A null Final marks the value as pending; Computed and Display both rely on this.
    Final = null;
    Placeholder = placeholder ?? string.Empty;
    // The null check fails early, at construction, rather than inside the background task.
    _method = computeFinal ?? throw new ArgumentNullException(nameof(computeFinal));
  }

  /// <summary>
  /// Implicitly converts a string to a LazyString.
  /// Empty or null strings become <see cref="Empty"/>.
  /// </summary>
  public static implicit operator LazyString(string text)
  {
    // Null and empty text share the single Empty instance instead of allocating a new one each
    // time.
    if (string.IsNullOrEmpty(text))
      return Empty;

    return new LazyString(text);
  }

  /// <summary>
  /// Gets whether the final value has been computed and cached.
  /// When true, <see cref="Final"/> is available; when false, <see cref="Placeholder"/> is used.
  /// </summary>
  public bool Computed => Final != null;

  /// <summary>
  /// Gets the placeholder string, or null if initialized with final text.
  /// </summary>
  public string Placeholder { get; }

  private readonly Func<string>? _method;

  private string PlaceholderProgress
  {
    get
    {
      string place = Placeholder ?? string.Empty;
      // This uses only the millisecond part of the current second, so the dot pattern repeats once
      // per second: 0 to 333 shows one dot, 334 to 666 shows two, and the rest shows three.
      int millis = DateTime.UtcNow.Millisecond;
      // These replacements only animate a placeholder that contains "..."; any other placeholder
      // shows unchanged.
      if (millis > 666)
        return place;
      else if (millis > 333)
        return place.Replace("...", "..");
      else
        return place.Replace("...", ".");
    }
  }

  /// <summary>
  /// Gets the final computed string, or null if still placeholder.
  /// Set when <see cref="Display"/> completes the async computation.
  /// </summary>
  public string? Final { get; private set; }

  /// <summary>
  /// Displays the lazy string. Returns the final value if already computed;
  /// otherwise returns the placeholder and starts async computation if not already started.
  /// The animated placeholder is generated from the <see cref="Placeholder"/> by replacing
  /// "..." with "." (up to 333ms), then ".." (up to 666ms), cycling based on current time.
  /// </summary>
  /// <param name="final">Set to true if returning final text; false if returning placeholder.</param>
  /// <returns>Final text if available, otherwise animated placeholder.</returns>
  public string Display(out bool final)
  {
    if (Final != null)
    {
      final = true;
      return Final;
    }

    // The task starts at most once, on the first Display call. Later calls keep returning the
    // placeholder until Final is set. The null check and the assignment are not atomic.
    if (ComputeTask == null)
    {
      ComputeTask = Task.Run(() =>
      {
        string? text = null;
        try
        {
          // The _method is non-null on this path: only the placeholder constructor leaves Final
          // null, and it rejects a null function.
          text = _method!() ?? string.Empty;
        }
        catch
        {
          // An exception is shown as text instead of being thrown, so the string still becomes
          // final and the placeholder stops.
          text = "<error>";
        }
        // Final is set from the background thread; the UI picks it up on its next Display call.
        Final = text ?? string.Empty;
        return text;
      });
    }

    final = false;
    return PlaceholderProgress;
  }

  internal Task<string?>? ComputeTask { get; private set; }

  /// <summary>
  /// Gets an empty LazyString with an empty final value.
  /// </summary>
  public static LazyString Empty { get; } = new LazyString(string.Empty);
}
