using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// One store product: the id the game and the store know it by, its product type and the text
/// the shop shows for it.
/// </summary>
[CreateAssetMenu(fileName = "New IAP Item.asset", menuName = "TorvaRa/IAP/IAPItem")]
public class IAPItem : ScriptableObject
{
    public string friendlyID;

    [SerializeField]
    private ProductType productType = ProductType.Consumable;

    [SerializeField]
    private string description;

    public ProductType ProductType
    {
        get { return productType; }
    }

    public string Description
    {
        get { return description; }
    }

    /// <summary>
    /// Every loaded item joins the catalogue the store is initialised with.
    /// </summary>
    private void OnEnable()
    {
        TorvaRa.MKIAPManager.AddItem(this);
    }
}
