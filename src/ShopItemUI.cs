/*
 * Fills one shop entry from a PlayFab catalog item, taking its cost and limit from the item's
 * custom data and its image through the inventory manager. Initialize must run first, because
 * BuyItem and the button state read the manager and item it stores.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using TMPro;

public class ShopItemUI : MonoBehaviour
{
    public Image ItemImage;
    public TextMeshProUGUI ItemName;
    public TextMeshProUGUI ItemCost;
    public TextMeshProUGUI ItemLimit;
    public Button BuyButton;

    private CatalogItem catalogItem;
    private InventoryManager inventoryManager;

    public void Initialize(InventoryManager inventoryManager,CatalogItem catalogItem)
    {
        this.inventoryManager = inventoryManager;
        this.catalogItem = catalogItem;

        ItemName.text = catalogItem.DisplayName;

        Dictionary<string, object> customData = inventoryManager.GetCustomData(catalogItem);

        // The cost is unboxed directly to long, so the custom data must hold a boxed long here.
        ItemCost.text = adventureModeUIController.KiloFormat((long)customData["cost"]);
        ItemLimit.text = "Limit: "+customData["limit"].ToString();

        inventoryManager.LoadItemImageV(gameObject.transform.GetChild(0).gameObject, catalogItem.ItemImageUrl);

        UpdateBuyButton();
    }

    public void BuyItem()
    {
        inventoryManager.PurchaseItem(catalogItem.ItemId);
    }

    private void UpdateBuyButton()
    {
        int ownedItemCount = inventoryManager.GetOwnedItemCount(catalogItem.ItemId);
        int itemLimit = inventoryManager.GetItemLimit(catalogItem);

        // With 1 owned and a limit of 1, the button is disabled and shows OWNED.
        if (ownedItemCount >= itemLimit)
        {
            BuyButton.interactable = false;
            BuyButton.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = "<color=grey>OWNED</color>";
        }
        else
        {
            BuyButton.interactable = true;

            BuyButton.onClick.AddListener(BuyItem);
        }
    }
}
