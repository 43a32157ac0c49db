/*
 * Plays music on this object's AudioSource through static calls that go to a single instance.
 * Loading by name uses a Resources path and replaces the current clip.
 */
namespace MIDEVIA
{
    using UnityEngine;

    public class MusicManager : MonoBehaviour
    {
        public static MusicManager Instance
        {
            get; private set;
        }

        private AudioSource audioSource;

        public MusicManager()
        {
            // Each constructed MusicManager overwrites Instance, so the last one created wins.
            Instance = this;
        }

        public void Start()
        {
            audioSource = GetComponent<AudioSource>();
        }

        public static void PlayMusic(string music)
        {
            PlayMusic(Resources.Load<AudioClip>(music));
        }

        public static void PlayMusic(AudioClip music)
        {
            // Needs Start to have run first, otherwise audioSource is still null.
            Instance.audioSource.clip = music;
            Instance.audioSource.Play();
        }
    }
}
