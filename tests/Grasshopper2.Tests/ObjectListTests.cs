using Grasshopper2.Components.Standard;
using Grasshopper2.Doc;

namespace Grasshopper2Tests
{
  public class ObjectListTests
  {
    public ObjectListTests() => Core.Start();

    // Pasting moves the objects of one list into another (Absorb) and then clears the first;
    // a component's parameters must then report to the list they moved into only.
    [Fact]
    public void AbsorbedComponentParametersNoLongerReportToTheClearedList()
    {
      var from = Document.NewInactiveDocument();
      var mapper = new GraphMapperComponent();
      from.Objects.Add(mapper);
      var into = Document.NewInactiveDocument();
      Assert.Equal(1, into.Objects.Absorb(from.Objects, false, false));

      int stale = 0, live = 0;
      from.Objects.ObjectDisplayChanged += (_, _) => stale++;
      into.Objects.ObjectDisplayChanged += (_, _) => live++;
      ((DocumentObject)mapper.Parameters.Input(0)).OnDisplayChanged();

      Assert.Equal(0, stale);
      Assert.Equal(1, live);
    }
  }
}
