/*
 * Defines browser filters that judge library paths and code items, each answering Include, Exclude
 * or Default, and saves and loads them. The regex filter tests a path's endpoint title against its
 * expression and returns its own action on a match, or Default otherwise; it returns Default for
 * every code item. The serializer tags a regex filter with type "regex" and nests its fields under
 * "filter". Reading switches on that tag.
 */
using System.Text.RegularExpressions;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor;

[DataSerializer(typeof(BrowserFilterSerializer))]
public abstract class BrowserFilter : ISerializable
{
    public abstract BrowserFilterAction InspectPath(ILibraryPath path);
    public abstract BrowserFilterAction InspectCode(ICode code);

    public abstract void Read(IReader reader);
    public abstract void Write(IWriter writer);
}

public sealed class RegexBrowserPathFilter : BrowserFilter
{
    public Regex Expression { get; private set; }

    public BrowserFilterAction Action { get; private set; } = BrowserFilterAction.Include;

    private string _unparsedPattern;

    public RegexBrowserPathFilter(Regex regex, bool excludePath = false)
    {
        Expression = regex;
        Action = excludePath ? BrowserFilterAction.Exclude : BrowserFilterAction.Include;
    }

    public override BrowserFilterAction InspectPath(ILibraryPath path)
    {
        return Expression.IsMatch(path.Uri.GetEndpointTitle())
            ? Action
            : BrowserFilterAction.Default;
    }

    public override BrowserFilterAction InspectCode(ICode code)
    {
        return BrowserFilterAction.Default;
    }

    public override void Read(IReader reader)
    {
        string pattern;
        bool excludePath;
        // Two saved layouts are accepted: a keyed one with "pattern" and "excludePath", or a
        // single bare string.
        if (reader.TryReadString(@"pattern", out pattern))
        {
            reader.TryReadBoolean(@"excludePath", out excludePath);
        }
        else
        {
            pattern = reader.ReadString();
            // The bare-string layout carries no flag, so a filter loaded from it always excludes
            // matching paths.
            excludePath = true;
        }

        try
        {
            // A pattern that compiles clears _unparsedPattern, so Write saves the compiled
            // expression's own text.
            Expression = new Regex(pattern);
            _unparsedPattern = null;
        }
        catch
        {
            // A pattern that fails to compile becomes one that matches no path, so loading
            // does not fail. The stored pattern is kept as written.
            Expression = new Regex(@"(?!)");
            _unparsedPattern = pattern;
        }
        
        Action = excludePath ? BrowserFilterAction.Exclude : BrowserFilterAction.Include;
    }

    public override void Write(IWriter writer)
    {
        // After a failed compile, the pattern as written is saved rather than the match-nothing
        // placeholder, so the bad pattern is kept unchanged through a save and reload.
        writer.WriteString(@"pattern", _unparsedPattern ?? Expression.ToString());

        // The flag is written only for Exclude; an Include filter is saved with the pattern alone.
        if (Action == BrowserFilterAction.Exclude)
        {
            writer.WriteBoolean(@"excludePath", value: true);
        }
    }
}

public sealed class BrowserFilterSerializer : DataSerializer<BrowserFilter>
{
    public override bool TryWrite(IWriter writer, BrowserFilter data)
    {
        // Only the regex subclass writes a "type" and a "filter" entry; for any other subclass
        // nothing is written, yet true is still returned.
        if (data is RegexBrowserPathFilter regexFilter)
        {
            writer.WriteString(@"type", @"regex");
            writer.Write(@"filter", regexFilter);
        }

        return true;
    }

    public override bool TryRead(IReader reader, out BrowserFilter data)
    {
        if (reader.TryReadString(@"type", out string type))
        {
            switch (type)
            {
                case @"regex":
                    data = reader.Read<RegexBrowserPathFilter>(@"filter");
                    return true;
            }
        }

        // A missing "type" or any tag other than "regex" yields null and false.
        data = default;
        return false;
    }
}
