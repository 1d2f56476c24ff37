using System.Collections.Generic;

using Microsoft.CodeAnalysis.CSharp;

using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.Roslyn;

/// <summary>
/// Represents an <see cref="IScriptEngine"/> library that uses C# source code.
/// </summary>
internal sealed class CSharpSourceLibrary : Rhino.Runtime.Code.Languages.CSharpSourceLibrary
{
	/// <summary>
	/// Gets the language version or flavor of the program.
	/// </summary>
	public LanguageVersion LanguageVersion { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="CSharpSourceLibrary"/> class.
	/// </summary>
	/// <param name="csharpSpec">The <see cref="LanguageSpec"/> that defined this instance.</param>
	/// <param name="name">The initial value of <see cref="Library{TKey, TEntry, TShelf}.Name"/> property.</param>
	/// <param name="languageVersion">The <see cref="LanguageVersion"/> that defined the <see cref="LanguageSpec"/> instance.</param>
	public CSharpSourceLibrary(LanguageSpec csharpSpec, string name, LanguageVersion languageVersion)
		: base(csharpSpec, name)
	{
		LanguageVersion = languageVersion;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="CSharpSourceLibrary"/> class.
	/// </summary>
	/// <param name="csharpSpec">The <see cref="LanguageSpec"/> that defined this instance.</param>
	/// <param name="library">The <see cref="ILanguageLibrary"/> this instance is based on.</param>
	/// <param name="languageVersion">The <see cref="LanguageVersion"/> that defined the <see cref="LanguageSpec"/> instance.</param>
	public CSharpSourceLibrary(LanguageSpec csharpSpec, ILanguageLibrary library, LanguageVersion languageVersion)
		: base(csharpSpec, library)
	{
		LanguageVersion = languageVersion;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="CSharpSourceLibrary"/> class.
	/// </summary>
	/// <param name="csharpLibrary">The <see cref="CSharpLibrary"/> this instance is based on.</param>
	public CSharpSourceLibrary(CSharpLibrary csharpLibrary)
		: base(csharpLibrary.LanguageSpec, csharpLibrary)
	{
		// The version is copied from the source library, so sources created from it are parsed and
		// traced with the same language version.
		LanguageVersion = csharpLibrary.LanguageVersion;
	}

	/// <inheritdoc/>
	public override IEnumerable<CompileReference> GetReferences(LibraryBuildOptions options)
	{
		foreach (var reference in base.GetReferences(options))
		{
			yield return reference;
		}

		// This must stay in step with the BuildKind test in GetSources, which is the one that
		// emits traced code needing this assembly.
		if (options.BuildKind > 0)
		{
			yield return CompileReference.FromAssembly(typeof(CSharpCodeTracerTransformer));
		}
	}

	/// <inheritdoc/>
	public override IEnumerable<CompileSource> GetSources(LibraryBuildOptions options)
	{
		foreach (var code in GetCodes())
		{
			// Each code's text is used as it stands; directive rewriting happens first, so any
			// tracing below works on the rewritten script.
			string script = CSharpCodeScriptTransformer.TransformCompilerDirectives(code.Text);

			if (options.BuildKind > 0)
			{
				// The tracer receives the original code for its identity and the rewritten script
				// for its content.
				script = CSharpCodeTracerTransformer.Transform(options, code, LanguageVersion, script).ToString();
			}

			yield return new CompileSource(script, code.Uri);
		}
	}
}
