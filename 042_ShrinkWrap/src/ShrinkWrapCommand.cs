/*
 * Implements a transparent command that collects objects, gathers shrink-wrap settings through
 * either a semi-modal dialog or command-line options, and adds the resulting mesh to the document.
 * RunCommand picks the path by run mode. Both paths call RunGetObject first, then hand a
 * ShrinkWrapViewModel and the selection to FinishCommand. FinishCommand stops background work,
 * clears the preview and saves settings, and asks the view model for the mesh only when the result
 * was Success. The view model carries all state shared between the dialog, the option loop and
 * FinishCommand.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Command = Rhino.Commands.Command;

namespace ShrinkWrap
{
  /// <summary>
  /// ShrinkWrap command.
  /// </summary>
  [CommandStyle(Style.Transparent)]
  public class ShrinkWrapCommand : Command
  {
    /// <summary>
    /// Also reused by FinishCommand in the summary line printed after a mesh is added.
    /// </summary>
    public override string EnglishName => LOC.COMMANDNAME("ShrinkWrap");

    /// <summary>
    /// Execute command.
    /// </summary>
    /// <param name="doc">Reference to document.</param>
    /// <param name="mode">Run mode.</param>
    /// <returns>Result of run.</returns>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // An exception from either path is swallowed after the prompt message is cleared and views
      // redrawn, and the command then reports Failure.
      try
      {
        if (doc == null)
          return Result.Failure;

        var rc = mode == RunMode.Interactive
          ? RunInteractive(doc)
          : RunScripted(doc);

        // Clears whatever message the chosen path left, on success and on failure alike.
        RhinoApp.SetCommandPromptMessage(string.Empty);
        doc.Views.Redraw();

        return rc;
      }
      catch (Exception)
      {
        RhinoApp.SetCommandPromptMessage(string.Empty);
        doc?.Views.Redraw();
      }

      return Result.Failure;
    }

    /// <summary>
    /// Run command in interactive mode.
    /// </summary>
    /// <param name="doc">Reference to document.</param>
    /// <returns>Result of run.</returns>
    private Result RunInteractive(RhinoDoc doc)
    {
      var selected_objects = RunGetObject(doc);
      // An empty list means selection was cancelled or failed, so the dialog is never shown.
      if (selected_objects.Count == 0)
        return Result.Failure;

      Result rc;
      // Keep dialog open while restart requested to avoid recursion
      while (true)
      {
        // Each pass builds a fresh dialog, which the using block disposes before the next pass; rc
        // keeps the result of the last pass only.
        using (var dlg = new UI.ShrinkWrapDialog(doc.RuntimeSerialNumber, selected_objects))
        {
          dlg.ViewModel.RunMode = RunMode.Interactive;

          // The dialog result is passed unchanged to FinishCommand, which treats anything other
          // than Success as a cancel.
          var resDlg = dlg.ShowSemiModal(doc, RhinoEtoApp.MainWindow);

          rc = FinishCommand(dlg.ViewModel, selected_objects, doc, resDlg);

          // The loop repeats only if RestartDialog is true after FinishCommand returns.
          if (!dlg.ViewModel.RestartDialog)
            break;
        }
      }

      return rc;
    }

    /// <summary>
    /// Run command in scripted mode.
    /// </summary>
    /// <param name="doc">Reference to document.</param>
    /// <returns>Result of run.</returns>
    private Result RunScripted(RhinoDoc doc)
    {
      var selected_objects = RunGetObject(doc);
      if (!selected_objects.Any())
        return Result.Failure;

      // Initialize VM with selection and sensible defaults
      var vm = new UI.ShrinkWrapViewModel()
      {
        DocumentSerialNumber = doc.RuntimeSerialNumber,
        SelectedObjects = selected_objects,
        SelectedObjectGuids = selected_objects.Select(c => c.Id).ToList(),
        RunMode = RunMode.Scripted,
      };
      // Computes a voxel size from the selection before the options below read vm.VoxelSize, so
      // Resolution starts from that value.
      vm.GetIdealVoxelSize();

      // The same Off/On labels back every toggle option below.
      var loc_on_off_off = Rhino.UI.Localization.LocalizeCommandOptionValue("Off", 12);
      var loc_on_off_on = Rhino.UI.Localization.LocalizeCommandOptionValue("On", 41);

      // Command line options
      var getVoxelSize = new OptionDouble(vm.VoxelSize, 0.001, double.MaxValue);
      // Offset accepts any double, negatives included, while Resolution has a floor of 0.001,
      // Smooth cannot go below 0 and PolygonOptimize is limited to 0..100.
      var getOffsetValue = new OptionDouble(vm.Offset, double.MinValue, double.MaxValue);
      var getSmoothingIterations = new OptionInteger(vm.SmoothingIterations, 0, int.MaxValue);
      var getAdaptiveInt = new OptionInteger(vm.AdaptiveInt, 0, 100);
      var getUseVertices = new OptionToggle(vm.UseVertices, loc_on_off_off, loc_on_off_on);
      var getPreview = new OptionToggle(vm.Preview, loc_on_off_off, loc_on_off_on);
      var getCloseMeshes = new OptionToggle(vm.CloseMeshes, loc_on_off_off, loc_on_off_on);
      var getComputeVertexColors = new OptionToggle(vm.ComputeVertexColors, loc_on_off_off, loc_on_off_on);
      var getDeleteInput = new OptionToggle(vm.DeleteInput, loc_on_off_off, loc_on_off_on);
      var getHideInput = new OptionToggle(vm.HideInput, loc_on_off_off, loc_on_off_on);
      var getDrawMeshWires = new OptionToggle(vm.DrawMeshWires, loc_on_off_off, loc_on_off_on);
      var getUsePrevSettings = new OptionToggle(vm.UsePreviousSettings, loc_on_off_off, loc_on_off_on);

      // Command line
      GetOption gs = new GetOption();
      // Lets Enter return without choosing an option, which ends the loop below.
      gs.AcceptNothing(true);
      gs.AddOptionDouble(Rhino.UI.Localization.LocalizeCommandOptionName("Resolution", 1), ref getVoxelSize);
      gs.AddOptionDouble(Rhino.UI.Localization.LocalizeCommandOptionName("Offset", 2), ref getOffsetValue);
      gs.AddOptionInteger(Rhino.UI.Localization.LocalizeCommandOptionName("Smooth", 3), ref getSmoothingIterations);
      gs.AddOptionInteger(Rhino.UI.Localization.LocalizeCommandOptionName("PolygonOptimize", 4), ref getAdaptiveInt);
      gs.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("UseVerticesAndPoints", 5), ref getUseVertices);
      gs.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("FillHoles", 6), ref getCloseMeshes);
      gs.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("VertexColors", 7), ref getComputeVertexColors);
      gs.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("DeleteInput", 8), ref getDeleteInput);
      gs.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("Preview", 9), ref getPreview);
      gs.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("DrawWires", 10), ref getDrawMeshWires);
      gs.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("HideInput", 11), ref getHideInput);
      gs.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("SaveSettings", 42), ref getUsePrevSettings);

      Result rc;
      GetResult res;
      // Each pass copies the current option values into the view model before prompting, so a
      // change made by the previous Get is picked up; choosing an option loops again and any other
      // result exits.
      while (true)
      {
        // Assign new values received from the command options to the VM
        vm.VoxelSize = getVoxelSize.CurrentValue;
        vm.Offset = getOffsetValue.CurrentValue;
        vm.SmoothingIterations = getSmoothingIterations.CurrentValue;
        vm.AdaptiveInt = getAdaptiveInt.CurrentValue;
        vm.UseVertices = getUseVertices.CurrentValue;
        vm.CloseMeshes = getCloseMeshes.CurrentValue;
        vm.ComputeVertexColors = getComputeVertexColors.CurrentValue;
        vm.DeleteInput = getDeleteInput.CurrentValue;
        vm.Preview = getPreview.CurrentValue;
        vm.DrawMeshWires = getDrawMeshWires.CurrentValue;
        vm.HideInput = getHideInput.CurrentValue;
        vm.UsePreviousSettings = getUsePrevSettings.CurrentValue;

        gs.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Select ShrinkWrap options", 13));
        res = gs.Get();

        if (res != GetResult.Option)
          break;
      }

      // Any non-Success command result, such as a cancel, makes FinishCommand return Failure
      // without building a mesh.
      rc = FinishCommand(vm, selected_objects, doc, gs.CommandResult());
      gs.Dispose();

      return rc;
    }

    /// <summary>
    /// Run a selection of objects to shrink wrap.
    /// </summary>
    /// <param name="doc">Reference to document.</param>
    /// <returns>List of rhino objects selected, or empty list if none selected.</returns>
    private List<RhinoObject> RunGetObject(RhinoDoc doc)
    {
      GetObject gs = new GetObject();
      gs.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Select objects to ShrinkWrap", 14));
      // Both platform branches set the same filter; on any other host the default filter of
      // GetObject stays in effect.
      if (HostUtils.RunningOnOSX)
      {
        gs.GeometryFilter = Rhino.DocObjects.ObjectType.Point | Rhino.DocObjects.ObjectType.PointSet | Rhino.DocObjects.ObjectType.Brep | Rhino.DocObjects.ObjectType.Mesh | Rhino.DocObjects.ObjectType.InstanceReference | Rhino.DocObjects.ObjectType.SubD | Rhino.DocObjects.ObjectType.Extrusion;
      }
      else if (HostUtils.RunningOnWindows)
      {
        gs.GeometryFilter = Rhino.DocObjects.ObjectType.Point | Rhino.DocObjects.ObjectType.PointSet | Rhino.DocObjects.ObjectType.Brep | Rhino.DocObjects.ObjectType.Mesh | Rhino.DocObjects.ObjectType.InstanceReference | Rhino.DocObjects.ObjectType.SubD | Rhino.DocObjects.ObjectType.Extrusion;
      }
      gs.EnablePressEnterWhenDonePrompt(true);
      // Only whole objects can be picked, and picking a group member selects the whole group.
      gs.SubObjectSelect = false;
      gs.GroupSelect = true;

      // At least one object is required and there is no upper limit.
      gs.GetMultiple(1, 0);
      if (gs.CommandResult() != Result.Success)
        return new List<RhinoObject>();

      return new List<RhinoObject>(gs.Objects().Select(c => c.Object()));
    }

    private Result FinishCommand(UI.ShrinkWrapViewModel vm, List<RhinoObject> selectedObjects, RhinoDoc doc, Result res)
    {
      try
      {
        // Cleared first, so the interactive loop ends unless something sets it again during this
        // call.
        vm.RestartDialog = false;

        RhinoApp.SetCommandPrompt(string.Empty);
        // Cancelling the worker, clearing the preview, saving settings and setting input
        // visibility all happen before the result check, so they run on cancel as well.
        vm.CancelWorker(true);
        vm.Preview = false;
        vm.RefreshPreviews();
        vm.SaveSettings();
        vm.InputObjectVisibility(false);

        if (res != Result.Success)
        {
          doc.Views.Redraw();
          return Result.Failure;
        }

        // A null mesh ends the command with Failure after the prompt is cleared.
        var mesh = vm.GetShrinkWrapMesh();
        if (mesh == null)
        {
          RhinoApp.SetCommandPrompt(string.Empty);
          RhinoApp.SetCommandPromptMessage(string.Empty);
          doc.Views.Redraw();
          return Result.Failure;
        }

        // Make sure no vertex colors are stored if it's disabled
        if (!vm.ComputeVertexColors)
        {
          mesh.VertexColors.Clear();
        }

        // With exactly one input object the mesh takes that object's attributes, its layer
        // included; with several it goes on the current layer with default attributes.
        var attr = new ObjectAttributes();
        attr.LayerIndex = doc.Layers.CurrentLayerIndex;
        if (selectedObjects.Count == 1)
        {
          var selected_attributes = selectedObjects.FirstOrDefault()?.Attributes;
          if (selected_attributes != null)
          {
            attr = selected_attributes;
          }
        }

        // Strips group membership so the new mesh does not join the input's groups.
        attr.RemoveFromAllGroups();

        // AddMesh returns Guid.Empty on failure; both deleting the input and selecting the result
        // check it, so input is deleted only once the mesh was added.
        var guid = doc.Objects.AddMesh(mesh, attr);
        // Drops the preview mesh so the conduit stops drawing it next to the added object.
        vm.PreviewConduit.DisplayMesh = null;

        doc.Objects.UnselectAll(false);
        if (vm.DeleteInput && guid != Guid.Empty)
        {
          // Deletes by the guids captured when the view model was set up from the selection.
          doc.Objects.Delete(vm.SelectedObjectGuids, false);
        }

        if (guid != Guid.Empty)
        {
          doc.Objects.Select(guid);
          RhinoApp.WriteLine($"{EnglishName} {vm.MeshInfo}");
        }
        doc.Views.Redraw();

        attr.Dispose();

        return Result.Success;
      }
      catch (Exception ex)
      {
        // The exception is reported here and not rethrown, so the catch in RunCommand never sees
        // it and the command returns Failure.
        HostUtils.ExceptionReport(ex);
      }
      return Result.Failure;
    }
  }
}
