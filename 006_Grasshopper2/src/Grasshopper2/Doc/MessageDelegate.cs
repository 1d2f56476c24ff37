namespace Grasshopper2.Doc
{
  /// <summary>
  /// Generic delegate defintion for runtime <see cref="Rhino.Runtime.RuntimeMessage"/> result reporting.
  /// </summary>
  public delegate void MessageDelegate(IDocumentObject obj, Message message);
}
