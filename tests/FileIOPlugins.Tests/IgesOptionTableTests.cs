using export_IGES;

// Part 017's table of IGES export types, as its Edit Types dialog adds and deletes them.
public class IgesOptionTableTests
{
    static int Add(IgesOptionTable table, string name) => table.AddOption(new IgesOptions { Name = name }, true);

    [Fact]
    public void NameOfADeletedTypeCanBeTakenOnceOnly()
    {
        var table = new IgesOptionTable();
        Add(table, "Default");
        Assert.True(table.DeleteOption(Add(table, "Shop"), true));
        Assert.Equal(2, Add(table, "Shop"));
        Assert.Equal(-1, Add(table, "Shop"));
        Assert.Equal(3, Add(table, "Office"));
    }
}
