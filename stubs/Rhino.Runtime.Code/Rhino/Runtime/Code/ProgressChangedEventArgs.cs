// Stand-in for the host scripting core (Rhino.Runtime.Code): the progress of a language's work, as reported to listeners.

namespace Rhino.Runtime.Code;

public class ProgressChangedEventArgs : EventArgs
{
}
