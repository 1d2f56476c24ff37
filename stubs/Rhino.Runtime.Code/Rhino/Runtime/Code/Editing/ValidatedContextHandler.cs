// Stand-in for the host scripting core (Rhino.Runtime.Code): raised when a validated field is edited.

namespace Rhino.Runtime.Code.Editing;

public delegate void ValidatedContextHandler(IValidatedContext context);
