// Stand-in for the engine: time, input fed by the host, the screen and the application.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This follows the host's dt rather than the wall clock that Unity reads.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public enum KeyCode
    {
        Escape,
        A, S,
    }

    public enum DeviceOrientation
    {
        Portrait, LandscapeLeft,
    }

    public enum NetworkReachability
    {
        ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork,
    }

    /// <summary>
    /// A key pressed or a tap made by the host counts as down during the next frame only.
    /// </summary>
    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> _down = new HashSet<KeyCode>();
        internal static bool tapped;
        static bool _mouseDown;

        public static Vector3 mousePosition { get; internal set; }
        public static DeviceOrientation deviceOrientation { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only button 0, set by Engine.Tap, ever reads as down here, whereas Unity reports
            // buttons 0 to 2 from the mouse.
            return button == 0 && _mouseDown;
        }

        internal static void BeginFrame()
        {
            _down = new HashSet<KeyCode>(pressed);
            pressed.Clear();
            _mouseDown = tapped;
            tapped = false;
        }

        internal static void EndFrame()
        {
            _down.Clear();
            _mouseDown = false;
        }

        internal static void Reset()
        {
            pressed.Clear();
            EndFrame();
            tapped = false;
            mousePosition = Vector3.zero;
            deviceOrientation = DeviceOrientation.Portrait;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        /// <summary>
        /// fullscreen is ignored here, unlike Unity, which applies it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        /// <summary>
        /// This is fixed at true here, whereas Unity gives true only inside the editor.
        /// </summary>
        public static bool isEditor { get { return true; } }
        public static bool isPlaying { get { return true; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[url] " + url);
        }

        /// <summary>
        /// Sends OnApplicationPause and OnApplicationQuit to the active behaviours, then ends the
        /// host's loop.
        /// </summary>
        public static void Quit()
        {
            Engine.Broadcast("OnApplicationPause", false, true);
            Engine.Broadcast("OnApplicationQuit", false);
            Engine.quitRequested = true;
        }
    }
}
