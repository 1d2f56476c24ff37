/*
 * Reads, sets and deletes API keys, with each key addressed by its AiProvider value.
 */
namespace Grasshopper2.Components.Descriptive;

public interface IAiKeyStore
{
  string TryGetKey(AiProvider provider);
  void SetKey(AiProvider provider, string apiKey);
  void DeleteKey(AiProvider provider);
}
