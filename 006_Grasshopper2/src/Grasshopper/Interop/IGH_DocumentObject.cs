/*
 * Wraps an object from the older Grasshopper object model, reads its members through dynamic late
 * binding, and turns it into one or more new document objects. Most property getters catch binding
 * failures and return a default, so a partly compatible object can still be read. Upgrade first
 * looks up an upgrader registered under ComponentId. If that yields objects, it copies name, state
 * and instance id onto them and places them where the old object was. Otherwise it falls back to a
 * generic interop component or a generic parameter, and returns an empty array when neither
 * applies.
 */
using Eto.Drawing;
using Grasshopper;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters;
using System;
using System.Drawing.Imaging;
using System.IO;
using TP = Grasshopper.Parameters.Standard.GenericParameter;
using TC = Grasshopper.Components.Standard.GH1InteropComponent;

namespace Grasshopper.Interop
{
  /// <summary>
  /// This is a really ugly fat interface for all objects in Grasshopper. Over many years it has accrued more options than any
  /// single interface should. Even so, the exposed properties represent only a handful of the actual interface exported.
  /// </summary>
  public class IGH_DocumentObject
  {
    /// <summary>
    /// IsComponent and IsParameter test the runtime type of this wrapper, not the underlying
    /// object, so the subclass that is constructed decides them.
    /// </summary>
    public IGH_DocumentObject(object underlyingObject)
    {
      UnderlyingObject = underlyingObject;
      IsComponent = this is IGH_Component;
      IsParameter = this is IGH_Param;
    }

    /// <summary>
    /// Read only through dynamic binding, so any object with the named members works; a missing
    /// member is found only at runtime.
    /// </summary>
    public object UnderlyingObject { get; }

    public bool IsComponent { get; }
    public bool IsParameter { get; }


    //
    //    ▄████  ██▀███  ▄▄▄██▀▀▀▒█████    ██████
    //   ██▒ ▀█▒▓██ ▒ ██▒  ▒██  ▒██▒  ██▒▒▓███  ██▒
    //  ▒██░▄▄▄░▓██ ░▄█ ▒  ░██  ▒██░  ██▒▓░ ██▒ ▓▒
    //  ░▓█  ██▓▒██▀▀█▄ ▓██▄██▓ ▒██   ██░▒ ▓██░ ▒░
    //  ░▒▓███▀▒░██▓ ▒██▒▓███▒  ░ ████▓▒░░ ▓██▓ ░
    //   ░▒   ▒ ░ ▒▓ ░▒▓░▒▓▒▒░  ░ ▒░▒░▒░   ▒ ░
    //    ░   ░   ░▒ ░ ▒░▒ ░▒░    ░ ▒ ▒░   ░
    //  ░ ░   ░   ░░   ░ ░ ░ ░  ░ ░ ░ ▒    ░
    //        ░    ░      ░            ░ ░

    public Guid ComponentId => (Guid)((dynamic)UnderlyingObject).ComponentGuid;

    public Guid InstanceId => (Guid)((dynamic)UnderlyingObject).InstanceGuid;

    /// <summary>
    /// A true Locked maps to Disabled; a false Locked, or any failure such as the member being
    /// absent, gives Enabled.
    /// </summary>
    public ObjectActivity Activity
    {
      get
      {
        try
        {
          if (((dynamic)UnderlyingObject).Locked)
            return ObjectActivity.Disabled;
          return ObjectActivity.Enabled;
        }
        catch
        {
          return ObjectActivity.Enabled;
        }
      }
    }

    /// <summary>
    /// Mirrors Activity: Hidden true gives Hidden, and anything else, including a binding failure,
    /// gives Visible.
    /// </summary>
    public ObjectPreview Preview
    {
      get
      {
        try
        {
          if (((dynamic)UnderlyingObject).Hidden)
            return ObjectPreview.Hidden;
          return ObjectPreview.Visible;
        }
        catch
        {
          return ObjectPreview.Visible;
        }
      }
    }

    /// <summary>
    /// A null or failed read becomes an empty string, so TransferObjectName never assigns null.
    /// </summary>
    public string NickName
    {
      get
      {
        try
        {
          return ((dynamic)UnderlyingObject).NickName ?? string.Empty;
        }
        catch
        {
          return string.Empty;
        }
      }
    }

    public string Name
    {
      get
      {
        try
        {
          return ((dynamic)UnderlyingObject).Name ?? string.Empty;
        }
        catch
        {
          return string.Empty;
        }
      }
    }

    public string Info
    {
      get
      {
        try
        {
          return ((dynamic)UnderlyingObject).Info ?? string.Empty;
        }
        catch
        {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Saves the 24x24 image as PNG into memory and decodes it as an Eto bitmap; the position must
    /// be reset to 0 before reading because Save leaves it at the end.
    /// </summary>
    public Bitmap Icon
    {
      get
      {
        object image = ((dynamic)UnderlyingObject).Icon_24x24;
        if (image == null)
          return null;
        using (var m = new MemoryStream(4736))
        {
          ((dynamic)image).Save(m, ImageFormat.Png);
          m.Position = 0;
          return new Bitmap(m);
        }
      }
    }

    /// <summary>
    /// Converts the System.Drawing rectangle to the Eto type; on failure it gives a 10 by 10 box at
    /// the origin, whose centre (5,5) is then used for placement.
    /// </summary>
    public RectangleF Bounds
    {
      get
      {
        try
        {
          System.Drawing.RectangleF r = ((dynamic)UnderlyingObject).Attributes.Bounds;
          return new RectangleF(r.X, r.Y, r.Width, r.Height);
        }
        catch
        {
          return new RectangleF(0, 0, 10, 10);
        }
      }
    }


    //
    //    ███    █▓███▄ ▄███▓ ██▓███   ▒█████   ██▀███  ▄▄▄█████▓
    //     ██  ▓██▒▓██▒▀█▀ ██▒▓██░  ██▒▒██▒  ██▒▓██ ▒ ██▒▓  ██▒ ▓▒
    //    ▓██  ▒██░▓██    ▓██░▓██░ ██▓▒▒██░  ██▒▓██ ░▄█ ▒▒ ▓██░ ▒░
    //    ▓▓█  ░██░▒██    ▒██ ▒██▄█▓▒ ▒▒██   ██░▒██▀▀█▄  ░ ▓██▓ ░
    //    ▒▒█████▓ ▒██▒   ░██▒▒██▒ ░  ░░ ████▓▒░░██▓ ▒██▒  ▒██▒ ░
    //    ░▒▓▒ ▒ ▒ ░ ▒░   ░  ░▒▓▒░ ░  ░░ ▒░▒░▒░ ░ ▒▓ ░▒▓░  ▒ ░░
    //    ░░▒░ ░ ░ ░  ░      ░░▒ ░       ░ ▒ ▒░   ░▒ ░ ▒░    ░
    //     ░░░ ░ ░ ░      ░   ░░       ░ ░ ░ ▒    ░░   ░   ░


    public void TransferObjectName(IDocumentObject docObject)
    {
      try
      {
        docObject.UserName = NickName;
      }
      catch { }
    }

    /// <summary>
    /// A DoNotUpgradePreview or DoNotUpgradeActivity marker on the new object keeps its own value
    /// and is deleted, so it applies once. Separate try blocks let a preview failure still allow
    /// activity to transfer.
    /// </summary>
    public void TransferObjectState(IDocumentObject docObject)
    {
      try
      {
        if (docObject.CustomValues.IsDefined(@"DoNotUpgradePreview"))
          docObject.CustomValues.Delete(@"DoNotUpgradePreview");
        else docObject.Preview = Preview;
      }
      catch { }

      try
      {
        if (docObject.CustomValues.IsDefined(@"DoNotUpgradeActivity"))
          docObject.CustomValues.Delete(@"DoNotUpgradeActivity");
        else docObject.Activity = Activity;
      }
      catch { }
    }

    /// <summary>
    /// Stores the old InstanceId under a custom value so the new object keeps a link to the object
    /// it replaced.
    /// </summary>
    public void TransferInstanceId(IDocumentObject docObject)
    {
      try
      {
        docObject.CustomValues.Set(@"Grasshopper1InstanceId", InstanceId);
      }
      catch { }
    }

    /// <summary>
    /// A single resizable result takes the old pivot and size exactly; any other result set is
    /// moved as a group to the old bounds centre.
    /// </summary>
    public IDocumentObject[] Upgrade()
    {
      var newObjects = UpgradeUsingUpgrader();
      if (!newObjects.IsNullOrEmpty())
      {
        TransferStates(newObjects);

        if (newObjects.Length == 1 &&
            newObjects[0].Attributes is IResizableAttributes res)
        {
          res.Pivot = Bounds.Location;
          res.Size = Bounds.Size;
          return newObjects;
        }

        Grasshopper1.MoveObjects(newObjects, Bounds.Center);
        return newObjects;
      }

      // Fallback when no upgrader produced objects: the old component is wrapped in a generic
      // interop component.
      if (this is IGH_Component c)
      {
        var comp = new TC(c);
        var dynamicComp = new IDocumentObject[]{comp};
        Grasshopper1.MoveObjects(dynamicComp, Bounds.Center);
        return dynamicComp;
      }

      // Fallback for parameters: name, state and data go onto a new generic parameter.
      if (this is IGH_Param p)
      {
        var param = new TP();
        p.TransferObjectName(param);
        p.TransferObjectState(param);
        p.Transfer(param);
        var dynamicParam = new IDocumentObject[]{param};
        Grasshopper1.MoveObjects(dynamicParam, Bounds.Center);
        return dynamicParam;
      }

      // Neither a component nor a parameter: an empty array rather than null.
      return new IDocumentObject[]{ };
    }

    /// <summary>
    /// Returns null when no upgrader is registered, when its kind matches nothing, or on any
    /// exception, which is logged. A matching upgrader that returns null throws a LoggedException,
    /// which the catch then logs. The checks run in order: parameter upgrader, component upgrader,
    /// then the general object upgrader.
    /// </summary>
    private IDocumentObject[] UpgradeUsingUpgrader()
    {
      if (!ObjectProxies._upgrade.TryGetValue(ComponentId, out var possibleUpgrader))
        return null; // Let's let the normal upgrade code take care of it.

      try
      {
        IDocumentObject upgraded = null;
        if (possibleUpgrader is IUpgradeGh1Parameter upgp && this is IGH_Param parameter)
          upgraded = upgp.Upgrade(parameter) ?? throw new LoggedException("IUpgradeGh1Parameter.Upgrade()", $"Upgrader {possibleUpgrader.GetType()} failed to return a value.");
        else if (possibleUpgrader is IUpgradeGh1Component upgc && this is IGH_Component component)
          upgraded = upgc.Upgrade(component) ?? throw new LoggedException("IUpgradeGh1Component.Upgrade()", $"Upgrader {possibleUpgrader.GetType()} failed to return a value.");
        else if (possibleUpgrader is IUpgradeGh1Object upg1)
          upgraded = upg1.Upgrade(this) ?? throw new LoggedException("IUpgradeGh1Object.Upgrade()", $"Upgrader {possibleUpgrader.GetType()} failed to return a value.");
        // Null here only when none of the three upgrader branches matched.
        if (upgraded == null)
          return null;

        // A MultiObjectWrapper is unpacked, so one upgrade can yield several objects.
        if (upgraded is MultiObjectWrapper mow)
          return mow.Objects;
        return new[] { upgraded };
      }
      catch (Exception e)
      {
        Logger.Add(e, $"{nameof(Grasshopper1)}.{nameof(IGH_DocumentObject)}.{nameof(Upgrade)}({ComponentId})");
        return null;
      }
    }
    
    /// <summary>
    /// The instance id is copied only when there is exactly one result, so several new objects
    /// never share the old id. A DoNotAutoUpgrade marker skips state and parameter transfer for
    /// that object and is removed. One outer try means an exception stops the remaining objects.
    /// </summary>
    private void TransferStates(IDocumentObject[] objects)
    {
      try
      {
        if (objects.Length == 1)
          TransferInstanceId(objects[0]);

        foreach (var o in objects)
        {
          if (o.CustomValues.IsDefined("DoNotAutoUpgrade"))
          {
            o.CustomValues.Delete("DoNotAutoUpgrade");
            continue;
          }

          TransferObjectState(o);

          if (o is IParameter otherParam && this is IGH_Param thisParam)
            thisParam.Transfer(otherParam);
        }
      }
      catch { }
    }

  }
}
