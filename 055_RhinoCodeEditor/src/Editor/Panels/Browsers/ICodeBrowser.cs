/*
 * A library browser built on the Try pattern: each Has property pairs with TryGet overloads, one
 * untyped and one generic. These cover the library, the selected path and the selected code. It
 * also has an ExpandError event and a read-only flag.
 */
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

interface ICodeBrowser
{
    event EventHandler<ExpandErrorArgs> ExpandError;
    bool IsReadOnly { get; }
    bool HasLibrary { get; }
    bool TryGetLibrary(out ILibrary library);
    bool TryGetLibrary<TLibrary>(out TLibrary library) where TLibrary : ILibrary;
    bool HasSelectedPath { get; }
    bool TryGetSelectedPath(out ILibraryPath selected);
    bool TryGetSelectedPath<TPath>(out TPath selected) where TPath : ILibraryPath;
    bool HasSelectedCode { get; }
    bool TryGetSelectedCode(out ICode selected);
    bool TryGetSelectedCode<TCode>(out TCode selected) where TCode : ICode;
}
