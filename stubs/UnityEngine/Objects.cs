// Stand-in for the Unity engine's scene objects: Object, GameObject, Component, MonoBehaviour,
// TextAsset and coroutines. Only the members that the game's scripts and the example host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>Copies a GameObject (as a blank object) under the name "name(Clone)".</summary>
        public static Object Instantiate(Object original)
        {
            var copy = new GameObject(original.name + "(Clone)");
            Console.WriteLine("instantiated " + copy.name);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        /// <summary>Adds the component; a MonoBehaviour gets Awake at once and Start before its first Update.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            components.Add(component);
            Application.components.Add(component);
            var behaviour = component as MonoBehaviour;
            if (behaviour != null) behaviour.Call("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in components)
                if (component is T) return (T)component;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public Animation animation
        {
            get { return gameObject.GetComponent<Animation>(); }
        }

        public AudioSource audio
        {
            get { return gameObject.GetComponent<AudioSource>(); }
        }

        /// <summary>Calls the method of that name, of any access level, on each MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Console.WriteLine(name + ": message " + methodName);
            bool received = false;
            foreach (var component in gameObject.components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (behaviour != null && behaviour.Call(methodName))
                    received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        internal bool Call(string methodName)
        {
            var method = GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null) return false;
            method.Invoke(this, null);
            return true;
        }

        /// <summary>Runs the routine at once to its first yield; the frame loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutine.Step();
            if (!coroutine.isDone) Application.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>A running routine: null resumes next frame, WaitForSeconds after that time, a Coroutine once it has ended.</summary>
    public sealed class Coroutine
    {
        readonly IEnumerator routine;
        float waitSeconds;
        internal bool isDone;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal void Step()
        {
            if (!routine.MoveNext())
            {
                isDone = true;
                return;
            }
            var wait = routine.Current as WaitForSeconds;
            waitSeconds = wait == null ? 0f : wait.seconds;
        }

        internal void Resume(float deltaTime)
        {
            var inner = routine.Current as Coroutine;
            if (inner != null && !inner.isDone) return;
            waitSeconds -= deltaTime;
            if (waitSeconds > 0f) return;
            Step();
        }
    }
}
