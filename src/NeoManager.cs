/*
 * Loads a player's NEO wallet contents and PlayFab game state into the menu, and forwards
 * collected coins to a PlayFab CloudScript function. LoadNeoWallet runs the daily-energy
 * CloudScript call, whose "ok" result leads to fetching inventory and chest data. It also starts
 * two coroutines that query a NEO JSON-RPC node for NEP-11 tokens and NEP-17 balances. Each
 * coroutine deserializes its reply into the plain data classes, waits until the scene is no longer
 * Login and a MenuController is found, and then fills its UI. Separately, LootCoinQueue flushes
 * CoinQueueList to the server every five seconds, and failed batches are put back into the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One asset entry in the getnep11balances reply: the contract hash and the tokens held under it.
/// Property names match the JSON keys for Newtonsoft deserialization.
/// </summary>
public class Balance
{
    public string assethash { get; set; }
    public List<Token> tokens { get; set; }
}

public class Result
{
    public string address { get; set; }
    public List<Balance> balance { get; set; }
}

/// <summary>
/// Top-level JSON-RPC envelope for the NFT balance reply. result stays null when the reply carries
/// none, and the reader checks for that before looping.
/// </summary>
public class Root
{
    public string jsonrpc { get; set; }
    public int id { get; set; }
    public Result result { get; set; }
}

/// <summary>
/// tokenid is a hex string that HexStringToString turns into a name; amount is kept as text.
/// </summary>
public class Token
{
    public string tokenid { get; set; }
    public string amount { get; set; }
    public int lastupdatedblock { get; set; }
}

/// <summary>
/// Shape of a token-details reply with name, image and description.
/// </summary>
public class ResultTokenInfo
{
    public string name { get; set; }
    public string image { get; set; }
    public string description { get; set; }
}
public class RootTokenInfo
{
    public string jsonrpc { get; set; }
    public int id { get; set; }
    public ResultTokenInfo result { get; set; }
}

/// <summary>
/// One NEP-17 balance. amount is an integer string in the smallest unit, and decimals tells how
/// many of its digits lie after the point; both are parsed in GetNeoWalletBallanceRequest.
/// </summary>
public class BalanceWallet
{
    public string assethash { get; set; }
    public string name { get; set; }
    public string symbol { get; set; }
    public string decimals { get; set; }
    public string amount { get; set; }
    public int lastupdatedblock { get; set; }
}

public class ResultWallet
{
    public string address { get; set; }
    public List<BalanceWallet> balance { get; set; }
}

/// <summary>
/// JSON-RPC envelope for the getnep17balances reply.
/// </summary>
public class RootWallet
{
    public string jsonrpc { get; set; }
    public string id { get; set; }
    public ResultWallet result { get; set; }
}

public class NeoManager : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; waitForMenuLoad reads DOGEFgame through it.
    /// </summary>
    public static NeoManager NM;

    private string _neoNftOnWalletRequest = "http://seed1.neo.org:10332/?jsonrpc=2.0&method=getnep11balances&params=[\"{neoWallet}\"]&id=1";
    private string _neoWalletBallanceRequest = "http://seed1.neo.org:10332/?jsonrpc=2.0&method=getnep17balances&params=[\"{neoWallet}\"]&id=1";
    private string _neoNftDetailsRequest = "";
    /// <summary>
    /// Compared verbatim against each balance's assethash; only tokens under this hash become
    /// cards.
    /// </summary>
    private string _dogeNftAssetHash = "0x7bd7b0af7f9085bb4f6f2e3f956ec9ff5a494645";
    /// <summary>
    /// Checked after the legendary list; any matched NFT name found in neither list is shown as
    /// basic.
    /// </summary>
    private List<string> _rareBoredDoges = new List<string> { "Spider-Doge", "Wonder Doge", "Sayayin", "Satore Dogu", "RasenDoge", "Insane PowPow", "Godsup", "Fluffy", "Dogjection", "Dogitama", "Dogita Dougi", "DOGExRIFT", "Dogetori", "Dogetora", "Dogerine", "DogePool", "Doge Lord Nabu", "Cyber Dogitan", "Bonetachi", "Black SwordsDog" };
    /// <summary>
    /// Checked first, so a name in both lists would count as legendary.
    /// </summary>
    private List<string> _legendaryBoredDoges = new List<string> { "Twifter", "WenMoonNeo" };
    /// <summary>
    /// DOGEFgame and DOGERgame are only displayed in this class. The wallet pair holds whole units
    /// parsed from the NEP-17 reply, with the fraction cut off.
    /// </summary>
    public long DOGEFgame;
    public long DOGERgame;
    public long DOGEFwallet;
    public long DOGERwallet;
    /// <summary>
    /// Coins waiting to be reported. LootCoinQueue empties it every five seconds, and a failed send
    /// adds the batch back.
    /// </summary>
    public List<CoinQueue> CoinQueueList = new List<CoinQueue>();
    private MenuController _menuController;
    /// <summary>
    /// Last batch serialized by LootCoinQueue before sending.
    /// </summary>
    private string _coinQueueJson = "";

    void Awake()
    {
        if (NM != null && NM != this)
        {
            Destroy(gameObject);
            // Returning keeps the duplicate from calling DontDestroyOnLoad on an object that is
            // already being destroyed.
            return;
        }
        else
        {
            NM = this;
        }

        DontDestroyOnLoad(this);
    }

    private void Start()
    {
        StartCoroutine(LootCoinQueue());
    }

    public void LoadNeoWallet(string neoWallet)
    {
        print("Loading NEO Wallet: " + neoWallet);

        //Loads the doge energy and NFTS from wallet
        GetEnergyLogin();
        // Both requests run side by side; the balance coroutine waits one second before sending
        // its own request.
        StartCoroutine(GetNftOnWalletRequest("http://seed1.neo.org:10332/?jsonrpc=2.0&method=getnep11balances&params=[\"" + neoWallet + "\"]&id=1"));
        StartCoroutine(GetNeoWalletBallanceRequest("http://seed1.neo.org:10332/?jsonrpc=2.0&method=getnep17balances&params=[\"" + neoWallet + "\"]&id=1"));
    }
    /// <summary>
    /// Issues two independent PlayFab calls. The inventory result goes through ResultCallback to
    /// waitForMenuLoad for the energy display. The read-only "Chests" user data is copied as a raw
    /// string onto ServerManager.SM.
    /// </summary>
    public void GetPlayerEnergy()
    {
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest { }
       , (result) => ResultCallback(result), (error) => ErrorCallback(error));


        PlayFab.ClientModels.GetUserDataRequest DataRequest = new PlayFab.ClientModels.GetUserDataRequest()
        {
            Keys = new List<string>() { "Chests" }
        };
        PlayFabClientAPI.GetUserReadOnlyData(
        DataRequest,
        result =>
        {
            foreach (var eachItem in result.Data)
            {
                var eachItemKey = eachItem.Key;

                print(eachItemKey);

                if (eachItemKey == "Chests")
                {
                    ServerManager.SM.playerChestsReadOnlyData = eachItem.Value.Value;
                }
            }


        },
        error => {
            Debug.LogError("Get chests data failed");
            Debug.LogError(error.GenerateErrorReport());
        }
        );


    }

    private void ErrorCallback(PlayFabError error)
    {
        print("Eror: " + error.ErrorMessage);
    }
     /// <summary>
     /// Polls once a second until the menu scene is active and a MenuController exists. It then
     /// shows the game DOGEF amount and stores the "EN" virtual currency as the current energy. The
     /// inventory result is captured when the call returns, so a slow scene load shows the value
     /// read at that moment.
     /// </summary>
     IEnumerator waitForMenuLoad(GetUserInventoryResult inventoryResult)
    {
        while (SceneManager.GetActiveScene().name == "Login" || _menuController == null)
        {
            yield return new WaitForSeconds(1f);
            if (_menuController == null)
            {
                _menuController = FindObjectOfType<MenuController>();
            }
        }

        _menuController.OwnedDogeFShopText.text = adventureModeUIController.KiloFormat(NM.DOGEFgame);
        _menuController.DOGEFgameText.text = adventureModeUIController.KiloFormat(DOGEFgame);
        print("My energy: " + inventoryResult.VirtualCurrency["EN"]);

        if (_menuController == null)
        {
            _menuController = FindObjectOfType<MenuController>();
        }

        ServerManager.SM.currentEnergy = inventoryResult.VirtualCurrency["EN"];
        _menuController.CurrentEnergyUIText.text = ServerManager.SM.currentEnergy.ToString();
    }

    /// <summary>
    /// Started as a coroutine because the inventory can arrive while the Login scene is still
    /// active.
    /// </summary>
    private void ResultCallback(GetUserInventoryResult inventoryResult)
    {
        StartCoroutine(waitForMenuLoad(inventoryResult));
    }

    /// <summary>
    /// Runs the "DailyEnergy" CloudScript function for the signed-in entity. Only a result whose
    /// text is exactly "ok" leads to GetPlayerEnergy, so any other answer leaves the energy display
    /// untouched.
    /// </summary>
    public void GetEnergyLogin()
    {
        PlayFab.CloudScriptModels.ExecuteFunctionRequest request = new PlayFab.CloudScriptModels.ExecuteFunctionRequest()
        {
            // Unity will always use the default scope when you use CloudScript, the value 'local' has no effect
            Entity = new PlayFab.CloudScriptModels.EntityKey()
            {
                Id = PlayFabSettings.staticPlayer.EntityId,
                Type = PlayFabSettings.staticPlayer.EntityType
            },

            FunctionName = "DailyEnergy",
            GeneratePlayStreamEvent = true
        };

        PlayFab.PlayFabCloudScriptAPI.ExecuteFunction(request,
            (PlayFab.CloudScriptModels.ExecuteFunctionResult result) =>
            {
                // A null flag counts as false.
                if (result.FunctionResultTooLarge ?? false)
                {
                    Debug.Log("This can happen if you exceed the limit that can be returned from an Azure Function, See PlayFab Limits Page for details.");
                    return;
                }

                Debug.Log(string.Format("The {0} function took {1} to complete", result.FunctionName, result.ExecutionTimeMilliseconds));
                Debug.Log(result.FunctionResult.ToString());

                if (result.FunctionResult.ToString() == "ok")
                {
                    GetPlayerEnergy();
                }
            },
            (PlayFab.PlayFabError error) =>
            {
                Debug.Log("Opps Something went wrong: " + error.GenerateErrorReport());
            });
    }
    /// <summary>
    /// Fetches the NEP-11 holdings, waits for the menu and refreshes leaderboards. It then builds
    /// one NFT card for each token whose decoded name matches a sprite in BoredDogeNFTCollection,
    /// sorting the cards into legendary, rare or basic containers with per-tier counts. A failed
    /// request only logs and builds nothing.
    /// </summary>
    IEnumerator GetNftOnWalletRequest(string uri)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                print("Error retrieving NEO wallet: " + webRequest.error);
            }
            else
            {

                var nftBallance = JsonConvert.DeserializeObject<Root>(webRequest.downloadHandler.text);

                while (SceneManager.GetActiveScene().name == "Login" || _menuController == null)
                {
                    yield return new WaitForSeconds(2f);
                    if (_menuController == null)
                    {
                        _menuController = FindObjectOfType<MenuController>();
                    }
                }

                // The leaderboard refresh happens even when the wallet holds no NFTs.
                LeaderboardController leaderboardController = FindObjectOfType<LeaderboardController>();
                if (leaderboardController != null) 
                    leaderboardController.GetLeaderboardData(2);
                ServerManager.SM.GetLeaderboardDataForBots();
                int countBasicDoges = 0, countRareBoredDoges = 0, countLegendaryBoredDoges = 0;
                // A reply without a result still reaches the count update below, which sets every
                // count to 0.
                if (nftBallance.result != null)
                {
                    // Returns all DOGER NFT
                    foreach (var balance in nftBallance.result.balance)
                    {
                        if (balance.assethash == _dogeNftAssetHash)
                        {
                            foreach (var token in balance.tokens)
                            {
                                // Change from hex to decimal then to ASCII
                                string BoredDogeName = HexStringToString(token.tokenid);

                                // Convert to string then remove the unneccesairy characters
                                BoredDogeName = BoredDogeName.Substring(0, BoredDogeName.IndexOf("#") - 1);
                                // Doge nft from image
                                foreach (var nftToken in _menuController.BoredDogeNFTCollection)
                                {
                                    // Names are matched against sprite names exactly, case
                                    // included; a token with no matching sprite gets no card and
                                    // no count.
                                    if (nftToken.name == BoredDogeName)
                                    {
                                        if (_legendaryBoredDoges.Contains(BoredDogeName))
                                        {
                                            GameObject nftCard = Instantiate(_menuController.NFT_UI_Prefab, _menuController.LegendaryBoredDoges);
                                            nftCard.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = nftToken;
                                            nftCard.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = BoredDogeName;
                                            // The same prefab serves every tier. Child 0/0 holds
                                            // the image, child 1 the name, and child 0/1/0 a label
                                            // set to "100", "30" or "10" by tier.
                                            nftCard.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "100";

                                            countLegendaryBoredDoges++;
                                        }
                                        else if (_rareBoredDoges.Contains(BoredDogeName))
                                        {
                                            GameObject nftCard = Instantiate(_menuController.NFT_UI_Prefab, _menuController.RareBoredDoges);
                                            nftCard.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = nftToken;
                                            nftCard.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = BoredDogeName;
                                            nftCard.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "30";
                                            countRareBoredDoges++;
                                        }
                                        else
                                        {
                                            GameObject nftCard = Instantiate(_menuController.NFT_UI_Prefab, _menuController.BasicBoredDoges);
                                            nftCard.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = nftToken;
                                            nftCard.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = BoredDogeName;
                                            nftCard.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "10";

                                            countBasicDoges++;
                                        }
                                    }
                                }

                            }
                        }

                    }
                }
                // Hackfix because unity ui office some issues
                _menuController.LegendaryBoredDoges.gameObject.GetComponent<ContentSizeFitter>().enabled = false;
                _menuController.BasicUITextCount.text = countBasicDoges.ToString();
                _menuController.RareUITextCount.text = countRareBoredDoges.ToString();
                _menuController.LegendaryUITextCount.text = countLegendaryBoredDoges.ToString();
                yield return new WaitForSeconds(0.3f);
                // Re-enabling after 0.3 s lets the fitter size the legendary container again with
                // the new cards in place.
                _menuController.LegendaryBoredDoges.gameObject.GetComponent<ContentSizeFitter>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Fetches NEP-17 balances one second after being started and waits for the menu like the NFT
    /// coroutine. It shows the wallet address from ServerManager.SM and converts the DOGEF and
    /// DOGER entries to whole units for display and for the wallet fields. Other symbols are
    /// ignored.
    /// </summary>
    IEnumerator GetNeoWalletBallanceRequest(string uri)
    {
        yield return new WaitForSeconds(1f);
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                print("Error retrieving NEO wallet: " + webRequest.error);
            }
            else
            {
                print("Got NEO WALLET BALLANCES!!");
                var neoWalletBallance = JsonConvert.DeserializeObject<RootWallet>(webRequest.downloadHandler.text);

                while (SceneManager.GetActiveScene().name == "Login" || _menuController == null)
                {
                    yield return new WaitForSeconds(2f);
                    if(_menuController == null)
                    {
                        _menuController = FindObjectOfType<MenuController>();
                    }
                }

                _menuController.WalletUIText.text = ServerManager.SM.myNeoWallet;

                
                if (neoWalletBallance.result != null)
                {
                    foreach (var balance in neoWalletBallance.result.balance)
                    {
                        if(balance.symbol == "DOGEF")
                        {
                            // Left-padding to decimals+1 digits guarantees a digit before the
                            // point. For example, amount "5" with decimals "8" becomes
                            // "000000005", then "0.00000005", and the cast to long gives 0. Amount
                            // "12345" with decimals "2" gives "123.45" and then 123.
                            string rawValueDogef = balance.amount.PadLeft(int.Parse(balance.decimals) + 1, '0');
                            // Invariant culture keeps "." as the decimal separator whatever the
                            // device locale; the long cast drops the fraction.
                            long DogefAmount = (long)double.Parse(rawValueDogef.Insert(rawValueDogef.Length - int.Parse(balance.decimals), "."), System.Globalization.CultureInfo.InvariantCulture);
                            DOGEFwallet = DogefAmount;
                            _menuController.CurrentNeoWalletDOGEFUIText.text = adventureModeUIController.KiloFormat(DogefAmount);
                            _menuController.DOGEFgameText.text = adventureModeUIController.KiloFormat(DOGEFgame);
                        }
                        else if(balance.symbol == "DOGER")
                        {
                            string rawValueDoger = balance.amount.PadLeft(int.Parse(balance.decimals) + 1, '0');
                            long DogerAmount = (long)double.Parse(rawValueDoger.Insert(rawValueDoger.Length - int.Parse(balance.decimals), "."), System.Globalization.CultureInfo.InvariantCulture);
                            DOGERwallet = DogerAmount;
                            _menuController.CurrentNeoWalletDOGERUIText.text = adventureModeUIController.KiloFormat(DogerAmount);
                            _menuController.DOGERgameText.text = adventureModeUIController.KiloFormat(DOGERgame);
                        }
                        
                    }
                }
            }
        }
    }
    /// <summary>
    /// Runs for the object's whole life from Start. A batch is serialized and handed to LootCoin
    /// before the list is cleared. PlayFab delivers the result asynchronously, so coins re-added by
    /// a failed call land after the Clear and go out on the next pass.
    /// </summary>
    public IEnumerator LootCoinQueue()
    {
        while (true)
        {
            if (CoinQueueList.Count > 0)
            {
                print("Found: " + CoinQueueList.Count + " coins in queue!!");
                _coinQueueJson = JsonConvert.SerializeObject(CoinQueueList);
                LootCoin(_coinQueueJson);
                CoinQueueList.Clear();
            }
            // The check runs every five seconds, so a coin added just after a flush waits up to
            // that long.
            yield return new WaitForSeconds(5f);
        }
    }
    /// <summary>
    /// Sends the JSON batch as the "coinQueue" parameter of the "LootCoin" CloudScript function; a
    /// successful call only logs.
    /// </summary>
    public void LootCoin(string coinQueue)
    {
        print("Sending to server: " + coinQueue);
        var request = new PlayFab.CloudScriptModels.ExecuteFunctionRequest()
        {
            // Unity will always use the default scope when you use CloudScript, the value 'local' has no effect
            Entity = new PlayFab.CloudScriptModels.EntityKey()
            {
                Id = PlayFabSettings.staticPlayer.EntityId,
                Type = PlayFabSettings.staticPlayer.EntityType
            },
            FunctionName = "LootCoin",
            FunctionParameter = new Dictionary<string, object> { { "coinQueue", coinQueue } },
            GeneratePlayStreamEvent = true
        };

        PlayFab.PlayFabCloudScriptAPI.ExecuteFunction(request,
            (PlayFab.CloudScriptModels.ExecuteFunctionResult result) =>
            {
                if (result.FunctionResultTooLarge ?? false)
                {
                    Debug.Log("This can happen if you exceed the limit that can be returned from an Azure Function, See PlayFab Limits Page for details.");
                    return;
                }

                Debug.Log(string.Format("The {0} function took {1} to complete", result.FunctionName, result.ExecutionTimeMilliseconds));
                Debug.Log(result.FunctionResult.ToString());
            },
            (PlayFab.PlayFabError error) =>
            {
                Debug.Log("Opps Something went wrong: " + error.GenerateErrorReport());
                // Back in the queue, so the next loop sends these coins again.
                CoinQueueList.AddRange(JsonConvert.DeserializeObject<List<CoinQueue>>(coinQueue));
            });
    }

    /// <summary>
    /// Turns each pair of hex digits into one byte and that byte directly into a char, so "4142"
    /// gives "AB". Bytes above 0x7F map to single Latin-1 characters rather than being decoded as
    /// UTF-8. Null or odd-length input throws ArgumentException, and a non-hex pair throws from
    /// Convert.ToByte.
    /// </summary>
    private string HexStringToString(string hexString)
    {
        if (hexString == null || (hexString.Length & 1) == 1)
        {
            throw new System.ArgumentException();
        }
        var sb = new System.Text.StringBuilder();
        for (var i = 0; i < hexString.Length; i += 2)
        {
            var hexChar = hexString.Substring(i, 2);
            sb.Append((char)System.Convert.ToByte(hexChar, 16));
        }
        return sb.ToString();
    }
}
