/*
 * Visual Basic specialization of the Roslyn code base. It compiles through VBCompiler with the
 * code's language version and supplies no extra text sources. The language class fixes the
 * version, capabilities and file specifiers that the base language exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.VisualBasic;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Roslyn;
using Rhino.Runtime.Code.Languages.Roslyn.Core;

namespace Rhino.Runtime.Code.Languages.Roslyn
{
    public abstract class VisualBasicCode : RoslynCode<LanguageVersion>
    {
        /// <summary>
        /// Stores the chosen VB language version and gives new code a .vb default title.
        /// </summary>
        public VisualBasicCode(ILanguage lang, LanguageVersion langVersion, string text, bool readOnly)
          : base(lang, text, readOnly)
        {
            LanguageVersion = langVersion;
            Title = "Untitled.vb";
        }

        protected override IEnumerable<CompileSource> GetTextReferenceSources()
        {
            return Enumerable.Empty<CompileSource>();
        }

        protected override RoslynCompileCache CreateCache(System.Reflection.Assembly assembly, TargetFramework framework, BuildKind buildKind)
        {
            return null;
        }

        protected override bool TryCompile(BuildContext context, ICollection<CompileSource> sources, ICollection<CompileReference> compileRefs, out byte[] data, out Diagnosis diagnosis)
        {
            // Optimization is read from the build options and is off unless the key is set.
            var optimize = context.Options.Get("visualbasic.compiler.optimize", false);

            // The assembly name comes from the lowercased Id plus .dll.
            var outputName = Id.ToString().ToLower() + ".dll";
            return VBCompiler.TryCompile(new VBCompileRequest(context, LanguageVersion, outputName, sources, compileRefs, null, optimize), out data, out diagnosis);
        }
    }

    public abstract class VisualBasic<TCode> : RoslynLanguage<TCode, LanguageVersion>
      where TCode : VisualBasicCode
    {
        /// <summary>
        /// The default is VB 16, matching the Version(16, 0) passed to the base constructor.
        /// </summary>
        public LanguageVersion VisualBasicVersion { get; } = LanguageVersion.VisualBasic16;

        public sealed override LanguageCapabilities Capabilities { get; } = LanguageCapabilities.ExecutableText;

        public sealed override IEnumerable<ILanguageSpecifier> Specifiers { get; } = StorageExtensionLanguageSpecifier.VisualBasicSpecifiers;

        public VisualBasic(string name, string taxonomy)
          : base(name, taxonomy, new Version(16, 0), "VB")
        {
        }
    }
}
