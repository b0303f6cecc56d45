/*
 * Shows the player's energy, currency and chest counts in adventure mode, and spends energy when a
 * chest is opened. Start seeds energy from ServerManager.SM and balances from
 * NeoManager.NM.DOGERgame. Chest scripts call OpenChest, which deducts energy and decrements the
 * matching chest counter. The Add methods write the balance back to NeoManager.NM.DOGERgame before
 * refreshing the label.
 */
using System;
using PlayFab;
using Photon.Pun;
using UnityEngine;
using PlayFab.ClientModels;
using TMPro;
using static chestController;
using Random = UnityEngine.Random;

public class adventureModeUIController : MonoBehaviour
{
    public TextMeshProUGUI energyText;
    public TextMeshProUGUI dogeFoodText;
    public TextMeshProUGUI dogeRiftText;

    public int currentEnergy;
    public long ownedDogeFood;
    public long ownedDogeRift;

    public TextMeshProUGUI normalChestText;
    public TextMeshProUGUI rareChestText;
    public TextMeshProUGUI uniqueChestText;

    public int normalChests;
    public int rareChests;
    public int uniqueChests;

    private int _normalChestsMax;
    private int _rareChestsMax;
    private int _uniqueChestsMax;

    public Transform spawnPoint1;
    public Transform spawnPoint2;
    public Transform spawnPoint3;


    void Start()
    {
        currentEnergy = ServerManager.SM.currentEnergy;
        energyText.text = currentEnergy.ToString();
        dogeFoodText.text = KiloFormat(NeoManager.NM.DOGERgame);
        dogeRiftText.text = KiloFormat(NeoManager.NM.DOGERgame);
        ownedDogeFood = NeoManager.NM.DOGERgame;
        ownedDogeRift = NeoManager.NM.DOGERgame;

        // Photon sends and serializes network updates 30 times per second while this scene runs.
        PhotonNetwork.SendRate = 30;
        PhotonNetwork.SerializationRate = 30;
        ServerManager.SM.wasInLevel = true;
    }

    public void UpdateChestDisplayUI()
    {
        // Current counts become the denominators that OpenChest keeps showing. For example, 3
        // normal chests display 3/3 here and 2/3 after one is opened.
        _normalChestsMax = normalChests;
        _rareChestsMax = rareChests;
        _uniqueChestsMax = uniqueChests;
        
        normalChestText.text = normalChests + "/" + _normalChestsMax;
        rareChestText.text = rareChests + "/" + _rareChestsMax;
        uniqueChestText.text = uniqueChests + "/" + _uniqueChestsMax;
    }

    public static string KiloFormat(long num)
    {
        string[] units = { "", "K", "M", "B", "T" };
        int unitIndex = 0;

        decimal value = num;

        // Divides by 1000 per step until the value is under 1000 or the last unit, T, is reached.
        // So 1,234,567 becomes 1.234567 with M, while 5,000,000,000,000,000 stops at 5000 with T.
        while (Math.Abs(value) >= 1000 && unitIndex < units.Length - 1)
        {
            value /= 1000;
            unitIndex++;
        }

        // Uses three decimals when a fractional part remains and two otherwise: 1.234567 prints as
        // 1.235M, exactly 5 as 5.00M, and 999 as 999.00.
        var format = Math.Abs(value - Math.Floor(value)) > 0 ? "0.000" : "0.00";

        return value.ToString(format) + units[unitIndex];
    }


    public bool OpenChest(int cost, ChestTypeEnum chestType )

    {
        
            // Equal energy is enough, so 5 energy pays a cost of 5 and leaves 0. On failure
            // nothing changes, and false tells the calling chest to show its not-enough-energy
            // panel.
            if (currentEnergy >= cost)
            {
                currentEnergy -= cost;
                energyText.text = currentEnergy.ToString();
                switch (chestType)
                {
                    case ChestTypeEnum.Normal:
                        normalChests--;
                        normalChestText.text = normalChests + "/" + _normalChestsMax;
                        break;
                    case ChestTypeEnum.Rare:
                        rareChests--;
                        rareChestText.text = rareChests + "/" + _rareChestsMax;
                        break;
                    case ChestTypeEnum.Unique:
                        uniqueChests--;
                        uniqueChestText.text = uniqueChests + "/" + _uniqueChestsMax;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(chestType), chestType, null);
                }

                return true;
            }
            else
            {
                print("Not enough energy!");

                return false;
            }
       
    }


    public void AddDogeFood(long amount)
    {
        ownedDogeRift += amount;
        NeoManager.NM.DOGERgame = ownedDogeRift;
        // Below one million the full number is shown with group separators, such as 12345 as
        // 12,345. From one million up, the KiloFormat short form is used.
        if (ownedDogeRift < 1000000)
        {
            dogeRiftText.text = string.Format("{0:n0}", ownedDogeRift);
        }
        else
        {
            dogeRiftText.text = KiloFormat(ownedDogeRift);
        }
    }

    public void AddDogeRift(long amount)
    {
        ownedDogeRift += amount;
        NeoManager.NM.DOGERgame = ownedDogeRift;
        dogeRiftText.text = KiloFormat(ownedDogeRift);
    }
}
