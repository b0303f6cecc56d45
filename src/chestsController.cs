/*
 * Spawns the map's chests from the server list once ServerManager reports them received, skipping
 * any the player looted on the current UTC day of the year, and reports per-rarity counts to the
 * adventure UI. A chest's rarity comes from the first letter of its name. Each rarity has its own
 * prefab, child group (0, 1, 2), object list and materials. LootChest marks the chest in the loot
 * list shared through ServerManager and calls the PlayFab CloudScript function.
 * RemoveChestWhenOpened and the X-ray methods swap materials on the spawned chests.
 * UploadAllChestLocations walks the same three child groups and prints their placement as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.CloudScriptModels;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// One chest placement: its name, a rarity string, and its world position and Euler rotation in
/// degrees, the same fields GenerateChests reads when it places chests.
/// </summary>
[System.Serializable]
public class Chest
{
    public string name;
    public string rarity;
    public float PosX;
    public float PosY;
    public float PosZ;
    public float RotX;
    public float RotY;
    public float RotZ;
}

/// <summary>
/// A per-player loot record matched to chests by name. lastLootDay holds a UTC day of the year.
/// </summary>
[System.Serializable]
public class ChestPlayerData
{
    public string name;
    public string rarity;
    public int lastLootDay;
    public List<CoinPlayerData> chestCoins;
}
[System.Serializable]
public class CoinPlayerData
{
    public int coinNumber;
    public int lastLootDay;
}

public class chestsController : MonoBehaviour
{
    public GameObject NormalChestPrefab;
    public GameObject RareChestPrefab;
    public GameObject UniqueChestPrefab;
    
    public List<GameObject> NormalChests;
    public List<GameObject> RareChests;
    public List<GameObject> UniqueChests;
    
    public Material NormalChestMaterial;
    public Material XRayNormalChestMaterial;
    
    
    public Material RareChestMaterial;
    public Material XRayRareChestMaterial;
    
    
    public Material UniqueChestMaterial;
    public Material XRayUniqueChestMaterial;
    
    /// <summary>
    /// Set by ActivateXRayMage and cleared by DeactivateXRayMage, so turning X-ray off only
    /// restores materials after it was turned on.
    /// </summary>
    private bool _isXrayOn = false;
    
    /// <summary>
    /// The bottom renderer's material array taken from the first normal chest before any X-ray
    /// swap. RemoveChestWhenOpened uses it to restore an opened chest.
    /// </summary>
    private Material[] normalChestBottomMaterialList;
    private Material[] xRayNormalBottomChestMaterialList;
    
    /// <summary>
    /// Holds the same list instance as ServerManager.SM.chestPlayerDataReadOnly, so updates made by
    /// LootChest are seen by later spawns.
    /// </summary>
    private List<ChestPlayerData> lootedChestReadOnly;
    /// <summary>
    /// These counts are only ever incremented, so they add up over repeated GenerateChests runs on
    /// this instance.
    /// </summary>
    public int normalChestsCount = 0;
    public int rareChestsCount = 0;
    public int uniqueChestsCount = 0;

    public List<Chest> ChestsOnMap;
    
    private Chest _chestRecord;
    
    // Start is called before the first frame update
    void Start()
    {
       
        StartCoroutine(GenerateChests());
    }

    /// <summary>
    /// Marks a chest as looted locally, then asks the server to record it.
    /// </summary>
    public void LootChest(string chestName)
    {
        // Updates every entry whose name matches. A chest with no entry yet gets none added, so
        // the local list does not hide it on a later respawn.
        foreach (var item in ServerManager.SM.chestPlayerDataReadOnly)
        {
            if (item.name == chestName)
            {
                // Only the UTC day of the year is stored. A chest looted on day 45 counts as
                // looted whenever the current UTC day is 45.
                item.lastLootDay = System.DateTime.UtcNow.DayOfYear;
            }
        }
        
        PlayFab.CloudScriptModels.ExecuteFunctionRequest request = new PlayFab.CloudScriptModels.ExecuteFunctionRequest
        {
            Entity = new PlayFab.CloudScriptModels.EntityKey()
            {
                Id = PlayFabSettings.staticPlayer.EntityId, //Get this from when you logged in,
                Type = PlayFabSettings.staticPlayer.EntityType, //Get this from when you logged in
            },
            FunctionName = "LootChest", //Arbitrary function name (must exist on your uploaded cloud.js file)
            FunctionParameter = new Dictionary<string, object>() { { "chestName", chestName }, { "gameVersion", ServerManager.DogeRiftVersion} },
            GeneratePlayStreamEvent = true, //Set this to post player events data and profile data to PlayStream
        };
        // The call is asynchronous. The local lastLootDay above is already changed whether it
        // succeeds or fails, and the error branch only logs.
        PlayFabCloudScriptAPI.ExecuteFunction(request, result =>
        {
            // Runs on every successful response, before the size check, so the quest completes
            // even when the result is too large to return.
            DailyQuestManager.Instance.CompleteQuest(3);
            if (result.FunctionResultTooLarge ?? false)
            {
                Debug.Log("This can happen if you exceed the limit that can be returned from an Azure Function, See PlayFab Limits Page for details.");
                return;
            }
            Debug.Log(string.Format("The {0} function took {1} to complete", result.FunctionName, result.ExecutionTimeMilliseconds));
            Debug.Log(result.FunctionResult.ToString());
        }, error =>
        {
            Debug.Log("Opps Something went wrong: " + error.GenerateErrorReport());
        });
    }

    /// <summary>
    /// Coroutine run from Start. It waits one frame at a time until the server flag is set, then
    /// spawns every chest not looted today.
    /// </summary>
    private IEnumerator GenerateChests()
    {
        while (!ServerManager.SM.isChestsReceivedFromServer)
        {
            yield return new WaitForEndOfFrame();
        }

        NormalChests = new List<GameObject>();
        
        // The JSON is parsed only the first time and cached on ServerManager. Later runs reuse the
        // cached list, including any changes LootChest made to it.
        if (!ServerManager.SM.isChestsLoaded)
        {
            lootedChestReadOnly = JsonConvert.DeserializeObject<List<ChestPlayerData>>(ServerManager.SM.playerChestsReadOnlyData);
            ServerManager.SM.isChestsLoaded = true;
            ServerManager.SM.chestPlayerDataReadOnly = lootedChestReadOnly;
        }
        else
        {
            lootedChestReadOnly = ServerManager.SM.chestPlayerDataReadOnly;
        }
       
        print("Starting to generate chests:");
        foreach (var chest in ServerManager.SM.ChestsFromServer)
        {
            bool isLooted = false;
            
            // Any record with the same name and today's UTC day of the year hides the chest. For
            // example, with today = 45, "R7" looted on day 44 is spawned and one looted on day 45
            // is not.
            foreach (var lootedChest in lootedChestReadOnly)
            {
                if (lootedChest.name == chest.name)
                {
                    if (lootedChest.lastLootDay == System.DateTime.UtcNow.DayOfYear)
                    {
                        isLooted = true;
                    }
                }
            }
            
            // The first letter picks the rarity: 'N', 'R' or 'U' go under child groups 0, 1 and 2.
            // Any other letter spawns nothing. An empty name throws here.
            if (chest.name[0] == 'N' && !isLooted)
            {
                GameObject newChest = Instantiate(NormalChestPrefab, this.transform.GetChild(0));
                newChest.name = chest.name;
                // Position and rotation are set in world space after parenting, so the parent's
                // transform does not offset the chest.
                newChest.transform.position = new Vector3(chest.PosX, chest.PosY, chest.PosZ);
                newChest.transform.rotation = Quaternion.Euler(chest.RotX, chest.RotY, chest.RotZ);
                NormalChests.Add(newChest);
                normalChestsCount += 1;
            }
            
            if (chest.name[0] == 'R' && !isLooted)
            {
                GameObject newChest = Instantiate(RareChestPrefab, this.transform.GetChild(1));
                newChest.name = chest.name;
            
                newChest.transform.position = new Vector3(chest.PosX, chest.PosY, chest.PosZ);
                newChest.transform.rotation = Quaternion.Euler(chest.RotX, chest.RotY, chest.RotZ);
                RareChests.Add(newChest);
                rareChestsCount += 1;
            }

            if (chest.name[0] == 'U' && !isLooted)
            {
                GameObject newChest = Instantiate(UniqueChestPrefab, this.transform.GetChild(2));
                newChest.name = chest.name;
            
                newChest.transform.position = new Vector3(chest.PosX, chest.PosY, chest.PosZ);
                newChest.transform.rotation = Quaternion.Euler(chest.RotX, chest.RotY, chest.RotZ);
                UniqueChests.Add(newChest);
                uniqueChestsCount += 1;
            }
        }

        // Finds the UI controller only if ServerManager has none cached, then pushes the three
        // counts and refreshes its display.
        if (ServerManager.SM.adventureModeUiController == null)
        {
            ServerManager.SM.adventureModeUiController = FindObjectOfType<adventureModeUIController>();
        }
        ServerManager.SM.adventureModeUiController.normalChests = normalChestsCount;
        ServerManager.SM.adventureModeUiController.rareChests = rareChestsCount;
        ServerManager.SM.adventureModeUiController.uniqueChests = uniqueChestsCount;
        ServerManager.SM.adventureModeUiController.UpdateChestDisplayUI();
        
        // Needs at least one spawned normal chest. With none, the restore array stays null.
        if (NormalChests.Count > 0)
        {
            normalChestBottomMaterialList = NormalChests[0].transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials;
            xRayNormalBottomChestMaterialList = NormalChests[0].transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials;
            xRayNormalBottomChestMaterialList[1] = XRayNormalChestMaterial;
        }
    }

    /// <summary>
    /// Restores an opened normal chest to its plain materials and drops it from NormalChests, so
    /// later X-ray toggles no longer touch it. Names found only among rare or unique chests change
    /// nothing.
    /// </summary>
    public void RemoveChestWhenOpened(string chestName)
    {
        // Iterates over a copy so that removing from NormalChests inside the loop does not break
        // the enumeration. Every chest with a matching name is handled.
        foreach (var chest in NormalChests.ToArray())
        {
            if (chest.name == chestName)
            {
                chest.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material = NormalChestMaterial;
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials = normalChestBottomMaterialList;
                NormalChests.Remove(chest);
            }
        }
    }

    /// <summary>
    /// Gives every spawned chest its rarity's X-ray material on the renderer at
    /// child(0).child(0).child(0), and on one slot of the renderer at child(0).child(1).child(0).
    /// </summary>
    public void ActivateXRayMage()
    {
        print("XRAY ON!");
        _isXrayOn = true;
        
        //Normal Chest MaterialList
        if (NormalChests.Count > 0)
        {
            var normalChestMaterialList = NormalChests[0].transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().materials;
        }
        
        foreach (var chest in NormalChests)
        {
            chest.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material = XRayNormalChestMaterial;
            // The array is read, one slot is changed, and the array is assigned back through the
            // materials property. The bottom renderer needs at least two materials for normal and
            // rare chests and at least three for unique ones.
            var materialList = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials;
            materialList[1] = XRayNormalChestMaterial;
            chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials = materialList;
        }

        foreach (var chest in RareChests)
        {
            chest.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material = XRayRareChestMaterial;
            var materialList = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials;
            materialList[1] = XRayRareChestMaterial;
            chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials = materialList;
        }

        foreach (var chest in UniqueChests)
        {
            chest.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material = XRayUniqueChestMaterial;
            var materialList = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials;
            // Unique chests use slot 2 instead of slot 1.
            materialList[2] = XRayUniqueChestMaterial;
            chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials = materialList;
        }
    }

    /// <summary>
    /// Reverses ActivateXRayMage by putting each rarity's base material back into the same renderer
    /// and slot. Without a prior activation it only prints.
    /// </summary>
    public void DeactivateXRayMage()
    {
        print("XRAY OFF!");

        if (_isXrayOn)
        {
            foreach (var chest in NormalChests)
            {
                chest.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material = NormalChestMaterial;
                var materialList = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials;
                materialList[1] = NormalChestMaterial;
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials = materialList;
            }

            foreach (var chest in RareChests)
            {
                chest.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material = RareChestMaterial;
                var materialList = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials;
                materialList[1] = RareChestMaterial;
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials = materialList;
            }

            foreach (var chest in UniqueChests)
            {
                chest.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material = UniqueChestMaterial;
                var materialList = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials;
                materialList[2] = UniqueChestMaterial;
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials = materialList;
            }
            _isXrayOn = false;
        }

      
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    /// <summary>
    /// Static, so it needs no chest instance. It sends the display-name change to PlayFab, and both
    /// outcomes are only logged.
    /// </summary>
    public static void SetUserDisplayName(string name)
    {
        print("Changing my name!");
        var request = new UpdateUserTitleDisplayNameRequest {
            DisplayName = name
        };
        PlayFabClientAPI.UpdateUserTitleDisplayName(request, result => {
            Debug.Log("UpdateUserTitleDisplayName completed.");
        }, error => {
            Debug.LogError("UpdateUserTitleDisplayName failed.");
            Debug.LogError(error.GenerateErrorReport());
        });
    }

    /// <summary>
    /// Builds a Chest record for every child of groups 0, 1 and 2, tagging them "Normal", "Rare"
    /// and "Unique", and prints the list as JSON. No request is sent from here.
    /// </summary>
    public void UploadAllChestLocations()
    {
        ChestsOnMap = new List<Chest>();
        foreach (Transform child in transform.GetChild(0))
        {
            // A new record is made each time, so the list entries stay distinct even though
            // _chestRecord is reused as the holder.
            _chestRecord = new Chest();
            _chestRecord.name = child.gameObject.name;
            // Rounded to two decimals, so 12.3456 becomes 12.35. Euler angles come back in the 0
            // to 360 range.
            _chestRecord.PosX = (float)Math.Round(child.position.x, 2);
            _chestRecord.PosY = (float)Math.Round(child.position.y, 2);
            _chestRecord.PosZ = (float)Math.Round(child.position.z, 2);
            _chestRecord.RotX = (float)Math.Round(child.rotation.eulerAngles.x, 2);
            _chestRecord.RotY = (float)Math.Round(child.rotation.eulerAngles.y, 2);
            _chestRecord.RotZ = (float)Math.Round(child.rotation.eulerAngles.z, 2);
            _chestRecord.rarity = "Normal";
            ChestsOnMap.Add(_chestRecord);
        }
        
        foreach (Transform child in transform.GetChild(1))
        {
            _chestRecord = new Chest();
            _chestRecord.name = child.gameObject.name;
            _chestRecord.PosX = (float)Math.Round(child.position.x, 2);
            _chestRecord.PosY = (float)Math.Round(child.position.y, 2);
            _chestRecord.PosZ = (float)Math.Round(child.position.z, 2);
            _chestRecord.RotX = (float)Math.Round(child.rotation.eulerAngles.x, 2);
            _chestRecord.RotY = (float)Math.Round(child.rotation.eulerAngles.y, 2);
            _chestRecord.RotZ = (float)Math.Round(child.rotation.eulerAngles.z, 2);
            _chestRecord.rarity = "Rare";
            ChestsOnMap.Add(_chestRecord);
        }
        foreach (Transform child in transform.GetChild(2))
        {
            _chestRecord = new Chest();
            _chestRecord.name = child.gameObject.name;
            _chestRecord.PosX = (float)Math.Round(child.position.x, 2);
            _chestRecord.PosY = (float)Math.Round(child.position.y, 2);
            _chestRecord.PosZ = (float)Math.Round(child.position.z, 2);
            _chestRecord.RotX = (float)Math.Round(child.rotation.eulerAngles.x, 2);
            _chestRecord.RotY = (float)Math.Round(child.rotation.eulerAngles.y, 2);
            _chestRecord.RotZ = (float)Math.Round(child.rotation.eulerAngles.z, 2);
            _chestRecord.rarity = "Unique";
            ChestsOnMap.Add(_chestRecord);
        }
        
        print(JsonConvert.SerializeObject(ChestsOnMap));
    }
}
