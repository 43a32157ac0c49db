namespace MIDEVIA
{
    using UnityEngine;

    public class SoundManager : MonoBehaviour
    {
        public static SoundManager Instance
        {
            get; private set;
        }

        private AudioSource audioSource;

        /// <summary>
        /// Instance is set in the constructor, as in MusicManager.
        /// </summary>
        public SoundManager()
        {
            Instance = this;
        }

        public void Start()
        {
            audioSource = GetComponent<AudioSource>();
        }

        public static void PlaySound(string sound)
        {
            // Needs Start to have run first, otherwise audioSource is still null.
            Instance.audioSource.clip = Resources.Load<AudioClip>(sound);
            Instance.audioSource.Play();
        }
    }
}
