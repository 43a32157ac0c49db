/*
 * Pools prefab instances so they can be reused instead of destroyed. The static PopInstance and
 * PushInstance forward to the instance set in Awake. Each prefab keys a list of every instance
 * made for it and a list of the free ones. Popped objects take the prefab's rotation, scale and
 * local position and have their IActivatableInstance switched on. Pushed objects are switched off,
 * reparented under the manager and parked at OFFSCREEN. With DontPoolButtons, prefabs containing a
 * Button bypass the pool: pop instantiates a new object and push destroys it.
 */
namespace MIDEVIA
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class PrefabPoolManager : MonoBehaviour
    {
        public static PrefabPoolManager Instance;
        public bool DontPoolButtons;

        /// <summary>
        /// Free objects are parked here, out of view, instead of deactivating their GameObject.
        /// </summary>
        private Vector3 OFFSCREEN = new Vector3(10000, 10000, 0);
        /// <summary>
        /// Every instance the pool created for each prefab, free or in use; entries are only ever
        /// added.
        /// </summary>
        private Dictionary<GameObject, List<GameObject>> instancesLookup = new Dictionary<GameObject, List<GameObject>>();
        /// <summary>
        /// Free instances for each prefab, taken from the front and returned to the back.
        /// </summary>
        private Dictionary<GameObject, List<GameObject>> unusedInstancesLookup = new Dictionary<GameObject, List<GameObject>>();

        private void Awake()
        {
            Instance = this;
        }

        public static void PushInstance(GameObject prefab, GameObject instance)
        {
            Instance.pushInstance(prefab, instance);
        }

        public static GameObject PopInstance(GameObject prefab)
        {
            return Instance.popInstance(prefab);
        }

        private void destroyInstance(GameObject prefab, GameObject instance)
        {
            Destroy(instance);
        }

        private void pushInstance(GameObject prefab, GameObject instance)
        {
            if (DontPoolButtons && prefab.GetComponentInChildren<Button>() != null)
            {
                destroyInstance(prefab, instance);
                return;
            }
            // A push needs an earlier pop of the same prefab, since only popInstance creates the
            // lists.
            List<GameObject> unusedList = unusedInstancesLookup[prefab];
            IActivatableInstance activatableInstance = instance.GetComponentInChildren<IActivatableInstance>();
            if (activatableInstance != null)
            {
                activatableInstance.SetActive(false);
            }
            instance.transform.SetParent(this.transform);
            instance.transform.position = OFFSCREEN;
            unusedList.Add(instance);
        }

        private GameObject createInstance(GameObject prefab)
        {
            // This unpooled path records the object in neither list; under the same Button check,
            // pushing it later destroys it.
            GameObject newInstance = Object.Instantiate(prefab, OFFSCREEN, Quaternion.identity);
            newInstance.transform.rotation = prefab.transform.rotation;
            newInstance.transform.localScale = prefab.transform.localScale;
            newInstance.transform.localPosition = prefab.transform.localPosition;
            newInstance.SetActive(true);
            IActivatableInstance activatableInstance = newInstance.GetComponentInChildren<IActivatableInstance>();
            if (activatableInstance != null)
            {
                activatableInstance.SetActive(true);
            }
            return newInstance;
        }

        private GameObject popInstance(GameObject prefab)
        {
            if (DontPoolButtons && prefab.GetComponentInChildren<Button>() != null)
            {
                return createInstance(prefab);
            }

            List<GameObject> unusedList;
            List<GameObject> instances;
            // Both dictionaries are filled together, so checking one key covers both.
            if (unusedInstancesLookup.ContainsKey(prefab))
            {
                unusedList = unusedInstancesLookup[prefab];
                instances = instancesLookup[prefab];
            }
            else
            {
                unusedList = new List<GameObject>();
                unusedInstancesLookup[prefab] = unusedList;
                instances = new List<GameObject>();
                instancesLookup[prefab] = instances;
            }

            // An empty free list gets one new instance, which the code below then takes like any
            // other. For example, the first pop of a prefab creates, records and returns one
            // object.
            if (unusedList.Count <= 0)
            {
                GameObject newInstance = Object.Instantiate(prefab, OFFSCREEN, Quaternion.identity);
                instances.Add(newInstance);
                unusedList.Add(newInstance);
                newInstance.SetActive(true);
            }

            GameObject instance = unusedList[0];
            unusedList.RemoveAt(0);
            // Reset on every pop so a reused object doesn't keep its last user's transform; a
            // previously pushed object is still parented to the manager here.
            instance.transform.rotation = prefab.transform.rotation;
            instance.transform.localScale = prefab.transform.localScale;
            instance.transform.localPosition = prefab.transform.localPosition;
            IActivatableInstance activatableInstance = instance.GetComponentInChildren<IActivatableInstance>();
            if (activatableInstance != null)
            {
                activatableInstance.SetActive(true);
            }

            return instance;
        }
    }
}
