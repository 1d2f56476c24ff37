/*
 * The AI providers that IAiBackend.Provider reports and that IAiKeyStore keys its entries by.
 */
namespace Grasshopper2.Components.Descriptive;

public enum AiProvider
{
  Anthropic,
  OpenAi,
  Google,
  DeepSeek,
}
