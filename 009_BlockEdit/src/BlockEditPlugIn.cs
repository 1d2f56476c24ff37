using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BlockEdit.Commands;
using Rhino;
using Rhino.Input;
using Rhino.PlugIns;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.UI;


namespace BlockEdit
{
  ///<summary>
  /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
  /// class. DO NOT create instances of this class yourself. It is the
  /// responsibility of Rhino to create an instance of this class.</para>
  ///</summary>
  public class BlockEditPlugIn : PlugIn
  {
    //<summary>Gets the only instance of the BlockEditPlugIn plug-in.</summary>
    public static BlockEditPlugIn Instance { get; private set; }

    public BlockEditPlugIn()
    {
      Instance = this;
    }

    private static readonly string PROMPT_TO_SHELL_EXECUTE_KEY = "PromptToShellExecute";
    private static readonly string ISOLATION_MODE_KEY = "IsolationMode";
    private static readonly string COPY_ADDED_OBJECTS_KEY = "CopyAddedObjects";

    // Type code of an anonymous chunk in a 3dm archive.
    internal const uint ANONYMOUS_CHUNK_TYPECODE = 0x40008000;

    // Overrides
    #region Overrides

    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
      return LoadReturnCode.Success;
    }

    protected override bool ShouldCallWriteDocument(FileWriteOptions options)
    {
      RhinoDoc doc = RhinoDoc.ActiveDoc;
      if (doc == null)
        return false;
      Editor editor = Editor.GetEditor(doc.RuntimeSerialNumber);
      return (editor != null && editor.InPlaceEditIsRunning && editor.Collection.ModelPreparedForEdit);
    }

    protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
    {
      if (options.WriteSelectedObjectsOnly)
        return;

      int version = 1;
      bool success = archive.BeginWrite3dmChunk(ANONYMOUS_CHUNK_TYPECODE, version, 0);
      if (!success)
        return;
      success = archive.BeginWrite3dmChunk(ANONYMOUS_CHUNK_TYPECODE, version, 0);
      if (success)
      {
        success = Editor.GetOrCreateEditor(doc.RuntimeSerialNumber).Collection.WriteDocument(doc, archive, options);
        if (!archive.EndWrite3dmChunk())
          success = false;
      }

      if (!archive.EndWrite3dmChunk())
        success = false;

      if (!success)
        RhinoApp.WriteLine(Localization.LocalizeString("Error writing BlockEdit document data", 1));
    }


    protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
    {
      int major, minor;
      bool success = archive.BeginRead3dmChunk(ANONYMOUS_CHUNK_TYPECODE, out major, out minor);
      if (!success)
        return;

      if ((major == 1) && (minor >= 0))
      {

        int archive_major, archive_minor;
        success = archive.BeginRead3dmChunk(ANONYMOUS_CHUNK_TYPECODE, out archive_major, out archive_minor);
        if (success)
        {
          Editor existingEditor = Editor.GetEditor(doc);
          Editor editor = Editor.GetOrCreateEditor(doc.RuntimeSerialNumber);

          success = editor != null && editor.Collection.ReadDocument(doc, archive, options);
          if (!options.OpenMode && existingEditor == null)
            Editor.RemoveEditor(doc.RuntimeSerialNumber);

          if (!archive.EndRead3dmChunk(true))
            success = false;
        }
      }
      if (!archive.EndRead3dmChunk(true))
        success = false;

      if (!success)
        RhinoApp.WriteLine(Localization.LocalizeString("Error reading BlockEdit plug-in data", this, 2));
    }
    #endregion


    // A list or collection of used blocks gets sorted before BlockEdit writes its data to a
    // document (.3dm file). This helps maintains consistent instance and item ids between file edits.
    public bool SortBlockList => true;
    public static bool PromptToShellExecute
    {
      get { return Instance.Settings.GetBool(PROMPT_TO_SHELL_EXECUTE_KEY, true); }
      set { Instance.Settings.SetBool(PROMPT_TO_SHELL_EXECUTE_KEY, value); }
    }

    public static ObjectMode IsolationMode
    {
      get
      {
        int value = Instance.Settings.GetInteger(ISOLATION_MODE_KEY, (int)ObjectMode.Locked);
        return (value == (int)ObjectMode.Hidden) ? ObjectMode.Hidden : ObjectMode.Locked;
      }
      set { Instance.Settings.SetInteger(ISOLATION_MODE_KEY, (int)value); }
    }
    public static bool CopyAddedObjects
    {
      get { return Instance.Settings.GetBool(COPY_ADDED_OBJECTS_KEY, true); }
      set { Instance.Settings.SetBool(COPY_ADDED_OBJECTS_KEY, value); }
    }
  }


  ///Used to flag objects for later identification as part of a block definition being edited.   
  [System.Runtime.InteropServices.Guid("B7347A9D-D6FB-4383-82D8-0149A73922BF")]
  public class BlockEditUserData : Rhino.DocObjects.Custom.UserData
  {
    public bool SelectedInstance { get; set; } //Is it part of the selected instance that is being edited?
    public bool TempObject { get; set; } // Object can be temporarily isolated by encompassing instances, but will be reduced to normal object when in the definition.
    public ObjectMode CurrentMode { get; set; } //Is the original object or its replacement being shown? Used by Non-SelectedInstance
    public bool LockedObject { get => CurrentMode == ObjectMode.Locked; } // Is the current requested mode locked?
    public bool WasLocked { get; set; } // Was the original object was locked?
    public bool WasHidden { get; set; } // Was the original object was visible?
    public bool WasRemoved { get; set; } // True if selected object (to be edited) was moved rather than copied into a definition.
    public Guid InstanceId { get; set; } // Instance id are needed to identify current instances when unfinished changes are to be preserved.
    public Guid EditItemId { get; set; } // EditItem containing this. The first added is the active editItem
    // The transformation from the original position to here isn't stored

    private static string UserStringKey => @"$temp_object$";

    /// Return the usedata object added to the indicated obj.
    public static BlockEditUserData Get(ObjRef objRef)
    {
      return objRef == null ? null : Get(objRef.Object());
    }

    /// Return the usedata object added to the indicated obj.
    public static BlockEditUserData Get(RhinoObject rhinoObject)
    {
      return rhinoObject?.Attributes.UserData.Find(typeof(BlockEditUserData)) as BlockEditUserData;
    }

    /// Attach block edit user data to the given object.
    public static bool Attach(RhinoObject rhinoObject, bool selectedInstance, bool tempObject,
      ObjectMode currentMode, bool wasRemoved, Guid instanceId, Guid editItemId = new Guid())
    {
      if (rhinoObject == null)
        return false;

      var prev_data = Get(rhinoObject);
      var new_data = prev_data ?? new BlockEditUserData();
      new_data.SelectedInstance = selectedInstance;
      new_data.CurrentMode = currentMode;
      new_data.TempObject = !selectedInstance && tempObject;
      new_data.WasRemoved = !selectedInstance && wasRemoved;
      new_data.WasLocked = rhinoObject.IsLocked;
      new_data.WasHidden = rhinoObject.IsHidden;
      new_data.InstanceId = instanceId;
      new_data.EditItemId = editItemId;

      if (new_data.Attach(rhinoObject))
        return true;

      if (!ReferenceEquals(new_data, prev_data))
        new_data.Dispose();
      return false;
    }

    /// Detach block edit user data from the given object.
    public static bool Detach(ObjRef objRef)
    {
      return objRef != null && Detach(objRef.Object());
    }

    /// Detach block edit user data from the given object.
    public static bool Detach(RhinoObject rhinoObject)
    {
      if (rhinoObject == null)
        return false;

      rhinoObject.Attributes.SetUserString(UserStringKey, null);
      var user_data = Get(rhinoObject);
      return user_data != null && rhinoObject.Attributes.UserData.Remove(user_data);
    }

    /// Detach block edit user data from the given object.
    public static bool Detach(ObjectAttributes attributes)
    {
      if (attributes == null)
        return false;

      attributes.SetUserString(UserStringKey, null);
      var user_data = attributes.UserData.Find(typeof(BlockEditUserData)) as BlockEditUserData;
      return user_data != null && attributes.UserData.Remove(user_data);
    }

    public BlockEditUserData()
    {
      TempObject = true;
    }
    public BlockEditUserData(BlockEditUserData src)
    {
      CopyFrom(src);
    }
    public void CopyFrom(BlockEditUserData src)
    {
      if (src == null)
        return;

      SelectedInstance = src.SelectedInstance;
      TempObject = src.TempObject;
      CurrentMode = src.CurrentMode;
      WasLocked = src.WasLocked;
      WasHidden = src.WasHidden;
      InstanceId = src.InstanceId;
      EditItemId = src.EditItemId;
      WasRemoved = src.WasRemoved;
      Transform = src.Transform;
    }

    // Attach the user data to the parent object that contains it
    public bool Attach(ObjRef objRef)
    {
      return objRef != null && Attach(objRef.Object());
    }
    // Attach the user data to the parent object that contains it
    public bool Attach(RhinoObject rhinoObject)
    {
      if (rhinoObject == null)
        return false;
      rhinoObject.Attributes.SetUserString(UserStringKey, " ");
      return rhinoObject.Attributes.UserData.Add(this);
    }

    ///<summary>Always give BlockEdit user data a turn to duplicate.</summary>
    protected override void OnDuplicate(Rhino.DocObjects.Custom.UserData src)
    {
      base.OnDuplicate(src);
      CopyFrom(src as BlockEditUserData);
    }

    public override string Description => BlockEditCommand.Instance.EnglishName;
    public override bool ShouldWrite => true;

    protected override bool Write(BinaryArchiveWriter archive)
    {
      int version = 1;
      bool success = archive.BeginWrite3dmChunk(BlockEditPlugIn.ANONYMOUS_CHUNK_TYPECODE, version, 0);
      if (!success)
        return false;

      // Added Was_Locked in version 1.2
      // Added Was_Hidden, InstanceId and Current_Mode in version 1.3
      // Filtered CurrentMode (now bounded to int)
      // Added EditItemId in version 1.5
      success = archive.BeginWrite3dmChunk(BlockEditPlugIn.ANONYMOUS_CHUNK_TYPECODE, version, 5);
      if (success)
      {
        archive.WriteBool(TempObject);
        archive.WriteBool(LockedObject);
        archive.WriteBool(SelectedInstance);
        archive.WriteBool(WasLocked);
        if (success = !archive.WriteErrorOccured)
        {
          archive.WriteBool(WasRemoved);
          success = !archive.WriteErrorOccured;
        }
        if (success)
        {
          archive.WriteBool(WasHidden);
          success = !archive.WriteErrorOccured;
        }
        if (success)
        {
          archive.WriteGuid(InstanceId);
          success = !archive.WriteErrorOccured;
        }
        if (success)
        {
          archive.WriteInt((int)CurrentMode);
          success = !archive.WriteErrorOccured;
        }
        if (success)
        {
          archive.WriteGuid(EditItemId);
          success = !archive.WriteErrorOccured;
        }

        if (!archive.EndWrite3dmChunk())
          success = false;
      }
      if (!archive.EndWrite3dmChunk())
        success = false;
      return success;
  }

  protected override bool Read(BinaryArchiveReader archive)
    {
      bool success = archive.BeginRead3dmChunk(BlockEditPlugIn.ANONYMOUS_CHUNK_TYPECODE, out int major, out int minor);
      if (!success)
        return false;

      if ((major == 1) && (minor >= 0))
      {
        int sub_major, sub_minor;
        success = archive.BeginRead3dmChunk(BlockEditPlugIn.ANONYMOUS_CHUNK_TYPECODE, out sub_major, out sub_minor);
        if (success)
        {

          try
          {
            TempObject = archive.ReadBool();
            bool was_locked_object = archive.ReadBool();
            CurrentMode = was_locked_object ? ObjectMode.Locked : ObjectMode.Normal;
            SelectedInstance = archive.ReadBool();
            WasLocked = archive.ReadBool();
            if ((success = !archive.ReadErrorOccured) && sub_minor >= 1)
            {
              WasRemoved = archive.ReadBool();
              success = !archive.ReadErrorOccured;
            }
            if (success && sub_minor >= 2)
            {
              WasHidden = archive.ReadBool();
              success = !archive.ReadErrorOccured;
            }
            if (success && sub_minor >= 3)
            {
              InstanceId = archive.ReadGuid();
              success = !archive.ReadErrorOccured;
            }
            if (success && sub_minor >= 4)
            {
              CurrentMode = (ObjectMode)archive.ReadInt();
              success = !archive.ReadErrorOccured;
            }
            if (success && sub_minor >= 5)
            {
              EditItemId = archive.ReadGuid(); ;
              success = !archive.ReadErrorOccured;
            }
          }
          catch (Exception) { success = false; }


          if (!archive.EndRead3dmChunk(true))
            success = false;
        }

      }

      if (!archive.EndRead3dmChunk(true))
        success = false;

      return success;
    }
  }
}
