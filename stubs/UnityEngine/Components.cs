// Stand-in for the Unity engine's animation and audio components. There is no renderer or sound:
// what a player would see or hear prints one line. Every clip is a blank placeholder 1 s long.
using System;

namespace UnityEngine
{
    public class Animation : Component
    {
        const float CLIP_LENGTH = 1f;
        float remaining;

        public bool isPlaying
        {
            get { return remaining > 0f; }
        }

        public bool Play(string animation)
        {
            Console.WriteLine(name + ": play " + animation);
            remaining = CLIP_LENGTH;
            return true;
        }

        public void CrossFade(string animation)
        {
            Console.WriteLine(name + ": crossfade " + animation);
            remaining = CLIP_LENGTH;
        }

        internal void Advance(float deltaTime)
        {
            remaining -= deltaTime;
        }
    }

    /// <summary>Holds the state that the missing controller asset would move to; the host moves it with Play.</summary>
    public class Animator : Component
    {
        string state = "Idle";

        public void SetBool(string name, bool value)
        {
            Console.WriteLine(this.name + ": animator " + name + " = " + value);
        }

        public void Play(string stateName)
        {
            Console.WriteLine(name + ": animator state " + stateName);
            state = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(state);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state)
        {
            this.state = state;
        }

        public float length
        {
            get { return state == null ? 0f : 1f; }
        }

        public bool IsName(string name)
        {
            return state == name;
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;

        public void Play()
        {
            Console.WriteLine(name + ": plays " + clip.name + (loop ? " (loop)" : string.Empty));
        }

        public void Stop()
        {
            Console.WriteLine(name + ": stops");
        }
    }
}
