/*
 * Tests PrefabPoolManager, ResourceTransportItemsSetter and ResourceTransporter through small test
 * types that record what the game calls on them. The pool tests pop copies of a prefab, push them
 * back, and check activation, parking position, reuse order and which copy owns which components.
 * The setter tests use Coins, whose overrides fix the flight time and the no-animation delay and
 * log each send and arrival. They check how an amount is split over flying items and what a reset
 * or destroying the setter does. The transporter test checks the order of the start callback and
 * the moves.
 */
using System.Collections.Generic;
using DG.Tweening;
using MIDEVIA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Pooling and transporting resources, with the caller's own parts that the game hands in.
/// </summary>
public class PoolTests : SceneTest
{
    /// <summary>
    /// Records the pool's SetActive calls and whether Unity destroyed the object, so tests can tell
    /// a reused copy from a destroyed one.
    /// </summary>
    private class Switch : MonoBehaviour, IActivatableInstance
    {
        public bool Active;
        public bool Destroyed;

        public void SetActive(bool active)
        {
            Active = active;
        }

        private void OnDestroy()
        {
            Destroyed = true;
        }
    }

    /// <summary>
    /// One object serves as resource template, source and target, and logs each send and receive in
    /// Moves with the name and amount.
    /// </summary>
    private class Gold : IViewData, IResourceTemplate, IResourceSource, IResourceTarget
    {
        public double Amount { get; set; }
        public string Name { get { return "Gold"; } }
        public List<string> Moves = new List<string>();

        public void SendResources(string name, double amount)
        {
            Moves.Add("sent " + name + " " + amount);
        }

        public void ReceiveResources(string name, double amount)
        {
            Moves.Add("received " + name + " " + amount);
        }
    }

    private class Coins : ResourceTransportItemsSetter<Gold>
    {
        public bool Animate = true;
        public float Stagger;
        public List<string> Calls = new List<string>();
        public List<Transform> Flying = new List<Transform>();

        public Coins()
        {
            NumInstances = 2;
        }

        protected override int SpawnedItemCount(Gold data)
        {
            // With Animate false no items are spawned, which sends CreateItem down the
            // no-animation path.
            return Animate ? base.SpawnedItemCount(data) : 0;
        }

        protected override float DoHandleChangeWithoutAnim(Gold data)
        {
            // The delay in seconds before the whole amount is credited when no item flies.
            return 0.5f;
        }

        protected override float DoPopulateSequence(Sequence seq, Transform instance, Gold data)
        {
            Flying.Add(instance);
            // Each item's flight takes 0.3 s plus Stagger per earlier item. With Stagger 0.15, the
            // first item lands at 0.3 s and the second at 0.45 s.
            return 0.3f + Stagger * (Flying.Count - 1);
        }

        protected override void OnSendCallback(Gold data, double amount)
        {
            Calls.Add("send " + amount);
        }

        protected override void OnArrivalCallback(Gold data, double amount, bool isLast)
        {
            Calls.Add(amount + (isLast ? " last" : string.Empty));
        }
    }

    /// <summary>
    /// Builds a Coin prefab with an Image and a Coins setter that uses it. It then runs one 0.02 s
    /// frame so the new components start before the test uses them.
    /// </summary>
    private static Coins coins()
    {
        GameObject coin = new GameObject("Coin");
        coin.AddComponent<Image>();
        Coins setter = new GameObject("Coins").AddComponent<Coins>();
        setter.Prefab = coin.transform;
        Host.RunFrame(0.02f);
        return setter;
    }

    [Fact]
    public void PrefabPoolManagerParksPushedInstancesAndPopsThemAgain()
    {
        PrefabPoolManager pool = new GameObject("Pool").AddComponent<PrefabPoolManager>();
        GameObject prefab = new GameObject("Prefab");
        prefab.AddComponent<Switch>();
        prefab.transform.localPosition = new Vector3(1, 2, 3);

        GameObject first = PrefabPoolManager.PopInstance(prefab);
        Assert.NotSame(prefab, first);
        Assert.True(first.GetComponent<Switch>().Active);
        PrefabPoolManager.PushInstance(prefab, first);
        Assert.False(first.GetComponent<Switch>().Active);
        // A pushed copy is deactivated, moved under the pool object and parked far off screen at
        // (10000, 10000, 0).
        Assert.Same(pool.transform, first.transform.parent);
        Assert.Equal(new Vector3(10000, 10000, 0), first.transform.position);

        // Popping again reuses the parked copy and restores the prefab's local position.
        Assert.Same(first, PrefabPoolManager.PopInstance(prefab));
        Assert.True(first.GetComponent<Switch>().Active);
        Assert.Equal(new Vector3(1, 2, 3), first.transform.localPosition);
    }

    [Fact]
    public void PrefabPoolManagerGrowsAnEmptyPoolAndHandsOutTheOldestFirst()
    {
        new GameObject("Pool").AddComponent<PrefabPoolManager>();
        GameObject prefab = new GameObject("Prefab");
        // Pushing for a prefab the pool has never popped throws, since no pool exists for that
        // prefab yet.
        Assert.Throws<KeyNotFoundException>(() => PrefabPoolManager.PushInstance(prefab, new GameObject()));

        GameObject first = PrefabPoolManager.PopInstance(prefab);
        GameObject second = PrefabPoolManager.PopInstance(prefab);
        Assert.NotSame(first, second);
        PrefabPoolManager.PushInstance(prefab, second);
        PrefabPoolManager.PushInstance(prefab, first);

        // second was pushed first and is handed out first, so pushed copies come back in the order
        // they were pushed.
        Assert.Same(second, PrefabPoolManager.PopInstance(prefab));
    }

    [Fact]
    public void PrefabPoolManagerHandsOutCopiesBoundToTheirOwnParts()
    {
        new GameObject("Pool").AddComponent<PrefabPoolManager>();
        GameObject prefab = new GameObject("Prefab");
        Image image = prefab.AddComponent<Image>();
        prefab.AddComponent<ImageSpriteSetter>();
        Sprite coin = new Sprite();

        GameObject copy = PrefabPoolManager.PopInstance(prefab);
        copy.GetComponent<ImageSpriteSetter>().Data.Value = coin;

        // Setting the sprite through the copy's setter changes only the copy's Image; the prefab's
        // Image keeps no sprite.
        Assert.Same(coin, copy.GetComponent<Image>().sprite);
        Assert.Null(image.sprite);
    }

    [Fact]
    public void PrefabPoolManagerCreatesAndDestroysButtonsWhenAskedNotToPoolThem()
    {
        PrefabPoolManager pool = new GameObject("Pool").AddComponent<PrefabPoolManager>();
        pool.DontPoolButtons = true;
        GameObject prefab = new GameObject("Prefab");
        prefab.AddComponent<Switch>();
        new GameObject("Button").AddComponent<Button>().transform.SetParent(prefab.transform);

        GameObject first = PrefabPoolManager.PopInstance(prefab);
        Assert.True(first.GetComponent<Switch>().Active);
        PrefabPoolManager.PushInstance(prefab, first);

        // Unity's overloaded == makes a destroyed component compare equal to null, which
        // Assert.Null would not see.
        Assert.True(first.GetComponent<Switch>() == null);
        // With DontPoolButtons set, a prefab with a Button child is destroyed on push, and the
        // next pop makes a fresh copy.
        Assert.NotSame(first, PrefabPoolManager.PopInstance(prefab));
    }

    [Fact]
    public void CreateItemSplitsTheAmountOverFlyingItemsAndCreditsTheRestLast()
    {
        Coins setter = coins();

        setter.CreateItem(new Gold { Amount = 100 });
        Assert.Equal(new[] { "send 100" }, setter.Calls);
        RunFor(0.4f);

        // Five arrivals of 17 and a last one of 15 add up to 100, and only the last is flagged.
        // All of them land within 0.4 s, since each flight takes 0.3 s.
        Assert.Equal(new[] { "send 100", "17", "17", "17", "17", "17", "15 last" }, setter.Calls);
    }

    [Fact]
    public void CreateItemWithoutAnimationCreditsTheWholeAmountAfterTheDelay()
    {
        Coins setter = coins();
        setter.Animate = false;

        setter.CreateItem(new Gold { Amount = 8 });
        RunFor(0.38f);
        // 0.38 s is before the 0.5 s delay and 0.68 s is after it, when the full 8 arrives flagged
        // as last.
        Assert.Equal(new[] { "send 8" }, setter.Calls);
        RunFor(0.3f);

        Assert.Equal(new[] { "send 8", "8 last" }, setter.Calls);
    }

    [Fact]
    public void ResetInstancesAfterTheFirstArrivalStopsTheFlightAndParksEachItemOnce()
    {
        Coins setter = coins();
        setter.Stagger = 0.15f;

        setter.CreateItem(new Gold { Amount = 100 });
        RunFor(0.34f);
        setter.ResetInstances();
        RunFor(0.4f);

        // After 0.34 s only the first item, due at 0.3 s, has landed. The reset stops the second
        // item, so its share is never credited.
        Assert.Equal(new[] { "send 100", "17" }, setter.Calls);
        Assert.Equal(2, setter.Flying.Count);
        // Both items sit at the park position and Flying still counts 2, so nothing was spawned
        // after the reset. A new CreateItem then spawns two more.
        Assert.All(setter.Flying, item => Assert.Equal(new Vector3(10000, 10000, 10000), item.position));
        setter.CreateItem(new Gold { Amount = 100 });
        Assert.Equal(4, setter.Flying.Count);
    }

    [Fact]
    public void DestroyingTheSetterDestroysItsItems()
    {
        Coins setter = coins();
        setter.CreateItem(new Gold { Amount = 8 });

        Object.Destroy(setter);
        RunFor(0.4f);

        // The flying items are destroyed along with the setter, so no arrival is credited after
        // the send.
        Assert.All(setter.Flying, item => Assert.True(item.GetComponent<Image>() == null));
        Assert.Equal(new[] { "send 8" }, setter.Calls);
    }

    [Fact]
    public void ResourceTransporterFiresTheStartCallbackBeforeMovingTheAmount()
    {
        Gold source = new Gold();
        Gold target = new Gold();
        ResourceTransporter transporter = new ResourceTransporter();
        transporter.SetTransportStartedCallback((from, to, template, amount) => source.Moves.Add("started " + amount));

        // The start callback runs before the source sends. With a null source the callback still
        // runs and the target still receives, but nothing is sent.
        transporter.TransportResource(source, target, source, 5);
        transporter.TransportResource(null, target, source, 2);

        Assert.Equal(new[] { "started 5", "sent Gold 5", "started 2" }, source.Moves);
        Assert.Equal(new[] { "received Gold 5", "received Gold 2" }, target.Moves);
    }
}
