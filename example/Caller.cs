using System.Collections.Generic;
using DG.Tweening;
using MIDEVIA;
using UnityEngine;

/// <summary>
/// The caller's own parts that the game's pool and transport classes are handed: a purse of gold
/// that is source, target, template and view data at once, a coin that switches on when pooled out,
/// and the coins that fly from the bank to the wallet.
/// </summary>
public class Purse : IViewData, IResourceSource, IResourceTarget, IResourceTemplate
{
    public double Amount { get; set; }

    public string Name
    {
        get { return "Gold"; }
    }

    public void SendResources(string resourceName, double amount)
    {
        Amount -= amount;
    }

    public void ReceiveResources(string resourceName, double amount)
    {
        Amount += amount;
    }
}

public class Glow : MonoBehaviour, IActivatableInstance
{
    public bool Lit;

    public void SetActive(bool active)
    {
        Lit = active;
    }
}

public class CoinFlight : ResourceTransportItemsSetter<Purse>
{
    public Purse Bank = new Purse { Amount = 500 };
    public Purse Wallet = new Purse();
    public List<double> Landed = new List<double>();

    public CoinFlight()
    {
        NumInstances = 3;
    }

    protected override float DoHandleChangeWithoutAnim(Purse data)
    {
        return 0.2f;
    }

    /// <summary>
    /// Each coin lands on the wallet after half a second.
    /// </summary>
    protected override float DoPopulateSequence(Sequence seq, Transform instance, Purse data)
    {
        seq.InsertCallback(0.5f, () => instance.position = new Vector3(0, 100, 0));
        return 0.5f;
    }

    protected override void OnSendCallback(Purse data, double amount)
    {
        Bank.SendResources(data.Name, amount);
    }

    protected override void OnArrivalCallback(Purse data, double amount, bool isLast)
    {
        Landed.Add(amount);
        Wallet.ReceiveResources(data.Name, amount);
    }
}
