/*
 * Builds the documentation libraries the code editor loads, each pairing an assembly path with a
 * URL builder that maps Cecil type and member definitions to a pair of help page URIs, one plain
 * and one dark. GetLibraries first yields the loaded RhinoCommon, Grasshopper, GH_IO and Eto
 * assemblies. When Rhino's major version is 8 or later, it then yields the previous major
 * version's RhinoCommon, Grasshopper and GH_IO taken from packages. The two nested builders name
 * pages differently: one uses lowercased full names as path segments, the other uses flat
 * underscore-joined .htm names with overload indexes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;

namespace RhinoCodePlatform.PriviZa
{
  static partial class EditorLibraryLoader
  {
    /// <summary>
    /// Maps a type to its lowercased full name plus a slash, and a member to that path plus the
    /// lowercased member name, resolved against the base URI. For example, type Ns.Point with
    /// method Move gives ns.point/move; namespaces get no page.
    /// </summary>
    sealed class DocifyUrlBuilder : AssemblyEditorLibrary.UrlBuilder
    {
      public DocifyUrlBuilder(Uri baseUri) : base(baseUri)
      {
      }

      public override UriSet CreateUri(string nameSpace)
      {
        return UriSet.Empty;
      }

      public override UriSet CreateUri(TypeDefinition typeDef)
      {
        return CreateUriSet(GetTypeUri(typeDef) ?? string.Empty);
      }

      public override UriSet CreateUri(TypeDefinition typeDef, MethodDefinition methodDef)
      {
        // Constructors use the type's short name rather than the metadata name, so the constructor
        // of Ns.Point maps to ns.point/point.
        if (methodDef.IsConstructor)
        {
          var name = typeDef.Name ?? typeDef.FullName;
          return CreateUriSet(GetTypeUri(typeDef) + name.ToLowerInvariant());
        }

        return CreateUriSet(GetTypeUri(typeDef) + methodDef.Name.ToLowerInvariant());
      }

      public override UriSet CreateUri(TypeDefinition typeDef, FieldDefinition fieldDef)
      {
        return CreateUriSet(GetTypeUri(typeDef) + fieldDef.Name.ToLowerInvariant());
      }

      public override UriSet CreateUri(TypeDefinition typeDef, PropertyDefinition propertyDef)
      {
        return CreateUriSet(GetTypeUri(typeDef) + propertyDef.Name.ToLowerInvariant());
      }

      public override UriSet CreateUri(TypeDefinition typeDef, EventDefinition eventDef)
      {
        return CreateUriSet(GetTypeUri(typeDef) + eventDef.Name.ToLowerInvariant());
      }

      /// <summary>
      /// The query is appended before resolving, so both URIs name the same page and differ only in
      /// the dark flag.
      /// </summary>
      UriSet CreateUriSet(string u) => new UriSet(
        new Uri(m_baseUri, u + "?plain=true"),
        new Uri(m_baseUri, u + "?plain=true&dark=true")
      );

      /// <summary>
      /// The trailing slash makes member names resolve as a child segment of the type path.
      /// </summary>
      static string GetTypeUri(TypeDefinition typeDef) => $"{GetTypeName(typeDef).ToLowerInvariant()}/";

      static string GetTypeName(TypeDefinition typeDef) => typeDef.FullName ?? typeDef.Name;
    }

    /// <summary>
    /// Maps definitions to flat pages named prefix_name[_member][_index].htm, where the prefix
    /// gives the kind (N, T, M, F, P or E) and dots and plus signs in the full name become
    /// underscores.
    /// </summary>
    sealed class SandCastleUrlBuilder : AssemblyEditorLibrary.UrlBuilder
    {
      public SandCastleUrlBuilder(Uri baseUri) : base(baseUri)
      {
      }

      public override UriSet CreateUri(string nameSpace)
      {
        // A blank namespace resolves to the base page itself, and namespace pages carry no plain
        // or dark query.
        if (string.IsNullOrWhiteSpace(nameSpace)) return new UriSet(m_baseUri, m_baseUri);

        var u = new Uri(m_baseUri, GetEndpoint("N", nameSpace));
        return new UriSet(u, u);
      }

      public override UriSet CreateUri(TypeDefinition typeDef) => CreateUri("T", typeDef);

      public override UriSet CreateUri(TypeDefinition typeDef, MethodDefinition methodDef)
      {
        // Overload positions come from the type's exported methods, so each index depends on their
        // enumeration order.
        var overloads = typeDef.GetExportedMethods().ToArray();
        if (methodDef.IsConstructor)
        {
          // Constructors are always indexed among constructors only: the first of Ns.Point gives
          // M_Ns_Point__ctor.htm and the second gives M_Ns_Point__ctor_1.htm.
          var index = overloads.Where(m => m.IsConstructor).ToList().IndexOf(methodDef);
          return CreateUri("M", typeDef, "_ctor", index);
        }

        var similarOverloads = overloads.Where(m => m.Name == methodDef.Name).ToList();
        // Only a method name shared by several methods gets an index; a unique name gives, for
        // example, M_Ns_Point_Move.htm.
        if (similarOverloads.Count is > 1)
        {
          var index = similarOverloads.IndexOf(methodDef);
          return CreateUri("M", typeDef, methodDef.Name, index);
        }

        return CreateUri("M", typeDef, methodDef.Name);
      }

      public override UriSet CreateUri(TypeDefinition typeDef, FieldDefinition fieldDef) => CreateUri("F", typeDef, fieldDef.Name);

      public override UriSet CreateUri(TypeDefinition typeDef, PropertyDefinition propertyDef) => CreateUri("P", typeDef, propertyDef.Name);

      public override UriSet CreateUri(TypeDefinition typeDef, EventDefinition eventDef) => CreateUri("E", typeDef, eventDef.Name);

      UriSet CreateUri(string prefix, TypeDefinition typeDef, string memberName = null, int memberIndex = -1)
      {
        var u = new Uri(m_baseUri, GetEndpoint(prefix, typeDef.FullName ?? typeDef.Name, memberName, memberIndex));
        // The query is resolved against the page URI, so it is added to the same .htm page.
        return new UriSet(
          new Uri(u, "?plain=true"),
          new Uri(u, "?plain=true&dark=true")
        );
      }

      static string GetEndpoint(string prefix, string name, string memberName = null, int memberIndex = -1)
      {
        var s = name;
        s = s.Replace(".", "_").Replace("+", "_");
        if (string.IsNullOrEmpty(memberName))
          s = prefix + "_" + s;
        else
          s = prefix + "_" + s + "_" + memberName;
        // Index 0, the -1 default and a not-found -1 all leave the name without a suffix.
        if (memberIndex > 0)
          s = s + "_" + memberIndex;
        return s + ".htm";
      }
    }

    public static IEnumerable<EditorLibrary> GetLibraries()
    {
      var rhinoCommonPath = System.Reflection.Assembly.Load("RhinoCommon").Location;
      // The XML doc file is passed only when .NET Framework references are used, and is looked for
      // in the parent of the assembly's folder.
      var rhinoCommon = new AssemblyEditorLibrary(
        rhinoCommonPath,
        PriviZaPlatform.UseNETFrameworkReferences() ? Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(rhinoCommonPath)), "RhinoCommon.xml") : null,
        new DocifyUrlBuilder(new Uri("https://developer.priviza.com/api/rhinocommon/")),
        false
      );
      yield return rhinoCommon;

      yield return new AssemblyEditorLibrary(
        System.Reflection.Assembly.Load("Grasshopper").Location,
        null, new DocifyUrlBuilder(new Uri("https://developer.priviza.com/api/gh1/")), false
      );
      yield return new AssemblyEditorLibrary(
        System.Reflection.Assembly.Load("GH_IO").Location,
        null, new DocifyUrlBuilder(new Uri("https://developer.priviza.com/api/gh1/")), false
      );
      yield return new AssemblyEditorLibrary(
        System.Reflection.Assembly.Load("Eto").Location,
        null, new SandCastleUrlBuilder(new Uri("https://pages.picoe.ca/docs/api/html/")), false
      );

      // For Rhino 8 this gives 7; any version below 7 ends the enumeration after the four loaded
      // assemblies.
      var version = Rhino.RhinoApp.Version.Major - 1;
      if (version < 7) yield break;

      foreach (var libraryPath in GetPackageLibraries(new PackageSpec($"RhinoCommon=={version}"), TargetFramework.LatestNETFramework, false))
      {
        // Only RhinoCommon.dll from the package is used, and other package files are skipped.
        if (!libraryPath.EndsWith("RhinoCommon.dll")) continue;

        EditorLibrary library = null;
        // A failure is logged and that library is skipped rather than ending the enumeration. The
        // yield stays outside the try because C# forbids yield return inside a try that has a
        // catch.
        try
        {
          var urlBuilder = new DocifyUrlBuilder(new Uri("https://developer.priviza.com/api/rhinocommon/"));
          library = new AssemblyEditorLibrary(libraryPath, null, urlBuilder, true);
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Warn($"Error generating docs for Rhino {version} libraries | {e.Message}");
        }

        if (library is null) continue;

        yield return library;
      }

      // The ordering puts Grasshopper.dll ahead of GH_IO.dll.
      foreach (var libraryPath in GetPackageLibraries(new PackageSpec($"Grasshopper=={version}"), TargetFramework.LatestNETFramework, false).Where(
        l => l.EndsWith("Grasshopper.dll") || l.EndsWith("GH_IO.dll")
        ).OrderBy(l => l.EndsWith("Grasshopper.dll") ? 0 : l.EndsWith("GH_IO.dll") ? 1 : int.MaxValue))
      {
        EditorLibrary library = null;
        try
        {
          var urlBuilder = new SandCastleUrlBuilder(
            new Uri("https://developer.priviza.com/api/grasshopper/html/"));
          library = new AssemblyEditorLibrary(libraryPath, null, urlBuilder, true);
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Warn($"Error generating docs for Grasshopper {version} libraries | {e.Message}");
        }

        if (library is null) continue;

        yield return library;
      }
    }
  }
}
