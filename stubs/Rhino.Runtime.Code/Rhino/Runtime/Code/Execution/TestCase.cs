// Stand-in for the host scripting core (Rhino.Runtime.Code): one set of inputs a test code is run with, by its title.

namespace Rhino.Runtime.Code.Execution;

public class TestCase : IEquatable<TestCase>
{
  public TestCase(string title) { Title = title ?? string.Empty; }

  public string Title { get; }

  public bool Equals(TestCase other) => other is not null && Title == other.Title;
  public override bool Equals(object obj) => Equals(obj as TestCase);
  public override int GetHashCode() => Title.GetHashCode();
  public override string ToString() => Title;
}
