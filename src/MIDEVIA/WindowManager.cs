namespace MIDEVIA
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Keeps the transforms that windows are opened in, under their target ids.
    /// </summary>
    public class WindowManager : MonoBehaviour
    {
        public static WindowManager Instance;

        public readonly Dictionary<string, Transform> Targets = new Dictionary<string, Transform>();

        private void Awake()
        {
            Instance = this;
        }

        public void RegisterTarget(string id, Transform target)
        {
            Targets[id] = target;
        }
    }
}
