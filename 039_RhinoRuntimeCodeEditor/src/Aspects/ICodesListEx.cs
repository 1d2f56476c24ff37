/*
 * Extends the code list contract with a read-only IsDiagnosing flag.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ICodesListEx : ICodesList
{
	bool IsDiagnosing { get; }
}
