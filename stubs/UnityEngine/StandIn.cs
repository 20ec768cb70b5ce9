// The stand-in's own host-facing part (not a Unity API): what the host and the tests use to play
// Unity's part - run frames, press keys, set axes, register and load scenes, find objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class StandIn
    {
        // Application.isEditor (true by default); Application.dataPath when set (Assets/ under the
        // current directory otherwise).
        public static bool IsEditor { get; set; } = true;

        // Application.isPlaying (true by default; false for the editor's edit mode).
        public static bool IsPlaying { get; set; } = true;

        public static string DataPath
        {
            get => Application.dataPath;
            set => Application.s_DataPath = value;
        }

        // Debug.Log and LogError are printed to the console when true.
        public static bool LogToConsole { get; set; } = true;

        // Seconds per frame (1/60 by default) and per fixed step (0.02 by default).
        public static float FrameTime
        {
            get => (float)PlayerLoop.s_FrameTime;
            set => PlayerLoop.s_FrameTime = value;
        }

        public static float FixedStep
        {
            get => Time.fixedDeltaTime;
            set => Time.fixedDeltaTime = value;
        }

        // True once Application.Quit was called.
        public static bool HasQuit => Application.s_Quit;

        // Destroys every object and clears time, input, invokes, scenes, log handlers and settings.
        public static void Reset()
        {
            PlayerLoop.Reset();
            Input.Reset();
            Application.s_Quit = false;
            Application.s_DataPath = null;
            Application.ClearLogHandlers();
            IsEditor = true;
            IsPlaying = true;
            LogToConsole = true;
            Time.fixedDeltaTime = 0.02f;
        }

        public static void Frame() => PlayerLoop.Frame();

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                PlayerLoop.Frame();
            }
        }

        // Pressed now and held until KeyUp.
        public static void KeyDown(KeyCode key) => Input.Press(key);

        public static void KeyUp(KeyCode key) => Input.Release(key);

        // Down in the next frame, up in the one after.
        public static void Tap(KeyCode key)
        {
            Input.Press(key);
            Input.s_Taps.Add(key);
        }

        // Held until set again.
        public static void SetAxis(string axis, float value) => Input.s_Axes[axis] = value;

        // The mouse's movement for the next frame only ("Mouse X", "Mouse Y").
        public static void MoveMouse(float dx, float dy)
        {
            Input.s_FrameAxes["Mouse X"] = dx;
            Input.s_FrameAxes["Mouse Y"] = dy;
        }

        // SceneManager.LoadScene(index) builds this scene at the end of the frame.
        public static void RegisterScene(int index, Action build) => PlayerLoop.Scenes[index] = build;

        // Loads a registered scene now: destroys the objects not kept, then builds it.
        public static void LoadScene(int index) => PlayerLoop.LoadScene(index);

        // By name, inactive objects included; the first made wins.
        public static GameObject Find(string name) => PlayerLoop.GameObjects().FirstOrDefault(g => g.name == name);

        public static GameObject[] FindAll(string name) => PlayerLoop.GameObjects().Where(g => g.name == name).ToArray();

        // The object's components, Transform first, whether it is active or not.
        public static Component[] Components(GameObject go) => go.m_Components.Where(c => !c.m_Destroyed).ToArray();

        public static GameObject[] Roots() => PlayerLoop.GameObjects().Where(g => g.transform.parent == null).ToArray();
    }
}
