/*
 * Checks that a group added to a document will not take itself as content: AddContent returns
 * false and its content ids never gain its own id.
 */
using Grasshopper2.Doc;
using Grasshopper2.SpecialObjects;

namespace Grasshopper2Tests
{
  public class GroupTests
  {
    public GroupTests() => Core.Start();

    [Fact]
    public void GroupInADocumentRefusesItselfAsContent()
    {
      var doc = Document.NewInactiveDocument();
      var group = new GroupObject();
      doc.Objects.Add(group);

      Assert.False(group.AddContent(group.InstanceId));
      Assert.DoesNotContain(group.InstanceId, group.ContentIds);
    }
  }
}
