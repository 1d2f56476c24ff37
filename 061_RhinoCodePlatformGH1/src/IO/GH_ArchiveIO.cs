/*
 * Reads and writes Grasshopper archives kept in a StorageState, choosing binary or XML, and
 * inspects the archive's definition objects to find script components, contextual input and output
 * components, and groups used as legacy parameters. Object kinds are recognised by comparing each
 * chunk's GUID item against the Guid properties below, through the Is* predicates. Reading runs
 * through GetStorageBytes, which undoes base64, then picks the format from the URI name and falls
 * back to sniffing the content. GetInputs and GetOutputs sort the chunks found under
 * Definition/DefinitionObjects by canvas position, pass each one to TryCreateGet or TryCreateSet,
 * and convert the resulting Param with CreateParam.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GH_IO.Serialization;
using GH_IO.Types;
using RhinoCodePlatform.GH1.IO.Parameters;
using Param = RhinoCodePlatform.GH1.IO.Parameters.Parameter;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Constraints;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace RhinoCodePlatform.GH1.IO;

public static class GH_ArchiveIO
{
  #region DOCUMENT STRUCTURE

  /// <summary>
  /// Chunk and item names used for navigation: the root holds Definition, Definition holds
  /// DefinitionObjects, and each object chunk stores its type id in the GUID item.
  /// </summary>
  public const string DEFINITION = "Definition";
  public const string DEFINITION_OBJECTS = "DefinitionObjects";
  public const string GUID = "GUID";

  /// <summary>
  /// Container is the per-object sub-chunk that holds NickName and Attributes. A group whose
  /// nickname starts with RH_IN or RH_OUT counts as a legacy input or output parameter.
  /// </summary>
  public const string CONTAINER = "Container";
  public const string RH_IN = "RH_IN";
  public const string RH_OUT = "RH_OUT";

  #endregion

  #region COMPONENTS

  /// <summary>
  /// Type ids of the script components. These four are exactly the ids IsScriptComponent accepts.
  /// </summary>
  public static Guid GH1ScriptComponentGeneric { get; } = new Guid("C9B2D725-6F87-4B07-AF90-BD9AEFEF68EB");
  public static Guid GH1ScriptComponentPython3 { get; } = new Guid("719467E6-7CF5-4848-99B0-C5DD57E5442C");
  public static Guid GH1ScriptComponentIronPython2 { get; } = new Guid("97AA26EF-88AE-4BA6-98A6-ED6DDECA11D1");
  public static Guid GH1ScriptComponentCSharp { get; } = new Guid("B6BA1144-02D6-4A2D-B53C-EC62E290EEB7");
  public static Guid GH1ScriptVariable { get; } = new Guid("08908DF5-FA14-4982-9AB2-1AA0927566AA");

  public static Guid GH1ComponentGroup { get; } = new Guid("C552A431-AF5B-46a9-A8A4-0FCBC27EF596");

  /// <summary>
  /// Type ids of the contextual "get" components. TryCreateGet maps each of these eleven ids to a
  /// matching Get* parameter type.
  /// </summary>
  public static Guid GH1GetParamBoolean { get; } = new Guid("51EF601D-F86E-4EE4-BCF2-3D459D3E95E9");
  public static Guid GH1GetParamNumber { get; } = new Guid("7B36B876-9451-46F5-8220-A200D969CC66");
  public static Guid GH1GetParamInteger { get; } = new Guid("B228887E-0852-4D9F-BD46-2591646E0D7C");
  public static Guid GH1GetParamString { get; } = new Guid("FED87BDD-8327-49CD-949C-09D70F3C345C");
  public static Guid GH1GetParamStringPath { get; } = new Guid("E83DD8B2-42AA-41E6-9254-882CDDEC0A2E");
  public static Guid GH1GetParamPoint { get; } = new Guid("997704BA-C1D3-4262-9090-927C81347CE6");
  public static Guid GH1GetParamPlane { get; } = new Guid("88BD0E1D-363A-469F-9104-57D3AAC5D6B8");
  public static Guid GH1GetParamLine { get; } = new Guid("AF519C71-7DC1-4524-B8CC-ADD5544E2EF6");
  public static Guid GH1GetParamGeometry { get; } = new Guid("41DD7BA9-1F53-49D9-AF42-A9270B0E9454");
  public static Guid GH1GetParamModelObject { get; } = new Guid("522CEE36-B61E-4E5A-A581-371795CB5D21");
  public static Guid GH1GetParamGenericObject { get; } = new Guid("0878BF9A-F241-4CB4-9D17-8FD55CE24DA5");

  /// <summary>
  /// Type ids of the contextual output components. TryCreateSet maps Bake to SetGenericObject and
  /// Print to SetText.
  /// </summary>
  public static Guid GH1ComponentContextBake { get; } = new Guid("AE2531B4-BAB2-4BB1-B5BF-F2143D10C132");
  public static Guid GH1ComponentContextPrint { get; } = new Guid("73215EC5-0EB5-4F85-9E07-B09C4590CE2B");

  public static bool IsScriptComponent(Guid id)
  {
    if (GH1ScriptComponentGeneric == id) return true;
    if (GH1ScriptComponentPython3 == id) return true;
    if (GH1ScriptComponentIronPython2 == id) return true;
    if (GH1ScriptComponentCSharp == id) return true;

    return false;
  }

  public static bool IsGroup(Guid id) => (GH1ComponentGroup == id);
  /// <summary>
  /// True for the same eleven ids that TryCreateGet turns into parameters, so a chunk that passes
  /// here also yields an input.
  /// </summary>
  public static bool IsContextInput(Guid id) =>
    GH1GetParamBoolean == id ||
    GH1GetParamNumber == id ||
    GH1GetParamInteger == id ||
    GH1GetParamString == id ||
    GH1GetParamStringPath == id ||
    GH1GetParamPoint == id ||
    GH1GetParamPlane == id ||
    GH1GetParamLine == id ||
    GH1GetParamGeometry == id ||
    GH1GetParamModelObject == id ||
    GH1GetParamGenericObject == id;

  /// <summary>
  /// Only these two ids produce outputs, and GetInputs uses this test to keep them out of the
  /// inputs.
  /// </summary>
  public static bool IsContextOutput(Guid id) => GH1ComponentContextBake == id || GH1ComponentContextPrint == id;

  #endregion

  #region PARAMETERS

  public static Guid GH1ParamBoolean { get; } = new Guid("CB95DB89-6165-43b6-9C41-5702BC5BF137");
  public static Guid GH1ParamString { get; } = new Guid("3EDE854E-C753-40eb-84CB-B48008F14FD4");
  public static Guid GH1ParamStringPath { get; } = new Guid("06953BDA-1D37-4d58-9B38-4B3C74E54C8F");
  public static Guid GH1ParamPoint { get; } = new Guid("FBAC3E32-F100-4292-8692-77240A42FD1A");
  public static Guid GH1ParamPlane { get; } = new Guid("4F8984C4-7C7A-4d69-B0A2-183CBB330D20");
  public static Guid GH1ParamLine { get; } = new Guid("8529DBDF-9B6F-42e9-8E1F-C7A2BDE56A70");
  public static Guid GH1ParamModelObject { get; } = new Guid("1C30CBCA-3907-4E28-9003-B06352F5459C");
  public static Guid GH1ParamGenericObject { get; } = new Guid("8EC86459-BF01-4409-BAEE-174D0D2B13D0");

  #endregion

  #region CONVERTERS

  /// <summary>
  /// Type hint and converter ids. GH1GooConverter holds the same Guid value as GH1NullHint, so that
  /// single id passes both InAnyConverter and IsRhino7Hint.
  /// </summary>
  public static Guid GH1NullHint { get; } = new Guid("6A184B65-BAA3-42d1-A548-3915B401DE53");
  public static Guid GH1BooleanHint { get; } = new Guid("3CDA2745-22AC-4244-9B04-97A5255FA60F");
  public static Guid GH1BooleanHint_CS { get; } = new Guid("D60527F5-B5AF-4ef6-8970-5F96FE412559");
  public static Guid GH1IntegerHint { get; } = new Guid("EFE48AE7-2987-421b-A33A-1F7BE1C3F050");
  public static Guid GH1IntegerHint_CS { get; } = new Guid("48D01794-D3D8-4aef-990E-127168822244");
  public static Guid GH1DoubleHint { get; } = new Guid("8E991E99-5FB8-41e1-928D-1BBA8FB9F7D7");
  public static Guid GH1DoubleHint_CS { get; } = new Guid("19FF81A2-DC4F-4035-8DE9-26224C561321");
  public static Guid GH1StringHint { get; } = new Guid("ABF1FD1B-DBE5-4be6-9832-D8DC105E207F");
  public static Guid GH1StringHint_CS { get; } = new Guid("9E93878A-F9C5-4f0a-8A70-584BF09F24BB");
  public static Guid GH1DateTimeHint { get; } = new Guid("09BCF900-FE83-4efa-8D32-33D89F7A3E66");
  public static Guid GH1ColorHint { get; } = new Guid("24B1D1A3-AB79-498c-9E44-C5B14607C4D3");
  public static Guid GH1GuidHint { get; } = new Guid("5325B8E1-51D7-4d36-837A-D98394626C35");
  public static Guid GH1ComplexHint { get; } = new Guid("309690DF-6229-4774-91BB-B1C9C0BFA54D");
  public static Guid GH1Point3dHint { get; } = new Guid("E1937B56-B1DA-4c12-8BD8-E34EE81746EF");
  public static Guid GH1Vector3dHint { get; } = new Guid("15A50725-E3D3-4075-9F7C-142BA5F40747");
  public static Guid GH1PlaneHint { get; } = new Guid("3897522D-58E9-4d60-B38C-978DDACFEDD8");
  public static Guid GH1BoxHint { get; } = new Guid("F29CB021-DE79-4e63-9F04-FC8E0DF5F8B6");
  public static Guid GH1IntervalHint { get; } = new Guid("589748AA-E558-4dd9-976F-78E3AB91FC77");
  public static Guid GH1UVIntervalHint { get; } = new Guid("74C906F3-DB02-4cea-BD58-DE375CB5AE73");
  public static Guid GH1TransformHint { get; } = new Guid("C4B38E4C-21FF-415f-A0D1-406D282428DD");
  public static Guid GH1LineHint { get; } = new Guid("F802A8CD-E699-4a94-97EA-83B5406271DE");
  public static Guid GH1CircleHint { get; } = new Guid("3C5409A1-3293-4181-A6FA-C24C37FC0C32");
  public static Guid GH1ArcHint { get; } = new Guid("9C80EC18-B48C-41b0-BC6E-CD93D9C916AA");
  public static Guid GH1Rectangle3dHint { get; } = new Guid("83DA014B-A550-4bf5-89FF-16E54225BD5D");
  public static Guid GH1PolylineHint { get; } = new Guid("66FA617B-E3E8-4480-9F1E-2C0688C1D21B");
  public static Guid GH1CurveHint { get; } = new Guid("9BA89EC2-5315-435f-A621-B66C5FA2F301");
  public static Guid GH1SurfaceHint { get; } = new Guid("F4070A37-C822-410f-9057-100D2E22A22D");
  public static Guid GH1ExtrusionHint { get; } = new Guid("55816132-8684-4462-9786-DF5A0E165430");
  public static Guid GH1BrepHint { get; } = new Guid("2CEB0405-FDFE-403d-A4D6-8786DA45FB9D");
  public static Guid GH1SubDHint { get; } = new Guid("20F4CA9C-6C90-4FD6-BA8A-5BF9CA79DB08");
  public static Guid GH1MeshHint { get; } = new Guid("794A1F9D-21D5-4379-B987-9E8BBF433912");
  public static Guid GH1PointCloudHint { get; } = new Guid("D73C9FB0-365D-458F-9FB5-F4141399311F");
  public static Guid GH1GeometryBaseHint { get; } = new Guid("C37956F4-D39C-49c7-AF71-1E87F8031B26");

  public static Guid GH1GooConverter { get; } = new Guid("6A184B65-BAA3-42d1-A548-3915B401DE53");
  public static Guid GH1PythonDynamicConverter { get; } = new Guid("1C282EEB-DD16-439F-94E4-7D92B542FE8B");

  public static Guid GH1FilePathConverter { get; } = new Guid("D969C421-CD3C-43F3-AEF0-ABAD97D6526A");
  public static Guid GH1CastConverter { get; } = new Guid("AFC03D93-D5A7-40F0-B738-00778E112D50");
  public static Guid GH1MissingConverter { get; } = new Guid("7CE94192-989E-445C-A0C8-7E4EBEB174EA");

  /// <summary>
  /// True for the goo converter id, which is equal to GH1NullHint, and for the Python dynamic
  /// converter.
  /// </summary>
  public static bool InAnyConverter(Guid id) => GH1GooConverter == id || GH1PythonDynamicConverter == id;

  public static bool IsRhino7Hint(Guid id) => GH1NullHint == id ||
                                              GH1BooleanHint == id ||
                                              GH1BooleanHint_CS == id ||
                                              GH1IntegerHint == id ||
                                              GH1IntegerHint_CS == id ||
                                              GH1DoubleHint == id ||
                                              GH1DoubleHint_CS == id ||
                                              GH1StringHint == id ||
                                              GH1StringHint_CS == id ||
                                              GH1DateTimeHint == id ||
                                              GH1ColorHint == id ||
                                              GH1GuidHint == id ||
                                              GH1ComplexHint == id ||
                                              GH1Point3dHint == id ||
                                              GH1Vector3dHint == id ||
                                              GH1PlaneHint == id ||
                                              GH1BoxHint == id ||
                                              GH1IntervalHint == id ||
                                              GH1UVIntervalHint == id ||
                                              GH1TransformHint == id ||
                                              GH1LineHint == id ||
                                              GH1CircleHint == id ||
                                              GH1ArcHint == id ||
                                              GH1Rectangle3dHint == id ||
                                              GH1PolylineHint == id ||
                                              GH1CurveHint == id ||
                                              GH1SurfaceHint == id ||
                                              GH1ExtrusionHint == id ||
                                              GH1BrepHint == id ||
                                              GH1SubDHint == id ||
                                              GH1MeshHint == id ||
                                              GH1PointCloudHint == id ||
                                              GH1GeometryBaseHint == id;

  #endregion

  /// <summary>
  /// Matches the end of the URI name against the binary and XML extension constants exactly as
  /// written. Unlike IsBinaryArchive(Uri), it does not lowercase the name first.
  /// </summary>
  public static bool IsGrasshopperArchive(Uri uri)
  {
    var name = uri.GetName();
    if (name.EndsWith(GH_Archive.GrasshopperBinaryExtension) || name.EndsWith(GH_Archive.GrasshopperXmlExtension))
      return true;

    return false;
  }
  /// <summary>
  /// Lowercases the name before matching. It returns null rather than false when neither extension
  /// matches, which lets ReadArchive fall back to inspecting the content.
  /// </summary>
  public static bool? IsBinaryArchive(Uri uri)
  {
    var name = uri.GetName().ToLower();
    if (name.EndsWith(GH_Archive.GrasshopperBinaryExtension)) return true;
    if (name.EndsWith(GH_Archive.GrasshopperXmlExtension)) return false;

    return null;
  }
  /// <summary>
  /// Decodes base64 storage first, so the check sees the real archive bytes and not the encoded
  /// text.
  /// </summary>
  public static bool IsBinaryArchive(StorageState storageState) => IsBinaryArchive(GetStorageBytes(storageState));
  /// <summary>
  /// Anything whose characters do not begin with "&lt;?xml" counts as binary. Empty data gives
  /// false from StartsWith, so it is reported as binary.
  /// </summary>
  public static bool IsBinaryArchive(byte[] data) => !StorageCharData.GetCharacters(data).StartsWith("<?xml");

  public static byte[] GetStorageBytes(StorageState storageState) => GetStorageBytes(storageState.Data);
  /// <summary>
  /// When the bytes are base64 text, they are read as UTF-8, decoded and returned. Any other bytes
  /// are returned unchanged.
  /// </summary>
  public static byte[] GetStorageBytes(byte[] data)
  {
    if (StorageData.IsBase64Encoded(data)) return Convert.FromBase64String(Encoding.UTF8.GetString(data));
    return data;
  }

  /// <summary>
  /// Exceptions from deserialization reach the caller. TryReadArchive is the wrapper that catches
  /// them.
  /// </summary>
  public static GH_Archive ReadBinaryArchive(byte[] data)
  {
    var archive = new GH_Archive();
    archive.Deserialize_Binary(data);

    return archive;
  }
  public static GH_Archive ReadXMLArchive(byte[] data) => ReadXMLArchive(StorageCharData.GetCharacters(data));
  public static GH_Archive ReadXMLArchive(string xml)
  {
    var archive = new GH_Archive();
    archive.Deserialize_Xml(xml);

    return archive;
  }

  /// <summary>
  /// The URI extension decides first. Content sniffing applies only when the name matches neither
  /// extension. For example, a name ending in the XML extension is read as XML even if its decoded
  /// bytes are binary.
  /// </summary>
  public static GH_Archive ReadArchive(StorageState storageState)
  {
    var data = GetStorageBytes(storageState);
    if (IsBinaryArchive(storageState.Uri) ?? IsBinaryArchive(data)) return ReadBinaryArchive(data);

    return ReadXMLArchive(data);
  }
  /// <summary>
  /// A call with only the StorageState binds to the overload above, because it needs no default
  /// argument, so Path stays untouched. This overload always sets Path, and uses an empty string
  /// when storageUri is null.
  /// </summary>
  public static GH_Archive ReadArchive(StorageState storageState, Uri? storageUri = null)
  {
    var archive = ReadArchive(storageState);
    archive.Path = storageUri?.ToNormPath() ?? string.Empty;

    return archive;
  }
  /// <summary>
  /// The format follows the current stored content, sniffed after base64 decoding. The URI name
  /// plays no part, so a rewrite keeps whatever format is already stored. The new data is written
  /// raw, not base64.
  /// </summary>
  public static StorageData WriteArchive(StorageState currentState, GH_Archive archive)
  {
    if (IsBinaryArchive(currentState)) return new StorageData(archive.Serialize_Binary());
    return new StorageCharData(archive.Serialize_Xml());
  }

  /// <summary>
  /// Catches every exception, returns false and leaves archive null. The reason for a failure is
  /// not reported.
  /// </summary>
  public static bool TryReadArchive(StorageState storageState, out GH_Archive archive)
  {
    archive = null;
    try
    {
      archive = ReadArchive(storageState);
      return true;
    }
    catch { }

    return false;
  }
  /// <summary>
  /// Same pattern as TryReadArchive: any exception gives false, with storageData left null.
  /// </summary>
  public static bool TryWriteArchive(StorageState currentState, GH_Archive archive, out StorageData storageData)
  {
    storageData = null;
    try
    {
      storageData = WriteArchive(currentState, archive);
      return true;
    }
    catch { }

    return false;
  }

  /// <summary>
  /// The null-conditional chain makes a missing root, Definition or DefinitionObjects chunk return
  /// false, with objects set to null.
  /// </summary>
  public static bool TryGetDefinitionObjects(GH_Archive archive, out GH_IReader objects)
  {
    objects = archive.GetRootNode?.FindChunk(DEFINITION)?.FindChunk(DEFINITION_OBJECTS);
    return objects is not null;
  }
  /// <summary>
  /// Stops at the first object that is a context input, a context output, or a group nicknamed with
  /// an RH_IN or RH_OUT prefix. Chunks without a GUID item are skipped.
  /// </summary>
  public static bool HasContextualComponent(GH_Archive archive)
  {
    if (TryGetDefinitionObjects(archive, out var objects))
    {
      foreach (var chunk in objects.Chunks.OfType<GH_Chunk>())
      {
        var id = System.Guid.Empty;
        if (chunk.TryGetGuid(GUID, ref id))
        {
          // The nickname is read only after the group test passes, so non-group chunks never reach
          // GetNickName.
          if (IsContextInput(id) ||
              IsContextOutput(id) ||
              (IsGroup(id) && (GetNickName(chunk).StartsWith(RH_IN) || GetNickName(chunk).StartsWith(RH_OUT))))
            return true;
        }
      }
    }

    return false;
  }
  /// <summary>
  /// Checks only the group half of HasContextualComponent's test. Real context components do not
  /// count here.
  /// </summary>
  public static bool HasLegacyGroupParams(GH_Archive archive)
  {
    if (TryGetDefinitionObjects(archive, out var objects))
    {
      foreach (var chunk in objects.Chunks.OfType<GH_Chunk>())
      {
        var id = System.Guid.Empty;
        if (chunk.TryGetGuid(GUID, ref id))
        {
          if (IsGroup(id) && (GetNickName(chunk).StartsWith(RH_IN) || GetNickName(chunk).StartsWith(RH_OUT)))
            return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Returns an empty sequence when the archive has no DefinitionObjects chunk, instead of
  /// returning null.
  /// </summary>
  public static IEnumerable<ScriptParamCTX<IConstraint>> GetInputs(GH_Archive archive)
  {
    if (TryGetDefinitionObjects(archive, out var objects))
      return GetInputs(objects);

    return System.Linq.Enumerable.Empty<ScriptParamCTX<IConstraint>>();
  }
  /// <summary>
  /// A lazy iterator, so chunks are read and parameters are built only as the result is enumerated.
  /// Results come out in canvas order from GetOrderedObjects.
  /// </summary>
  public static IEnumerable<ScriptParamCTX<IConstraint>> GetInputs(GH_IReader defObjects)
  {
    foreach (var chunk in defObjects.GetOrderedObjects())
    {
      var id = System.Guid.Empty;
      Param param;
      // Chunks with no GUID item, with an output id, or with an id that TryCreateGet does not
      // handle are skipped without any error.
      if (chunk.TryGetGuid(GUID, ref id) && !IsContextOutput(id) && TryCreateGet(id, chunk, out param))
        yield return param.CreateParam();
    }
  }

  public static IEnumerable<ScriptParamCTX<IConstraint>> GetOutputs(GH_Archive archive)
  {
    if (TryGetDefinitionObjects(archive, out var objects))
      return GetOutputs(objects);

    return System.Linq.Enumerable.Empty<ScriptParamCTX<IConstraint>>();
  }
  /// <summary>
  /// Uses the same canvas order as GetInputs. Only Bake and Print components produce entries.
  /// </summary>
  public static IEnumerable<ScriptParamCTX<IConstraint>> GetOutputs(GH_IReader defObjects)
  {
    foreach (var chunk in defObjects.GetOrderedObjects())
    {
      var id = System.Guid.Empty;
      Param param;
      if (chunk.TryGetGuid(GUID, ref id) && TryCreateSet(id, chunk, out param))
        yield return param.CreateParam();
    }
  }

  public static IEnumerable<IScriptArchive> GetScripts(GH_Archive archive)
  {
    if (TryGetDefinitionObjects(archive, out var objects))
      return GetScripts(objects);

    return System.Linq.Enumerable.Empty<IScriptArchive>();
  }
  /// <summary>
  /// Unlike inputs and outputs, scripts come out in the order the chunks appear in the archive, not
  /// sorted by position. Each matching chunk is wrapped in a ScriptTemplate.
  /// </summary>
  public static IEnumerable<IScriptArchive> GetScripts(GH_IReader defObjects)
  {
    foreach (var chunk in defObjects.Chunks.OfType<GH_Chunk>())
    {
      var id = System.Guid.Empty;
      if (chunk.TryGetGuid(GUID, ref id) && IsScriptComponent(id))
        yield return new ScriptTemplate(chunk);
    }
  }

  #region FACTORY METHODS

  /// <summary>
  /// Outputs are rejected first. Any id outside the eleven get-param ids returns false with
  /// parameter null. On a match, Param.FromChunk&lt;T&gt; builds the parameter from the same
  /// reader.
  /// </summary>
  public static bool TryCreateGet(Guid id, GH_IReader reader, out Param parameter)
  {
    parameter = null;
    if (IsContextOutput(id)) return false;

    if (GH1GetParamBoolean == id)
      parameter = Param.FromChunk<GetBoolean>(reader);
    else if (GH1GetParamNumber == id)
      parameter = Param.FromChunk<GetNumber>(reader);
    else if (GH1GetParamInteger == id)
      parameter = Param.FromChunk<GetInteger>(reader);
    else if (GH1GetParamString == id)
      parameter = Param.FromChunk<GetString>(reader);
    else if (GH1GetParamStringPath == id)
      parameter = Param.FromChunk<GetStringPath>(reader);
    else if (GH1GetParamPoint == id)
      parameter = Param.FromChunk<GetPoint>(reader);
    else if (GH1GetParamPlane == id)
      parameter = Param.FromChunk<GetPlane>(reader);
    else if (GH1GetParamLine == id)
      parameter = Param.FromChunk<GetLine>(reader);
    else if (GH1GetParamGeometry == id)
      parameter = Param.FromChunk<GetGeometry>(reader);
    else if (GH1GetParamModelObject == id)
      parameter = Param.FromChunk<GetModelObject>(reader);
    else if (GH1GetParamGenericObject == id)
      parameter = Param.FromChunk<GetGenericObject>(reader);
    else
      return false;

    return true;
  }
  /// <summary>
  /// Parameter is null whenever the method returns false.
  /// </summary>
  public static bool TryCreateSet(Guid id, GH_IReader reader, out Param parameter)
  {
    parameter = null;
    if (GH1ComponentContextBake == id)
      parameter = Param.FromChunk<SetGenericObject>(reader);
    else if (GH1ComponentContextPrint == id)
      parameter = Param.FromChunk<SetText>(reader);
    else
      return false;

    return true;
  }

  #endregion

  #region SERIALIZE ORDERING

  /// <summary>
  /// Sorts by ascending Y, and by descending X among equal Y. For example, A at (10,50), B at
  /// (30,50) and C at (0,80) come out as B, A, C. Chunks without bounds get (MaxValue, MaxValue)
  /// and land after all others. OrderBy is stable, so those keep their archive order among
  /// themselves.
  /// </summary>
  static IEnumerable<GH_Chunk> GetOrderedObjects(this GH_IReader defObjects)
  => defObjects.Chunks
    .OfType<GH_Chunk>()
    .OrderBy(d => d.GetLocation().Item2)
    .ThenByDescending(d => d.GetLocation().Item1);

  /// <summary>
  /// Follows Container, then Attributes, then the Bounds item. Item1 is X and Item2 is Y, which is
  /// why the sort above uses Item2 first.
  /// </summary>
  static (float, float) GetLocation(this GH_Chunk chunk)
  {
    if (chunk.FindChunk(CONTAINER)?.FindChunk("Attributes") is GH_Chunk attrs &&
        attrs.FindItem("Bounds") is GH_Item item)
    {
      // InternalData is reached through dynamic, so the X and Y members are resolved at runtime. A
      // value without them throws during sorting rather than at compile time.
      dynamic itemData = item.InternalData;
      return (itemData.X, itemData.Y);
    }

    // The fallback location when any chunk or item in the path is missing. It places the object
    // last in the order.
    return (float.MaxValue, float.MaxValue);
  }

  #endregion

  #region CONTAINER

  /// <summary>
  /// Returns the NickName string from the object's Container chunk, or an empty string when that
  /// item is absent. RH_IN and RH_OUT are matched against this value.
  /// </summary>
  static string GetNickName(GH_IReader reader)
  {
    var container = (GH_Chunk)reader.FindChunk(CONTAINER);
    string nickname = string.Empty;
    string value = string.Empty;
    if (container.TryGetString("NickName", ref value))
      nickname = value;

    return nickname;
  }
 
  #endregion
}
