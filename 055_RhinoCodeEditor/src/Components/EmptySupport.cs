using System.Collections.Generic;
using System.Threading.Tasks;
using Ed.Common;

namespace RhinoCodeEditor.Components;

internal static class EmptySupport
{
    public static Task<List<CompletionItem>> CodeCompletionAsync(string _1, int _2, int _3, int _4, char _5)
    {
        return Task.FromResult<List<CompletionItem>>([]);
    }

    public static Task<CompletionItem> ResolveCompletionAsync(string _1, int _2, CompletionItem _3)
    {
        // Returns a fresh empty item rather than the passed one, so nothing from the request is
        // carried back.
        return Task.FromResult<CompletionItem>(new CompletionItem());
    }

    public static Task<List<string>> CodeHoverAsync(string _1, int _2)
    {
        return Task.FromResult<List<string>>([]);
    }

    public static Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)> CodeSignatureAsync(string _1, int _2)
    {
        // Returns zeros and an empty list, so callers get a signature result with nothing to show
        // rather than a null.
        return Task.FromResult<(int, int, IList<(int, string, string, IList<(string, string)>)>)>((0, 0, []));
    }

    /// <summary>
    /// The dot is the only trigger.
    /// </summary>
    public static List<(char, bool)> Triggers { get; } = [('.', false)];
}
