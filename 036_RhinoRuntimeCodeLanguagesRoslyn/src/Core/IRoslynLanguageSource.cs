/*
 * Declares the internal contract for a Roslyn language source: paired support calls plus
 * diagnostics, hover, completion and signature queries, each returning a sequence.
 */
using System.Collections.Generic;

using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Languages.Roslyn.Core
{
	internal interface IRoslynLanguageSource
	{
		void BeginSupport();
		void EndSupport();

		IEnumerable<Diagnostic> GetDiagnostics();
        /// <summary>
        /// Each query takes the request, an integer position and its own options type.
        /// </summary>
        IEnumerable<HoverInfo> GetHovers(SupportRequest request, int position, HoverOptions options);
        IEnumerable<CompletionInfo> GetCompletions(SupportRequest request, int position, CompleteOptions options);
        IEnumerable<SignatureInfo> GetSignatures(SupportRequest request, int position, CompleteSignatureOptions options);
    }
}
