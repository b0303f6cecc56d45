/*
 * Drives one openable chest: either an adventure chest paid for with energy, or a one-time menu
 * gift chest. OpenChest is the entry point. A menu chest calls the LootChestXmas CloudScript
 * function, while an adventure chest asks ServerManager.SM.adventureModeUiController to spend
 * energy, reports the loot to chestsController and then spawns coins over time. OpenChest and
 * OpenChestUI share _isChestOpened, so a chest opens only once and its prompt stays hidden
 * afterwards. The code relies on a fixed child layout: the UI panel at child 1 and the coin spawn
 * point at child 2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.CloudScriptModels;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class chestController : MonoBehaviour
{
    public GameObject DogeCoin;

    private Animator _animator;
    private Transform _coinSpawnPoint;

    private bool _isChestOpened;

    private AudioSource _audioSource;

    public AudioClip _coinSpawnSound1;
    public AudioClip _coinSpawnSound2;
    public AudioClip _coinSpawnSound3;
    
    
    public AudioClip GiftBoxOpenClip;

    public AudioClip GiftBoxLootedClip;

    public int coinSpawnMin = 1;

    public int coinSpawnMax = 100;

    public int chestEnergyCost = 5;

    public bool isMenuChest;

    public GameObject menuParticle;
    
    public GameObject menuUiEnergyInfo;

    void Start()
    {
        if (isMenuChest && ServerManager.SM.isXmasChestReceived) // Xmas chest already received
        {
            // Destroy takes effect at the end of the frame, so the rest of Start still runs for
            // this object.
            Destroy(gameObject);
        }

        _audioSource = GetComponent<AudioSource>();

        if (!isMenuChest)
        {
            _animator = transform.GetChild(0).GetComponent<Animator>();
        }
        else
        {
            _animator = transform.GetComponent<Animator>();
        }
        
        _coinSpawnPoint = transform.GetChild(2);

        if (ServerManager.SM.isMobile)
        {
            // On mobile, the panel's first grandchild is hidden and its parent gets a Button that
            // uses its existing Image, so a tap calls OpenChest directly.
            transform.GetChild(1).GetChild(0).GetChild(0).gameObject.SetActive(false);
            
            // Get the GameObject of the button
            var button = transform.GetChild(1).GetChild(0).gameObject.AddComponent<Button>();

        
            
            // Get the Image component of the button
            var image = transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>();
            
           button.targetGraphic = image;
            
            // Add a click event listener to the button
            button.onClick.AddListener(OpenChest);
        }


    }

    IEnumerator delayMenuParticleShow()
    {
        yield return new WaitForSeconds(.75f);
        // Plays at 30% of the saved VolumeSettings value. PlayerPrefs.GetFloat returns 0 for a key
        // that was never saved, which makes the clip silent.
        _audioSource.PlayOneShot(GiftBoxLootedClip, PlayerPrefs.GetFloat("VolumeSettings") * 0.3f);
        menuParticle.SetActive(true);
        menuUiEnergyInfo.SetActive(true);
        
    }

    public void OpenChest()
    {
        print("OPEN");
        if (_isChestOpened) //Don't open the chest if it's already opened
            return;

        if (isMenuChest)
        {
            print("Menu chest!");
            // Marked as opened before the cloud call, so further taps stop at the guard above. The
            // energy grant arrives later in the LootXmasChest callback.
            _isChestOpened = true;
            LootXmasChest(gameObject.name);
            _audioSource.PlayOneShot(GiftBoxOpenClip);
            CloseChestUI();

            _animator.SetTrigger("openChest");
            StartCoroutine(delayMenuParticleShow());
            return;
        }

        // That call spends the energy and decrements this chest type's counter. On false, the
        // prompt is swapped for the panel's second child and the chest stays closed so it can be
        // tried again.
        if (!ServerManager.SM.adventureModeUiController.OpenChest(chestEnergyCost, ChestType))
        {
            transform.GetChild(1).GetChild(0).gameObject.SetActive(false);
            transform.GetChild(1).GetChild(1).gameObject.SetActive(true);
            
            return;
        }

        FindObjectOfType<chestsController>().LootChest(gameObject.name);
        print("Opening Chest!!!");

        _animator.SetTrigger("openChest");
        _isChestOpened = true;

        transform.root.GetComponent<chestsController>().RemoveChestWhenOpened(gameObject.name);

        CloseChestUI();

        _audioSource.Play();


        // Unity's integer Random.Range excludes the maximum, so the defaults of 1 and 100 yield 1
        // to 99 coins.
        StartCoroutine(delayCoinSpawner(Random.Range(coinSpawnMin, coinSpawnMax)));
    }
    public void LootXmasChest(string chestName) {
        ExecuteFunctionRequest request = new ExecuteFunctionRequest() {
            Entity = new PlayFab.CloudScriptModels.EntityKey()
            {
                Id = PlayFabSettings.staticPlayer.EntityId, // EntityId is the entity performing the action
                Type = PlayFabSettings.staticPlayer.EntityType, // EntityType is the entity performing the action
            },
            FunctionName = "LootChestXmas", // Name of the CloudScript function.
           
            FunctionParameter = new Dictionary<string, object>(){
                { "chestName", chestName } // syntax for CloudScript Function arguments
            }, 
            GeneratePlayStreamEvent = true, // Optional - Shows this event in PlayStream
        };
        PlayFabCloudScriptAPI.ExecuteFunction(request, (ExecuteFunctionResult result) => 
        {
            // Runs on every successful call, before the result is inspected, even when the result
            // is too large.
            DailyQuestManager.Instance.CompleteQuest(1);
            if (result.FunctionResultTooLarge ?? false)
            {
                Debug.Log("This can happen if you exceed the limit that can be returned from an Azure Function, See PlayFab Limits Page for details.");
                return;
            }
            Debug.Log("The " + result.FunctionName + " function took " + result.ExecutionTimeMilliseconds + " to complete");
            Debug.Log((result.FunctionResult).ToString()); 
            
            
            // The result is compared as text. "True" changes nothing. "False" adds 10 energy, sets
            // isXmasChestReceived so a later Start destroys the menu chest, and refreshes the menu
            // label. Any other value is ignored.
            if ((result.FunctionResult).ToString() == "True")
            {
                print("Energy for Xmas already received!");
            }

            if ((result.FunctionResult).ToString() == "False")
            {
                print("Energy received from Xmas!");
                ServerManager.SM.isXmasChestReceived = true;
                
                ServerManager.SM.currentEnergy += 10;
                
                FindObjectOfType<MenuController>().CurrentEnergyUIText.text = ServerManager.SM.currentEnergy.ToString();
            }
        }, (PlayFabError error) => {
            Debug.Log("Opps Something went wrong: " + error.GenerateErrorReport());
        });
    }


    IEnumerator delayCoinSpawner(int coinCount)
    {
        // Waits two seconds before the first coin, then names the coins 1 to coinCount in spawn
        // order.
        yield return new WaitForSeconds(2f);
        for (var j = 0; j < coinCount; j++)
        {
            var coin = Instantiate(DogeCoin, _coinSpawnPoint.position, Quaternion.identity);
            coin.name = (j + 1).ToString();

            // Normal coins are scaled to 70 and unique coins to 140 on each axis, while rare coins
            // keep the prefab scale.
            switch (ChestType)
            {
                case ChestTypeEnum.Normal:
                    coin.transform.localScale = new Vector3(70f, 70f, 70f);
                    coin.GetComponent<coinController>().CoinRarity = coinController.coinRarity.normal;
                    break;
                case ChestTypeEnum.Rare:
                    coin.GetComponent<coinController>().CoinRarity = coinController.coinRarity.rare;
                    break;
                case ChestTypeEnum.Unique:
                    coin.transform.localScale = new Vector3(140f, 140f, 140f);
                    coin.GetComponent<coinController>().CoinRarity = coinController.coinRarity.unique;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            coin.GetComponent<coinController>().chestName = gameObject.name;

            // The integer maximum 4 is excluded, so one of the three sounds is picked with equal
            // chance.
            switch (Random.Range(1, 4))
            {
                case 1:
                    _audioSource.PlayOneShot(_coinSpawnSound1);
                    break;
                case 2:
                    _audioSource.PlayOneShot(_coinSpawnSound2);
                    break;
                case 3:
                    _audioSource.PlayOneShot(_coinSpawnSound3);
                    break;
            }


            // Gaps between coins range from 0.01 to 0.1 seconds, so 99 coins take roughly 1 to 10
            // seconds after the initial two.
            yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
        }
    }

    public void OpenChestUI()
    {
        if (_isChestOpened) //Dont show the chest if it's already opened
            return;

        print("Chest close, opening UI: " + name);
        transform.GetChild(1).gameObject.SetActive(true);
    }

    public void CloseChestUI()
    {
        print("Chest far, closing UI: " + name);
        transform.GetChild(1).gameObject.SetActive(false);
    }

    public enum ChestTypeEnum
    {
        Normal,
        Rare,
        Unique
    }

    /// <summary>
    /// Set per chest. It decides which counter adventureModeUIController.OpenChest decrements, and
    /// the scale and rarity of the spawned coins.
    /// </summary>
    public ChestTypeEnum ChestType;
}
