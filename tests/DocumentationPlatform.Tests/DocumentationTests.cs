using System.Collections.Generic;
using System.IO;
using DocumentationPlatform;

public class DocumentationTests
{
    // An image beside the topics is a resource: updating the folder reports nothing removed.
    [Fact]
    public void UpdatingAFolderWithAnImageReportsNoRemoval()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var topic = new Topic("Areas", "Maths", "Some text.");
        topic.SaveToFile(topic.SuggestedFilePath(folder));
        File.WriteAllBytes(Path.Combine(folder, "picture.png"), new byte[] { 137, 80, 78, 71 });
        var database = new Database();
        database.AddDirectory(folder);
        var removed = 0;
        database.ContentRemoved += (sender, e) => removed++;

        database.UpdateFiles();
        database.UpdateFiles();

        Assert.Equal(0, removed);
        Assert.NotNull(database.FindTopic("Areas"));
    }

    // Text after a script whose code compares with '<' is still converted.
    [Fact]
    public void TextAfterAScriptWithALessThanIsConverted()
    {
        var html = new Database().InlineToHtml("<script>if (a < b) { a = b; }</script>\n\nx²");

        Assert.Contains("<script>if (a < b) { a = b; }</script>", html);
        Assert.Contains("x<sup>2</sup>", html);
    }

    // Identifiers of no kind are equal to and sort level with each other, and before the others.
    [Fact]
    public void IdentifiersOfNoKindAreFoundInSetsAndSortFirst()
    {
        var term = new ContentId(new Term("area", "A measure."));
        var set = new HashSet<ContentId> { default };

        Assert.Contains(default(ContentId), set);
        Assert.Equal(0, default(ContentId).CompareTo(default));
        Assert.Equal((-1, 1), (default(ContentId).CompareTo(term), term.CompareTo(default)));
    }
}
