/*
 * Attaches one explanation string to a method; passing null stores a fixed fallback text instead.
 */
namespace Grasshopper2.Types.Conversion {

  [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
  public sealed class ExplanationAttribute : System.Attribute {

    public readonly string Explanation;

    public ExplanationAttribute(string explanation) {
      Explanation = explanation ?? "No details available.";
    }
  }
}
