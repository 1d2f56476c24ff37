/*
 * Describes a Grasshopper document as a script by finding its input and output parameters, the
 * plugins its placeholder objects need, its script components, and the converters and compile
 * references that apply. Inputs and outputs come from contextual parameters or, when legacy group
 * parameters are enabled, from groups whose nickname contains RH_IN or RH_OUT, which
 * CreateParamFromGroup expands. Every route ends in GH_ScriptParamCTX.TryCreate, and objects it
 * rejects are dropped without error. All methods are lazy iterators, so nothing is read from the
 * document until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GH_IO;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Special;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.PriviZa.Languages.GH1.Converters;
using RhinoCodePlatform.PriviZa.Languages.GH1.Params;

using IScriptArchive = RhinoCodePlatform.GH1.IScriptArchive;

namespace RhinoCodePlatform.PriviZa.Languages.GH1;

public sealed partial class Grasshopper1 : Language<Grasshopper1Code>
{
    /// <summary>
    /// Only the group's first object decides the result, and an empty group yields nothing. If that
    /// object is a parameter TryCreate accepts, it yields a single context carrying the name parsed
    /// from the group nickname. Otherwise, if it is a component, it walks that component's input or
    /// output parameters, chosen by side.
    /// </summary>
    internal static IEnumerable<GH_ScriptParamCTX> CreateParamFromGroup(GH_ParameterSide side, GH_Group group)
    {
        List<IGH_DocumentObject> objects = group.Objects();
        if (objects.Count <= 0)
            yield break;

        bool hasName = TryGetGroupParameterName(group.NickName, out string name);
        IGH_DocumentObject first = objects[0];

        if (first is IGH_Param param && GH_ScriptParamCTX.TryCreate(param, out GH_ScriptParamCTX paramCtx, name))
        {
            yield return paramCtx;
        }
        else if (first is GH_Component component)
        {
            IEnumerable<IGH_Param> sideParams = side == GH_ParameterSide.Input ? component.Params.Input : component.Params.Output;
            foreach (IGH_Param sideParam in sideParams)
            {
                // With a parsed name, only the parameter whose nickname equals it is taken. For
                // example, name "Radius" picks just the Radius input. Without a name, every
                // parameter TryCreate accepts is yielded.
                if (hasName)
                {
                    if (sideParam.NickName == name && GH_ScriptParamCTX.TryCreate(sideParam, out GH_ScriptParamCTX namedCtx, null))
                        yield return namedCtx;
                }
                else if (GH_ScriptParamCTX.TryCreate(sideParam, out GH_ScriptParamCTX ctx, null))
                {
                    yield return ctx;
                }
            }
        }
    }

    /// <summary>
    /// Built-in converters come in a fixed order, followed by any registered converters that
    /// IsGH1Converter accepts.
    /// </summary>
    internal static IEnumerable<IParamValueConverter> GetConverters()
    {
        yield return new BooleanConverter();
        yield return new IntConverter();
        yield return new StringConverter();
        yield return new DoubleConverter();
        yield return new ComplexConverter();
        yield return new DateTimeConverter();
        yield return new ColorConverter();
        yield return new FilePathConverter();
        yield return new Point3dConverter();
        yield return new Point3dListConverter();
        yield return new Vector3dConverter();
        yield return new PlaneConverter();
        yield return new IntervalConverter();
        yield return new UVIntervalConverter();
        yield return new GuidConverter();
        yield return new BoxConverter();
        yield return new TransformConverter();
        yield return new LineConverter();
        yield return new CircleConverter();
        yield return new ArcConverter();
        yield return new CurveConverter();
        yield return new PolylineConverter();
        yield return new Rectangle3dConverter();
        yield return new MeshConverter();
        yield return new SurfaceConverter();
        yield return new ExtrusionConverter();
        yield return new SubDConverter();
        yield return new BrepConverter();
        yield return new PointCloudConverter();
        yield return new GeometryBaseConverter();
        yield return new HatchConverter();
        yield return new TextDotConverter();
        yield return new TextEntityConverter();
        yield return new LeaderConverter();

        foreach (IParamValueConverter converter in RhinoCode.ParamConverters.WherePasses(IsGH1Converter))
            yield return converter;
    }

    /// <summary>
    /// GooConverter always comes first, and a null spec yields only it. For Python,
    /// PythonDynamicConverter follows. In the general list, the string and double converters are
    /// swapped per language. For example, a Python spec yields Goo, PythonDynamic, Boolean, Int,
    /// PythonString, PythonFloat, Complex and so on. LanguageSpec.Any gets the Any variants
    /// instead, and other languages get the list unchanged.
    /// </summary>
    internal static IEnumerable<IParamValueConverter> GetConverters(LanguageSpec spec)
    {
        yield return GooConverter;

        if (spec is null)
            yield break;

        bool isPython = LanguageSpec.Python.Matches(spec);
        if (isPython)
            yield return PythonDynamicConverter;

        foreach (IParamValueConverter converter in GetConverters())
        {
            if (LanguageSpec.Any == spec)
            {
                if (converter is StringConverter)
                    yield return AnyStringConverter;
                else if (converter is DoubleConverter)
                    yield return AnyDoubleConverter;
                else
                    yield return converter;
            }
            else if (isPython)
            {
                if (converter is StringConverter)
                    yield return PythonStringConverter;
                else if (converter is DoubleConverter)
                    yield return PythonFloatConverter;
                else
                    yield return converter;
            }
            else
            {
                yield return converter;
            }
        }
    }

    /// <summary>
    /// Supplies the assemblies that declare IGH_Param and GH_ISerializable as compile references.
    /// </summary>
    internal static IEnumerable<CompileReference> GetReferences()
    {
        yield return CompileReference.FromAssembly(typeof(IGH_Param));
        yield return CompileReference.FromAssembly(typeof(GH_ISerializable));
    }

    internal static IEnumerable<GH_ScriptParamCTX> GetInputs(GH_Document document, bool contextParams, bool legacyGroupParams)
    {
        // Inputs are ordered top to bottom by bounds Y, with ties going right to left. For
        // example, two objects at Y=10 with X=0 and X=50 yield the X=50 one first.
        IEnumerable<IGH_DocumentObject> ordered = document.Objects
            .OrderBy(d => d.Attributes.Bounds.Y)
            .ThenByDescending(d => d.Attributes.Bounds.X);

        foreach (IGH_DocumentObject obj in ordered)
        {
            // Objects that IsContextualOutput accepts are left to GetOutputs, so they never appear
            // as inputs too.
            if (IsContextualOutput(obj))
                continue;

            // A null nickname is treated as empty so Contains cannot throw. A matching group is
            // expanded and then skipped by continue, so the group is never tested as a contextual
            // parameter.
            if (legacyGroupParams
                && obj is GH_Group group
                && (group.NickName ?? string.Empty).Contains("RH_IN"))
            {
                foreach (GH_ScriptParamCTX groupParam in CreateParamFromGroup(GH_ParameterSide.Input, group))
                    yield return groupParam;

                continue;
            }

            if (contextParams
                && obj is IGH_ContextualParameter contextual
                && GH_ScriptParamCTX.TryCreate((IGH_Param)contextual, out GH_ScriptParamCTX ctx, null))
            {
                yield return ctx;
            }
        }
    }

    internal static IEnumerable<PluginInfo> GetPlugins(GH_Document document)
    {
        // Placeholders are deduplicated by plugin Id, so for each Id the first placeholder's name,
        // author and version are reported.
        var seen = new HashSet<Guid>();
        foreach (IGH_PlaceholderObject placeholder in document.Objects.OfType<IGH_PlaceholderObject>())
        {
            GH_Document.PluginInfo info = placeholder.PluginInfo;
            if (seen.Add(info.Id))
                yield return new PluginInfo(info.Id, info.Name, info.Author, info.Version);
        }
    }

    internal static IEnumerable<GH_ScriptParamCTX> GetOutputs(GH_Document document, bool contextParams, bool legacyGroupParams)
    {
        // Unlike GetInputs, outputs follow the document's own object order with no position sort.
        foreach (IGH_DocumentObject obj in document.Objects)
        {
            if (legacyGroupParams
                && obj is GH_Group group
                && (group.NickName ?? string.Empty).Contains("RH_OUT"))
            {
                foreach (GH_ScriptParamCTX groupParam in CreateParamFromGroup(GH_ParameterSide.Output, group))
                    yield return groupParam;

                continue;
            }

            // The output value is read from the first input parameter of an object
            // IsContextualOutput accepted, through a cast to GH_Component.
            if (contextParams
                && IsContextualOutput(obj)
                && GH_ScriptParamCTX.TryCreate(((GH_Component)obj).Params.Input[0], out GH_ScriptParamCTX ctx, null))
            {
                yield return ctx;
            }
        }
    }

    internal static IEnumerable<IScriptArchive> GetScripts(GH_Document document)
    {
        // A document with any contextual components reports no scripts. Otherwise, each
        // IScriptObject with a script is wrapped as a Grasshopper1Script through a cast to
        // IScriptComponent.
        if (HasAnyContextualComponents(document))
            yield break;

        foreach (IScriptObject scriptObject in document.Objects.OfType<IScriptObject>().Where(so => so.HasScript))
            yield return new Grasshopper1Script((IScriptComponent)scriptObject);
    }
}
