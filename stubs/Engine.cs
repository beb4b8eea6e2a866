// Stand-in for the Unity engine: objects, behaviours and their coroutines, and the one entry a host
// needs, a GameObject whose components it creates and whose frames it runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = string.Empty;
    }

    public class Coroutine
    {
        internal readonly IEnumerator routine;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        // A yielded null waits one frame, an AsyncOperation or a WWW until it is done.
        internal bool IsWaiting()
        {
            if (routine.Current is AsyncOperation operation)
                return !operation.isDone;
            if (routine.Current is WWW www)
                return !www.isDone;
            return false;
        }
    }

    public class MonoBehaviour : Object
    {
        readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            if (routine.MoveNext())
                coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutines.Remove(coroutine);
        }

        internal void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutines.Contains(coroutine) && !coroutine.IsWaiting() && !coroutine.routine.MoveNext())
                    coroutines.Remove(coroutine);
            }
        }

        internal void SendMessage(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
                method.Invoke(this, null);
        }
    }

    public class GameObject : Object
    {
        readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        int startedCount;

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.name = name;
            components.Add(component);
            component.SendMessage("Awake");
            return component;
        }

        /// <summary>
        /// One frame of the player loop: Start for components new since the last frame, then Update,
        /// then the coroutines.
        /// </summary>
        public void RunFrame()
        {
            while (startedCount < components.Count)
                components[startedCount++].SendMessage("Start");
            foreach (MonoBehaviour component in components)
                component.SendMessage("Update");
            foreach (MonoBehaviour component in components)
                component.RunCoroutines();
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time
        {
            // Seconds on a stopwatch that starts when this class is first used, read afresh on
            // every call; Unity's Time.time stays fixed through a frame.
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }

    public static class Application
    {
        /// <summary>
        /// Settable here, so a host can choose the project folder; in Unity it is read-only.
        /// </summary>
        public static string dataPath { get; set; }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }
}
