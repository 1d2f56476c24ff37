/*
 * Lets plain text, XML and YAML be handled as documents that can be created but never built or
 * run. All three languages share one inert TextCode type. Each language stores the identity,
 * capabilities and specifiers it is given. The only difference between them is the file suffix
 * added to the default title of new code. Asking any of them for a library throws
 * NotImplementedException.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RhinoCodePlatform.PriviZa.Languages.Text
{
    /// <summary>
    /// Every hook is empty. CanBuild, CanRun, CanDebug and CanProfile all report false. Compile and
    /// Execute do nothing, and ExecuteAsync returns an already completed task.
    /// </summary>
    public class TextCode : Code
    {
        public TextCode(ILanguage lang) : base(lang) { }

        protected override void BeginStreams(RunContext context) { }
        protected override void EndStreams(RunContext context) { }

        protected override void BeginTrace(IExecTracer tracer) { }
        protected override void EndTrace() { }

        public override bool CanBuild => false;

        protected override void Compile(BuildContext context) { }

        /// <summary>
        /// Both overloads always report not cached, and ExpireCache has nothing to clear.
        /// </summary>
        public override bool IsCached() => false;
        public override bool IsCached(BuildContext context) => false;

        public override void ExpireCache() { }

        public override bool CanRun => false;
        public override bool CanDebug => false;
        public override bool CanProfile => false;

        protected override Task ExecuteAsync(RunContext context)
        {
            return Task.CompletedTask;
        }

        protected override void Execute(RunContext context)
        {
        }
    }

    public sealed class TextLangauge : Language<TextCode>
    {
        /// <summary>
        /// The arguments are stored as given in read-only properties with no checks, so a null
        /// passes straight through.
        /// </summary>
        public TextLangauge(
          LanguageIdentity id,
          LanguageCapabilities capabilities,
          IEnumerable<ILanguageSpecifier> specifiers
        )
        {
            Id = id;
            Capabilities = capabilities;
            Specifiers = specifiers;
        }

        public override LanguageIdentity Id { get; }
        public override LanguageCapabilities Capabilities { get; }
        public override IEnumerable<ILanguageSpecifier> Specifiers { get; }

        public override TextCode CreateCode()
        {
            // New documents get the shared default title with a .txt suffix.
            return new(this) { Title = Code.DefaultTitle + ".txt" };
        }

        /// <summary>
        /// Both library overloads throw NotImplementedException for any argument.
        /// </summary>
        public override LanguageStoredLibrary CreateLibrary(Uri uri)
        {
            throw new NotImplementedException();
        }

        public override LanguageSourceLibrary CreateLibrary(string name)
        {
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// Same shape as TextLangauge, but the TextCode documents it creates get an .xml suffix.
    /// </summary>
    public sealed class XmlLanguage : Language<TextCode>
    {
        public XmlLanguage(
          LanguageIdentity id,
          LanguageCapabilities capabilities,
          IEnumerable<ILanguageSpecifier> specifiers
        )
        {
            Id = id;
            Capabilities = capabilities;
            Specifiers = specifiers;
        }

        public override LanguageIdentity Id { get; }
        public override LanguageCapabilities Capabilities { get; }
        public override IEnumerable<ILanguageSpecifier> Specifiers { get; }

        public override TextCode CreateCode()
        {
            return new(this) { Title = Code.DefaultTitle + ".xml" };
        }

        public override LanguageStoredLibrary CreateLibrary(Uri uri)
        {
            throw new NotImplementedException();
        }

        public override LanguageSourceLibrary CreateLibrary(string name)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Same shape again with a .yaml suffix; as in the other two, creating a library throws.
    /// </summary>
    public sealed class YamlLanguage : Language<TextCode>
    {
        public YamlLanguage(
          LanguageIdentity id,
          LanguageCapabilities capabilities,
          IEnumerable<ILanguageSpecifier> specifiers
        )
        {
            Id = id;
            Capabilities = capabilities;
            Specifiers = specifiers;
        }

        public override LanguageIdentity Id { get; }
        public override LanguageCapabilities Capabilities { get; }
        public override IEnumerable<ILanguageSpecifier> Specifiers { get; }

        public override TextCode CreateCode()
        {
            return new(this) { Title = Code.DefaultTitle + ".yaml" };
        }

        public override LanguageStoredLibrary CreateLibrary(Uri uri)
        {
            throw new NotImplementedException();
        }

        public override LanguageSourceLibrary CreateLibrary(string name)
        {
            throw new NotImplementedException();
        }
    }
}
