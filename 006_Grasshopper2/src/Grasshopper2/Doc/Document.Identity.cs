/*
 * Each document gets a fresh random Guid identity, which code in the same assembly can reassign.
 */
namespace Grasshopper2.Doc;

public partial class Document
{
  public Guid Identity { get; internal set; } = Guid.NewGuid();
}
