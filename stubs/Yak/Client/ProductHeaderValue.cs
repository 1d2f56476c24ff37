// Stand-in for the package manager's library (Yak, not served): the name a client gives the package server it talks to.
namespace Yak
{
  public sealed class ProductHeaderValue
  {
    public ProductHeaderValue(string name) { Name = name; }
    public string Name { get; }
  }
}
