/*
 * A rule shown as text notation that tests one integer and returns true or false.
 */
using Grasshopper2.Data.Meta;

namespace Grasshopper2.Data.Rules
{
  public interface IRule
  {
    string Notation { get; }

    bool Apply(int number);
  }
}
