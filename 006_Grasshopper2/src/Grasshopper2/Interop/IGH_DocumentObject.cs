using System;
using System.Collections.Immutable;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Components.Standard;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.SpecialObjects;

namespace Grasshopper2.Interop {
  public class IGH_DocumentObject {
    /// <summary>
    /// Wraps a Grasshopper 1 document object (<see cref="GrasshopperIO.Kernel.IGH_DocumentObject"/>) to make it more easily
    /// usable in Grasshopper 2 space. This is not the same as a Grasshopper 2 <see cref="Doc.IDocumentObject" />.
    /// </summary>
    /// <param name="underlyingObject">The Grasshopper 1 object to wrap.</param>
    public IGH_DocumentObject(dynamic underlyingObject) {
      UnderlyingObject = underlyingObject;
      IsComponent = false;
      IsParameter = false;
    }

    /// <summary>
    /// Gets the wrapped Grasshopper 1 document object, typically a <see cref="GrasshopperIO.Kernel.IGH_DocumentObject"/>.
    /// </summary>
    public dynamic UnderlyingObject {
      get;
    }

    /// <summary>
    /// Returns <see langword="true"/> if this object is a subclass of <see cref="GrasshopperIO.Kernel.IGH_Component"/>.
    /// </summary>
    public virtual bool IsComponent {
      get;
    }

    /// <summary>
    /// Returns <see langword="true"/> if this object is a subclass of <see cref="GrasshopperIO.Kernel.Parameters.IGH_Param"/>.
    /// </summary>
    public virtual bool IsParameter {
      get;
    }

    /// <summary>
    /// Gets the <see cref="System.Guid"/> type identifier associated with this object.
    /// </summary>
    public Guid ComponentId => UnderlyingObject.ComponentGuid;

    /// <summary>
    /// Gets the <see cref="System.Guid"/> instance identifier associated with this object.
    /// </summary>
    public Guid InstanceId => UnderlyingObject.InstanceGuid;

    /// <summary>
    /// Gets information about the activity of the underlying object or computation.
    /// </summary>
    public ObjectActivity Activity {
      get {
        try {
          // A locked old object maps to Disabled; any failure to read the flag defaults to Enabled
          // so migration never stops here.
          return UnderlyingObject.Locked ? ObjectActivity.Disabled : ObjectActivity.Enabled;
        } catch {
          return ObjectActivity.Enabled;
        }
      }
    }

    /// <summary>
    /// Gets information about the display of the underlying object or computation.
    /// </summary>
    public ObjectDisplay Display {
      get {
        try {
          return UnderlyingObject.Hidden ? ObjectDisplay.Hidden : ObjectDisplay.Visible;
        } catch {
          return ObjectDisplay.Visible;
        }
      }
    }

    /// <summary>
    /// Gets the user-set nickname of the underlying object or computation.
    /// </summary>
    public string UserName {
      get {
        try {
          // A null or unreadable nickname becomes an empty string, so callers never receive null.
          return UnderlyingObject.NickName ?? string.Empty;
        } catch {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Gets the underlying object's (or its class') name.
    /// </summary>
    public string Name {
      get {
        try {
          return UnderlyingObject.Name ?? string.Empty;
        } catch {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Gets the underlying object's (or its class') description.
    /// </summary>
    public string Info {
      get {
        try {
          return UnderlyingObject.Description ?? string.Empty;
        } catch {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Gets an icon (24x24) representing the object or class within the document.
    /// </summary>
    public Bitmap Icon {
      get {
        try {
          var b = UnderlyingObject.Icon_24x24;
          if (b == null) {
            return null;
          }

          // The initial capacity is only a size hint for a 24x24 image; the stream grows if the
          // PNG is larger.
          using (var ms = new MemoryStream(24 * 24 * 8 + 128)) {
            b.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // The stream must be rewound after Save, otherwise the Bitmap would read from the end
            // and find no data.
            ms.Position = 0;
            return new Bitmap(ms);
          }
        } catch (Exception e) {
          Logger.Add(e, $"{nameof(IGH_DocumentObject)}.{nameof(Icon)}");
          return null;
        }
      }
    }

    public RectangleF Bounds {
      get {
        try {
          System.Drawing.RectangleF b = UnderlyingObject.Attributes.Bounds;
          return new RectangleF(b.X, b.Y, b.Width, b.Height);
        } catch {
          // A 10x10 rectangle at the origin is used when the old attributes can't be read, so
          // placement code always gets a non-empty area.
          return new RectangleF(0f, 0f, 10f, 10f);
        }
      }
    }

    public PointF OutletPoint {
      get {
        try {
          System.Drawing.PointF gripLocation = UnderlyingObject.Attributes.OutputGrip;
          // An empty grip point means the old object reported no outlet, so the midpoint of the
          // right edge is used instead; e.g. bounds (0, 0, 100, 40) give (100, 20).
          if (!gripLocation.IsEmpty) {
            return new PointF(gripLocation.X, gripLocation.Y);
          }
        } catch {
        }
        var bounds = Bounds;
        return new PointF(bounds.Right, bounds.MiddleY);
      }
    }

    /// <summary>
    /// Gets a custom value of type <see langword="bool"/> by searching in the <see cref="UnderlyingObject"/> object.
    /// If the object is unable to perform the search, the <paramref name="fallback"/> value is returned instead.
    /// </summary>
    /// <param name="name">The name of the custom value to search for.</param>
    /// <param name="fallback">The value to return if the search fails.</param>
    /// <returns>The value, or <paramref name="fallback"/> if getting failed.</returns>
    public bool GetValue(string name, bool fallback) {
      try {
        object o = UnderlyingObject;
        // The method is looked up by reflection with the exact (string, bool) signature, so it is
        // found even when non-public and an overload with other types is never called.
        System.Reflection.MethodInfo? mi = o.GetType().GetMethod(
          "GetValue",
          System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
          null,
          new Type[] { typeof(string), typeof(bool) },
          null);
        if (mi == null) {
          return fallback;
        }
        return (bool)mi.Invoke(o, new object[] { name, fallback });
      } catch {
        return fallback;
      }
    }

    /// <summary>
    /// Transfers information based on the IGH_DocumentObject interface from the current
    /// document object to the target document object.
    /// </summary>
    /// <param name="docObject">The document object to transfer information to.</param>
    public void TransferObjectName(IDocumentObject docObject) {
      // Name and info are transferred together after the nickname; any failure is ignored and
      // leaves the target unchanged from that point on.
      try {
        docObject.UserName = UserName;
        docObject.ModifyNameAndInfo(Name, Info);
      } catch {}
    }

    /// <summary>
    /// Transfers state information from the current document object to the given document object.
    /// </summary>
    /// <param name="docObject">The document object to transfer state information to.</param>
    public void TransferObjectState(IDocumentObject docObject) {
      try {
        // Transfer hidden state if DoNotMigratePreview is not defined in the migrator, otherwise remove DoNotMigratePreview
        if (docObject.CustomValues.IsDefined("DoNotMigratePreview")) {
          docObject.CustomValues.Delete("DoNotMigratePreview");
        } else {
          docObject.Display = Display;
        }
      } catch {}
      // Activity is transferred in its own try block so a failure while transferring display
      // cannot prevent it.
      try {
        docObject.Activity = Activity;
      } catch {}
    }

    /// <summary>
    /// Transfers the former instance identifier to the target document object.
    /// </summary>
    /// <param name="docObject">The target document object.</param>
    public void TransferInstanceId(IDocumentObject docObject) {
      try {
        docObject.CustomValues.Set("Grasshopper1InstanceId", InstanceId);
      } catch {}
    }

    /// <summary>
    /// The entry point for converting a Grasshopper 1 object to Grasshopper 2.
    /// </summary>
    /// <returns>An array of migrated document objects.</returns>
    public IDocumentObject[] Migrate() {
      return Migrate(MigrationLevel.Total);
    }

    /// <summary>
    /// Migrates the Grasshopper 1 object to Grasshopper 2 based on a given migration level.
    /// </summary>
    /// <param name="level">The migration level.</param>
    /// <returns>An array of migrated document objects.</returns>
    internal IDocumentObject[] Migrate(MigrationLevel level) {
      var newObjects = MigrateUsingMigrator(level);

      if (!newObjects.IsNullOrEmpty()) {
        TransferStates(newObjects);

        // Placement depends on the result shape: a single user-input object uses the legacy
        // placing rule, a single resizable object copies the old bounds exactly, and anything
        // else, including several objects, is centred on the old bounds' centre.
        if (newObjects.Length == 1 && newObjects[0].Attributes is IUserInputAttributes) {
          // The Panel-component's legacy placing algorithm
          Grasshopper1.PlaceUserInput(newObjects[0], Bounds, OutletPoint);
        } else if (newObjects.Length == 1 && newObjects[0].Attributes is IResizableAttributes resizableAttributes) {
          // Pivot and size both come from the old bounds, so the resized object covers the same
          // area, e.g. bounds at (100, 50) sized 200x80 give pivot (100, 50) and size 200x80.
          resizableAttributes.Pivot = Bounds.Location;
          resizableAttributes.Size = Bounds.Size;
        } else {
          Grasshopper1.MoveObjects(newObjects, Bounds.Center);
        }

        return newObjects;
      }

      // This type check depends on the runtime subclass; a plain wrapper that is neither component
      // nor parameter and has no migrator migrates to an empty array.
      if (this is IGH_Component g1component) {
        var gh2 = new GH1InteropComponent(g1component);
        Grasshopper1.MoveObjects(new IDocumentObject[] { gh2 }, Bounds.Center);
        return new IDocumentObject[] { gh2 };
      }
      if (this is IGH_Param g1param) {
        var gh2 = new GenericParameter();
        g1param.TransferObjectName(gh2);
        g1param.TransferObjectState(gh2);
        g1param.Transfer(gh2);
        Grasshopper1.MoveObjects(new IDocumentObject[] { gh2 }, Bounds.Center);
        return new IDocumentObject[] { gh2 };
      }
      return Array.Empty<IDocumentObject>();
    }
    /// <summary>
    /// Tries to migrate the Grasshopper 1 object using a migrator.
    /// </summary>
    /// <param name="level">The migration level determining whether automatic migration is allowed.</param>
    /// <returns>An array of migrated document objects, or null if there was no available migrator or migration failed.</returns>
    private IDocumentObject[]? MigrateUsingMigrator(MigrationLevel level) {
      // MigrationLevel.Direct is used by standard document scanning for implicit replacement,
      // which shouldn't occur when the object is a G1 component, as those components are by design unsupported.
      if (level == MigrationLevel.Direct && IsComponent) {
        return null;
      }

      // A missing migrator yields null, not an empty array, so Migrate falls through to the
      // generic interop component or parameter wrapper instead of returning nothing.
      if (!ObjectProxies._migrators.TryGetValue(ComponentId, out var untypedMigrator)) {
        return null;
      }

      try {
        IDocumentObject? result = null;

        if (untypedMigrator is IMigrateParameter migrateParameter && this is IGH_Param g1param) {
          result = migrateParameter.Migrate(g1param)
                   ?? throw new LoggedException(
                     $"{nameof(IMigrateParameter)}.{nameof(IMigrateParameter.Migrate)}()",
                     $"Migrator {untypedMigrator.GetType()} failed to return a value.");
        } else if (untypedMigrator is IMigrateComponent migrateComponent && this is IGH_Component g1component) {
          result = migrateComponent.Migrate(g1component)
                   ?? throw new LoggedException(
                     $"{nameof(IMigrateComponent)}.{nameof(IMigrateComponent.Migrate)}()",
                     $"Migrator {untypedMigrator.GetType()} failed to return a value.");
        } else if (untypedMigrator is IMigrateDocObject migrateDocObject) {
          result = migrateDocObject.Migrate(this)
                   ?? throw new LoggedException(
                     $"{nameof(IMigrateDocObject)}.{nameof(IMigrateDocObject.Migrate)}()",
                     $"Migrator {untypedMigrator.GetType()} failed to return a value.");
        }

        if (result == null) {
          return null;
        }

        // A single non-wrapper result is returned as a one-element array; only a
        // MultiObjectWrapper expands into several objects.
        if (result is not Doc.Migration.MultiObjectWrapper multiObjectResult) {
          return new[] { result };
        }

        var objects = multiObjectResult.Objects;
        int principals = Principals(objects);

        // Only principal objects count here: a result of one real object plus any number of groups
        // still counts as a one-for-one replacement under Direct migration.
        if (level == MigrationLevel.Direct && IsComponent && principals > 1) {
          Logger.Add(
            Level.Info,
            $"Migration declined the {principals}-object migration of '{Name}', as only " +
            "one-for-one replacements were asked for.");
          return null;
        }

        return objects;
      } catch (Exception e) {
        Logger.Add(
          e,
          $"{nameof(Grasshopper1)}.{nameof(IGH_DocumentObject)}.{nameof(Migrate)}({ComponentId})");
        return null;
      }
    }

    /// <summary>
    /// Counts the number of principal document objects.
    /// </summary>
    /// <param name="objects">The array of document objects.</param>
    /// <returns>The count of principal document objects.</returns>
    private static int Principals(IDocumentObject[] objects) {
      int sum = 0;
      foreach (var obj in objects) {
        if (obj is not GroupObject) {
          sum++;
        }
      }

      return sum;
    }

    /// <summary>
    /// Transfers state information to the migrated document objects.
    /// </summary>
    /// <param name="objects">The array of migrated document objects.</param>
    private void TransferStates(IDocumentObject[] objects) {
      try {
        // Transfer the instance id of the legacy object only if there is just one object
        if (objects.Length == 1) {
          TransferInstanceId(objects[0]);
        }

        foreach (var obj in objects) {
          // Do not automatically migrate the object if the migrator asks for DoNotAutoMigrate and delete the key
          if (obj.CustomValues.IsDefined("DoNotAutoMigrate")) {
            obj.CustomValues.Delete("DoNotAutoMigrate");
            continue;
          }

          // Transfer state to all objects (not only the principal ones)
          TransferObjectState(obj);

          // Transfer parameter settings
          if (obj is IParameter gh2param && this is IGH_Param g1param) {
            g1param.Transfer(gh2param);
          }
        }
      } catch {}
    }
  }
}
