using System.Collections.Generic;

using Microsoft.CodeAnalysis.CSharp;

using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.Roslyn;

/// <summary>
/// Contains the C# program that represents <see cref="IScriptEngine"/> code.
/// </summary>
internal sealed class CSharpLibrary : Rhino.Runtime.Code.Languages.CSharpLibrary
{
	/// <summary>
	/// Gets the language version or flavor of the program.
	/// </summary>
	public LanguageVersion LanguageVersion { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="CSharpLibrary"/> class.
	/// </summary>
	/// <param name="csharpSpec">The <see cref="LanguageSpec"/> that defines this library.</param>
	/// <param name="uri">The <see cref="Uri"/> instance that defines the <see cref="Library{TShelf, TKey, TEntry}.Uri"/> for this library.</param>
	/// <param name="languageVersion">The <see cref="LanguageVersion"/> that defines how the library is parsed.</param>
	public CSharpLibrary(LanguageSpec csharpSpec, Uri uri, LanguageVersion languageVersion)
		: base(csharpSpec, uri)
	{
		LanguageVersion = languageVersion;
	}

	/// <inheritdoc/>
	public override LanguageSourceLibrary CreateSourceLibrary()
	{
		return new CSharpSourceLibrary(this);
	}

	/// <inheritdoc/>
	public override IEnumerable<CompileReference> GetReferences(LibraryBuildOptions options)
	{
		foreach (var reference in base.GetReferences(options))
		{
			yield return reference;
		}

		// This test must match the one in GetSources: traced sources need the tracer assembly as a
		// reference, and untraced builds do not add it.
		if (options.BuildKind > 0)
		{
			yield return CompileReference.FromAssembly(typeof(CSharpCodeTracerTransformer));
		}
	}

	/// <inheritdoc/>
	public override IEnumerable<CompileSource> GetSources(LibraryBuildOptions options)
	{
		// Directives are rewritten before tracing, so the tracer only ever sees the transformed
		// text.
		foreach (var code in GetCodes())
		{
			string script = CSharpCodeScriptTransformer.TransformCompilerDirectives(new SourceCode(code).Text);

			if (options.BuildKind > 0)
			{
				// The language version is passed on so the tracer parses the script the same way
				// as the library.
				script = CSharpCodeTracerTransformer.Transform(options, code, LanguageVersion, script).ToString();
			}

			yield return new CompileSource(script, code.Uri);
		}
	}
}
