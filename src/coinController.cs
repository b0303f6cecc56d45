/*
 * Drives a coin from spawn to collection. It launches with an upward impulse, then after one
 * second flies toward the on-screen food icon, shrinking as it nears. Flight starts only when the
 * player is close or the active character is Warrior, and once started it continues even if the
 * player moves away. On arrival it queues a chest and coin record for NeoManager, adds a reward to
 * the adventure UI, plays the collected sound and destroys itself. GetCloseToCoin and
 * GoAwayFromCoin only set the proximity flag that Update checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs the source chest's name with the coin's GameObject name. It is appended to NeoManager's
/// queue on collection.
/// </summary>
[System.Serializable]
public class CoinQueue
{
    public string chestName { get; set; }
    public string coinNumber { get; set; }
}

public class coinController : MonoBehaviour
{
    public enum coinRarity {normal, rare, unique}

    private bool _isPlayerClose = false;
    private bool _isCoinCollected = false;

    private float _coinSpawnTime = 0;
    private AudioSource _audioSource;
    public AudioClip pickupSound;
    public AudioClip coinCollectedSound;
    public string chestName = "";

    public coinRarity CoinRarity;
    /// <summary>
    /// Each list holds three equal values, so the random pick in FinishCollectingCoin always yields
    /// 20000, 100000 or 1000000 for its rarity.
    /// </summary>
    private List<int> _rewardRangeNormal = new List<int>(){20000,20000,20000};
    private List<int> _rewardRangeRare = new List<int>(){100000,100000,100000};
    private List<int> _rewardRangeUnique = new List<int>(){1000000,1000000,1000000};

    private List<int> _activeRewardRange = new List<int>();
    
    private float _distanceToDestination;
    private float _localScaleFactor;
    
    public void GoAwayFromCoin()
    {
        _isPlayerClose = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        // A value outside the three enum members, for example a cast integer, throws here.
        switch (CoinRarity)
        {
            case coinRarity.normal:
                _activeRewardRange = _rewardRangeNormal;
                break;
            case coinRarity.rare:
                _activeRewardRange = _rewardRangeRare;
                break;
            case coinRarity.unique:
                _activeRewardRange = _rewardRangeUnique;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        _coinSpawnTime = Time.time;
        _audioSource = GetComponent<AudioSource>();

        // The integer Random.Range excludes its upper bound, so the upward force is 1000 to 1999.
        // It is applied at a point offset up to 1 unit sideways, which can also spin the coin.
        GetComponent<Rigidbody>().AddForceAtPosition(new Vector3(0, UnityEngine.Random.Range(1000,2000), 0), transform.position - new Vector3(UnityEngine.Random.Range(-1f,1f), 0.4f, UnityEngine.Random.Range(-1f,1f)));

        // Caches the food icon, found as child(1) of child(2) under the BattleSceneManager object,
        // once for all coins.
        if (ServerManager.SM.dogeFoodUI == null)
        {
            ServerManager.SM.dogeFoodUI = FindObjectOfType<BattleSceneManager>().transform.GetChild(2).GetChild(1).gameObject;
        }
    }

    public void GetCloseToCoin()
    {
        _isPlayerClose = true;
    }

    private void FinishCollectingCoin()
    {
        NeoManager.NM.CoinQueueList.Add(new CoinQueue() {chestName = chestName, coinNumber = gameObject.name});
        // The upper bound is exclusive, so the index is 0 to 2 for a three-entry list.
        ServerManager.SM.adventureModeUiController.AddDogeFood(_activeRewardRange[UnityEngine.Random.Range(0, _activeRewardRange.Count)]);
        ServerManager.SM.soundManagerAdventure.GetComponent<AudioSource>().PlayOneShot(coinCollectedSound);
        Destroy(gameObject);
    }

    private void CollectingCoin()
    {
        // One-second grace after spawn so the launch plays out before collection can start.
        if (Time.time - _coinSpawnTime < 1)
        {
            return;
        }
        
        // Continues when the player is close, when collection has already begun, or when the
        // Warrior is active.
        if (!_isPlayerClose && !_isCoinCollected && ServerManager.SM.ActiveCharacter != ServerManager.CurrentCharacter.Warrior)
        {
            return;
        }

        // Runs once. It removes the trail, colliders and rigidbody so physics no longer moves the
        // coin and it can't be collected twice.
        if (!_isCoinCollected)
        {
            print("Collecting coin!");
            _audioSource.PlayOneShot(pickupSound);
            _isCoinCollected = true;
            Destroy(GetComponent<TrailRenderer>());
            Destroy(GetComponent<BoxCollider>());
            Destroy(GetComponent<Rigidbody>());
            Destroy(GetComponent<SphereCollider>());
        }

        // Treats the icon's position as screen coordinates, with z = 5 as the distance in front of
        // the main camera.
        Vector3 iconPositionOnScreen = ServerManager.SM.dogeFoodUI.transform.position + new Vector3(0, 0, 5);
        Vector3 destination = Camera.main.ScreenToWorldPoint(iconPositionOnScreen);
        
        // Moves at 10 world units per second toward the target.
        transform.position = Vector3.MoveTowards(transform.position, destination, Time.deltaTime * 10);
        
        _distanceToDestination = Vector3.Distance(transform.position, destination);
        // Shrinks with distance: 6 units gives 1 (scale 100), 1.5 gives 0.5 (scale 50), and 0.3
        // clamps to 0.25 (scale 25).
        _localScaleFactor = Mathf.Clamp((_distanceToDestination / 3f), .25f, 1);
        
        if (_distanceToDestination < 0.1f)
        {
            FinishCollectingCoin();
        }
        else
        {
            transform.localScale = new Vector3(100, 100, 100) * _localScaleFactor;
        }
    }

    // Update is called once per frame
    void Update()
    {
        CollectingCoin();
    }
}
