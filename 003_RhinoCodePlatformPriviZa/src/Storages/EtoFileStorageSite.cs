/*
 * A local-drive storage site whose dialog context is offered only to Eto Control parents, and
 * which reveals a URI by opening the file browser on it.
 */
using Eto.Forms;
using Rhino.ApplicationSettings;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;
using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.PriviZa.Storages;

public sealed class EtoFileStorageSite : FileStorageSite
{
   public override StorageSiteIdentity Id { get; } = new("Local Drive", "teltera.eto.file");

   public EtoFileStorageSite()
   {
   }

   public override bool CanOpen<TParent>()
   {
      var type = typeof(TParent);

      return typeof(Control).IsAssignableFrom(type);
   }

   public override IStorageSiteContext? Open<TControl>(TControl parent, StorageSiteTheme theme)
   {
      var type = typeof(TControl);

      // Same test as CanOpen, so any parent that CanOpen rejects gets null here.
      if (typeof(Control).IsAssignableFrom(type))
      {
         return new EtoFileStorageSiteContext(this, parent as Control);
      }

      return null;
   }

   public override void Reveal<TParent>(Uri uri)
   {
      uri.OpenFileBrowser();
   }
}
