/*
 * Holds the engine's global subsystems and drives its frame loop. The static constructor builds
 * the subsystems with defaults. Setup then sets fixed data paths and passes them to sound and
 * assets, and Initialize starts render, input, sound and the clock. Go runs main directly, or
 * starts it on a CPU thread and turns the calling thread into the render thread. Each Loop call
 * runs one CpuLoop frame: wait for a render frame, update input, objects, collision, triggers and
 * sound, queue render work, release the frame, and sleep out a minimum frame length.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using System.IO;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Render;
using aldeTor.Sound;
using aldeTor.Assets;
using aldeTor.Time;
using aldeTor.Collision;
using aldeTor.Triggers;
using aldeTor.Mathematics;

namespace aldeTor
{
  //-----------
  // system timers

  public class SystemTimers
  {
    public SimpleTimer cpu, cpu_frame_wait, input, sound, obj, col, render_queue, garbage_collect;
    public SimpleTimer render, render_frame_wait, render_script, render_flip, render_shadmaps, render_frame_release, render_command_queue;

    /// <summary>
    /// The CPU stage timers read cpu_time_func and the render stage timers read render_time_func,
    /// so each side is measured on its own clock.
    /// </summary>
    public SystemTimers(
      GetTimeCB cpu_time_func,
      GetTimeCB render_time_func
      )
    {
      cpu = new SimpleTimer(cpu_time_func);
			cpu_frame_wait = new SimpleTimer(cpu_time_func);
      input = new SimpleTimer(cpu_time_func);
      sound = new SimpleTimer(cpu_time_func);
      obj = new SimpleTimer(cpu_time_func);
      col = new SimpleTimer(cpu_time_func);
			render_queue = new SimpleTimer(cpu_time_func);
      garbage_collect = new SimpleTimer(cpu_time_func);
      render = new SimpleTimer(render_time_func);
			render_frame_wait = new SimpleTimer(render_time_func);
			render_script = new SimpleTimer(render_time_func);
			render_flip = new SimpleTimer(render_time_func);
      render_shadmaps = new SimpleTimer(render_time_func);
			render_frame_release = new SimpleTimer(render_time_func);
      render_command_queue = new SimpleTimer(render_time_func);
    }
  }

  //-----------
  // Engine

  static public class Engine
  {
    static bool log_begun = false;
    /// <summary>
    /// Lock object for ConsoleWrite; every writer enters the Monitor on this same string instance.
    /// </summary>
    static string lock_name = "console_write_lock";

    static public int ScreenWidth { get; private set; }
    static public int ScreenHeight { get; private set; }
    static public bool fullscreen { get; private set; }

    static public RandomNumberGenerator random;
		static public InputSystem input;
    static public SoundSystem sound;
    static public AssetBank assets;
		static public RenderSystem render;
    static public GameObject objects;
    static public TriggerAndEventSystem triggers;
    static public CollisionSystem collision;
    static public SystemTimers timers;
    static public string data_path = "";
    static public string shader_path = "";
    static public ClockCollection clocks;
    static public ClockCollection render_clocks;
    /// <summary>
    /// Sum of every CpuLoop's loop_delta; as a uint it wraps past uint.MaxValue.
    /// </summary>
    static public uint total_time;
    static public string platform = "generic";
    static public string game_name = "with the love";
    static public uint min_cpu_loop_delta, max_cpu_loop_delta;

    static public bool debug;
    static public string logfile;
    /// <summary>
    /// Step mode takes effect only while debug is also true; CpuLoop consumes step_frame to advance
    /// one step.
    /// </summary>
    static public bool step_mode_on;
    static public uint step_mode_frame_len;
    static public bool step_frame;
    static public bool resized { get; private set; }
    
    static public Thread cpu_thread;
    static public List<RenderObject> render_queue;


    /// <summary>
    /// The clocks are created before SystemTimers because the timers are bound to the clocks'
    /// GetRawElapsedTime methods.
    /// </summary>
    static Engine()
    {
			input = new InputSystem();
      sound = new SoundSystem();
      assets = new AssetBank();
			render = new RenderSystem();
      objects = new GameObject();
      collision = new CollisionSystem();
			objects.name = "head";
			triggers = new TriggerAndEventSystem();
      random = new RandomNumberGenerator();

      ScreenWidth = 640;
      ScreenHeight = 480;

      clocks = new ClockCollection();
      render_clocks = new ClockCollection();
      timers = new SystemTimers(
        clocks.GetRawElapsedTime,
        render_clocks.GetRawElapsedTime
        );

      render_queue = new List<RenderObject>();

      SetLoadingProgressCB(render.BaseLoadingProgressCB);

      // Defaults: a CPU frame lasts at least 8 ms, 32 is handed to the clocks as the maximum loop
      // delta, and one step-mode frame is 8 ms.
      min_cpu_loop_delta = 8;
      max_cpu_loop_delta = 32;
      clocks.SetMaxLoopDelta(max_cpu_loop_delta);

      step_mode_frame_len = min_cpu_loop_delta;

      hw_get_platform(ref platform);
    }


    static public void GarbageCollect()
    {
      DebugConsoleWriteLine("Starting garbage collection...");
      render.GarbageCollect();
			System.GC.Collect();
      DebugConsoleWriteLine("Done garbage collection...");
    }

    static public void ConsoleWrite(string text)
    {
      // The first call, finding log_begun false, prefixes a separator and a timestamped start
      // header, then sets the flag so later calls skip it.
      if (log_begun == false)
      {
        text = "\n\n\n----------\n" + DateTime.Now + ": dorneno Engine Log Start...\n" + text;
        log_begun = true;
      }

      bool lockWasTaken = false;
      try
      {
        // The ref flag lets finally release the lock only if it was taken, even when the write
        // throws.
        System.Threading.Monitor.Enter(lock_name, ref lockWasTaken);

        // With no log file set, output goes to the console; otherwise it is appended, and
        // AppendAllText creates the file if it is missing.
        if (string.IsNullOrEmpty(logfile))
        {
          Console.Write(text);
        }
        else
        {
          File.AppendAllText(logfile, text);
        }
      }
      finally
      {
        if (lockWasTaken)
          System.Threading.Monitor.Exit(lock_name);
      }
    }

    /// <summary>
    /// The timestamp, text and newline are written by three separate ConsoleWrite calls, each
    /// taking the lock on its own.
    /// </summary>
    static public void ConsoleWriteLine(string text)
    {
      ConsoleWrite(DateTime.Now + ": ");
      ConsoleWrite(text);
      ConsoleWrite("\n");
    }

    static public void ConsoleWriteException(Exception e)
    {
      ConsoleWriteLine("Exception: Description: " + e.ToString());
      ConsoleWriteLine("Exception: Callstack:   " + e.StackTrace);
    }

    static public void DebugConsoleWrite(string text)
    {
      if (debug == true)
        ConsoleWrite(text);
    }

    static public void DebugConsoleWriteLine(string text)
    {
      if (debug == true)
        ConsoleWriteLine(text);
    }

    static public int Setup_SetLogfile(string filename)
    {
      logfile = filename;
      return 0;
    }

    static public int Setup_SetGameName(string name)
    {
      game_name = name;
      return 0;
    }

    static public int Setup_SetFullscreen(bool on)
    {
      fullscreen = on;
      return 0;

    }

		static public int Setup_SetScreenSize(int width, int height)
    {
      ScreenWidth = width;
			ScreenHeight = height;
			render.UpdateScreenSize(); // update match in render system for viewport matrix
			return 0;
    }

    /// <summary>
    /// Same as Setup_SetScreenSize, but it also sets resized, which this class only ever sets to
    /// true.
    /// </summary>
    static public int Resize_Screen(int width, int height)
    {
      Setup_SetScreenSize(width, height);
      resized = true;
      return 0;
    }

		static public int Setup_SetPath(string data_path, string shader_path)
    {
      Engine.data_path = data_path;
      Engine.shader_path = shader_path;
      
      return 0;
    }

    /// <summary>
    /// Lower bound for a CpuLoop frame; the loop sleeps until its cpu timer reaches this many ms.
    /// </summary>
    static public int Setup_SetMinCpuLoopDelta(uint msec)
    {
      min_cpu_loop_delta = msec;
      return 0;
    }

		static public int Setup_SetMaxCpuLoopDelta(uint msec)
		{
			max_cpu_loop_delta = msec;
      clocks.SetMaxLoopDelta(max_cpu_loop_delta);
			return 0;
		}

		/// <summary>
		/// hw_setup first replaces both paths with fixed values. data_path then becomes the root
		/// for sound banks and assets, so banks loaded before this resolve against the sound
		/// system's default root.
		/// </summary>
		static public int Setup()
    {
      hw_setup();

      // hand off to other initialization functions to set their defaults
      sound.SetRootPath(data_path);
			aldeTor.Assets.Asset.SetRootPath(data_path);
      return 0;
    }

    /// <summary>
    /// Returns -1 right after render setup if the render system reports an error, leaving input,
    /// sound and the clock unstarted; otherwise returns 0.
    /// </summary>
    static public int Initialize()
    {
			hw_initialize();
			render.Initialize();
			if (render.error != RenderSystemError.None)
				return -1;
      input.Initialize();
      sound.Initialize();

      // start the basic timer
      clocks.Start();
      return 0;
    }

    /// <summary>
    /// Queues an Exit command for the render thread, then blocks this thread for 500 ms before
    /// returning.
    /// </summary>
    static public void Final()
    {
      uint render_com_id;
      render.render_thread_command_queue.AddCommand(out render_com_id, true, true, RenderThreadCommandType.Exit);
      Thread.Sleep(500);
    }
    /// <summary>
    /// Asks the render loop to start only when the render thread is not already in it, then runs
    /// one CPU frame.
    /// </summary>
    static public void Loop()
    {
      if (render.render_thread_state != RenderThreadState.InRenderLoop)
      {
        uint render_com_id;
        render.render_thread_command_queue.AddCommand(out render_com_id, true, true, RenderThreadCommandType.StartRenderLoop);
      }

			CpuLoop();
    }

    static public void CpuLoop()
    {
			uint loop_delta;

			if ((debug == false) || (step_mode_on == false))
			{
				// normal loop
				clocks.Loop();
			}
			else
			{
        // step_mode is on, so small increment instead of real time
        uint step_mode_slow_frame_len;
				// Each step_frame request yields one frame of step_mode_frame_len. Other frames
				// pass 0, so the systems still run but no time elapses. Example: with the default
				// of 8, setting step_frame advances the clock by 8 once, and later frames advance
				// it by 0.
				if (step_frame == true)
				{
					// do a frame
					step_frame = false;
					step_mode_slow_frame_len = step_mode_frame_len;
				}
				else
				{
					// skip a frame
					step_mode_slow_frame_len = 0;
				}
        clocks.Loop(true, step_mode_slow_frame_len);
			}

      // This delta drives every subsystem for the frame.
      loop_delta = clocks.GetLoopDelta("default");
      total_time += loop_delta;

      // hw_loop runs before the cpu timer starts, so its wait is not counted toward the minimum
      // frame length.
      hw_loop(loop_delta);

      // The sleep loop at the end reads this timer, so the render-frame wait and all the updates
      // count toward min_cpu_loop_delta.
      timers.cpu.Start();
      timers.cpu_frame_wait.Start();

			// wait for render frame
			render.GetCpuRenderFrame();

			// continue and process events and objects
      timers.cpu_frame_wait.Stop();

      // clear out render queue
      render.render_queue.Clear();

      timers.input.Start();
      input.Loop(loop_delta);
      timers.input.Stop();

      timers.obj.Start();
      // The counter is zeroed before the objects update and copied afterwards, so the last-frame
      // value that GetDebugCounters reports covers one whole object pass.
      GameObject.dbg_update_calls = 0;
      objects.KidsLoop(loop_delta);
      GameObject.dbg_update_calls_last_frame = GameObject.dbg_update_calls;
      timers.obj.Stop();

      timers.col.Start();
      collision.Loop(loop_delta);
      timers.col.Stop();

      // ages the triggers and drops the events marked dead this frame
      triggers.Loop(loop_delta);


      // copy render commands to cpu frame
      timers.render_queue.Start();
      // The queue was cleared at the start of the frame; it is copied into the CPU render frame
      // here, before that frame is released below.
      render.render_queue.AddToRenderFrame(render.cpu_frame);
			timers.render_queue.Stop();

			// sound loop
      timers.sound.Start();
			sound.Loop(loop_delta);
      timers.sound.Stop();

			// set up render frame
      render.ReleaseCpuRenderFrame();

			// garbage collect?
      timers.garbage_collect.Start();
      timers.garbage_collect.Stop();

      // start next frame
      render.Loop(loop_delta);


      // burn up remaining time
      while (timers.cpu.GetCurrentElapsedTime() < min_cpu_loop_delta)
      {
        // Sleeps in 1 ms slices until the frame has lasted min_cpu_loop_delta. With the default of
        // 8 and 3 ms of work, it sleeps about 5 times.
        Thread.Sleep(1);
      }

      timers.cpu.Stop();
    }

    /// <summary>
    /// Reads main_func and main_args, which Go assigns before starting this thread.
    /// </summary>
    static public void CpuThread()
    {
      main_func(main_args);
    }
    static public void Go(MainFunc main, string[] args, bool use_threaded_rendering)
    {
			render.use_render_thread = use_threaded_rendering;
			if (render.use_render_thread == true)
			{
				// Set before the CPU thread starts, so the spin below holds this thread until the
				// state moves off Wait.
				render.render_thread_state = RenderThreadState.Wait;
				// kick off cpu thread
				main_func = main;
				main_args = args;
				cpu_thread = new Thread(new ThreadStart(CpuThread));
				cpu_thread.Start();

				// wait for initialization
				while (render.render_thread_state == RenderThreadState.Wait)
				{
					Thread.Sleep(1);
				}

        // this thread becomes the render thread
        render.RenderThread();
			}
			else
			{
				// run as normal without render thread
				main(args);
			}
		}

    /// <summary>
    /// Appends to text instead of replacing it; a null text starts out empty.
    /// </summary>
    static public void GetDebugCounters(ref string text)
    {
      if (text == null)
        text = "";
      text += clocks.GetLoopDelta("default").ToString() +
        "\ncpu  " + timers.cpu.elapsed_time.ToString() +
        "\ncpfw " + timers.cpu_frame_wait.elapsed_time.ToString() +
        "\ninp  " + timers.input.elapsed_time.ToString() +
        "\nsnd  " + timers.sound.elapsed_time.ToString() +
        "\nobj  " + timers.obj.elapsed_time.ToString() +
        "\ncol  " + timers.col.elapsed_time.ToString() +
        "\nrqu  " + timers.render_queue.elapsed_time.ToString() +
        "\ngc   " + timers.garbage_collect.elapsed_time.ToString() +

        "\nrnd " + timers.render.elapsed_time.ToString() +
        "\nrcom " + timers.render_command_queue.elapsed_time.ToString() +
        "\nrnfw " + timers.render_frame_wait.elapsed_time.ToString() +
        "\nrscr " + timers.render_script.elapsed_time.ToString() +
        "\nflip " + timers.render_flip.elapsed_time.ToString() +
        "\nshad " + timers.render_shadmaps.elapsed_time.ToString() +
        "\nrnfr " + timers.render_frame_release.elapsed_time.ToString() +

        "\nfrms " + render.counters_last_frame.frames.ToString() +
        "\nlfrs " + render.counters_last_frame.long_frames.ToString() +
        "\nFrme   " + render.last_gpu_frame_index.ToString() +
        "\nDraws  " + render.counters_last_frame.draw_calls.ToString() +
        "\nTris   " + render.counters_last_frame.triangles.ToString() +
        "\nSprts  " + render.counters_last_frame.sprites.ToString() +
        "\nTmaps  " + render.counters_last_frame.tilemaps.ToString() + " - " + render.counters_last_frame.tilemap_tiles + " - " + render.counters_last_frame.tilemap_rebuilds.ToString() +
        "\nTexts  " + render.counters_last_frame.texts.ToString() + " - " + render.counters_last_frame.text_chars +
        "\nLights " + render.counters_last_frame.lights.ToString() + " - Amb: " + render.counters_last_frame.ambient_lights + " - Dir: " + render.counters_last_frame.dir_lights + " - Pnt: " + render.counters_last_frame.point_lights + " - Spt: " + render.counters_last_frame.spot_lights +

        "\nObjs " + GameObject.dbg_update_calls_last_frame.ToString() +
        "\nMem  " + System.GC.GetTotalMemory(false).ToString() +

				"\nilps " + input.counters.loops.ToString() +
				"\nevtp " + input.counters.event_polls.ToString() +
        "\nevts " + input.counters.input_events_processed.ToString()
        ;
    }


    static public void SetLoadingProgressCB(LoadingProgressCB callback)
    {
      ProgressCB = callback;
    }

    static public void ResetLoadProgress()
    {
      load_progress = 0;
      load_ticks = 0;
    }

    /// <summary>
    /// Caps progress at 1, so 0.9 plus 0.25 gives 1 rather than 1.15. When a callback is set, it is
    /// queued on the render command queue with the progress and the tick count. Ticks then rise and
    /// wrap to 0 once they pass 100000.
    /// </summary>
    static public void UpdateLoadProgress(float increment = 0f)
    {
      load_progress += increment;
      if (load_progress > 1) load_progress = 1;
      if (ProgressCB != null)
      {
        uint render_com_id;
        render.render_thread_command_queue.AddCommand(out render_com_id, true, false, ProgressCB, load_progress, load_ticks);
      }
      load_ticks++;
      if (load_ticks > 100000)
        load_ticks = 0;
    }


    // ------------------------------------------------------------
    // private stuff

    static LoadingProgressCB ProgressCB = null;
		static private int load_ticks = 0;
    static private float load_progress = 0;

    static public string[] main_args;
    static public MainFunc main_func;

    static void hw_get_platform(ref string platform)
    {
			platform = "PSM";
    }

    static void hw_initialize()
    {
    }

    /// <summary>
    /// Overrides any paths given earlier through Setup_SetPath.
    /// </summary>
    static void hw_setup()
    {
      aldeTor.Engine.Setup_SetPath("/Application", "/Application/shaders");
    }

    /// <summary>
    /// Spins in 1 ms sleeps until render.CheckEventsRunning turns false.
    /// </summary>
    static void hw_loop(uint time_delta)
    {

      while (render.CheckEventsRunning == true)
        Thread.Sleep(1);
    }


	}
}
