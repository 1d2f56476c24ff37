/*
 * Runs the plug-in's scripted options command with answers queued on the host's input, then builds
 * its non-public view model and dialog by reflection. It checks that the dialog's group radio list
 * shows the option that was set.
 */
using System;
using System.Reflection;
using Eto.Forms;
using Import_OBJ;
using Rhino.Input;

/// <summary>Part 040's options: what the command line stores is what the dialog shows. Runs alone: it answers the host's prompts.</summary>
[CollectionDefinition(nameof(ImportObjOptionsTests), DisableParallelization = true)]
[Collection(nameof(ImportObjOptionsTests))]
public class ImportObjOptionsTests
{
    [Fact]
    public void GroupsAsLayersOnTheCommandLineIsLayersInTheDialog()
    {
        Eto.Headless.Platform.Start();
        var plugin = new ImportObjPlugIn();
        HostInput.Enqueue("ImportObjGroupsAs=Layers");
        // The queue is read in order, so this empty answer comes after the option setting.
        HostInput.Enqueue("");
        Assert.Equal(Rhino.Commands.Result.Success, plugin.RunUi(bScripted: true));

        var model = Activator.CreateInstance(typeof(ImportObjPlugIn).GetNestedType("ImportObjViewModel", BindingFlags.NonPublic)!, plugin);
        var dialog = typeof(ImportObjPlugIn).GetNestedType("ImportObjDialog", BindingFlags.NonPublic)!;
        var groups = (RadioButtonList)dialog.GetProperty("ObjGroupsRadio")!.GetValue(Activator.CreateInstance(dialog, model))!;
        // The option's enum value is used as an index into the radio items, so the item at that
        // position must read Layers.
        Assert.Equal("Layers", groups.Items[(int)plugin.UseObjGroupsAs].Text);
    }
}
