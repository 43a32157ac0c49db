/*
 * Registers this transform with WindowManager under TargetId, which defaults to "Main", when Start
 * runs.
 */
namespace MIDEVIA
{
    using UnityEngine;

    public class RegisterWindowTarget : MonoBehaviour
    {
        public string TargetId = "Main";

        private void Start()
        {
            WindowManager.Instance.RegisterTarget(TargetId, transform);
        }
    }
}
