/*
 * Enum of eleven languages; English is zero, so it is the default.
 */
namespace Grasshopper2.Localisation
{
  public enum Language
  {
    English,
    Dutch,
    Czech,
    Hungarian,
    French,
    German,
    Spanish,
    Italian,
    Greek,
    Japanese,
    Korean
  }
}
