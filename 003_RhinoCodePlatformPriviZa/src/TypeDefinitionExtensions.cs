using Mono.Cecil;

namespace RhinoCodePlatform.PriviZa
{
  /// <summary>
  /// The members of a library type that EditorLibraryLoader documents: those visible outside their
  /// assembly, in the order the type declares them.
  /// </summary>
  internal static class TypeDefinitionExtensions
  {
    public static IEnumerable<MethodDefinition> GetExportedMethods(this TypeDefinition typeDef) =>
      typeDef.Methods.Where(m => m.IsPublic || m.IsFamily || m.IsFamilyOrAssembly);
  }
}
