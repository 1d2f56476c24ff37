// Stand-in for the host scripting core (Rhino.Runtime.Code): an editor library of a .NET assembly, read with Mono.Cecil:
// its namespaces, their public types and the types' members, each with the documentation link its url builder makes.
using Mono.Cecil;
using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Editing;

public class AssemblyEditorLibrary : EditorLibrary
{
  /// <summary>Makes the documentation links of an assembly's namespaces, types and members.</summary>
  public abstract class UrlBuilder
  {
    protected readonly Uri m_baseUri;

    protected UrlBuilder(Uri baseUri) { m_baseUri = baseUri; }

    public abstract UriSet CreateUri(string nameSpace);
    public abstract UriSet CreateUri(TypeDefinition typeDef);
    public abstract UriSet CreateUri(TypeDefinition typeDef, MethodDefinition methodDef);
    public abstract UriSet CreateUri(TypeDefinition typeDef, FieldDefinition fieldDef);
    public abstract UriSet CreateUri(TypeDefinition typeDef, PropertyDefinition propertyDef);
    public abstract UriSet CreateUri(TypeDefinition typeDef, EventDefinition eventDef);
  }

  readonly string m_assemblyPath;
  readonly UrlBuilder m_urlBuilder;
  readonly bool m_includeInternal;

  public AssemblyEditorLibrary(string assemblyPath, string docPath = null, UrlBuilder urlBuilder = null, bool includeInternal = false)
    : base(new Uri(assemblyPath))
  {
    m_assemblyPath = assemblyPath;
    DocumentationPath = docPath;
    m_urlBuilder = urlBuilder;
    m_includeInternal = includeInternal;
    Name = Path.GetFileNameWithoutExtension(assemblyPath);
  }

  /// <summary>The assembly's XML documentation file (none unless given).</summary>
  public string DocumentationPath { get; }

  public override EditorLibraryPath GetRootPath()
    => new EditorLibraryPath(EditorLibraryKind.LibraryRoot, Base, Name, EditorLibraryCard.Empty);

  public override Task Expand(EditorLibraryPath path, EditorLibraryFilter filter, CancellationToken token)
  {
    if (path.Paths.Count > 0 || path.Entries.Count > 0)
      return Task.CompletedTask;

    using var module = ModuleDefinition.ReadModule(m_assemblyPath);
    var types = module.Types.Where(t => t.IsPublic || (m_includeInternal && !t.Name.StartsWith("<"))).ToArray();
    if (path.Kind == EditorLibraryKind.LibraryRoot)
    {
      foreach (var ns in types.Select(t => t.Namespace).Distinct().OrderBy(n => n))
        path.Add(new EditorLibraryPath(EditorLibraryKind.Library, new Uri(Base, "#" + ns), ns, new EditorLibraryCard(ns, string.Empty, m_urlBuilder?.CreateUri(ns))));
      return Task.CompletedTask;
    }

    var nameSpace = path.Uri.Fragment.TrimStart('#');
    foreach (var type in types.Where(t => t.Namespace == nameSpace))
    {
      var typePath = new EditorLibraryPath(EditorLibraryKind.Library, new Uri(Base, "#" + type.FullName), type.Name, new EditorLibraryCard(type.Name, string.Empty, m_urlBuilder?.CreateUri(type)));
      foreach (var method in type.Methods.Where(m => m.IsPublic && !m.IsGetter && !m.IsSetter && !m.IsAddOn && !m.IsRemoveOn))
        typePath.Add(new EditorLibraryEntry(EditorLibraryKind.Method, new Uri(Base, "#" + type.FullName + "." + method.Name), method.Name, new EditorLibraryCard(method.Name, string.Empty, m_urlBuilder?.CreateUri(type, method))));
      foreach (var property in type.Properties)
        typePath.Add(new EditorLibraryEntry(EditorLibraryKind.Property, new Uri(Base, "#" + type.FullName + "." + property.Name), property.Name, new EditorLibraryCard(property.Name, string.Empty, m_urlBuilder?.CreateUri(type, property))));
      path.Add(typePath);
    }
    return Task.CompletedTask;
  }
}
