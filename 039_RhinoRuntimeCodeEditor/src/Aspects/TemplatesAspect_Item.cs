namespace Rhino.Runtime.Code.Editor.Aspects
{
  using System;

  /// <inheritdoc/>
  public partial class TemplatesAspect<TItem>
  {
    /// <summary>
    /// Inherit this class for each <see cref="ITemplateItem"/> type.
    /// </summary>
    public abstract class TemplatesItem : SiteItem, ITemplateItem
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="TemplatesItem"/> class.
      /// </summary>
      /// <param name="model"> The owning <see cref="TemplatesAspect{TItem}"/>. </param>
      /// <param name="path"> The containing <see cref="ILibraryPath"/>. </param>
      protected TemplatesItem(TemplatesAspect<TItem> model, ILibraryPath path)
        : base(model, path)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="TemplatesItem"/> class.
      /// </summary>
      /// <param name="model"> The owning <see cref="TemplatesAspect{TItem}"/>. </param>
      /// <param name="code"> The containing <see cref="ICode"/>. </param>
      protected TemplatesItem(TemplatesAspect<TItem> model, ICode code)
        : base(model, code)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="TemplatesItem"/> class.
      /// </summary>
      /// <param name="uri"> The <see cref="Uri"/> that points to a
      /// <see cref="IDirectory"/> or <see cref="IFile"/>. </param>
      protected TemplatesItem(Uri uri)
        : base(uri)
      {
      }
    }
  }
}
