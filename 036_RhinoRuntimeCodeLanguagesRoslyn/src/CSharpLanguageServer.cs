/*
 * Serves diagnosis and signature help for C# code by delegating to the code object itself; only
 * the position and completion options are passed on, never the request.
 */
using Microsoft.CodeAnalysis.CSharp;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages.Roslyn.Core;

namespace Rhino.Runtime.Code.Languages.Roslyn;

public class CSharpLanguageServer<TCode>
	: RoslynLanguageServer<TCode, LanguageVersion>
	where TCode : CSharpCode
{
	public override IEnumerable<Diagnostic> Diagnose(SupportRequest request, TCode code, DiagnoseOptions options)
	{
		return code.GetDiagnostics();
	}

	public override IEnumerable<SignatureInfo> CompleteSignature(SupportRequest request, TCode code, int position, CompleteSignatureOptions options)
	{
		return code.GetSignatures(position, options);
	}
}
