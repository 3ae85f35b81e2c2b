// Stand-in for the Unity engine (not Unity's code): the built-in components that the game's scripts
// use. There is no physics, renderer or sound device: bodies move their transform, the speaker
// writes what it starts playing to the console.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public bool freezeRotation;
        public Vector2 linearVelocity;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void MovePosition(Vector2 targetPosition)
        {
            position = targetPosition;
        }
    }

    public class Animator : Component
    {
        private static readonly Dictionary<int, string> stateNames = new Dictionary<int, string>();

        /// <summary>The state last played, for the host to show.</summary>
        public string playingState { get; private set; }

        public static int StringToHash(string name)
        {
            int hash = StringComparer.Ordinal.GetHashCode(name);
            stateNames[hash] = name;
            return hash;
        }

        public void Play(int stateNameHash)
        {
            playingState = stateNames[stateNameHash];
        }
    }

    public class SpriteRenderer : Component
    {
        public bool flipX;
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

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine($"Speaker {name}: {clip?.name}{(loop ? " (loop)" : "")}");
        }

        public void Stop()
        {
            isPlaying = false;
            Console.WriteLine($"Speaker {name}: stop");
        }

        public void PlayOneShot(AudioClip oneShotClip)
        {
            Console.WriteLine($"Speaker {name}: {oneShotClip.name}");
        }
    }

    public class Canvas : Component
    {
        /// <summary>Nothing to lay out: there is no renderer.</summary>
        public static void ForceUpdateCanvases() { }
    }
}
