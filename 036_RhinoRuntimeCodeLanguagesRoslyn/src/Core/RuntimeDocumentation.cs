using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

using Rhino.Runtime.Code.Environments;

using Microsoft.CodeAnalysis;

namespace Rhino.Runtime.Code.Languages.Roslyn.Core {
  // Compiler's XML documentation is a union of standard assemblies that encompass the BCL surface in API terms and so
  // often instead of documentation for `String`, we find documentation for `Object` instead. A more flexible approach
  // that we use is to look at implementation assembly and couple it with the type-forward information which we can
  // glean by examining the PE headers of the various reference assemblies on a case-by-case basis; PE header contains
  // a type-export directory which enumerates types that are defined and exported by a given assembly.
  //
  // We additionally take advantage of the fact that the runtime assemblies will have their docs directory next to them
  // so we don't have to get clever for e.g. Mono which might not follow the same path probing rules as .NET SDK would.
  internal static class RuntimeDocumentation {
    const string REF_PACK_ID = "Microsoft.NETCore.App.Ref";
    private static readonly string s_runtimePath = Path.GetDirectoryName(typeof(object).Assembly.Location);
    private static readonly ConcurrentDictionary<string, DocFile> s_docFiles = new(StringComparer.OrdinalIgnoreCase);
    private static string? s_docsPath;
    private static bool s_searched;
    private static readonly Lazy<Dictionary<string, string[]>> s_forwarders = new(ReadForwarders);
    private static readonly object s_lock = new();

    public static DocumentationProvider? GetProvider(string assemblyPath) {
      // Only CoreCLR assemblies loaded from the running runtime's own directory get these docs;
      // any other reference gets no provider.
      if (RhinoCode.TargetRuntime == TargetRuntime.CoreClr && string.Equals(Path.GetDirectoryName(assemblyPath), s_runtimePath, StringComparison.OrdinalIgnoreCase))
        return new Provider(Path.GetFileNameWithoutExtension(assemblyPath));
      return null;
    }

    private static string? DocsPath {
      get {
        lock (s_lock) {
          // The search runs once under the lock and a null result is cached too, so a missing pack
          // is never probed again.
          if (s_searched == false) {
            s_docsPath = FindDocsPath();
            s_searched = true;
          }
          return s_docsPath;
        }
      }
    }

    private static string? FindDocsPath() {
      Version runtime = Environment.Version;
      string tfm = $"net{runtime.Major}.{runtime.Minor}";

      // If we are a self-contained .NET application (e.g. Rhino or Grasshopper) that is running on Mac/Linux then our
      // general root path may lead us to the incorrectly probe `/usr/local/share/dotnet` instead.
      string root = Path.GetFullPath(Path.Combine(s_runtimePath, "..", "..", ".."));

      // Probe order is the runtime-relative root, then DOTNET_ROOT, the macOS default and the
      // user's .dotnet, and finally the NuGet package cache, whose folder uses the lower-case pack
      // ID.
      return FindDocsPath(new[] { root }.Concat(InstalledDotNetPaths()).Select(p => Path.Combine(p, "packs", REF_PACK_ID)).Append(Path.Combine(NuGetEnvirons.User.Shared.Location, REF_PACK_ID.ToLowerInvariant())), runtime, tfm);
    }

    private static IEnumerable<string> InstalledDotNetPaths() {
      string? dotnetRoot = Environment.GetEnvironmentVariable("DOTNET_ROOT");
      if (!string.IsNullOrEmpty(dotnetRoot))
        yield return dotnetRoot!;
      // Default dotnet installs for macOS and Linux are not always on the path for users;
      // We may have some clashes here with the user-specific installation...
      if (RhinoCode.TargetOS == TargetOS.Mac)
        yield return "/usr/local/share/dotnet";
      yield return Path.Combine(RhinoCode.UserProfile, ".dotnet");
    }

    private static string? FindDocsPath(string packPath, Version runtime, string tfm) {
      return FindDocsPath(new[] { packPath }, runtime, tfm);
    }

    private static string? FindDocsPath(IEnumerable<string> packPaths, Version runtime, string tfm) {
      return packPaths
        .Where(Directory.Exists)
        .SelectMany(p => Directory.GetDirectories(p))
        .Select(d => new { Version = Version.TryParse(Path.GetFileName(d), out var v) ? v : null, Path = Path.Combine(d, "ref", tfm) })
        .Where(p => p.Version != null && p.Version.Major == runtime.Major && p.Version.Minor == runtime.Minor && File.Exists(Path.Combine(p.Path, "System.Runtime.xml")))
        .OrderByDescending(p => p.Version!.Build == runtime.Build)
        .ThenByDescending(p => p.Version)
        .Select(p => p.Path)
        .FirstOrDefault();
    }

    // We need a way to map documentation member IDs (which are based off fully-qualified type names) to an XML
    // documentation file; this is easier in cases where the referenced assembly defines the given type itself,
    // but in the case of type-forwarders to implementation/secondary assemblies then we require external information.
    private static Dictionary<string, string[]> ReadForwarders() {
      // Someone hasn't initialized the reference pack, not our problem!
      Dictionary<string, List<string>> map = new(StringComparer.Ordinal);

      // DocsPath must be non-null here; the only caller path reaches this after the provider has
      // checked it.
      foreach (string file in Directory.GetFiles(DocsPath!, "*.xml")) {
        string name = Path.GetFileNameWithoutExtension(file);
        // An XML file is used only if the runtime directory has a matching implementation assembly
        // to read forwards from.
        string dllPath = Path.Combine(s_runtimePath, name + ".dll");
        if (File.Exists(dllPath) == false)
          continue;

        using FileStream stream = File.OpenRead(dllPath);
        using PEReader pe = new(stream);
        if (pe.HasMetadata == false)
          continue;

        MetadataReader metadata = pe.GetMetadataReader();
        foreach (ExportedTypeHandle typeHandle in metadata.ExportedTypes) {
          var type = metadata.GetExportedType(typeHandle);
          // Only forwards to another assembly are recorded; nested exported types and types the
          // assembly defines itself are skipped.
          if (type.IsForwarder == false || type.Implementation.Kind != HandleKind.AssemblyReference)
            continue;

          string ns = metadata.GetString(type.Namespace);
          string fullName = ns.Length > 0 ? ns + "." + metadata.GetString(type.Name) : metadata.GetString(type.Name);
          if (map.TryGetValue(fullName, out List<string>? sources) == false)
            map[fullName] = sources = new();
          // One type may be forwarded by several reference assemblies, so every XML-bearing
          // assembly that forwards it is kept.
          sources.Add(name);
        }
      }

      return map.ToDictionary(p => p.Key, p => p.Value.ToArray(), StringComparer.Ordinal);
    }

    private static IEnumerable<string> GetForwarders(string documentationMemberID) {
      // IDs are expected as a one-letter kind, a colon, then the name; anything shorter or shaped
      // otherwise yields no forwarders.
      if (documentationMemberID.Length < 3 || documentationMemberID[1] != ':')
        yield break;

      var name = documentationMemberID.Substring(2);
      // Parameter lists are dropped so the dots inside argument types are never treated as name
      // separators.
      int parameterStart = name.IndexOf('(');
      if (parameterStart >= 0)
        name = name.Substring(0, parameterStart);

      var forwarders = s_forwarders.Value;
      // Walks the name from longest prefix back at each dot, so "T:System.String" tries
      // "System.String" first and a member ID like "M:System.String.Trim" falls back to
      // "System.String". The first prefix found ends the search.
      for (int i = name.Length; i > 0; i = name.LastIndexOf('.', i - 1)) {
        if (forwarders.TryGetValue(name.Substring(0, i), out string[]? assemblies)) {
          foreach (var assemblyName in assemblies)
            yield return assemblyName;
          break;
        }
      }
    }

    private static string? Lookup(string? docsPath, string assemblyName, string documentationMemberID, CultureInfo preferredCulture, CancellationToken cancellationToken) {
      // A missing XML file is cached as null so later lookups for that assembly skip the disk
      // check.
      DocFile? file = s_docFiles.GetOrAdd(Path.Combine(docsPath!, assemblyName + ".xml"), p => File.Exists(p) ? new DocFile(p) : null!);

      return file?.Lookup(documentationMemberID, preferredCulture, cancellationToken);
    }

    private sealed class Provider : DocumentationProvider {
      private readonly string m_assemblyName;

      public Provider(string assemblyName) => m_assemblyName = assemblyName;

      protected override string GetDocumentationForSymbol(string documentationMemberID, CultureInfo preferredCulture, CancellationToken cancellationToken = default) {
        string? path = RuntimeDocumentation.DocsPath;
        if (path == null)
          return string.Empty;

        // The assembly's own XML is tried first; forwarders are only consulted when it has nothing
        // for the ID.
        string? result = RuntimeDocumentation.Lookup(path, m_assemblyName, documentationMemberID, preferredCulture, cancellationToken);
        if (string.IsNullOrEmpty(result) == false)
          return result!;

        foreach (string fwAssemblyName in GetForwarders(documentationMemberID)) {
          result = RuntimeDocumentation.Lookup(path, fwAssemblyName, documentationMemberID, preferredCulture, cancellationToken);
          if (string.IsNullOrEmpty(result) == false)
            return result!;
        }

        return string.Empty;
      }

      /// <summary>
      /// Equality by assembly name lets Roslyn treat providers for the same assembly as
      /// interchangeable.
      /// </summary>
      public override bool Equals(object? obj) => obj is Provider that && string.Equals(m_assemblyName, that.m_assemblyName, StringComparison.OrdinalIgnoreCase);
      public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(m_assemblyName);
    }

    private sealed class DocFile : XmlDocumentationProvider {
      private readonly string m_path;

      public DocFile(string path) => m_path = path;

      public string? Lookup(string documentationMemberID, CultureInfo preferredCulture, CancellationToken cancellationToken) {
        return GetDocumentationForSymbol(documentationMemberID, preferredCulture, cancellationToken);
      }

      protected override Stream GetSourceStream(CancellationToken cancellationToken) {
        return File.OpenRead(m_path);
      }

      /// <summary>
      /// Equality by path matches providers that read the same file.
      /// </summary>
      public override bool Equals(object? obj) => obj is DocFile that && string.Equals(m_path, that.m_path, StringComparison.OrdinalIgnoreCase);
      public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(m_path);
    }
  }
}
