/*
 * Offers diagnostics, completion and hover for Roslyn code, passing the start and end of support
 * on to the code object itself.
 */
using Rhino.Runtime.Code.Servers;

namespace Rhino.Runtime.Code.Languages.Roslyn.Core;

public abstract class RoslynLanguageServer<TCode, TLangVersion>
	: LanguageSupport<TCode>
	where TCode : RoslynCode<TLangVersion>
{
	public override SupportCapabilities Capabilities { get; } = 
		SupportCapabilities.Diagnostics + SupportCapabilities.Completion + SupportCapabilities.Hover;

	public override void BeginSupport(
		TCode code)
	{
		code.BeginSupport();
	}

	public override void EndSupport(
		TCode code)
	{
		code.EndSupport();
	}
}
