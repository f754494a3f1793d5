/*
 * Builds and drives the renderer on the PlayStation Mobile graphics API, either on the calling
 * thread or on a dedicated render thread that takes commands from a queue. The CPU side fills one
 * of four RenderFrame slots (GetCpuRenderFrame / ReleaseCpuRenderFrame). The render side picks the
 * newest completed slot, runs the pipeline's render script against it and presents it (Loop /
 * hw_loop), then returns the slot to Idle. Frame state moves Idle → InProgress → Complete →
 * Rendering → Idle. Setup_* calls and Load must come before RenderThreadInitialize, because the
 * pipeline name sets which render targets, layers and script files get loaded. RenderCounters
 * collects per-frame statistics, and Loop copies them into a snapshot at the end of each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Shader;
using aldeTor.GameObjects;
using aldeTor.Helpers;

using PSMRenderer = Sce.PlayStation.Core.Graphics;
using PSMEnvironment = Sce.PlayStation.Core.Environment;

namespace aldeTor.Render
{
    /// <summary>
    /// Owns the graphics context, the named render targets, the shader collection, the frame slots
    /// and the quad batches that the render script's draw commands use.
    /// </summary>
    public class RenderSystem
    {
        public Dictionary<string, RenderTarget> render_targets;
        public ShaderCollection shaders;
        public bool CheckEventsRunning;
        public ShaderProgram active_shader;
        public RenderLayer active_render_layer;
        public RenderTarget active_render_target;
        private ScriptAsset render_script_asset;
        private ScriptObject render_script;
        private string pipeline;
        private Mat4x4 id_matrix;
        /// <summary>
        /// Holds 64 bytes, the same count as the 64×1 shadow map texture created in hw_initialize.
        /// </summary>
        public byte[] shadmap_bytes;
        public TextureAsset shadmap_tex;
        public RenderCounters counters_last_frame;
        public RenderCounters counters;
        public RenderQueue render_queue;
        public bool use_render_thread;
        public RenderSystemError error;
        /// <summary>
        /// Stays -1 until RenderThreadInitialize records the initializing thread, so Loop does
        /// nothing before then or on any other thread.
        /// </summary>
        public int render_thread_id;
        public RenderThreadCommandQueue render_thread_command_queue;
        public RenderThreadState render_thread_state;
        public Thread render_thread;
        private bool do_render_loop;
        private bool render_thread_exit;
        /// <summary>
        /// Set from the length of render_frames in the constructor; the frame search loops use it
        /// as their bound.
        /// </summary>
        public int render_frame_count = 0;
        public bool render_init_done;
        /// <summary>
        /// Four slots are shared between the CPU producer and the renderer, and every slot's state
        /// field decides who may touch it.
        /// </summary>
        public RenderFrame[] render_frames = ArrayHelpers.InitializeArray<RenderFrame>(4);
        public RenderFrame cpu_frame = null;
        public RenderFrame gpu_frame = null;
        /// <summary>
        /// Id of the last frame handed to the CPU; GetCpuRenderFrame only recycles Complete frames
        /// with a lower id than this.
        /// </summary>
        public uint last_cpu_frame_id;
        /// <summary>
        /// Id of the last frame drawn; GetGpuRenderFrame only takes Complete frames newer than
        /// this, or any frame while it is still 0.
        /// </summary>
        public uint last_gpu_frame_id;
        public int last_gpu_frame_index;
        public RenderListNodePersistantDataStore renderlistnode_data_store;
        public QuadBatch sprite_batch;
        public QuadBatch light_batch;
        public QuadBatch spotlight_batch;
        public QuadBatch rt_batch;
        public QuadBatch ttf_batch;
        private string BaseLoadingProgressCBTexture;
        private Vec3 BaseLoading_TickBar_FillColor = new Vec3(0.2f);
        private Vec3 BaseLoading_TickBar_HighlightColor = new Vec3(0.4f, 0.8f, 0.2f);
        private Vec3 BaseLoading_ProgressBar_FillColor = new Vec3(0.2f);
        private Vec3 BaseLoading_ProgressBar_HighlightColor = new Vec3(0.3f);
        private bool record_frames;
        private string record_frames_path;
        private string record_frames_prefix;
        private string record_rendertarget;
        private string record_surface;
        private uint record_frames_count;
        public PSMRenderer.GraphicsContext graphics;
        
        /// <summary>
        /// Sets pipeline to "basic" until Setup_SetRenderPipeline changes it. Render threading
        /// stays off, so Initialize runs the initialization inline.
        /// </summary>
        public RenderSystem()
        {
            render_frame_count = render_frames.GetLength(0);
            gpu_frame = null;
            cpu_frame = null;
            render_targets = new Dictionary<string, RenderTarget>();
            shaders = new ShaderCollection();
            render_script = new ScriptObject();
            pipeline = "basic";
            id_matrix = new Mat4x4();
            render_queue = new RenderQueue();
            render_thread_command_queue = new RenderThreadCommandQueue();
            renderlistnode_data_store = new RenderListNodePersistantDataStore();
            render_thread_id = -1;
            use_render_thread = false; // temp disabled
            counters = new RenderCounters();
            counters_last_frame = new RenderCounters();
        }

        /// <summary>
        /// Reads the active pipeline's folder under Engine.data_path. Every non-directory file in
        /// render_targets becomes one RenderTarget, filled from its key=value lines. Every file in
        /// render_layers becomes one RenderLayer per frame slot. The file name, lowercased and
        /// without its extension, is the lookup key, so "Scene.txt" and "scene.cfg" collide and the
        /// later one wins. An exception anywhere in a directory's loop skips that directory's
        /// remaining files and is ignored.
        /// </summary>
        public void Load()
        {
            Engine.UpdateLoadProgress(0f);

            string pipeline_root = Engine.data_path + "/render_pipelines/" + pipeline;

            string render_targets_path = pipeline_root + "/render_targets";

            try
            {
                string[] filenames = Directory.GetFiles(render_targets_path);
                foreach (string filename in filenames)
                {
                    if (FileHelpers.IsDir(filename) == false)
                    {
                        RenderTarget rt = new RenderTarget();
                        FileHelpers.LoadKeyValuePairs(filename, "=", rt);
                        rt.name = Path.GetFileNameWithoutExtension(filename).ToLower();
                        rt.Initialize();
                        render_targets[rt.name] = rt;
                        Engine.UpdateLoadProgress(0f);
                    }
                }
            }
            catch {
            }

            render_targets_path = pipeline_root + "/render_layers";
            try
            {
                string[] filenames = Directory.GetFiles(render_targets_path);
                foreach (string filename in filenames)
                {
                    if (FileHelpers.IsDir(filename) == false)
                    {
                        Dictionary<string, string> kv1 = new Dictionary<string, string>();
                        FileHelpers.LoadKeyValuePairs(filename, "=", ref kv1);
                        // Each frame slot gets its own RenderLayer built from the same key/value
                        // set, so layers in a frame being filled never share objects with the
                        // frame being drawn.
                        foreach (RenderFrame rf in render_frames)
                        {
                            RenderLayer rt = new RenderLayer();
                            ObjHelpers.KeyValuePairsToObjFields(kv1, rt);
                            rt.name = Path.GetFileNameWithoutExtension(filename).ToLower();
                            rf.render_layers[rt.name] = rt;
                        }
                        Engine.UpdateLoadProgress(0f);
                    }
                }
            }
            catch
            {
            }
            // The render script is always pipeline_root/render_script.txt. hw_loop runs it once
            // per frame from instruction 0.
            render_script_asset = new ScriptAsset();
            render_script_asset.src_filename = pipeline_root + "/render_script.txt";
            render_script_asset.Initialize();
            render_script = new ScriptObject();
            render_script.SetScript(render_script_asset);

            Engine.UpdateLoadProgress(0f);
        }

        #region setup functions
        /// <summary>
        /// Only takes effect if called before Load, which builds every path from this name.
        /// </summary>
        public void Setup_SetRenderPipeline(string pipeline)
        {
            this.pipeline = pipeline;
        }

        public void Setup_SetDfltTextureFilterMode(dornenoTextureFilterMode mode)
        {
            TextureAsset.dflt_filter_mode = mode;
        }

        public void Setup_SetDfltTextureWrapMode(dornenoTextureWrapMode mode)
        {
            TextureAsset.dflt_wrap_mode = mode;
        }

        public int Setup()
        {
            hw_setup();
            return 0;
        }


        /// <summary>
        /// Only targets with offscreen false follow the screen size; offscreen targets keep the
        /// sizes they were loaded with.
        /// </summary>
        public void UpdateScreenSize()
        {
            // resize the on-screen rendertargets to the screen size
            foreach (var kvp in render_targets)
            {
                RenderTarget rt = kvp.Value;
                if (rt.offscreen == false)
                {
                    rt.width = Engine.ScreenWidth;
                    rt.height = Engine.ScreenHeight;
                }
            }
        }
        #endregion

        /// <summary>
        /// Without a render thread, initialization runs right here and fixes this thread as the
        /// render thread. With one, this call only sets ThreadStart and spins in 1 ms sleeps until
        /// render_init_done turns true. RenderThreadInitialize sets that flag on both success and
        /// failure, so the wait ends either way.
        /// </summary>
        public int Initialize()
        {
            // can only be run on main thread

            if (use_render_thread)
            {
                render_thread_state = RenderThreadState.ThreadStart;
                while (render_init_done == false) {
                    // wait (main loop must be running)
                    Thread.Sleep(1);
                }
            }
            else
            {
                RenderThreadInitialize();
            }

            return 0;
        }

        /// <summary>
        /// Empties the render queue, the persistent node data and all four frame slots.
        /// GarbageCollect routes it so that it runs on the render thread when one is in use.
        /// </summary>
        private void Purge()
        {
            render_queue.Purge();
            renderlistnode_data_store.Purge();
            foreach (RenderFrame rf in render_frames)
            {
                rf.Purge();
            }
        }

        /// <summary>
        /// With a render thread, the loop is stopped, the purge is run and the loop is restarted as
        /// three commands, each awaited before the next is queued. This means Purge never runs
        /// while a frame is being drawn.
        /// </summary>
        public void GarbageCollect()
        {
            if (use_render_thread)
            {
                uint command_id;
                render_thread_command_queue.AddCommand(out command_id, true, true, RenderThreadCommandType.StopRenderLoop);
                render_thread_command_queue.WaitForCommand(command_id);
                render_thread_command_queue.AddCommand(out command_id, true, true, RenderThreadCommandType.Purge);
                render_thread_command_queue.WaitForCommand(command_id);
                render_thread_command_queue.AddCommand(out command_id, true, true, RenderThreadCommandType.StartRenderLoop);
                render_thread_command_queue.WaitForCommand(command_id);
            } else {
                Purge();
            }

        }

        /// <summary>
        /// One render tick. It waits for (or, with the loop stopped, gives up on) a completed
        /// frame, draws it through hw_loop only if one was obtained, then always releases it. At
        /// the end it snapshots the counters into counters_last_frame. Without a render thread, the
        /// render clocks advance here; with one, RenderThread has already advanced them.
        /// </summary>
        public void Loop(uint time_delta)
        {
            if (Thread.CurrentThread.ManagedThreadId != render_thread_id) {
                // not in render thread!
                return;
            }

            if (!use_render_thread) {
                Engine.render_clocks.Loop();
            }

            Engine.timers.render.Start();
            // Clear also bumps the frame count and the long-frame count, so it runs once per Loop
            // call, not once per drawn frame.
            counters.Clear();
            // wait (or check) for a completed frame to display

            Engine.timers.render_frame_wait.Start();
            GetGpuRenderFrame();
            Engine.timers.render_frame_wait.Stop();

            if (gpu_frame != null)
            {
                hw_loop(time_delta);
                // Runs only after a frame was actually drawn.
                renderlistnode_data_store.Clean();
            }

            Engine.timers.render_frame_release.Start();
            ReleaseGpuRenderFrame();
            Engine.timers.render_frame_release.Stop();

            if (record_frames)
            {
                RecordFrame();
            }

            Engine.timers.render.Stop();
            counters.Copy(counters_last_frame);
        }

        /// <summary>
        /// Runs one queued command on the render thread; command types that are not listed are
        /// ignored.
        /// </summary>
        public void DoRenderThreadCommand(RenderThreadCommand command)
        {
            switch (command.type)
            {

                case RenderThreadCommandType.InitializeAsset:
                    command.asset.Initialize();
                    break;

                // During the callback the state reads InLoadinProgressCB; afterwards it returns to
                // whichever state matches do_render_loop.
                case RenderThreadCommandType.DoLoadingProgressCB:
                    render_thread_state = RenderThreadState.InLoadinProgressCB;
                    command.progress_cb(command.progress, command.ticks);
                    if (do_render_loop)
                    {
                        render_thread_state = RenderThreadState.InRenderLoop;
                    }
                    else
                    {
                        render_thread_state = RenderThreadState.Idle;
                    }
                    break;

                case RenderThreadCommandType.StartRenderLoop:
                    do_render_loop = true;
                    render_thread_state = RenderThreadState.InRenderLoop;
                    break;

                case RenderThreadCommandType.StopRenderLoop:
                    do_render_loop = false;
                    render_thread_state = RenderThreadState.Idle;
                    break;

                case RenderThreadCommandType.Purge:
                    Purge();
                    break;

                // Only sets the flag; RenderThread finishes its current iteration before it leaves
                // its loop.
                case RenderThreadCommandType.Exit:
                    render_thread_exit = true;
                    break;

            }
        }


        /// <summary>
        /// Runs on whatever thread should own the graphics context and records that thread's id for
        /// Loop's check. If hw_initialize throws, it logs the error, sets the error state, flags
        /// exit and signals init done. It then returns before batches, assets or shaders are
        /// loaded, so RenderThread skips its loop and ends as Exited.
        /// </summary>
        public void RenderThreadInitialize()
        {
            Display.EnumerateModes();

            // render thread code start
            render_thread_id = Thread.CurrentThread.ManagedThreadId;


            render_thread_state = RenderThreadState.Initializing;

            try
            {
                hw_initialize();
            }
            catch (Exception ex)
            {
                Engine.ConsoleWriteLine("Render System Init Failed! Exception: " + ex.ToString());
                error = RenderSystemError.Init_Failed;
                render_thread_state = RenderThreadState.Error;
                render_thread_exit = true;
                render_init_done = true;
                return;
            }

            int[] layout1, layout2, layout3, layout4;

            #region  create QuadBatchs various configurations

            layout1 = new int[2] { 0, 1 };
            layout2 = new int[2] { 4, 4 };
            sprite_batch = new QuadBatch();
            // The arguments of InitForSprites and Init, such as 16 here and 8 below, are passed
            // straight to QuadBatch, whose code sets what they mean.
            sprite_batch.InitForSprites(16);
            sprite_batch.auto_draw = true;
            sprite_batch.auto_clear = true;

            light_batch = new QuadBatch();
            light_batch.Init(8, layout1, layout2);
            light_batch.auto_draw = true;
            light_batch.auto_clear = true;

            layout3 = new int[3] { 0, 1, 2 };
            layout4 = new int[3] { 4, 4, 4 };
            spotlight_batch = new QuadBatch();
            spotlight_batch.Init(8, layout3, layout4);
            spotlight_batch.auto_draw = true;
            spotlight_batch.auto_clear = true;

            rt_batch = new QuadBatch();
            rt_batch.InitForSprites(4);
            rt_batch.auto_draw = true;
            rt_batch.auto_clear = true;

            ttf_batch = new QuadBatch();
            ttf_batch.InitForSprites(4);
            ttf_batch.auto_draw = true;
            ttf_batch.auto_clear = true;
            #endregion

            // Loads the pipeline files, then the shaders from Engine.shader_path; both must exist
            // before any render script command can find its targets or shaders.
            Load();

            shaders.Load(Engine.shader_path);

            shadmap_bytes = new byte[64];

            Engine.render_clocks.Start();

            // Releases a waiting Initialize only after all loading is done.
            render_init_done = true;

            render_thread_state = RenderThreadState.Idle;
        }

        /// <summary>
        /// Entry point of the dedicated render thread. Each pass advances the render clocks, takes
        /// the "default" delta, drains the command queue, and draws a frame only while a
        /// StartRenderLoop command has enabled it. An Exit command ends the loop after the current
        /// pass.
        /// </summary>
        public void RenderThread()
        {
            RenderThreadInitialize();

            while (render_thread_exit == false) {
                Engine.render_clocks.Loop();
                uint time_delta = Engine.render_clocks.GetLoopDelta("default");

                Engine.timers.render_command_queue.Start();
                render_thread_command_queue.ProcessCommands(this);
                Engine.timers.render_command_queue.Stop();

                if (do_render_loop)
                {
                    Loop(time_delta);
                }
            }

            render_thread_state = RenderThreadState.Exited;
        }

        /// <summary>
        /// Blocks the producer until a slot is free, polling every 1 ms. An Idle slot wins at once.
        /// Otherwise the Complete slot with the lowest id below last_cpu_frame_id is recycled, and
        /// that undrawn frame is dropped. Example: last id 8, slots Rendering 5, Complete 6, 7, 8:
        /// id starts at 8, slot 6 lowers it to 6, 7 and 8 are not below 6, so slot 6 is reused. The
        /// chosen slot is marked InProgress, given an id by AssignId and cleared.
        /// </summary>
        public void GetCpuRenderFrame()
        {
            uint id = last_cpu_frame_id;
            RenderFrame rf = null;
            while (true)
            {
                for (int i = 0; i < render_frame_count; i++)
                {
                    if (render_frames[i].state == RenderFrameState.Idle)
                    {
                        rf = render_frames[i];
                        break;
                    } else if( (render_frames[i].state == RenderFrameState.Complete) && (render_frames[i].id < id))
                    {
                        rf = render_frames[i];
                        id = rf.id;
                    }
                }
                if (rf != null)
                {
                    cpu_frame = rf;
                    cpu_frame.state = RenderFrameState.InProgress;
                    cpu_frame.AssignId();
                    cpu_frame.Clear();
                    last_cpu_frame_id = cpu_frame.id;
                    break;
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Marks the filled frame Complete for GetGpuRenderFrame to find. It requires a prior
        /// GetCpuRenderFrame, since cpu_frame is dereferenced.
        /// </summary>
        public void ReleaseCpuRenderFrame()
        {
            cpu_frame.state = RenderFrameState.Complete;
            cpu_frame = null;
        }

        /// <summary>
        /// Picks the Complete slot with the highest id above last_gpu_frame_id. Example: last id 5,
        /// Complete ids 6, 8, 7 in slot order: 6 replaces 5, 8 replaces 6, 7 is not above 8, so
        /// slot 8 is drawn. Older Complete slots are left for the CPU side to recycle. While
        /// nothing is ready it keeps processing render commands, so StopRenderLoop or Exit can end
        /// the wait. In that case gpu_frame stays null and Loop skips drawing.
        /// </summary>
        public void GetGpuRenderFrame()
        {
            // wait upto / for a render_thread command
            RenderFrame rf;
            uint      id = last_gpu_frame_id;
            int index = 0;

            while (do_render_loop && (render_thread_exit == false))
            {
                rf = null;
                for (int i = 0; i < render_frame_count; i++)
                {
                    if (render_frames[i].state == RenderFrameState.Complete)
                    {
                        if ((id == 0) || (render_frames[i].id > id))
                        {
                            rf = render_frames[i];
                            id = rf.id;
                            index = i;
                        }
                    }
                }
                if (rf != null)
                {
                    gpu_frame = rf;
                    gpu_frame.state = RenderFrameState.Rendering;
                    last_gpu_frame_id = gpu_frame.id;
                    last_gpu_frame_index = index;
                    break;
                }
                render_thread_command_queue.ProcessCommands(this);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Clears the drawn frame and makes it Idle again, which makes it the first choice for
        /// GetCpuRenderFrame. It does nothing if no frame was taken.
        /// </summary>
        public void ReleaseGpuRenderFrame()
        {
            if (gpu_frame != null)
            {
                gpu_frame.Clear();
                gpu_frame.state = RenderFrameState.Idle;
                gpu_frame = null;
            }
        }

        /// <summary>
        /// An unknown name leaves the previous shader bound and active.
        /// </summary>
        public void SetShader(string name)
        {
            ShaderProgram sp;
            shaders.Find(name, out sp);
            if (sp == null)
            {
                return;
            }
            sp.Use();
            active_shader = sp;
        }

        /// <summary>
        /// An unknown target name is ignored. With null surfaces, Use(0) is called; otherwise the
        /// surface names and their count are passed on.
        /// </summary>
        public void SetRenderTarget(string name, string[] surfaces)
        {
            RenderTarget rt;
            render_targets.TryGetValue(name, out rt);
            if (rt == null)
            {
                return;
            }

            if (surfaces == null)
            {
                rt.Use(0);
            }
            else
            {
                rt.Use(surfaces.GetLength(0), surfaces);
            }


            active_render_target = rt;
        }

        /// <summary>
        /// Reads from gpu_frame, so it only works while a frame is being drawn, inside the render
        /// script run by hw_loop. An unknown name sets active_render_layer to null, which makes the
        /// following draw calls return false.
        /// </summary>
        public void SetRenderLayer(string name)
        {
            gpu_frame.render_layers.TryGetValue(name, out active_render_layer);
        }
        

        public void SetBlendMode(BlendMode mode)
        {
            hw_setblend(mode);
        }

        public void SetAlphaTestMode(AlphaTestMode mode, float threshold)
        {
            hw_setalphatestmode(mode, threshold);
        }

        public void SetDepthMode(DepthTestMode mode, bool depthwrite)
        {
            hw_setdepthmode(mode, depthwrite);
        }

        public bool DrawRenderTargets(string[] args)
        {
            hw_drawrendertargets(args);
            return true;
        }

        /// <summary>
        /// The color name is resolved by the active layer; with no layer, the buffer is cleared to
        /// transparent black.
        /// </summary>
        public void ClearColorBuffer(string color)
        {
            if (active_render_layer != null)
            {
                ClearColorBuffer(active_render_layer.GetClearColor(color));

            }
            else {
                ClearColorBuffer((Vec4)null);
            }
        }

        /// <summary>
        /// A null color clears to (0, 0, 0, 0).
        /// </summary>
        public void ClearColorBuffer(Vec4 rgba)
        {
            if (rgba != null)
            {
                ClearColorBuffer(rgba.r, rgba.g, rgba.b, rgba.a);
 
            }
            else {
                ClearColorBuffer(0f ,0f ,0f, 0f);
            }
        }

        public void ClearColorBuffer(float r, float g, float b, float a)
        {
            hw_clearcolorbuffer(r, g, b, a);
        }

        /// <summary>
        /// Returns false when no shader, no layer or no such list exists, and true for an empty
        /// list without touching the shader. Otherwise it gives the layer's camera to the shader,
        /// sorts and culls the list against that camera, then renders it.
        /// </summary>
        public bool DrawRenderList(string render_list)
        {
            RenderList rl = null;
            if (active_shader == null)
            {
                return false;
            }
            if (active_render_layer == null)
            {
                return false;
            }

            active_render_layer.render_lists.TryGetValue(render_list, out rl);
            if (rl == null)
            {
                return false;
            }
            if (rl.nodes.Count <= 0)
            {
                // empty list so done!
                return true;
            }

            active_shader.SetCamera(active_render_layer.camera);

            rl.SortAndCull(active_render_layer.camera);

            rl.Render();

            return true;
        }

        /// <summary>
        /// Same lookup rules as DrawRenderList, except that it needs no active shader; the light
        /// group gets the layer's camera directly.
        /// </summary>
        public bool DrawLightGroup(string light_group)
        {
            LightGroup lg = null;

            if (active_render_layer == null)
            {
                return false;
            }

            active_render_layer.light_groups.TryGetValue(light_group, out lg);
            if (lg == null)
            {
                return false;
            }
            if (lg.nodes.Count <= 0)
            {
                // empty list so done!
                return true;
            }

            lg.Render(active_render_layer.camera);

            return true;
        }

        public void SetBaseLoadingProgressCBTextureAsset(string name)
        {
            BaseLoadingProgressCBTexture = name;
        }

        /// <summary>
        /// Parameters come in progress-bar-then-tick-bar order, while the fields are assigned in
        /// the reverse order; each parameter still lands in its matching field.
        /// </summary>
        public void SetBaseLoadingProgressColors(Vec3 ProgressBar_FillColor, Vec3 ProgressBar_HighlightColor, Vec3 TickBar_FillColor, Vec3 TickBar_HighlightColor)
        {
            BaseLoading_TickBar_FillColor.Set(TickBar_FillColor);
            BaseLoading_TickBar_HighlightColor.Set(TickBar_HighlightColor);
            BaseLoading_ProgressBar_FillColor.Set(ProgressBar_FillColor);
            BaseLoading_ProgressBar_HighlightColor.Set(ProgressBar_HighlightColor);
        }

        public void BaseLoadingProgressCB(float progress, int ticks)
        {
            hw_baseloadingprogresscb(progress, ticks);
        }

        /// <summary>
        /// Resets the numbered file counter to 0 each time recording is enabled; Loop calls
        /// RecordFrame after every tick while the flag is set.
        /// </summary>
        public void EnableFrameRecording(string output_path, string output_filename_prefix, string rendertarget, string surface)
        {
            record_frames_path = output_path;
            record_frames_prefix = output_filename_prefix;
            record_frames = true;
            record_rendertarget = rendertarget;
            record_surface = surface;
            record_frames_count = 0;
        }

        public void DisableFrameRecording()
        {
            record_frames = false;
        }

        private void RecordFrame()
        {
            string filename = record_frames_path + "/" + record_frames_prefix + "_" + record_frames_count.ToString().PadLeft(5, '0');
            record_frames_count++;
        }

        /// <summary>
        /// Standard blend equations, result = src·srcFactor (op) dst·dstFactor: Blend gives src·a +
        /// dst·(1−a), Add gives src·a + dst, Sub uses reverse subtract for dst − src·a, and Mult
        /// gives src·dst. AddRGB_ReplaceA adds the colors but keeps only the source alpha.
        /// </summary>
        private void hw_setblend(BlendMode mode)
        {
            switch (mode)
            {
                // Any mode not listed falls through to None, which turns blending off.
                default:
                case BlendMode.None:
                    graphics.Disable(PSMRenderer.EnableMode.Blend);
                    break;
                case BlendMode.Blend:
                    graphics.Enable(PSMRenderer.EnableMode.Blend);
                    graphics.SetBlendFunc(PSMRenderer.BlendFuncMode.Add, PSMRenderer.BlendFuncFactor.SrcAlpha, PSMRenderer.BlendFuncFactor.OneMinusSrcAlpha);
                    break;
                case BlendMode.Add:
                    graphics.Enable(PSMRenderer.EnableMode.Blend);
                    graphics.SetBlendFunc(PSMRenderer.BlendFuncMode.Add, PSMRenderer.BlendFuncFactor.SrcAlpha, PSMRenderer.BlendFuncFactor.One);
                    break;
                case BlendMode.Sub:
                    graphics.Enable(PSMRenderer.EnableMode.Blend);
                    graphics.SetBlendFunc(PSMRenderer.BlendFuncMode.ReverseSubtract, PSMRenderer.BlendFuncFactor.SrcAlpha, PSMRenderer.BlendFuncFactor.One);
                    break;
                case BlendMode.Mult:
                    graphics.Enable(PSMRenderer.EnableMode.Blend);
                    graphics.SetBlendFunc(PSMRenderer.BlendFuncMode.Add, PSMRenderer.BlendFuncFactor.DstColor, PSMRenderer.BlendFuncFactor.Zero);
                    break;
                case BlendMode.AddRGB_ReplaceA:
                    graphics.Enable(PSMRenderer.EnableMode.Blend);
                    graphics.SetBlendFuncRgb(PSMRenderer.BlendFuncMode.Add, PSMRenderer.BlendFuncFactor.One, PSMRenderer.BlendFuncFactor.One);
                    graphics.SetBlendFuncAlpha(PSMRenderer.BlendFuncMode.Add, PSMRenderer.BlendFuncFactor.One, PSMRenderer.BlendFuncFactor.Zero);
                    break;
            }
        }

        /// <summary>
        /// If either screen dimension is still 0, the largest display mode supplies the size. The
        /// context is then created with RGBA color, a 16-bit depth buffer and no multisampling. The
        /// context's actual screen size is written back, so Engine.ScreenWidth/Height match what is
        /// really rendered.
        /// </summary>
        private void hw_initialize()
        {
            
            if ( (Engine.ScreenWidth == 0) || (Engine.ScreenHeight == 0) ) {
                DisplayMode dm;
                Display.GetLargestMode(out dm);
                if (dm != null)
                {
                    Engine.Setup_SetScreenSize(dm.width, dm.height);
                }
            }

            graphics = new PSMRenderer.GraphicsContext(Engine.ScreenWidth,
                                              Engine.ScreenHeight,
                                              PSMRenderer.PixelFormat.Rgba,
                                              PSMRenderer.PixelFormat.Depth16,
                                              PSMRenderer.MultiSampleMode.None);

            
            Engine.Setup_SetScreenSize(graphics.Screen.Width, graphics.Screen.Height);


            int[] layout1, layout2;

            layout1 = new int[2] { 0, 1 };
            layout2 = new int[2] { 4, 4 };
            light_batch = new QuadBatch();
            light_batch.Init(64, layout1, layout2);
            light_batch.auto_draw = true;
            light_batch.auto_clear = true;


            rt_batch = new QuadBatch();
            rt_batch.InitForSprites(4);
            rt_batch.auto_draw = true;
            rt_batch.auto_clear = true;


            // to hold light shadow map array
            shadmap_tex = new TextureAsset();
            shadmap_tex.width = 64;
            shadmap_tex.height = 1;
            shadmap_tex.format = PSMRenderer.PixelFormat.Luminance;
            shadmap_tex.filter_mode = dornenoTextureFilterMode.Linear;
            // A 64×1 single-channel texture with linear filtering, matching the 64-byte
            // shadmap_bytes array.
            shadmap_tex.Initialize();
            
        }
        private void hw_setup()
        {
        }

        /// <summary>
        /// One displayed frame: it pumps system events, binds and clears the screen framebuffer,
        /// runs the whole render script from its first instruction, then presents. The debug hold
        /// returns before SwapBuffers, so the last image stays on screen while the button is held.
        /// </summary>
        private void hw_loop(uint time_delta)
        {
            // hold all the rendering in debug mode while button 5 is held
            if (Engine.debug && (Engine.input.hw_input.joysticks[0].buttons[5].held > 0)) { 
                return;
            }

            // display
            CheckEventsRunning = true;
            PSMEnvironment.SystemEvents.CheckEvents();
            CheckEventsRunning = false;

            Engine.timers.render_script.Start();

            // Goes through Engine.render.graphics instead of the field, so it assumes
            // Engine.render is this instance.
            Engine.render.graphics.SetFrameBuffer(graphics.GetFrameBuffer());
            Engine.render.graphics.SetViewport(0, 0, Engine.ScreenWidth, Engine.ScreenHeight);
            graphics.SetClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            graphics.SetClearDepth(0.0f);
            graphics.Clear();

            // execute the render script
            render_script.script_engine.current_instruction = 0;
            render_script.Loop(time_delta);
            Engine.timers.render_script.Stop();

            Engine.timers.render_flip.Start();
            graphics.SwapBuffers();
            Engine.timers.render_flip.Stop();
        }

        /// <summary>
        /// Also resets depth to 0 with every color clear.
        /// </summary>
        private void hw_clearcolorbuffer(float r, float g, float b, float a)
        {
            graphics.SetClearColor(r, g, b, a);
            graphics.SetClearDepth(0.0f);
            graphics.Clear();
        }

        private void hw_setdepthmode(DepthTestMode mode, bool depthwrite)
        {

            switch (mode)
            {
                // Any mode without a case turns depth testing off completely, and depthwrite is
                // then ignored.
                default:
                    graphics.Disable(PSMRenderer.EnableMode.DepthTest);
                    break;
                case DepthTestMode.GreaterThan:
                    graphics.Enable(PSMRenderer.EnableMode.DepthTest);
                    graphics.SetDepthFunc(PSMRenderer.DepthFuncMode.LEqual, depthwrite);
                    break;
                case DepthTestMode.LessThan:
                    graphics.Enable(PSMRenderer.EnableMode.DepthTest);
                    graphics.SetDepthFunc(PSMRenderer.DepthFuncMode.Greater, depthwrite);
                    break;
            }
        }

        private void hw_setalphatestmode(AlphaTestMode mode, float threshold)
        {
        }

        /// <summary>
        /// args come in pairs of (target name, surface name), and pair k binds to texture unit k.
        /// Example: {"scene","color","light","diffuse"} binds scene's color to unit 0 and light's
        /// diffuse to unit 1. A trailing unpaired name is ignored. An unknown target leaves its
        /// unit unset but still uses up its index. The quad is drawn with the currently active
        /// shader, so SetShader must have been called first.
        /// </summary>
        private void hw_drawrendertargets(string[] args)
        {
            int i, count, max;
            float u1 = 0f;
            float v1 = 1f;
            float u2 = 0f;
            float v2 = 1f;
            RenderTarget rt;
            int rt_index = 0;

            max = args.GetLength(0);
            if (max < 2)
            {
                return;
            }

            for (i = 0; i < max-1; i+=2)
            {
                count = i / 2;
                rt = null;
                render_targets.TryGetValue(args[i], out rt);
                if (rt != null)
                {
                    rt_index = rt.GetSurfaceIndex(args[i + 1]);
                    graphics.SetTexture(count, rt.surfaces[rt_index].PSM_Texture2D);
                }
            }
            active_shader.PSM_ShaderProgram.SetUniformValue(0, id_matrix.matrix);

            rt_batch.Clear();
            // A quad from (−1, −1) with size 2×2 covers the whole −1..1 clip range at depth −0.5.
            rt_batch.AddQuad(-1f, -1f, -0.5f, 2f, 2f, u1, u2, v1, v2);
            rt_batch.Draw();
        }

        /// <summary>
        /// Draws the loading screen straight to the display: an optional full-screen texture, a
        /// progress bar and a row of ten ticks with one highlighted tick. Every part is drawn with
        /// scissored clears instead of geometry. Example at 960×544: the bar is 960 px wide at x 0,
        /// 5 px tall at y 50, and the ticks are 96 px wide at y 60.
        /// </summary>
        private void hw_baseloadingprogresscb(float progress, int ticks)
        {
            float progress_length = Engine.ScreenWidth / 1;
            int progress_x = (Engine.ScreenWidth - (int)progress_length) / 2;
            int progress_height = Engine.ScreenHeight / 100;
            int progress_y = progress_height * 10;
            int ticks_count = 10;
            int ticks_width;

            ticks_width = (int)progress_length / ticks_count;

            // keep track of current tick's animation state
            ticks = ticks % ((ticks_count * 2) - 2);


            if (ticks >= ticks_count) {
                ticks = ((ticks_count * 2) - 2) - ticks;
            }


            graphics.SetFrameBuffer(graphics.Screen);
            graphics.SetViewport(0, 0, graphics.Screen.Width, graphics.Screen.Height);
            graphics.SetClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            graphics.Clear();


            // The texture is looked up by name on every call; if the name is unset or not found,
            // only the bars are drawn on the black clear.
            if (string.IsNullOrEmpty(BaseLoadingProgressCBTexture) == false)
            {
                TextureAsset ta = null;
                Engine.assets.Find(BaseLoadingProgressCBTexture, ref ta);
                if (ta != null)
                {
                    // if we have a texture, the make it our texture and draw it
                    SetShader("model0");
                    active_shader.PSM_ShaderProgram.SetUniformValue(0, id_matrix.matrix);
                    graphics.SetTexture(0, ta.PSM_Texture2D);
                    rt_batch.Clear();
                    rt_batch.AddQuad(-1f, -1f, -0.5f, 2f, 2f, 0f, 1f, 1f, -1f);
                    rt_batch.Draw();
                }


            }

            // setup and draw the progress bar
            graphics.Enable(PSMRenderer.EnableMode.ScissorTest);
            graphics.SetScissor(progress_x, progress_y, (int)progress_length, progress_height);
            graphics.SetClearColor(BaseLoading_ProgressBar_FillColor.r, BaseLoading_ProgressBar_FillColor.g, BaseLoading_ProgressBar_FillColor.b, 1f);
            graphics.Clear();
            // The highlighted part is progress times the full length, with a minimum of one pixel:
            // 0.25 on a 960 px bar gives 240 px, and 0 gives 1.
            progress_length = progress_length * progress;
            if (progress_length <= 0)
            {
                progress_length = 1;
            }
            graphics.SetScissor(progress_x, progress_y, (int)progress_length, progress_height);
            graphics.SetClearColor(BaseLoading_ProgressBar_HighlightColor.r, BaseLoading_ProgressBar_HighlightColor.g, BaseLoading_ProgressBar_HighlightColor.b, 1f);
            graphics.Clear();

            for (int i = 0; i < ticks_count; i++)
            {
                int current_tick_x = progress_x + ticks_width * i;
                int current_tick_y = progress_y + (progress_height * 2);
                graphics.SetScissor(current_tick_x, current_tick_y, ticks_width, progress_height);
                if (i == ticks)
                {
                    graphics.SetClearColor(BaseLoading_TickBar_HighlightColor.r, BaseLoading_TickBar_HighlightColor.g, BaseLoading_TickBar_HighlightColor.b, 1f);
                }
                else {
                    graphics.SetClearColor(BaseLoading_TickBar_FillColor.r, BaseLoading_TickBar_FillColor.g, BaseLoading_TickBar_FillColor.b, 1f);
                }

                graphics.Clear();
            }
            graphics.SwapBuffers();
            // The scissor test is turned off only after the swap, so later rendering starts
            // unclipped.
            graphics.Disable(PSMRenderer.EnableMode.ScissorTest);
        }
    }

    /// <summary>
    /// Per-frame draw statistics. Clear zeroes every count except frames and long_frames, which
    /// keep growing: frames counts Clear calls, and long_frames counts calls made while the render
    /// timer's elapsed_time is above 25. Copy overwrites every field of dest with this object's
    /// values.
    /// </summary>
    public class RenderCounters
    {
        public int draw_calls;
        public int triangles;
        public int sprites;
        public int texts;
        public int text_chars;
        public int tilemaps;
        public int tilemap_tiles;
        public int tilemap_rebuilds;
        public int lights;
        public int point_lights;
        public int spot_lights;
        public int ambient_lights;
        public int dir_lights;
        public uint frames;
        public uint long_frames;
        public void Clear()
        {
            frames++;
            if (Engine.timers.render.elapsed_time > 25)
            {
                long_frames++;
            }
            draw_calls = 0;
            triangles = 0;
            sprites = 0;
            tilemaps = 0;
            tilemap_rebuilds = 0;
            texts = 0;
            text_chars = 0;
            tilemap_tiles = 0;
            lights = 0;
            ambient_lights = 0;
            spot_lights = 0;
            point_lights = 0;
            dir_lights = 0;
        }
        
        public void Copy(RenderCounters dest)
        {
            dest.frames = frames;
            dest.long_frames = long_frames;
            dest.draw_calls = draw_calls;
            dest.triangles = triangles;
            dest.sprites = sprites;
            dest.tilemaps = tilemaps;
            dest.tilemap_rebuilds = tilemap_rebuilds;
            dest.tilemap_tiles = tilemap_tiles;
            dest.text_chars = text_chars;
            dest.texts = texts;
            dest.spot_lights = spot_lights;
            dest.point_lights = point_lights;
            dest.ambient_lights = ambient_lights;
            dest.lights = lights;
            dest.dir_lights = dir_lights;
        }
    }
}
