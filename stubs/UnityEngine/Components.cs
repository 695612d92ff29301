// Stand-in for the engine: camera, animator, audio and particle components (no output but logs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject g in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = g.GetComponent<Camera>();
                    if (c != null && c.isActiveAndEnabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // Orthographic projection: the view is 2*orthographicSize high, centred on the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.worldToLocalMatrix.MultiplyPoint(position);
            float x = (p.x / (orthographicSize * aspect) * 0.5f + 0.5f) * Screen.width;
            float y = (p.y / orthographicSize * 0.5f + 0.5f) * Screen.height;
            return new Vector3(x, y, p.z);
        }
    }

    public class Animator : Behaviour
    {
        // Runtime parameters; a copy starts with its own empty set.
        [NonSerialized] Dictionary<string, bool> _bools;
        [NonSerialized] Dictionary<string, float> _floats;

        Dictionary<string, bool> bools { get { return _bools ??= new Dictionary<string, bool>(); } }
        Dictionary<string, float> floats { get { return _floats ??= new Dictionary<string, float>(); } }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class AudioClip : Object
    {
        // Host helper: a blank clip with a name.
        public static AudioClip Create(string name)
        {
            return new AudioClip { name = name };
        }
    }

    public class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1f;

        // Logs "[sound] name" instead of playing.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                return;
            }
            Console.WriteLine("[sound] " + clip.name);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
    }
}
