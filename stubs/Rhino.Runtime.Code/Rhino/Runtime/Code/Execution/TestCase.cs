// Stand-in for the host scripting core (Rhino.Runtime.Code): one set of inputs a test code is run with.

namespace Rhino.Runtime.Code.Execution;

public class TestCase
{
}
