/*
 * Saves an offset and a smoothing count through the ShrinkWrap dialog's internal view model. It
 * then calls SetIdealVoxelSize twice on the same single-mesh selection and checks that the model's
 * settings carry the saved values.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using ShrinkWrap;

// The wrap view model of the macOS dialog (internal to the plug-in, reached by reflection).
public class SettingsReloadTests
{
    [Fact]
    public void ReloadOnTheSameSelectionKeepsTheSavedOffsetAndSmoothing()
    {
        Eto.Headless.Platform.Start();
        // Loading the plug-in through the host makes ShrinkWrapPlugin.Instance and its settings
        // available, including in the finally block.
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(ShrinkWrapPlugin).Assembly, out _, out _));
        var doc = RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
        var id = doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 7, 3, 5), 1, 1, 1));
        var type = typeof(ShrinkWrapPlugin).Assembly.GetType("ShrinkWrap.UI.ShrinkMacViewModel");
        // The true argument lets Activator use a non-public constructor.
        var vm = System.Activator.CreateInstance(type, true);
        type.GetProperty("SelectedObjects").SetValue(vm, new List<RhinoObject> { doc.Objects.Find(id) });
        type.GetProperty("Offset").SetValue(vm, 2.0);
        type.GetProperty("SmoothingIterations").SetValue(vm, 3);
        type.GetMethod("SaveSettings").Invoke(vm, null);
        try
        {
            // The second call sees the same selection and reloads the saved settings.
            type.GetMethod("SetIdealVoxelSize").Invoke(vm, new object[] { 20 });
            type.GetMethod("SetIdealVoxelSize").Invoke(vm, new object[] { 20 });
            var settings = type.GetProperty("Settings").GetValue(vm);
            Assert.Equal(2.0, settings.GetType().GetProperty("OffsetAmount").GetValue(settings));
            // Smoothing is set as the integer 3, but SmoothAmount is expected back as the double
            // 3.0.
            Assert.Equal(3.0, settings.GetType().GetProperty("SmoothAmount").GetValue(settings));
        }
        finally
        {
            // Resetting the stored Offset and Smooth to zero keeps the values saved here from
            // reaching later tests in this process.
            ShrinkWrapPlugin.Instance.Settings.SetDouble("Offset", 0);
            ShrinkWrapPlugin.Instance.Settings.SetInteger("Smooth", 0);
        }
    }
}
