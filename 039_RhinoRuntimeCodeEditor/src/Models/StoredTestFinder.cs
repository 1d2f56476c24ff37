namespace Rhino.Runtime.Code.Testing;

/// <summary>
/// Tells and makes the names of test files: a test file name starts with "test_" (any letter
/// case), as the stored tests library lists them.
/// </summary>
public class StoredTestFinder
{
  public const string TestPrefix = "test_";

  /// <summary>
  /// True when <paramref name="fileName"/> is a test file name: "test_" followed by at least one
  /// more character.
  /// </summary>
  public virtual bool IsTestFileName(string fileName)
  {
    return fileName is not null
        && fileName.Length > TestPrefix.Length
        && fileName.StartsWith(TestPrefix, StringComparison.InvariantCultureIgnoreCase);
  }

  /// <summary>
  /// The name with the "test_" prefix added when it does not have it yet.
  /// </summary>
  public virtual string FormatFileName(string name)
  {
    name ??= string.Empty;
    return name.StartsWith(TestPrefix, StringComparison.InvariantCultureIgnoreCase)
      ? name
      : TestPrefix + name;
  }
}
