// Unity'nin yerine geçen kitaplık (stand-in for the Unity engine): ses yalnız kaydedilir, çalınmaz.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] ornekler;
        public int samples => ornekler.Length / channels;
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public static AudioClip Create(string ad, int uzunluk, int kanal, int hz, bool akis) =>
            new AudioClip { name = ad, channels = kanal, frequency = hz, ornekler = new float[uzunluk * kanal] };
        public bool SetData(float[] veri, int baslangic) { Array.Copy(veri, 0, ornekler, baslangic, Math.Min(veri.Length, ornekler.Length - baslangic)); return true; }
        public bool GetData(float[] veri, int baslangic) { Array.Copy(ornekler, baslangic, veri, 0, Math.Min(veri.Length, ornekler.Length - baslangic)); return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// No sound plays, and isPlaying stays true until Stop even after a non-looping clip would
        /// have ended, unlike in Unity.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }
}
