/*
 * Loads the PlayFab catalog and the player's inventory each time the "MainMenu" scene loads while
 * a client is logged in, then rebuilds the shop rows. The steps run as a chain: the catalog
 * request, then the inventory request, then FillShop, so rows are built only after both lists have
 * been replaced. Each row calls back into the instance for custom data, limits, owned counts,
 * purchases and image downloads. A successful purchase reloads the inventory, which rebuilds every
 * row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Keeps the shop's catalog and the player's inventory from PlayFab, fills the main menu's shop window with one
/// ShopItemUI row per item and buys items. Lives on ServerManager's GameObject, so Instance lasts across scenes.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Any later instance leaves it unchanged.
    /// </summary>
    public static InventoryManager Instance { get; private set; }

    public GameObject shopItemPrefab;

    /// <summary>
    /// Both lists start empty, so owned counts read 0 before the first load completes.
    /// </summary>
    private List<CatalogItem> _catalog = new List<CatalogItem>();
    private List<ItemInstance> _inventory = new List<ItemInstance>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnEnable()
    {
        // Subscribing here and removing the handler in OnDisable means a disabled instance ignores
        // scene loads.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "MainMenu" && PlayFabClientAPI.IsClientLoggedIn())
        {
            PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(), result =>
            {
                _catalog = result.Catalog;
                // The inventory is requested only after the catalog arrives, because FillShop
                // reads both lists.
                LoadInventory();
            }, error => Debug.LogError(error.GenerateErrorReport()));
        }
    }

    private void LoadInventory()
    {
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result =>
        {
            _inventory = result.Inventory;
            FillShop();
        }, error => Debug.LogError(error.GenerateErrorReport()));
    }

    private void FillShop()
    {
        var menuController = FindObjectOfType<MenuController>();
        // If no MenuController exists when the reply arrives, no rows are built.
        if (menuController == null)
            return;

        // The rows go into the shop window's first child.
        var shopContent = menuController.ShopMenuObject.transform.GetChild(0);
        foreach (Transform row in shopContent)
        {
            // Destroy takes effect at the end of the frame, so for that frame the old and new rows
            // both sit under shopContent.
            Destroy(row.gameObject);
        }

        foreach (var item in _catalog)
        {
            Instantiate(shopItemPrefab, shopContent).GetComponent<ShopItemUI>().Initialize(this, item);
        }
    }

    public Dictionary<string, object> GetCustomData(CatalogItem item)
    {
        // Whole numbers come back as long.
        return JsonConvert.DeserializeObject<Dictionary<string, object>>(item.CustomData);
    }

    public int GetItemLimit(CatalogItem item)
    {
        // The custom data must contain a "limit" key, or the indexer throws. A stored long such as
        // 3 converts to the int 3.
        return System.Convert.ToInt32(GetCustomData(item)["limit"]);
    }

    public int GetOwnedItemCount(string itemId)
    {
        // Counts item instances, so an item bought twice gives 2.
        return _inventory.Count(item => item.ItemId == itemId);
    }

    public bool HasItem(string itemId)
    {
        return GetOwnedItemCount(itemId) > 0;
    }

    public void PurchaseItem(string itemId)
    {
        // First throws if the ID is not in the catalog or the item has no price. The first listed
        // currency and its amount are sent, cast to int.
        var item = _catalog.First(catalogItem => catalogItem.ItemId == itemId);
        var price = item.VirtualCurrencyPrices.First();

        PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest
        {
            ItemId = itemId,
            VirtualCurrency = price.Key,
            Price = (int)price.Value
        }, result =>
        {
            print("Bought " + item.DisplayName);
            LoadInventory();
        }, error => Debug.LogError(error.GenerateErrorReport()));
    }

    public void LoadItemImageV(GameObject imageObject, string url)
    {
        StartCoroutine(LoadItemImage(imageObject, url));
    }

    private IEnumerator LoadItemImage(GameObject imageObject, string url)
    {
        // The using block disposes the request when the coroutine ends, including through the
        // yield break.
        using (var webRequest = UnityWebRequestTexture.GetTexture(url))
        {
            yield return webRequest.SendWebRequest();

            // Without the picture the row keeps its placeholder.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                print("Item image not loaded: " + webRequest.error);
                yield break;
            }

            var texture = DownloadHandlerTexture.GetContent(webRequest);
            // The row can be destroyed during the download, for example by a rebuild. Unity's ==
            // treats a destroyed object as null here.
            if (imageObject != null)
            {
                // The sprite covers the whole texture, with its pivot at the centre.
                imageObject.GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
