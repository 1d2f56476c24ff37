/*
 * Four query kinds; Positive is the default zero value.
 */
namespace Grasshopper2.Framework
{
  public enum QueryType
  {
    Positive,
    Negative,
    Include,
    Exclude
  }
}
