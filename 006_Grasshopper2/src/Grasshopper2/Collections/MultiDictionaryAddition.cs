/*
 * Three outcomes of an addition: nothing, a new key, or an existing key.
 */
namespace Grasshopper2.Collections
{
  public enum MultiDictionaryAddition
  {
    None = 0,
    AddedToNewKey = 1,
    AddedToExistingKey = 2
  }
}
