/*
 * Turns a set of selected document objects into a shrink-wrapped mesh and keeps a live preview of
 * it for a dialog. ShrinkWrap resolves SelectedObjectGuids in the document identified by
 * DocumentSerialNumber. It meshes the objects once into a cached combined mesh centred on the
 * origin and builds a voxel Volume from it. RefreshSmoothingAndOffsetTask then offsets and smooths
 * a copy, and GetVolumeMesh extracts a mesh, moves it back and hands it to the PreviewConduit.
 * Property setters push values into the shared VolumeSettings, mark the preview dirty and rerun
 * only the stage the value affects. Long stages run as Tasks awaited through GetCancel, all
 * sharing one static CancellationTokenSource that Escape handlers cancel. GetIdealVoxelSize must
 * run before VoxelSizeWarningCheck, because it records the selection bounding box that the check
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;
using Rhino.Runtime;
using Rhino.UI;

namespace ShrinkWrap.UI
{
    /// <summary>
    /// View model bound by the dialog. Its public properties both store values and start
    /// recomputation, so setting them in a different order can start extra preview builds.
    /// </summary>
    internal class ShrinkWrapViewModel : ViewModel
    {
        /// <summary>
        /// Prompt texts are resolved through Localization when the view model is created. Many of
        /// them go through MeshInfo, which also copies them onto the Rhino command prompt.
        /// </summary>
        readonly string m_optimizing_polygons =
            Localization.LocalizeString("Optimizing polygons...", 26);//OptimizePolygonsTask

        readonly string m_option_modifiers =
            Localization.LocalizeString("Applying option modifiers...", 27);

        readonly string m_shrink_wrapping =
            Localization.LocalizeString("Shrink wrapping... Press Esc to cancel", 28);

        readonly string m_shrink_failed =
            Localization.LocalizeString("ShrinkWrap failed to generate a mesh", 29);

        readonly string m_calculating_offsets =
            Localization.LocalizeString("Calculating Offsets...", 30);//SmoothAndOffsetTask

        readonly string m_smoothing_results =
            Localization.LocalizeString("Smoothing results...", 31);//SmoothAndOffsetTask

        readonly string m_calculating_shrink_wrap_mesh =
            Localization.LocalizeString("Calculating shrink wrap mesh...", 32);

        readonly string m_face_count =
            Localization.LocalizeString("Face count:", 33);

        readonly string m_average_edge =
            Localization.LocalizeString("Average Edge:", 34);//Mesh average edge

        readonly string m_computing_colors =
            Localization.LocalizeString("Computing vertex colors...Press Esc to cancel", 35);//Compute colors

        readonly string m_cancel_colorize =
            Localization.LocalizeString("Cancelling vertex coloring", 36);//Esc press

        bool m_draw_mesh_wires = true;
        /// <summary>
        /// Slider value for adaptivity, not the adaptivity itself. The default 10 becomes
        /// VolumeSettings.Adaptivity 10 * 0.002 = 0.02.
        /// </summary>
        int m_adaptive_int = 10;
        bool m_preview;
        bool m_use_vertices;
        bool m_hide_input;
        double m_offset;
        double m_voxel_size;
        int m_smoothing_iterations = 0;
        string m_mesh_info;
        private string m_average_edge_length;
        /// <summary>
        /// Translation from the input mesh's bounding-box centre to the origin. It is recorded when
        /// the combined input mesh is built, and its negation is applied to every extracted mesh.
        /// Unset means no recentring has been recorded yet.
        /// </summary>
        Vector3d m_mesh_transform = Vector3d.Unset;
        
        Task ShrinkWrapTask;
        Task SmoothAndOffsetTask;
        Task OptimizePolygonsTask;

        /// <summary>
        /// True only while ShrinkWrap is waiting on the main wrap task. GetVolumeMesh,
        /// GetVolumeMeshTask and RefreshVolumeMesh return without work while it is set, and
        /// CancelWorker cancels only when it is set.
        /// </summary>
        bool TaskIsRunning;
        Mesh m_block_instance_meshes;
        PreviewConduit m_preview_conduit = new PreviewConduit();
        bool m_compute_vertex_colors;
        bool m_close_meshes = true;


        /// <summary>
        /// Static, so the area of the last computed selection box survives across dialog instances.
        /// GetIdealVoxelSize uses it to recognise an unchanged selection and reload the saved
        /// settings instead of recomputing the voxel size.
        /// </summary>
        private static double last_area;

        /// <summary>
        /// One settings object shared by volume creation and mesh extraction. LoadSettings replaces
        /// it with a new instance before the property setters refill its fields.
        /// </summary>
        private VolumeSettings Settings { get; set; } = new VolumeSettings();
        /// <summary>
        /// Combined, recentred mesh of all inputs. CreateShrinkWrapVolume builds it only when it is
        /// null, so changing voxel size or the vertex mode reuses it; CloseMeshes clears it to
        /// force a rebuild.
        /// </summary>
        private Mesh InputObjectsMesh { get; set; }
        /// <summary>
        /// Coloured points gathered from point clouds, points and coloured meshes. Both colourising
        /// methods read it and return early when it is null or has no colours.
        /// </summary>
        private PointCloud InputCloud { get; set; }

        public List<RhinoObject> SelectedObjects { get; set; }
        public List<Guid> SelectedObjectGuids { get; set; }
        public uint DocumentSerialNumber { get; set; }
        public RunMode RunMode { get; set; }
        public double VoxelSize
        {
            get => m_voxel_size;
            set
            {
                // SetProperty returns false when the value is unchanged, so re-setting the same
                // voxel size does no work and does not dirty the preview.
                if (!SetProperty(value, ref m_voxel_size)) return;
                // The spinner step follows the typed precision. For example, 0.25 gives an
                // increment of 0.01 (see SetIncrement).
                VoxelSizeIncrementValue = SetIncrement(value);
                IsPreviewDirty = true;
                Settings.VoxelSize = m_voxel_size;
                if (!Preview)
                    return;
                // A voxel-size change invalidates the volume itself, so the whole wrap is rerun on
                // the UI thread rather than only the offset/smooth stage.
                Application.Instance.Invoke(ShrinkWrap);
            }
        }
        /// <summary>
        /// Estimates voxel memory for the selection box at the given size and returns true when it
        /// exceeds 8 GB. Scripted runs and a box not yet set by GetIdealVoxelSize always return
        /// false.
        /// </summary>
        public bool VoxelSizeWarningCheck(double voxelSize)
        {
            if (RunMode == RunMode.Scripted)
                return false;
            if (!m_selected_objects_bounding_box.IsValid)
                return false;
             
                // Calculate the width, depth, and height of the bounding box
                double width = m_selected_objects_bounding_box.Max.X - m_selected_objects_bounding_box.Min.X;
                double depth = m_selected_objects_bounding_box.Max.Y - m_selected_objects_bounding_box.Min.Y;
                double height = m_selected_objects_bounding_box.Max.Z - m_selected_objects_bounding_box.Min.Z;

                // Calculate the number of voxels across each dimension
                int numVoxelsXCaculate = (int)Math.Ceiling(width / voxelSize);
                int numVoxelsYCaculate = (int)Math.Ceiling(depth / voxelSize);
                int numVoxelsZCaculate = (int)Math.Ceiling(height / voxelSize);

                // Calculate the total number of voxels
                long totalVoxelsCaculate = (long)numVoxelsXCaculate * numVoxelsYCaculate * numVoxelsZCaculate;

                // Calculate the memory required (assuming 4 bytes per voxel)
                int bytesPerVoxel = 4;
                long totalVoxelMemory = totalVoxelsCaculate * bytesPerVoxel;

            // Below the limit, the current VoxelSize property is recorded as IdealVoxelSize. A
            // total of exactly 8589934592 bytes neither records it nor returns true.
            if (totalVoxelMemory < 8589934592)//8gb
                IdealVoxelSize = VoxelSize;

            // Return true if memory usage is greater than 8 GB
            // Return false if memory usage is 8 GB or less
            return totalVoxelMemory > 8589934592;//8gb
        }

        /// <summary>
        /// Number of divisions of the selection box's average edge length used to seed the voxel
        /// size in GetIdealVoxelSize.
        /// </summary>
        const int initial_subdivisions = 40;

        public double Offset
        {
            get => m_offset;
            set
            {
                if (!SetProperty(value, ref m_offset)) return;
                OffsetIncrement = SetIncrement(value);
                IsPreviewDirty = true;
                Settings.OffsetAmount = m_offset;
                if (!Preview)
                    return;
                // An offset change keeps the existing Volume. RefreshVolumeMesh reapplies offset
                // and smoothing to a fresh copy and remeshes.
                Application.Instance.Invoke(RefreshVolumeMesh);
            }
        }
        public int SmoothingIterations
        {
            get => m_smoothing_iterations;
            set
            {
                if (!SetProperty(value, ref m_smoothing_iterations)) return;
                IsPreviewDirty = true;
                Settings.SmoothAmount = m_smoothing_iterations;
                if (!Preview)
                    return;

                // Like Offset, smoothing is reapplied to a fresh copy of the unsmoothed Volume, so
                // iterations do not accumulate across changes.
                Application.Instance.Invoke(RefreshVolumeMesh);
            }
        }
        public int AdaptiveInt
        {
            get => m_adaptive_int;
            set
            {
                if (!SetProperty(value, ref m_adaptive_int)) return;
                IsPreviewDirty = true;
                // The slider integer is scaled to adaptivity. For example, 25 becomes 0.05.
                Settings.Adaptivity = value * .002;
                if (!Preview)
                    return;
                // Re-extraction needs a finished wrap and an existing preview mesh. While a task
                // is running, the new adaptivity is only stored in Settings and used at the next
                // extraction.
                if (!ShrinkWrapTask.IsCompleted || TaskIsRunning || PreviewConduit.DisplayMesh == null) return;//can only reduce polys until first task is done
                MeshInfo = Localization.LocalizeString("Optimizing polygons...",37);
                // Only remeshes the already offset and smoothed working copy with the new
                // adaptivity; it does not rebuild the volume or redo offset/smoothing.
                Application.Instance.InvokeAsync(GetVolumeMeshTask);
            }
        }
        public bool UseVertices
        {
            get => m_use_vertices;
            set
            {
                if (!SetProperty(value, ref m_use_vertices)) return;
                IsPreviewDirty = true;
                // Switching back to surface mode drops the vertex-based preview at once, so a
                // stale mesh is not drawn while the wrap reruns.
                if (!value)
                    if (PreviewConduit.DisplayMesh != null)
                        PreviewConduit.DisplayMesh = null;
                if (!Preview)
                    return;

                Application.Instance.Invoke(ShrinkWrap);
            }
        }
        public bool CloseMeshes
        {
            get => m_close_meshes;
            set
            {
                if (!SetProperty(value, ref m_close_meshes)) return;
                IsPreviewDirty = true;
                if (!Preview)
                    return;
                // Hole filling happens while the inputs are meshed, so the cached combined mesh
                // and the preview are discarded. ShrinkWrap then rebuilds them from the original
                // objects.
                InputObjectsMesh?.Dispose();
                InputObjectsMesh = null;
                PreviewConduit.DisplayMesh?.Dispose();
                PreviewConduit.DisplayMesh = null;
                RefreshPreviews();
                Application.Instance.Invoke(ShrinkWrap);
            }
        }
        public bool Preview
        {
            get => m_preview;
            set
            {
                if (!SetProperty(value, ref m_preview))
                    return;
                // Scripted runs build the preview synchronously; interactive runs post the work to
                // the UI loop so the setter returns first.
                if (RunMode == RunMode.Scripted)
                    StartPreviewGeneration();
                else
                    Application.Instance.InvokeAsync(StartPreviewGeneration);
            }
        }
        public bool UsePreviousSettings
        {
            // Persisted in the plug-in settings, not in this instance, so the choice carries over
            // to later dialogs.
            get => ShrinkWrapPlugin.Instance.Settings.GetBool("UsePreviousSettings", false);
            set =>ShrinkWrapPlugin.Instance.Settings.SetBool("UsePreviousSettings",value);
        }
        /// <summary>
        /// Set by every parameter change and cleared only after a successful ShrinkWrap.
        /// GetShrinkWrapMesh returns the preview mesh without recomputing only while it is false.
        /// </summary>
        private bool IsPreviewDirty { get; set; }
        /// <summary>
        /// Builds a preview only when none exists, so toggling preview off and on reuses the last
        /// mesh. Turning preview off also shows the input objects again, and RefreshPreviews then
        /// syncs the conduit's Enabled state.
        /// </summary>
        private void StartPreviewGeneration()
        {
            if (m_preview)
            {
                if (PreviewConduit.DisplayMesh == null)
                {

                    if (RunMode == RunMode.Interactive)
                        Application.Instance.Invoke(ShrinkWrap);
                    else
                        ShrinkWrap();
                }
            }
            if (!m_preview)
                HideInput = false;
            
            if (RunMode == RunMode.Interactive)
                Application.Instance.Invoke(RefreshPreviews);
            else
                RefreshPreviews();
        }
        public bool DrawMeshWires
        {
            get => m_draw_mesh_wires;
            set
            {
                if (!SetProperty(value, ref m_draw_mesh_wires))
                    return;
                // Wire display is drawn by the conduit, so only a redraw is needed, not a
                // recompute.
                PreviewConduit.DrawMeshWires = m_draw_mesh_wires;
                Application.Instance.Invoke(RefreshPreviews);
            }
        }
        public bool HideInput
        {
            get => m_hide_input;
            set
            {
                if (!SetProperty(value, ref m_hide_input))
                    return;
                // Hides or shows the selected document objects through InputObjectVisibility;
                // SelectedObjects must already be filled.
                InputObjectVisibility(value);
            }
        }
        bool m_delete_input;
        public bool DeleteInput
        {
            get { return m_delete_input; }
            set
            {
                m_delete_input = value;

            }
        }
        /// <summary>
        /// Background tasks assign this, so the store and the command-prompt update are marshalled
        /// onto the UI thread with a blocking Invoke.
        /// </summary>
        public string MeshInfo
        {
            get => m_mesh_info;
            set
            {
                Application.Instance.Invoke(() =>
                {
                    SetProperty(value, ref m_mesh_info);
                    RhinoApp.CommandPrompt = value;
                });
            }
        }
        public PreviewConduit PreviewConduit
        {
            get => m_preview_conduit;
            set
            {
                SetProperty(value, ref m_preview_conduit);
            }
        }
        /// <summary>
        /// Setting a new Volume also points the working copy at the same instance, so GetVolumeMesh
        /// can mesh it directly when no offset or smoothing has made a separate copy yet.
        /// </summary>
        private Volume Volume
        {
            get => m_volume;
            set
            {
                if (!SetProperty(value, ref m_volume))
                    return;
                m_volume_copy = value;
            }
        }
        public bool ComputeVertexColors
        {
            get => m_compute_vertex_colors;
            set
            {
                if (!SetProperty(value, ref m_compute_vertex_colors)) return;
                // Only switches whether the conduit draws vertex colours; the colours themselves
                // are computed in ColorizePointCloudMesh, which returns early while this is false.
                PreviewConduit.DrawVertexColors =  value;
                if (PreviewConduit.Enabled)
                    RefreshPreviews();
            }
        }

        /// <summary>
        /// Makes the conduit's enabled state follow the Preview flag and redraws the views. Once
        /// the wrap task has completed, it also refreshes the edge-length and face-count text.
        /// </summary>
        public void RefreshPreviews()
        {
            if (PreviewConduit.Enabled != m_preview)
                PreviewConduit.Enabled = m_preview;
            var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
            doc?.Views.Redraw();

            if (ShrinkWrapTask != null && ShrinkWrapTask.IsCompleted)
                UpdateMeshInfoDetails();
        }

        /// <summary>
        /// Synchronous variant of ShrinkWrap. It builds the volume and runs offset, smoothing and
        /// mesh extraction on the calling thread, with no GetCancel wait, no Escape handler and no
        /// new cancellation token.
        /// </summary>
        private void ShrinkWrapMacOs()
        {
            var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
            if (doc == null)
                return;
            // Objects are looked up again from their GUIDs on each run, so objects deleted from
            // the document since selection are skipped.
            SelectedObjects = new List<RhinoObject>();
            foreach (var guid in SelectedObjectGuids)
            {
                var ro = doc.Objects.Find(guid);
                if (ro != null)
                    SelectedObjects.Add(ro);
            }

            if (!SelectedObjects.Any())
                return;
            

            Settings.VoxelSize = VoxelSize;
            Settings.Adaptivity = AdaptiveInt * .002;
            Settings.UseMeshVertices = UseVertices;
            Settings.Bandwidth = 3; // default and hardcoded for now
            Settings.IsoValue = 0.0; // default and hardcoded for now
            MeshInfo = m_shrink_wrapping;
            CreateShrinkWrapVolume(SelectedObjects, Settings);

            // Generate smoothed and offset mesh
            RefreshSmoothingAndOffsetTask();

            RefreshPreviews();

            if (PreviewConduit.DisplayMesh == null)
            {
                MeshInfo = m_shrink_failed;
                RhinoApp.WriteLine(m_shrink_failed);
            }
        }
        /// <summary>
        /// Main wrap pipeline: resolve the objects, show a cancellable prompt, build the volume on
        /// a background task, then run RefreshVolumeMesh to offset, smooth and extract the preview
        /// mesh.
        /// </summary>
        private void ShrinkWrap()
        {
            // Passing false cancels a running wrap but leaves the Escape handler registered,
            // because it is re-registered just below.
            CancelWorker(false); // cancel previous workers
            var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
            if (doc == null)
                return;
            SelectedObjects = new List<RhinoObject>();
            foreach (Guid guid in SelectedObjectGuids)
            {
                var ro = doc.Objects.Find(guid);
                if (ro != null)
                    SelectedObjects.Add(ro);
            }

            if (!SelectedObjects.Any())
                return;

            TaskIsRunning = true;
            // Removing before adding keeps the handler registered exactly once, even when
            // ShrinkWrap runs repeatedly.
            RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
            RhinoApp.EscapeKeyPressed += RhinoApp_EscapeKeyPressed;

            MeshInfo = m_shrink_wrapping;

            var gc = new GetCancel();
            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(m_shrink_wrapping));
            if (gc.Result() == GetResult.Cancel)
            {
                PreviewConduit.Enabled = false;
                PreviewConduit.DisplayMesh = null;
            }

            Settings.VoxelSize = VoxelSize;
            Settings.Adaptivity = AdaptiveInt * .002;
            Settings.UseMeshVertices = UseVertices;
            Settings.Bandwidth = 3; // default and hardcoded for now
            Settings.IsoValue = 0.0; // default and hardcoded for now

            // If an earlier wrap task is still running, it is cancelled and this call ends without
            // starting a new one, so a later change must call ShrinkWrap again.
            if (ShrinkWrapTask != null && !ShrinkWrapTask.IsCompleted)
            {
                TaskIsRunning = false;
                CancelToken.Cancel();
                return;
            }

            // CreateShrinkWrapTask replaces this source again with its own, so the task and later
            // stages share that newer token.
            CancelToken = new CancellationTokenSource();
            ShrinkWrapTask = CreateShrinkWrapTask(SelectedObjects, Settings);

            // Blocks while pumping UI messages until the task finishes or the user cancels. Any
            // result other than Success clears the preview and returns before the offset and
            // smoothing stage.
            var result = gc.Wait(ShrinkWrapTask,doc);
            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(""));

            MeshInfo = string.Empty;
            // Must be cleared before RefreshVolumeMesh, which returns without work while a task is
            // flagged as running.
            TaskIsRunning = false;
            if (result != Result.Success)
            {
                PreviewConduit.Enabled = false;
                PreviewConduit.DisplayMesh = null;
                return;
            }
            // Applies the current offset and smoothing to the new volume and extracts the preview
            // mesh.
            RefreshVolumeMesh();
            IsPreviewDirty = false;

            RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;


            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(""));

            if (PreviewConduit.DisplayMesh == null)
            {
                MeshInfo = m_shrink_failed;
                RhinoApp.WriteLine(m_shrink_failed);
            }
        }

        /// <summary>
        /// Applies color to the shrink wrap mesh from the colorized point cloud results.
        /// Trades performance for end user experience.
        /// </summary>
        public void RTreeColorizeMesh()
        {
            if (PreviewConduit.DisplayMesh == null)
                return;
            if (InputCloud == null)
                return;
            if (!InputCloud.ContainsColors)
                return;

            var stop_watch = new Stopwatch();
            stop_watch.Start();

            MeshInfo = m_computing_colors;
            Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(m_computing_colors));
            var pointCloud = InputCloud;

            var shrinkWrapMeshOutputVertices = PreviewConduit.DisplayMesh.Vertices.ToPoint3dArray();

            // Fallback radius. For example, voxel size 0.5 and offset 0.25 give 0.5 + 0.25 * 2 =
            // 1.0.
            var maxDistance = VoxelSize + Offset * 2;
            var v = InputCloud.ClosestPoint(shrinkWrapMeshOutputVertices.FirstOrDefault());
            // When the cloud has a nearest point to the first vertex, the radius becomes 1.2 times
            // that distance. For example, a distance of 0.8 gives 0.96.
            if (v >= 0)
                if (InputCloud.ElementAt(v)?.Location is { } point3d)
                    maxDistance = point3d.DistanceTo(shrinkWrapMeshOutputVertices.FirstOrDefault()) * 1.2;

            // Each vertex takes the first index found within the radius. An empty result gives
            // FirstOrDefault's 0, so that vertex takes the colour of cloud point 0.
            var closestPoints = RTree.PointCloudClosestPoints(pointCloud, shrinkWrapMeshOutputVertices, maxDistance)
                .Select(c => c.FirstOrDefault()).ToArray();
            var vertexColorsOriginal = InputCloud.GetColors().ToList();

            var tag = new MappingTag { MappingCRC = 123u };

            stop_watch.Stop();
            Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(""));
            // Colours are looked up by cloud index, so closestPoints has one entry per mesh vertex
            // and every colour list stays aligned with the vertex list.
            PreviewConduit.DisplayMesh.VertexColors.SetColors(closestPoints
                .Select(t => vertexColorsOriginal[t]).ToArray());
            PreviewConduit.DisplayMesh.VertexColors.Tag = tag;
        }

        /// <summary>
        /// Applies color to the shrink wrap mesh from the colorized point cloud results.
        /// Trades time for end user experience.
        /// Optional setting.
        /// </summary>
        public void ColorizePointCloudMesh()
        {
            if (!ComputeVertexColors)
                return;
            if (PreviewConduit.DisplayMesh == null)
                return;
            if (InputCloud == null)
                return;
            if (!InputCloud.ContainsColors)
                return;

            // A fresh token is needed because an earlier Escape may have left the shared one
            // cancelled.
            CancelToken = new CancellationTokenSource();
            // Swaps the wrap Escape handler for the colouring one, so Escape during colouring
            // cancels the colouring without clearing the preview mesh.
            RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
            RhinoApp.EscapeKeyPressed += ColorVertex_EscapeKeyPressed;

            MeshInfo = m_computing_colors;
            Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(m_computing_colors));
            var stop_watch = new Stopwatch();
            stop_watch.Start();
            PreviewConduit.DisplayMesh.VertexColors.Clear();
            var vertex_count = PreviewConduit.DisplayMesh.Vertices.Count;
            // Unassigned entries stay Color.Empty. That covers vertices skipped by cancellation or
            // with no nearest cloud point.
            var vertex_colors = new Color[vertex_count];
            var tag = new MappingTag { MappingCRC = 123u };

            var task = Task.Run(() =>
            {
                // Uses half of the reported processor count. For example, 8 logical processors
                // allow 4 parallel workers.
                var po = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount / 2 };

                Parallel.For(0, vertex_count, po, i =>
                {
                    // Checked per vertex, so cancellation stops new lookups quickly. Vertices
                    // already started still finish.
                    if (CancelToken.IsCancellationRequested)
                        return;

                    var point = PreviewConduit.DisplayMesh.Vertices[i];
                    var index = InputCloud.ClosestPoint(point);
                    if (index == -1)
                        return;
                    var point_color = InputCloud[index].Color;
                    // Each iteration writes only its own slot, so the parallel loop needs no
                    // locking.
                    vertex_colors[i] = point_color;
                });
            }, CancelToken.Token);

            var gc = new GetCancel();
            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(m_computing_colors));
            var result = gc.Wait(task, RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber));
            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(""));


            stop_watch.Stop();
            Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(""));

            if (result != Result.Success)
                return;

            PreviewConduit.DisplayMesh.VertexColors.SetColors(vertex_colors);
            PreviewConduit.DisplayMesh.VertexColors.Tag = tag;
        }
        /// <summary>
        /// Offsets and then smooths a fresh copy of the wrapped Volume, then extracts the mesh. It
        /// runs as SmoothAndOffsetTask from RefreshVolumeMesh, or directly from ShrinkWrapMacOs.
        /// </summary>
        private void RefreshSmoothingAndOffsetTask()
        {
            try
            {
                if (Volume == null) return;
                if (CancelToken.IsCancellationRequested)
                {
                    MeshInfo = string.Empty;
                    Application.Instance.Invoke(() =>
                    {
                        Application.Instance.InvokeAsync(()=> RhinoApp.SetCommandPrompt(MeshInfo));
                    });
                    return;
                }

                // The conduit keeps its own settings copy, so the current offset and smoothing are
                // pushed to it before the volume is changed.
                PreviewConduit.VolumeSettings.OffsetAmount = m_offset;
                PreviewConduit.VolumeSettings.SmoothAmount = m_smoothing_iterations;
                // Working on a copy keeps the wrapped Volume unchanged. For example, changing the
                // offset from 1 to 2 applies 2 to the original, not 2 on top of the earlier 1.
                m_volume_copy = new Volume(Volume);

                // With no offset and no smoothing, the copy is meshed as it is.
                if (SmoothingIterations == 0 && Offset == 0)
                {
                    GetVolumeMesh();
                    return;
                }
                if (Offset != 0)
                {
                    MeshInfo = m_calculating_offsets;

                    // Runs on a background thread, so the prompt text is set through the UI
                    // dispatcher.
                    Application.Instance.Invoke(() =>
                    {
                        Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(MeshInfo));
                    });
                    // Offset runs before smoothing, so smoothing acts on the offset surface.
                    // Swapping the two steps would change the result.
                    m_volume_copy.Offset(Offset, CancelToken.Token);
                }
                if (CancelToken.IsCancellationRequested)
                {
                    MeshInfo = string.Empty;

                    Application.Instance.Invoke(() =>
                    {
                        Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(MeshInfo));
                    });
                    return;
                }
                if (SmoothingIterations > 0)
                {
                    MeshInfo = m_smoothing_results;

                    Application.Instance.Invoke(() =>
                    {
                        Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(MeshInfo));
                    });
                    // Laplacian smoothing for the chosen number of iterations. The token lets
                    // Escape stop it early.
                    m_volume_copy.Smooth(Volume.SmoothType.Laplacian, SmoothingIterations, 1, CancelToken.Token);
                     
                }

                GetVolumeMesh();
            }
            catch (Exception error)
            {
                HostUtils.ExceptionReport(error);
            }
        }
        /// <summary>
        /// Extracts a mesh from the working copy using the adaptivity in Settings, moves it back to
        /// world position and makes it the preview mesh. It does nothing while the wrap is running
        /// or after cancellation.
        /// </summary>
        private void GetVolumeMesh()
        {
            try
            {
                if (ShrinkWrapTask is { IsCompleted: false })
                    return;
                if (TaskIsRunning)
                    return;
                if (CancelToken is { IsCancellationRequested: true })
                {
                    MeshInfo = string.Empty;
                    Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(MeshInfo));
                    return;
                }
                if (m_volume_copy == null)
                    return;
                // Settings carries the adaptivity, so this is where an AdaptiveInt change takes
                // effect.
                var recalculatedMesh = m_volume_copy.ToMesh(Settings, CancelToken.Token);

                //Move mesh back to origin
                if (recalculatedMesh != null)
                    TransformMeshOrigin(ref recalculatedMesh, true);

                PreviewConduit.DisplayMesh = recalculatedMesh;
                RefreshPreviews();
            }
            catch (Exception error)
            {
                HostUtils.ExceptionReport(error);
            }
        }

        /// <summary>
        /// Remeshes the existing working copy on a background task while GetCancel keeps the UI
        /// responsive. It is used for adaptivity changes, and offset and smoothing are not
        /// recomputed.
        /// </summary>
        private void GetVolumeMeshTask()
        {
            if (PreviewConduit.DisplayMesh == null)
                return;
            if (TaskIsRunning)
                return;
            // Runs on the current shared token; if that token is already cancelled, Task.Run does
            // not start GetVolumeMesh.
            OptimizePolygonsTask = Task.Run(GetVolumeMesh, CancelToken.Token);
            var gc = new GetCancel();
            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(m_optimizing_polygons));
            gc.Wait(OptimizePolygonsTask, RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber));
            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(""));
            Application.Instance.Invoke(() => RhinoApp.SetCommandPrompt(""));
        }
        /// <summary>
        /// Starts the offset/smooth/mesh stage on a background task and waits for it through
        /// GetCancel.
        /// </summary>
        private void RefreshVolumeMesh()
        {
            if (TaskIsRunning)
                return;
            if (ShrinkWrapTask is { IsCompleted: false })
                return;//cant refresh without a mesh first

            if (SmoothAndOffsetTask is { IsCompleted: false })
                return;

            // A cancelled shared token blocks refreshes until ShrinkWrap or ColorizePointCloudMesh
            // creates a new source.
            if (CancelToken.IsCancellationRequested)
                return;

            var applying = m_option_modifiers;
            // When neither offset nor smoothing is set, only mesh extraction runs, so the prompt
            // shows the polygon-optimising text instead of the modifiers text.
            if (Offset == 0 && SmoothingIterations == 0)
                applying = m_optimizing_polygons;

            MeshInfo = applying;

            var gc = new GetCancel();
            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(applying));

            SmoothAndOffsetTask = Task.Run(RefreshSmoothingAndOffsetTask, CancelToken.Token);
            gc.Wait(SmoothAndOffsetTask, RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber));

            Application.Instance.InvokeAsync(() => gc.SetCommandPrompt(""));

            // A cancelled wait hides and clears the preview, the same as Escape during the wrap.
            if (gc.Result() == GetResult.Cancel)
            {
                PreviewConduit.Enabled = false;
                PreviewConduit.DisplayMesh = null;
            }

            

            RefreshPreviews();
        }
        /// <summary>
        /// Escape during wrapping disables and clears the preview, cancels the shared token, and
        /// unsubscribes so it acts only once per registration.
        /// </summary>
        private void RhinoApp_EscapeKeyPressed(object sender, EventArgs e)
        {
            PreviewConduit.Enabled = false;
            PreviewConduit.DisplayMesh = null;
            CancelToken.Cancel();
            RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
        }
        //Workaround since gc.RejectInput breaks escape key for the first escape after color computation 
        private void ColorVertex_EscapeKeyPressed(object sender, EventArgs e)
        {
            CancelToken.Cancel();
            Application.Instance.InvokeAsync(() => RhinoApp.WriteLine(m_cancel_colorize));
            RhinoApp.EscapeKeyPressed -= ColorVertex_EscapeKeyPressed;
        }
        /// <summary>
        /// Cancels the shared token only while a wrap is flagged as running. The flag decides
        /// whether the wrap Escape handler is also removed.
        /// </summary>
        public void CancelWorker(bool unRegisterKeyPress)
        {
            if (TaskIsRunning)
                CancelToken.Cancel();
            if (unRegisterKeyPress)
                RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
        }
        /// <summary>
        /// Vertex mode. Each input vertex becomes a point with a fixed width, the points are
        /// voxelised, a surface is extracted, and the result is voxelised again as a mesh volume.
        /// </summary>
        private Volume CreateShrinkWrapMeshFromMeshVertices(Mesh mesh, VolumeSettings settings)
        {
            // Point width is 1.6 voxels, rounded to five decimals. For example, voxel size 0.5
            // gives 0.8.
            var offset = Math.Round(settings.VoxelSize * 1.6, 5);
            // Merges duplicate vertices in place, which changes the cached input mesh itself, not
            // a copy.
            mesh.Vertices.CombineIdentical(true, true);

            List<Point3d> vertices = mesh.Vertices.ToPoint3dArray().ToList();
            double[] widths = Enumerable.Repeat(offset, vertices.Count).ToArray();

            Volume vol;
            // Colours are passed only when there is exactly one colour per remaining vertex;
            // otherwise uncoloured points are used.
            if (mesh.VertexColors.Count == vertices.Count)
            {
                var rg_colors = mesh.VertexColors.ToList();
                vol = Volume.CreateFromPoints(vertices, rg_colors, widths, settings.VoxelSize, settings.Bandwidth, CancelToken.Token);
            }
            else
                vol = Volume.CreateFromPoints(vertices, widths, settings.VoxelSize, settings.Bandwidth, CancelToken.Token);

            // Extract an isosurface from the volume (level set) into a triangle mesh
            var mesh_from_vol = vol?.ToMesh(0.0, 0.001, CancelToken.Token);
            
            if (mesh_from_vol is null)
                return null;
            // The extracted surface is turned back into a volume with the shared Settings, so
            // offset, smoothing and meshing then work the same as in surface mode.
            return Volume.CreateFromMesh(mesh_from_vol, true, settings, CancelToken.Token);
        }

        //Runs In Background
        Task CreateShrinkWrapTask(IEnumerable<RhinoObject> selectedObjects, VolumeSettings settings)
        {
            CancelToken = new CancellationTokenSource();
            // The selection is copied to a list before the task starts, so the background work
            // does not read the caller's collection.
            var selected_objects = selectedObjects.ToList();
            var task = Task.Run(() =>
            {
                CreateShrinkWrapVolume(selected_objects, settings);

            }, CancelToken.Token);
            return task;
        }

        /// <summary>
        /// Collects block instances, meshes each at render quality and appends the cleaned meshes
        /// into one mesh. On macOS it only clears the field.
        /// </summary>
        private void GetInstanceObjectMeshes(List<RhinoObject> selectedObjects)
        {
            if (HostUtils.RunningOnOSX)
            {
                m_block_instance_meshes = null;
                return;
            }
            var b_objects = selectedObjects.Where(c => c.ObjectType == ObjectType.InstanceReference).ToList();
            if (!b_objects.Any())
                return;

            Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(Localization.LocalizeString("Parsing block instance meshes",51)));
            m_block_instance_meshes = new Mesh();

            foreach (var ro in b_objects)
            {
                RhinoObject.MeshObjects(new []{ro}, MeshingParameters.QualityRenderMesh, out var meshes, out _);
                var mesh = ShrinkWrapForRhinoCommon.CleanUpMesh(meshes, CloseMeshes);

                if (mesh != null)
                    m_block_instance_meshes.Append(mesh);
            }
        }
        /// <summary>
        /// Builds the cached combined input mesh if needed, then creates the Volume from it in
        /// surface or vertex mode. Errors are reported and leave Volume as it was.
        /// </summary>
        private void CreateShrinkWrapVolume(List<RhinoObject> selected_objects, VolumeSettings settings)
        {
            try
            {
                if (InputObjectsMesh == null)
                {
                    Application.Instance.InvokeAsync(() =>
                        RhinoApp.SetCommandPrompt("Creating object meshes for wrapping"));

                    var sw1 = new Stopwatch();
                    sw1.Start();

                    // The cloud is reset only together with the input mesh, so colour sources are
                    // gathered from the same objects as the geometry.
                    InputCloud = new PointCloud();
                    var meshes = GetSelectedObjectsAsMesh(selected_objects);
            
                    InputObjectsMesh = new Mesh();
                    // The combined mesh is duplicated into a new mesh and the original disposed,
                    // so InputObjectsMesh holds its own instance.
                    InputObjectsMesh.Append(meshes?.DuplicateMesh());
                    meshes?.Dispose();

                    // Both boxes are measured on the already recentred mesh.
                    PreviewConduit.BoundingBox = InputObjectsMesh.GetBoundingBox(true);
                    PreviewConduit.InputBoundingBox = InputObjectsMesh.GetBoundingBox(true);
                    sw1.Stop();
                }

                // Checked after the slow meshing step, so a cancel during meshing skips volume
                // creation while keeping the cached mesh.
                if (CancelToken.IsCancellationRequested)
                    return;
                if (settings.UseMeshVertices)
                    Volume = CreateShrinkWrapMeshFromMeshVertices(InputObjectsMesh, settings);
                else
                    Volume = Volume.CreateFromMesh(InputObjectsMesh, true, settings, CancelToken.Token);

            }
            catch (Exception e)
            {
                HostUtils.ExceptionReport(e);
            }
        }

        /// <summary>
        /// Meshes every selected object into one combined mesh. Point clouds and points add
        /// face-less vertices, and coloured geometry feeds InputCloud. The result is recentred on
        /// the origin, and any exception returns null.
        /// </summary>
        private Mesh GetSelectedObjectsAsMesh(List<RhinoObject> selected_objects)
        {

            try
            {


                int i = 1;
                int count = selected_objects.Count;
                var combinedMesh = new Mesh();
                var points = new List<Point3d>(); // List to store points
                
                foreach (var ro in selected_objects)
                {
                    
                    if (CancelToken.IsCancellationRequested)
                        break;
                    // First check to see if this is already a high quality render mesh. This should match the
                    // behavior of CShrinkWrapCommand::GetMeshAndIncludedAnalysisMeshes() from the old SDK plug-in.
                    if (ro.IsMeshable(MeshType.Any))
                    {
                        var prompt = string.Format(Localization.LocalizeString("Creating mesh {0} of {1}",52), i, count);
                        Application.Instance.InvokeAsync(() => { RhinoApp.SetCommandPrompt(prompt); });

                        var meshes = ro.GetMeshes(MeshType.Render);
                        if (meshes == null || !meshes.Any())
                        {
                            var mesh = GetObjectMesh(ro);
                            if (mesh == null)
                                continue;

                            // Holes are filled only for a valid, open, single-piece mesh, so
                            // multi-part meshes are not bridged across pieces.
                            if (mesh.IsValid && !mesh.IsClosed && CloseMeshes && mesh.DisjointMeshCount == 1)
                                mesh.FillHoles();
                            // A mesh whose solid orientation is reported as inward (-1) is flipped
                            // so the volume sees a consistent outward surface.
                            if (mesh.SolidOrientation() == -1) mesh.Flip(true, true, true);

                            if (!mesh.IsValid)
                                RhinoApp.WriteLine("Input mesh is invalid");
                            combinedMesh.Append(mesh);
                        }
                        else//prebaked objects
                        {
                            foreach (var mesh in meshes)
                            {
                                if (CancelToken.IsCancellationRequested)
                                    break;

                                if (mesh == null)
                                    continue;
                                // Hole filling can leave the vertex list longer than the colour
                                // list, so colours are padded to keep the two aligned.
                                if (mesh.IsValid && !mesh.IsClosed && CloseMeshes)
                                {
                                    mesh.FillHoles();
                                    PadVertexColorsToVertexCount(mesh);
                                }
                                if (mesh.SolidOrientation() == -1)
                                {
                                    mesh.Flip(true, true, true);
                                }
                                // The cleanup merges duplicates, culls unused vertices and removes
                                // degenerate or zero-area faces before appending. The removed-face
                                // count written to x is not used.
                                mesh.Vertices.CombineIdentical(false, false); // meshes may be disconnected if user unwelded edges
                                mesh.Vertices.CullUnused(); // also cleans up unwelding leftovers
                                mesh.Faces.CullDegenerateFaces();
                                var x = 0;
                                mesh.Faces.RemoveZeroAreaFaces(ref x);

                                if (!mesh.IsValid)
                                    RhinoApp.WriteLine("Input mesh is invalid");
                                combinedMesh.Append(mesh);

                            }
                        }
                    }
                    else if (ro.ObjectType == ObjectType.PointSet || ro.ObjectType == ObjectType.Point)
                    {
                        if (ro.ObjectType == ObjectType.PointSet)
                        {
                            // A point cloud becomes a face-less mesh of its points plus their
                            // colours, and it replaces InputCloud, so only the last such cloud is
                            // kept as the colour source.
                            if (ro.Geometry is PointCloud pointCloud)
                            {
                                // Convert point cloud to point array
                                var m_mesh = new Mesh();

                                // Add the points to the mesh
                                m_mesh.Vertices.AddVertices(pointCloud.GetPoints());
                                if (pointCloud.ContainsColors)
                                {
                                    m_mesh.VertexColors.AppendColors(pointCloud.GetColors());
                                }
                                combinedMesh.Append(m_mesh);
                                InputCloud = pointCloud;
                            }
                        }
                        if (ro.ObjectType == ObjectType.Point)
                        {
                            // Single points are kept both for the loose-point mesh built after the
                            // loop and for the colour cloud.
                            if (ro.Geometry is Rhino.Geometry.Point point)
                            {
                                points.Add(point.Location);
                                InputCloud.Add(point.Location);
                            }

                        }
                    }
                    // Mesh colours are copied into InputCloud only when the combined mesh has
                    // faces and exactly one colour per vertex, which RTreeColorizeMesh relies on.
                    if (combinedMesh.Faces.Any())
                    {
                        // This test is needed for RTreeColorize
                        var colorsList = combinedMesh.VertexColors;
                        var count2 = combinedMesh.Vertices.Count;

                        if (count2 == colorsList.Count)
                        {
                            var points2 = combinedMesh.Vertices;
                            for (var k2 = 0; k2 < count2; k2++)
                            {
                                var p2 = points2[k2];
                                var c2 = colorsList[k2];
                                InputCloud.Add(p2, c2);
                            }
                        }
                    }
                        
                    // Counts objects only for the progress prompt.
                    i++;
                }
                // Loose points are merged into one face-less mesh with duplicates combined before
                // being appended.
                if (points.Any())
                {
                    var mesh = new Mesh();

                    mesh.Vertices.AddVertices(points);
                    mesh.Vertices.CombineIdentical(false, false);
                    combinedMesh.Append(mesh);
                }
                // Recentring records m_mesh_transform, which GetVolumeMesh later reverses on every
                // result.
                TransformMeshOrigin(ref combinedMesh);
                return combinedMesh;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a mesh for an object that has no render mesh. The approach is chosen by object
        /// type, and meshes from solid Breps that do not come out closed are healed.
        /// </summary>
        private Mesh GetObjectMesh(RhinoObject ro)
        {
            var mesh = new Mesh();

            var meshes = new Mesh[0];
            var type = ro.ObjectType;
            switch (type)
            {
                case ObjectType.SubD:
                    var sub_d_object = ro.Geometry as SubD;
                    if (sub_d_object == null)
                        return null;
                    // SubD objects are meshed directly from the SubD at density 3.
                    var sub_d_mesh = Mesh.CreateFromSubD(sub_d_object, 3);
                    meshes = new[] {sub_d_mesh};
                    break;
                case ObjectType.Extrusion:
                    var extrusion_object = ro as ExtrusionObject;
                    if (extrusion_object != null)
                    {
                        using var brep = extrusion_object.ExtrusionGeometry.ToBrep();
                        meshes = Mesh.CreateFromBrep(brep, MeshingParameters.QualityRenderMesh);//high poly
                    }

                    break;
                case ObjectType.InstanceReference:
                    var instanceObject = ro as InstanceObject;
                    if (instanceObject != null)
                    {
                        // Exploding yields the instance's sub-objects with one transform per
                        // sub-object; index selects the transform applied to its meshes.
                        instanceObject.Explode(true, out var instanceObjects, out var attributes, out Transform[] transforms);
                        var meshList = new List<Mesh>();

                        int index = 0;
                        int count = instanceObjects.Length;

                        foreach (var instancedObject in instanceObjects)
                        {
                            var prompt = string.Format(Localization.LocalizeString("Creating instance object mesh {0} of {1}",53), index, count);
                            Application.Instance.InvokeAsync(() => { RhinoApp.SetCommandPrompt(prompt); });

                            var splitMeshes = new List<Mesh>();
                            meshes = instancedObject.GetMeshes(MeshType.Render);

                            if (meshes == null || !meshes.Any())
                            {
                                // Sub-objects without render meshes get them created at render
                                // quality, then read again.
                                instancedObject.CreateMeshes(MeshType.Render,MeshingParameters.QualityRenderMesh, false);
                                meshes = instancedObject.GetMeshes(MeshType.Render);
                            }

                            if (meshes != null)
                            {
                                foreach (var m in meshes)
                                {
                                    m.Transform(transforms[index]);

                                    // With CloseMeshes on, multi-piece meshes are split so each
                                    // piece can have its holes filled separately.
                                    if (CloseMeshes && m.DisjointMeshCount > 1)
                                    {
                                        var splitInstances = m.SplitDisjointPieces();
                                        foreach (var splitInstance in splitInstances)
                                        {
                                            if (splitInstance.IsValid && !splitInstance.IsClosed && CloseMeshes)
                                                splitInstance.FillHoles();

                                            splitMeshes.Add(splitInstance);
                                        }
                                    }
                                    else
                                        splitMeshes.Add(m);
                                }

                                // The split parts and unsplit meshes are used if any were collected. Otherwise the
                                // meshes are used as they came, untransformed by splitting.
                                meshList.AddRange(splitMeshes.Any() ? splitMeshes.ToArray() : meshes);

                                index++;
                            }
                        }

                        meshes = meshList.ToArray();
                    }
                    break;
                default:
                    // On Windows, existing render meshes are used, and objects without them are
                    // meshed through MeshObjects. On macOS, render meshes are created on the
                    // object and then read.
                    if (HostUtils.RunningOnWindows)
                    {
                        var rhinoObjectMeshes = ro.GetMeshes(MeshType.Render);
                        if (rhinoObjectMeshes == null || !rhinoObjectMeshes.Any())
                            RhinoObject.MeshObjects(new []{ro}, MeshingParameters.QualityRenderMesh, out rhinoObjectMeshes, out _);
                        if (rhinoObjectMeshes != null && rhinoObjectMeshes.Any())
                            meshes = rhinoObjectMeshes;
                    }
                    else if (HostUtils.RunningOnOSX)
                    {
                        ro.CreateMeshes(MeshType.Render, MeshingParameters.QualityRenderMesh, false);
                        meshes = ro.GetMeshes(MeshType.Render);
                    }
                    
                    
                    
                    break;
            }

            var isSolid = false;
            if (ro.ObjectType == ObjectType.Brep)
            {
                var brep = ro.Geometry as Brep;
                if (brep != null)
                {
                    isSolid = brep.IsSolid;
                }
            }

            foreach (var m in meshes)
                mesh.Append(m);

            // Only Breps that report solid and whose mesh is not closed go on to healing.
            // Everything else is returned as appended.
            if (!isSolid || mesh.IsClosed) return mesh;

            

            // The healing distance is 100 times the active document's absolute tolerance. For
            // example, 0.001 gives 0.1.
            var heal = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 100.0;
            mesh.HealNakedEdges(heal);
            mesh.Faces.CullDegenerateFaces();
            mesh.Vertices.CombineIdentical(false, false);
            mesh.Vertices.CullUnused();
            mesh.Faces.ConvertQuadsToTriangles();
            var xx = 0;
            mesh.Faces.RemoveZeroAreaFaces(ref xx);
            return mesh;
        }
        /// <summary>
        /// Refreshes the info line after a completed, uncancelled wrap: zeros when there is no
        /// mesh, otherwise the average edge length and face count.
        /// </summary>
        public void UpdateMeshInfoDetails()
        {
            try
            {
                if (ShrinkWrapTask is not { IsCompleted: true })
                    return;
                if (ShrinkWrapTask.IsCanceled)
                    return;

                if (RunMode == RunMode.Scripted)
                {
                    Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(string.Empty));
                }
                else
                {
                    Application.Instance.InvokeAsync(() => RhinoApp.SetCommandPrompt(string.Empty));
                }
                


                if (PreviewConduit.DisplayMesh == null && !ShrinkWrapTask.IsCanceled)
                {
                    MeshInfo = m_average_edge + " 0   " + m_face_count + @" 0";
                }
                else
                {
                    GetAverageEdgeLength();
                    // Produces text such as "Average Edge: 0.125 <unit name> Face count: 2048",
                    // with the unit name taken from the document's model units.
                    var newMeshInfo = $"{m_average_edge} {m_average_edge_length} {m_face_count} {PreviewConduit.DisplayMesh?.Faces.Count}";
                    MeshInfo = newMeshInfo;
                }
            }
            catch (Exception e)
            {
               HostUtils.ExceptionReport(e);
            }
            
        }
        /// <summary>
        /// Averages the lengths of all topology edges of the preview mesh, rounds to the document's
        /// display precision and appends the unit name. Any failure leaves "0".
        /// </summary>
        private void GetAverageEdgeLength()
        {
            try {
                m_average_edge_length = "0";
                if (PreviewConduit.DisplayMesh == null)
                    return;
                if (!PreviewConduit.DisplayMesh.IsValid)
                    return;
                var edges = PreviewConduit.DisplayMesh.TopologyEdges;
                var count = PreviewConduit.DisplayMesh.TopologyEdges.Count;
                var edge_list = new double[count];

                // Each edge length goes into its own slot, so the parallel loop needs no locking.
                Parallel.For(0, count, i =>
                {
                    if (CancelToken.IsCancellationRequested)
                        return;
                    var l = edges.EdgeLine(i).Length;
                    edge_list[i] = l;
                });

                if (CancelToken.IsCancellationRequested)
                {
                    m_average_edge_length = "0";
                    return;
                }

                // Rounding uses the document's display precision. For example, 0.123456 at
                // precision 3 becomes "0.123". A mesh with no edges makes Average throw, and the
                // catch sets "0".
                var text = Math.Round(edge_list.Average(), RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber).ModelDistanceDisplayPrecision)
                    .ToString(CultureInfo.InvariantCulture);

                m_average_edge_length = text + " " +
                                        Localization.UnitSystemName(
                                            RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber).ModelUnitSystem,
                                            false, true, true);
            }
            catch
            {
                
                m_average_edge_length = "0";
            }
        }
        /// <summary>
        /// True when the user declined the memory warning, so the dialog should be shown again.
        /// </summary>
        public bool RestartDialog { get; set; }

        /// <summary>
        /// Returns the preview mesh unchanged when it exists and is clean; otherwise it recomputes.
        /// Either way, the intermediate volumes, cloud, input mesh and tasks are disposed before
        /// the mesh is returned.
        /// </summary>
        public Mesh GetShrinkWrapMesh()
        {
            if ((PreviewConduit.DisplayMesh != null)&&(!IsPreviewDirty))
            {
                DisposeObjects();
                return PreviewConduit.DisplayMesh;
            }

            if (RunMode == RunMode.Interactive)
            {
                
                // Only interactive runs warn. Declining returns null and sets RestartDialog, and
                // nothing is computed.
                if (VoxelSizeWarningCheck(VoxelSize))
                {
                    // Display a warning message and get a result from the dialog
                    var result = Dialogs.ShowMessage(WarningMessage, string.Empty,ShowMessageButton.YesNo, ShowMessageIcon.Information);

                    // Check the result of the dialog
                    if (result != ShowMessageResult.Yes)
                    {
                        // If the user chose not to proceed, log a message and set RestartDialog to true
                        Application.Instance.InvokeAsync(() => RhinoApp.WriteLine(Localization.LocalizeString("ShrinkWrap cancelled", 40)));
                        RestartDialog = true;
                        return null;
                    }
                }
                RestartDialog = false;
            }





                // Runs the full pipeline; interactively it blocks in GetCancel until the wrap and
                // meshing finish or are cancelled.
                ShrinkWrap();
            DisposeObjects();

            return PreviewConduit.DisplayMesh;
        }
        /// <summary>
        /// Releases everything except the preview mesh and clears the prompt. Any exception is
        /// swallowed, and the steps after the failing one are not run.
        /// </summary>
        private void DisposeObjects()
        {
            try
            {
                m_volume_copy?.Dispose();
                Volume?.Dispose();
                InputCloud?.Dispose();
                InputObjectsMesh?.Dispose();
                ShrinkWrapTask?.Dispose();
                SmoothAndOffsetTask?.Dispose();
                OptimizePolygonsTask?.Dispose();

                RhinoApp.CommandPrompt = string.Empty;
            }
            catch (Exception)
            {
            }
        }
        public void InputObjectVisibility(bool hide)
        {
            var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
            //Speed up hide/show commands
            if (doc == null)
                return;


            // Redraw is suspended during the loop and re-enabled afterwards, so the views redraw
            // once instead of per object.
            doc.Views.RedrawEnabled = false;

            if (hide)
                foreach (var ro in SelectedObjects)
                    doc.Objects.Hide(ro, true);
            else
                foreach (var ro in SelectedObjects)
                    doc.Objects.Show(ro, true);

            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            if (PreviewConduit != null)
                PreviewConduit.HideInputObjects = hide;

            // The preview is refreshed only after the wrap task has completed.
            if (ShrinkWrapTask is { IsCompleted: true })
                RefreshPreviews();
        }

        /// <summary>
        /// Appends Color.Empty entries until the colour count matches the vertex count. For
        /// example, 100 vertices with 96 colours get 4 empty colours. A mesh with no colours stays
        /// uncoloured.
        /// </summary>
        private static void PadVertexColorsToVertexCount(Mesh m)
        {
            if (m == null) return;

            var vc = m.VertexColors.Count;
            if (vc == 0) return;
            var vIndex = m.Vertices.Count;
            if (vc >= vIndex) return;
            var diff = vIndex - vc;
            var pad = new Color[diff];
            for (int i = 0; i < pad.Length; i++) pad[i] = Color.Empty;
            m.VertexColors.AppendColors(pad);
        }

        /// <summary>
        /// The forward call moves the mesh so its bounding-box centre lands on the origin and
        /// stores that translation; the reset call applies the opposite translation.
        /// </summary>
        void TransformMeshOrigin(ref Mesh input_mesh, bool reset = false)
        {
            if (input_mesh == null)
                return;
            if (reset)
            {
                // A reset before any forward call finds Unset and leaves the mesh where it is.
                if (m_mesh_transform != Vector3d.Unset)
                    input_mesh.Translate(m_mesh_transform*-1);
            }
            else
            {
                var bb = input_mesh.GetBoundingBox(true);
                bb.MakeValid();
                // Example: a box centre at (10, 20, 5) stores (-10, -20, -5); a reset later moves
                // by (10, 20, 5).
                m_mesh_transform = Point3d.Subtract(Point3d.Origin, bb.Center);
                input_mesh.Translate(m_mesh_transform);
            }
        }

        // Returns a target size to target approximately 40 voxels across the
        // length of the box that holds the elements selected.
        public double GetIdealVoxelSize()
        {
            // With UsePreviousSettings on, the saved parameters are loaded and the saved voxel
            // size is returned.
            if (UsePreviousSettings)
            {
                LoadSettings();
                IdealVoxelSize = VoxelSize;
                return IdealVoxelSize;
            }

            // takes the selected objects, and returns the ideal volume size for shrinkwrapping
            var box = BoundingBox.Unset;
            // Each object's box is made valid before the union, and the result is kept for
            // VoxelSizeWarningCheck.
            foreach (var bounding_box in SelectedObjects.Select(ro => ro.Geometry.GetBoundingBox(true)))
            {
                bounding_box.MakeValid();
                box.Union(bounding_box);
            }

            m_selected_objects_bounding_box = box;

            // The average of the box's 12 edge lengths. For a 10 x 20 x 30 box, that is (4*10 +
            // 4*20 + 4*30) / 12 = 20.
            var diagonal = box.GetEdges().Average(c => c.Length);
            // A box area equal to the last one within a tiny tolerance counts as the same
            // selection, so the saved settings are reloaded.
            if (RhinoMath.EpsilonEquals(last_area, box.Area, 2.3283064365386963E-10))
            {
                LoadSettings();
                IdealVoxelSize = VoxelSize;
                return IdealVoxelSize;
            }

            last_area = box.Area;
            // 40 samples is found to be a decent starting point
            var vox_size = diagonal / initial_subdivisions;
            // Continuing the example, 20 / 40 = 0.5. Assigning VoxelSize runs its setter, which
            // updates the increment and Settings and rebuilds the preview if preview is on.
            VoxelSize = IdealVoxelSize = System.Math.Round(vox_size, 3);
            return IdealVoxelSize;
        }
        public double IdealVoxelSize { get; set; }

        /// <summary>
        /// Step size from the number's invariant-culture decimal places, capped at five. For
        /// example, 3 gives 1, 0.25 gives 0.01 and 0.123456 gives 0.00001. Text in exponent form
        /// such as "1E-05" has no '.' and gives 1.
        /// </summary>
        public double SetIncrement(double num)
        {
            // Convert the number to a string and find the position of the decimal point
            var numStr = num.ToString(CultureInfo.InvariantCulture);
            var decimalIndex = numStr.IndexOf('.');

            // If there is no decimal point, return 1
            if (decimalIndex == -1)
                return 1;

            // Calculate the number of decimal places
            int decimalPlaces = numStr.Length - decimalIndex - 1;

            // Return 10 raised to the negative number of decimal places, at most 5
            decimalPlaces = Math.Min(decimalPlaces, 5);
            return Math.Pow(10, -decimalPlaces);
        }

       
        double m_voxel_size_increment = 1;
        public double VoxelSizeIncrementValue
        {
            get { return m_voxel_size_increment; }
            set
            {
                SetProperty(value, ref m_voxel_size_increment);
            }
        }
        /// <summary>
        /// Static, so every view model shares one source. ShrinkWrap, CreateShrinkWrapTask and
        /// ColorizePointCloudMesh replace it; the other methods only read or cancel it.
        /// </summary>
        private static CancellationTokenSource CancelToken = new();


        double m_offset_increment= 1;
        public double OffsetIncrement
        {
            get { return m_offset_increment; }
            set
            {
                SetProperty(value, ref m_offset_increment);
            }
        }
        /// <summary>
        /// Writes the current parameters to the plug-in settings under the keys LoadSettings reads.
        /// Resolution is taken from Settings.VoxelSize, which the VoxelSize setter keeps in step.
        /// </summary>
        public void SaveSettings()
        {
            ShrinkWrapPlugin.Instance.Settings.SetBool("UseVerts", UseVertices);
            ShrinkWrapPlugin.Instance.Settings.SetDouble("Resolution", Settings.VoxelSize);
            ShrinkWrapPlugin.Instance.Settings.SetInteger("Adaptivity", AdaptiveInt);
            ShrinkWrapPlugin.Instance.Settings.SetDouble("Offset", Offset);
            ShrinkWrapPlugin.Instance.Settings.SetInteger("Smooth", SmoothingIterations);
            ShrinkWrapPlugin.Instance.Settings.SetBool("FillHoles", CloseMeshes);
            ShrinkWrapPlugin.Instance.Settings.SetBool("ComputeVertexColors", ComputeVertexColors);

        }
        /// <summary>
        /// Starts from a fresh VolumeSettings and assigns each saved value through its property
        /// setter, so each change also updates the new Settings and, with preview on, can start its
        /// own recomputation.
        /// </summary>
        private void LoadSettings()
        {
            
            Settings = new VolumeSettings();
            
            UseVertices = ShrinkWrapPlugin.Instance.Settings.GetBool("UseVerts", false);
            AdaptiveInt = ShrinkWrapPlugin.Instance.Settings.GetInteger("Adaptivity",10);
            VoxelSize = ShrinkWrapPlugin.Instance.Settings.GetDouble("Resolution", .5);
            Offset = ShrinkWrapPlugin.Instance.Settings.GetDouble("Offset", 0.0);
            SmoothingIterations = ShrinkWrapPlugin.Instance.Settings.GetInteger("Smooth", 0);
            CloseMeshes = ShrinkWrapPlugin.Instance.Settings.GetBool("FillHoles", true);
        }
        /// <summary>
        /// Working volume that offset and smoothing change and GetVolumeMesh meshes. It is the same
        /// instance as m_volume until RefreshSmoothingAndOffsetTask copies it.
        /// </summary>
        private Volume m_volume_copy;
        private Volume m_volume;
        /// <summary>
        /// Static selection box written by GetIdealVoxelSize and read by VoxelSizeWarningCheck;
        /// Unset makes the check return false.
        /// </summary>
        private static BoundingBox m_selected_objects_bounding_box = BoundingBox.Unset;
        /// <summary>
        /// Warning message template for a create shrink wrap with too many voxels
        /// </summary>
        public string WarningMessage = Localization.LocalizeString("The resulting mesh size may cause system instability.\n\rDo you wish to proceed?",39);
    }
}
