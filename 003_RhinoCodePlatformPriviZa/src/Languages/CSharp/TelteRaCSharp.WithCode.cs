using System;
using System.Runtime.Loader;

using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.Roslyn;
using Rhino.Runtime.Code.Registry;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil.Cil;

namespace RhinoCodePlatform.PriviZa.Languages.CSharp
{
  /// <summary>
  /// Represents the TelteRa C# scripting language integration for Rhino.
  /// </summary>
  sealed class TelteRaCSharp :
    CSharp<TelteRaCSharpCode>
  {
    public override LanguageCapabilities Capabilities { get; }
    public override IEnumerable<ILanguageSpecifier> Specifiers { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TelteRaCSharp"/> class.
    /// </summary>
    /// <param name="identity">The language identity.</param>
    /// <param name="capabilities">The language capabilities.</param>
    /// <param name="specifiers">The language specifiers.</param>
    public TelteRaCSharp(
      LanguageIdentity identity,
      LanguageCapabilities capabilities,
      IEnumerable<ILanguageSpecifier> specifiers) :
      base(identity.Name, identity.Taxon.Id)
    {
      Capabilities = capabilities;
      Specifiers = specifiers;
      // Applied after the properties are set, in case culture handling reads them.
      RuntimeSupport.ApplyCulture(this);
    }

    /// <summary>
    /// Creates a new C# code instance.
    /// </summary>
    /// <returns>A new instance of <see cref="TelteRaCSharpCode"/>.</returns>
    public override TelteRaCSharpCode CreateCode() =>
      new TelteRaCSharpCode(this); // Must match the generic type parameter.
  }

  /// <summary>
  /// Provides the McNeels C# language implementation for <see cref="Code" />
  /// to be hosted within Rhino methods.
  /// </summary>
  sealed class TelteRaCSharpCode :
    CSharpCode
  {
    /// <summary>
    /// Some namespaces do not really work out without implicit references, like "Clipper" or Mac only stuff.
    /// </summary>
    static readonly string[] s_skippedUsings = new[]
    {
      "Clipper",
      "ClipperLib",
      "MeshCageMorph",
      "Mono",
      "MonoMac",
      "MonomacTestConversion",
      "MonomacTestConversion",
      "ExtendedXeto",
      "XEto",
      "Internal"
    };

    /// <summary>
    /// Type completions whose text matches exactly are hidden.
    /// </summary>
    static readonly string[] s_skippedTypes = new[]
    {
      "Analytics"
    };

    /// <summary>
    /// Lower numbers sort first, because sort keys are padded to four digits: 11 becomes "0011_",
    /// so it comes ahead of "0100_Rhino".
    /// </summary>
    static readonly IDictionary<string, int> s_orders = new Dictionary<string, int>
    {
      // pass #0
      { "System",                       0 },
      
      // pass #10
      { "System.Collections",           10 },
      { "System.Collections.Generic",   11 },
      { "System.Collections.Concurrent",12 },

      // pass #20
      { "System.Drawing",                  20 },

      
      // pass #30
      { "System.Linq",                      30 },

      // pass #40
      { "System.IO",                        40 },

      // pass #50
      { "System.Numerics",                  50 },
      { "System.Threading",                 60 },

      // pass #100
      { "Rhino",                            100 },
      { "Rhino.Geometry",                   110 },
      { "Rhino.Commands",                   120 },
      { "Rhino.Input",                      130 },
      { "Rhino.NodeInCode",                 140 },
      { "Rhino.Display",                    150 },

      // pass #200
      { "Grasshopper",                      200 },
      { "Grasshopper.Kernel",               210 },
      { "Grasshopper.Rhinoceros",           220 },

      // pass #300
      { "Grasshopper2",                     300 },

      // pass #400
      { "GH_IO",                            400 },

      // pass #500
      { "Eto",                              500 },

      
      // pass #600
      // Namespaces starting with RhinoCode go here (calculated dynamically).
    };

    /// <summary>
    /// New scripts start from this template, a language marker line followed by "using System;".
    /// </summary>
    public TelteRaCSharpCode(TelteRaCSharp lang) :
      base(lang, lang.CSharpVersion, "// #! csharp\nusing System;\n", false)
    {
    }

    /// <summary>
    /// Creates a new completion provider for this McNeels C# language implementation.
    /// </summary>
    /// <returns> A new <see cref="ICSharpCompletionProvider"/> value. </returns>
    protected override ICSharpCompletionProvider CreateCompletionProvider() =>
      new CP(this);

    /// <inheritdoc cref="T:Rhino.Runtime.Code.Languages.CodeWithOptions" />
    protected override AssemblyLoadContext GetHostLoadContext() =>
      AssemblyLoadContext.GetLoadContext(typeof(RhinoApp).Assembly);

    /// <summary>
    /// Provides completion functionality for this McNeels C# language implementation.
    /// </summary>
    sealed class CP :
      CSharpCompletionProvider
    {
      public CP(CSharpCode parent) : base(parent)
      {
      }

      protected override bool PassesCompletion(CompletionInfo completion)
      {
        // Type and namespace filtering replaces the base check completely; other kinds use the
        // base check.
        return completion.Kind switch
        {
          CompletionKind.Type =>
            !s_skippedTypes.Contains(completion.Text),

          CompletionKind.Namespace =>
            !s_skippedUsings.Contains(completion.Text),
          
          _ =>
            base.PassesCompletion(completion)
        };
      }

      protected override IProvider GetNamespaceProvider(SyntaxContext context)
      {
        return new N(context);
      }

      /// <summary>
      /// Provides completion functionality for this McNeels C# language implementation.
      /// </summary>
      sealed class N :
        Namespace
      {
        public N(SyntaxContext context) : base(context)
        {
        }

        protected override string GetNamespaceSortText(string name)
        {
          // Every RhinoCode name sorts after the table entries up to 500, for example
          // "600_RhinoCode.Foo".
          if (name.StartsWith("RhinoCode"))
            return "600_" + name;

          if (s_orders.TryGetValue(name, out int sort))
            return $"{sort:D4}_" + name;

          // Unlisted names keep their plain text, and since letters sort after digits they come
          // after all numbered entries.
          return name;
        }
      }
    }
  }
}
