// Stand-in for the host scripting core (Rhino.Runtime.Code): processor architectures.
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code;

public enum TargetArchitecture
{
  [EnumValueName("any")] Any,
  [EnumValueName("x64")] X64,
  [EnumValueName("arm64")] Arm64,
}
