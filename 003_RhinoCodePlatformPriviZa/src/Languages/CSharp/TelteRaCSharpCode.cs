/*
 * Provides the C# code object for this language. New code starts from a template with a csharp
 * marker line and a using System line, the host load context is the one holding the RhinoApp
 * assembly, and completion goes through a nested provider. That provider drops type completions
 * listed in s_skippedTypes and namespace completions listed in s_skippedUsings, and hands every
 * other kind to the base. Its namespace provider builds sort text so that namespaces listed in
 * s_orders sort by their number, RhinoCode namespaces follow them, and all others keep their plain
 * name. The static constructor fills s_orders.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Loader;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.Roslyn;

namespace RhinoCodePlatform.PriviZa.Languages.CSharp;

internal sealed class TelteRaCSharpCode : CSharpCode
{
  public TelteRaCSharpCode(TelteRaCSharp lang)
    : base(lang, lang.CSharpVersion, "// #! csharp\nusing System;\n", false)
  { }

  protected override ICSharpCompletionProvider CreateCompletionProvider()
  {
    return new CP(this);
  }

  protected override AssemblyLoadContext GetHostLoadContext()
  {
    return AssemblyLoadContext.GetLoadContext(typeof(Rhino.RhinoApp).Assembly)!;
  }

  /// <summary>
  /// Matching against this list is exact and case-sensitive on the whole text, so a nested
  /// namespace such as Mono.Something is not dropped by the Mono entry.
  /// </summary>
  static readonly string[] s_skippedUsings = { "Clipper", "ClipperLib", "MeshCageMorph", "Mono",
    "MonoMac","MonomacTestConversion", "MonomacTestConversion", "ExtendedXeto", "XEto",
    "Internal" ,
    "Accessibility", "UIAutomationClientsideProviders"};
  static readonly string[] s_skippedTypes = { "Analytics" };
  static readonly Dictionary<string, int> s_orders = new Dictionary<string, int>();

  sealed class CP : CSharpCompletionProvider
  {
    public CP(CSharpCode code) : base(code) { }

    protected override bool PassesCompletion(CompletionInfo completion)
    {
      switch (completion.Kind)
      {
        case CompletionKind.Type: return !s_skippedTypes.Contains(completion.Text);
        case CompletionKind.Namespace: return !s_skippedUsings.Contains(completion.Text);
        default: return base.PassesCompletion(completion);
      }
    }

    protected override IProvider GetNamespaceProvider(CompletionContext context)
    {
      return new N(context);
    }

    sealed class N : Namespace
    {
      public N(CompletionContext context) : base(context) { }

      protected override string GetNamespaceSortText(string name)
      {
        // This is checked before s_orders. The prefix 600_ begins with 6, while every padded order
        // below 1000 begins with 0, so these namespaces sort after all listed ones.
        if (name.StartsWith("RhinoCode"))
          return "600_" + name;

        // Four-digit padding keeps numeric order under text sorting: System.Linq becomes
        // 0030_System.Linq and sorts before 0100_Rhino.
        if (s_orders.TryGetValue(name, out int order))
          return $"{order:D4}_{name}";

        return name;
      }
    }
  }

  /// <summary>
  /// Each key is added once. Gaps between groups, such as 10, 11 and 12 under 0, leave room to
  /// insert related namespaces in between.
  /// </summary>
  static TelteRaCSharpCode()
  {
    s_orders.Add("System", 0);
    s_orders.Add("System.Collections", 10);
    s_orders.Add("System.Collections.Generic", 11);
    s_orders.Add("System.Collections.Concurrent", 12);
    s_orders.Add("System.Drawing", 20);
    s_orders.Add("System.Linq", 30);
    s_orders.Add("System.IO", 40);
    s_orders.Add("System.Numerics", 50);
    s_orders.Add("System.Threading", 60);
    s_orders.Add("Rhino", 100);
    s_orders.Add("Rhino.Geometry", 110);
    s_orders.Add("Rhino.Commands", 120);
    s_orders.Add("Rhino.Input", 130);
    s_orders.Add("Rhino.NodeInCode", 140);
    s_orders.Add("Rhino.Display", 150);
    s_orders.Add("Grasshopper", 200);
    s_orders.Add("Grasshopper.Kernel", 210);
    s_orders.Add("Grasshopper.Rhinoceros", 220);
    s_orders.Add("Grasshopper2", 300);
    s_orders.Add("GH_IO", 400);
    s_orders.Add("Eto", 500);
  }
}
