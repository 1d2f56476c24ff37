/*
 * Documentation lookup with two calls: symbol search, which returns at most max hits, and an
 * example fetched by topic.
 */
namespace Grasshopper2.Components.Descriptive;

public interface IAiSdkDocs
{
  AiDocHit[] LookupSymbol(string query, int max);
  string GetExample(string topic);
}
