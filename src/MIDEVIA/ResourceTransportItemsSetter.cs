namespace MIDEVIA
{
    using DG.Tweening;
    using System.Collections.Generic;
    using UnityEngine;

    /* Design: We have a SpawnedItem prefab that animates across the screen/space. We use
     * DOTween to play an animation per SpawnedItem. All SpawnedItems animations is stored in
     * a single DOTween sequence. Then when the animation is done we delete all SpawnedItems
     * and delete the Sequence.
     * 
     * To make things more performant we use prefab pooling where the SpawnedItem gameobjects
     * are reused again and again instead of creating new instances all the time. When the
     * SpawnedItem is done with its animation we make the prefab unused and use it when we
     * need new SpawnedItems.
     */

    public abstract class ResourceTransportItemsSetter<TData> : MonoBehaviour where TData : IViewData
    {
        public Transform Prefab;

        /// <summary>
        /// Parking spot for pooled transforms that are not in use.
        /// </summary>
        private Vector3 OFFSCREEN = new Vector3(10000, 10000, 10000);

        protected int MaxParallelValueChanges; // Max number of concurrent animations

        protected int NumInstances; // The number of instances of the prefab
        private List<Sequence> sequences = new List<Sequence>(); // List of all our sequences
        private List<Transform> instances; // List of all instances
        private List<Transform> unusedInstances; // List of unsused instances

        abstract protected float DoHandleChangeWithoutAnim(TData data);
        abstract protected float DoPopulateSequence(Sequence seq, Transform instance, TData data);
        abstract protected void OnSendCallback(TData data, double amount);
        abstract protected void OnArrivalCallback(TData data, double amount, bool isLast);

        protected void Start()
        {
            // Builds the whole pool up front. If NumInstances is 0, every item animates without an
            // instance.
            this.instances = new List<Transform>(this.NumInstances);
            this.unusedInstances = new List<Transform>(this.NumInstances);

            for (int i = 0; i < this.NumInstances; i++)
            {
                var newInstance = Instantiate(this.Prefab, this.gameObject.transform.position, Quaternion.identity);
                this.instances.Add(newInstance);
                this.unusedInstances.Add(newInstance);
            }
        }

        /// When e.g., switching windows we want to make room for new animations
        public void ResetInstances()
        {
            foreach (Sequence seq in this.sequences)
            {
                seq.Kill();
            }
            sequences.Clear();
            Debug.Log("Clean animation targets and tweens");
            PushAllUsedInstances();
        }

        /// Put all used instances in the unused stack
        private void PushAllUsedInstances()
        {
            // The Contains check keeps already unused instances from being added to the unused
            // list a second time.
            foreach (var instance in instances)
            {
                if (!unusedInstances.Contains(instance))
                {
                    this.pushInstance(instance);
                }
                else
                {
                    instance.position = OFFSCREEN;
                }
            }
        }

        protected void OnDestroy()
        {
            foreach (Sequence seq in this.sequences)
            {
                seq.Kill();
            }
            sequences.Clear();
            if (this.instances != null)
            {
                foreach (var instance in instances)
                {
                    Destroy(instance.gameObject);
                }
                instances.Clear();
                instances = null;
                this.unusedInstances.Clear();
                this.unusedInstances = null;
            }
        }

        protected virtual int SpawnedItemCount(TData data)
        {
            // Item count is log2 of the amount, clamped to the range 1 to 6. For example, 8 gives
            // 3 and 1000 gives 6. Subclasses that return 0 use the path without animation.
            int result = (int)System.Math.Max(System.Math.Log(data.Amount, 2), 1);
            result = System.Math.Min(result, 6);
            return result;
        }

        private void pushInstance(Transform instance)
        {
            instance.position = OFFSCREEN;
            this.unusedInstances.Add(instance);
        }

        private Transform popInstance()
        {
            // Returns null when the pool is used up. The caller still fires the arrival callback.
            if (this.unusedInstances.Count <= 0)
            {
                return null;
            }

            Transform retInst = this.unusedInstances[0];
            this.unusedInstances.RemoveAt(0);
            retInst.rotation = Quaternion.identity;
            retInst.localScale = Vector3.one;
            // The prefab must have an Image, because its color is reset here.
            retInst.GetComponent<UnityEngine.UI.Image>().color = Color.white;
            retInst.SetParent(gameObject.transform);
            return retInst;
        }

        /// Create e.g. number of coins animations, where each
        /// animation represents a part of the resources sent from source to target
        public void CreateItem(TData resourceData)
        {
            double amount = resourceData.Amount;

            OnSendCallback(resourceData, amount);

            int newItemCount = this.SpawnedItemCount(resourceData);
            if (newItemCount > 0)
            {
                // Split the amount evenly over the items; the last item
                // carries whatever is left.
                double amountEachItem = System.Math.Round(amount / newItemCount);
                double remaining = amount;

                var seq = DOTween.Sequence();
                sequences.Add(seq);

                for (int i = 0; i < newItemCount; ++i)
                {
                    var instance = popInstance();
                    float duration;
                    if (instance == null)
                    {
                        // Without an instance, the arrival happens at the sequence's current end.
                        duration = seq.Duration();
                    }
                    else
                    {
                        duration = DoPopulateSequence(seq, instance, resourceData);
                    }
                    if (i != newItemCount - 1)
                    {
                        // Arrival callbacks are placed at each item's own duration, so the amount
                        // is credited as items land.
                        seq.InsertCallback(duration, () => { OnArrivalCallback(resourceData, amountEachItem, false); });
                        remaining -= amountEachItem;
                    }
                    else
                    {
                        // Last count
                        seq.InsertCallback(duration, () => { OnArrivalCallback(resourceData, remaining, true); });
                    }

                    if (instance != null)
                    {
                        seq.InsertCallback(duration, () => { pushInstance(instance); });
                    }
                }
                seq.AppendCallback(() => { sequences.Remove(seq); });
            }
            else
            {
                var seq = DOTween.Sequence();
                sequences.Add(seq);
                // A random offset between -0.1 s and 0.1 s, so several changes without animation
                // do not all land in the same frame.
                float offset = UnityEngine.Random.Range(0.1f, -0.1f);
                seq.SetDelay(DoHandleChangeWithoutAnim(resourceData) + offset);
                seq.AppendCallback(() => { sequenceDoneWithoutAnim(seq, resourceData); });
            }
        }

        private void sequenceDoneWithoutAnim(Sequence seq, TData resourceData)
        {
            OnArrivalCallback(resourceData, resourceData.Amount, true);
            sequences.Remove(seq);
        }
    }
}
