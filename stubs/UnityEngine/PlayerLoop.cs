// Stand-in for the Unity engine's player loop (UnityEngine): behaviours woken, updated and drawn each
// frame, coroutines, and the clocks, all on simulated time stepped by the host program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        internal void Wake()
        {
            Live.Add(this);
            Call("Awake");
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }

        /// <summary>Runs the routine at once up to its first yield, then once a frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            PlayerLoop.Coroutines.Add(co);
            co.Step();
            return co;
        }
    }

    public sealed class Coroutine
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private float _resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool Done => _stack.Count == 0 || !_owner;

        /// <summary>Advances to the next yield that waits; a yielded routine runs before its caller goes on.</summary>
        internal void Step()
        {
            if (Time.time < _resumeAt) return;
            while (!Done)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        _resumeAt = Time.time + wait.Seconds;
                        return;
                    default:
                        return;
                }
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static double realtimeSinceStartupAsDouble { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>The host program's side of the engine: one call steps one frame.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>Coroutines that have not run to their end.</summary>
        public static int RunningCoroutines => Coroutines.Count;

        /// <summary>Advances the clocks, then runs Update, OnGUI and the coroutines once.</summary>
        public static void Step(float deltaTime)
        {
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartupAsDouble += deltaTime;

            MonoBehaviour.Live.RemoveAll(b => !b);
            foreach (MonoBehaviour b in MonoBehaviour.Live.ToArray())
                if (b && b.enabled && b.gameObject.activeInHierarchy)
                    b.Call("Update");

            GUI.BeginFrame();
            foreach (MonoBehaviour b in MonoBehaviour.Live.ToArray())
                if (b && b.enabled && b.gameObject.activeInHierarchy)
                    b.Call("OnGUI");

            foreach (Coroutine co in Coroutines.ToArray())
                co.Step();
            Coroutines.RemoveAll(c => c.Done);
        }
    }
}
