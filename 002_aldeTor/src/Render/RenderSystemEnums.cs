/*
 * Enumerations for the render system and its thread: an error code, the states of a render-thread
 * command, the command kinds, and the thread's own states. Each enum starts at 0 with None, Idle
 * or Wait, so a new field holds that value.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.TileMaps;

namespace aldeTor.Render
{
    public enum RenderSystemError
    {
        None = 0,
        Init_Failed,
    }

    public enum RenderThreadCommandState
    {
        Idle = 0,
        Submitted,
        Executed
    }

    public enum RenderThreadCommandType
    {
        None = 0,
        InitializeAsset,
        DisposeAsset,
        DoLoadingProgressCB,
        StartRenderLoop,
        StopRenderLoop,
        Purge,
        Exit,
    }

    public enum RenderThreadState
    {
        Wait = 0,
        ThreadStart,
        Initializing,
        Idle,
        InLoadinProgressCB,
        InRenderLoop,
        Exited,
        Error
    }
}
