// Stand-in for the Unity engine (player loop and Time): host/test entry that runs one frame on a fake clock: loads, FixedUpdate, Start, the SDK stand-ins' answers, Update, coroutines, Invoke, LateUpdate, OnGUI, end-of-frame destroys.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_Realtime, s_FixedTime, s_LevelLoadTime;
        internal static float s_TimeScale = 1f, s_FixedDeltaTime = 0.02f, s_SmoothDeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixed;

        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float fixedDeltaTime { get { return s_FixedDeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f) { Debug.LogError("Time.timeScale cannot be negative."); return; }
                s_TimeScale = value;
            }
        }
        public static float realtimeSinceStartup { get { return s_Realtime; } }
        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
        public static int frameCount { get { return s_FrameCount; } }

        internal static void Advance(float dt)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = dt;
            s_UnscaledTime += dt;
            s_Realtime += dt;
            s_DeltaTime = dt * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDeltaTime = s_FrameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }
        internal static void OnLevelLoaded() { s_LevelLoadTime = s_Time; }
        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_Realtime = s_FixedTime = s_LevelLoadTime = s_SmoothDeltaTime = 0f;
            s_TimeScale = 1f; s_FixedDeltaTime = 0.02f;
            s_FrameCount = 0; s_InFixed = false;
        }
    }

    /// Host and tests only: runs frames of the engine stand-in and sends application events to the scripts.
    public static class PlayerLoop
    {
        public const float DefaultDeltaTime = 1f / 60f;
        internal static bool s_InFrame;
        static float s_FixedAccumulator;
        static readonly System.Collections.Generic.List<Action> s_Answers = new System.Collections.Generic.List<Action>();

        /// For the SDK stand-ins: runs an answer on the next frame, before the scripts' Update, as an SDK's own update delivers it.
        internal static void Later(Action answer) { s_Answers.Add(answer); }

        /// True once Application.Quit was called and not cancelled by a script's OnApplicationQuit.
        public static bool QuitRequested { get { return Application.s_QuitRequested; } }

        public static void RunFrame() { RunFrame(DefaultDeltaTime); }

        /// Runs one frame that advances the clock by deltaTime seconds (game time by deltaTime * Time.timeScale).
        public static void RunFrame(float deltaTime)
        {
            if (s_InFrame) throw new InvalidOperationException("PlayerLoop.RunFrame called from inside a frame.");
            SceneManager.EnsureInit();
            s_InFrame = true;
            try
            {
                Time.Advance(deltaTime);
                Input.BeginFrame();
                AsyncOps.TickAll();

                s_FixedAccumulator += Time.s_DeltaTime;
                for (int steps = 0; s_FixedAccumulator >= Time.s_FixedDeltaTime && steps < 64; steps++)
                {
                    s_FixedAccumulator -= Time.s_FixedDeltaTime;
                    Time.s_FixedTime += Time.s_FixedDeltaTime;
                    Time.s_InFixed = true;
                    try
                    {
                        World.RunStarts();
                        World.CallAll(Msg.FixedUpdate);
                        Coroutines.s_FixedStep++;
                        Coroutines.Resume(Coroutine.Wait.Fixed);
                    }
                    finally { Time.s_InFixed = false; }
                }
                if (s_FixedAccumulator > Time.s_FixedDeltaTime) s_FixedAccumulator = 0f;

                World.RunStarts();
                Action[] answers = s_Answers.ToArray();
                s_Answers.Clear();
                foreach (Action answer in answers)
                {
                    try { answer(); } catch (Exception e) { Debug.LogException(e); }
                }
                World.CallAll(Msg.Update);
                Coroutines.Resume(Coroutine.Wait.Frame);
                Invokes.Run();
                World.RunStarts();
                World.CallAll(Msg.LateUpdate);
                World.CallAll(Msg.OnGUI);
                Coroutines.Resume(Coroutine.Wait.EndOfFrame);
                World.ProcessDestroys();
                Coroutines.Compact();
                World.Compact();
            }
            finally { s_InFrame = false; }
        }

        /// Runs frames until the given seconds of unscaled time have passed.
        public static void RunFor(float seconds, float deltaTime = DefaultDeltaTime)
        {
            for (float t = 0f; t < seconds - 1e-6f; t += deltaTime) RunFrame(deltaTime);
        }

        public static void SendApplicationPause(bool paused)
        {
            World.SendToAll(Msg.OnApplicationPause, paused);
            if (paused) PlayerPrefs.Save();
        }
        public static void SendApplicationFocus(bool focused) { World.SendToAll(Msg.OnApplicationFocus, focused); }
        public static void SendApplicationQuit()
        {
            World.SendToAll(Msg.OnApplicationQuit, null);
            PlayerPrefs.Save();
        }

        /// Test/host switch for Application.internetReachability.
        public static void SetInternetReachability(NetworkReachability value) { Application.s_Reachability = value; }

        /// Destroys every object of every scene (also DontDestroyOnLoad) at once, leaves one empty active scene
        /// and resets Time, pending invokes, coroutines, loads, input, IMGUI presses, cached resources and the quit flag.
        public static void ResetWorld()
        {
            if (s_InFrame) throw new InvalidOperationException("PlayerLoop.ResetWorld called from inside a frame.");
            World.DestroyEverything();
            Coroutines.Clear();
            Invokes.Clear();
            s_Answers.Clear();
            AsyncOps.Clear();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            GUI.Press(null);
            Screen.Reset();
            Resources.Reset();
            PlayerPrefs.Reload();
            Application.Reset();
            s_FixedAccumulator = 0f;
        }
    }
}
