// Stand-in for the host scripting core (Rhino.Runtime.Code): the handler of a text editor's events that carry arguments.

namespace Rhino.Runtime.Code.Editing;

public delegate void TextEditorHandler<TArgs>(TArgs args);
