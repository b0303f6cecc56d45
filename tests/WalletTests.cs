/*
 * Checks that the wallet seeded on the node fills the characters window and balances after
 * sign-in, and that queued coin loot survives a failed cloud call. Cards() reads each card's name
 * and energy from fixed child positions.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class WalletTests
{
    // Each card's name and energy, in one list of the characters window.
    static string Cards(Transform list) => string.Join(",", list.Cast<Transform>().Select(card =>
        card.GetChild(1).GetComponent<TMP_Text>().text + ":" + card.GetChild(0).GetChild(1).GetChild(0).GetComponent<TMP_Text>().text));

    [Fact]
    public void MenuShowsTheSeedWalletFromTheNode()
    {
        Play.SignIn();
        var menu = Object.FindObjectOfType<MenuController>();

        Assert.Equal("Shiba Pup:10,Moon Pup:10", Cards(menu.BasicBoredDoges));
        Assert.Equal("Fluffy:30,RasenDoge:30", Cards(menu.RareBoredDoges));
        Assert.Equal("Twifter:100", Cards(menu.LegendaryBoredDoges));
        // Card counts follow the three lists, two, two and one. Balances are shortened with K to
        // three decimals.
        Assert.Equal("2 2 1", $"{menu.BasicUITextCount.text} {menu.RareUITextCount.text} {menu.LegendaryUITextCount.text}");
        Assert.Equal("1.234K", menu.CurrentNeoWalletDOGEFUIText.text);
        Assert.Equal("2.500K", menu.CurrentNeoWalletDOGERUIText.text);
        Assert.Equal("NgXk4mD7s1VqHk2cBz8yWqPf5uTrEa9Lp3", menu.WalletUIText.text);
    }

    [Fact]
    public void LootedCoinsStayQueuedWhenTheCloudCallFailsAndGoOutWithTheNextLoop()
    {
        Play.SignIn();
        // While offline the send fails and is logged, but the entry stays queued.
        PlayFab.PlayFabBackEnd.SetOffline(true);
        NeoManager.NM.CoinQueueList.Add(new CoinQueue { chestName = "N1", coinNumber = "1" });
        Engine.Run(5.5f);
        Assert.True(Play.Logged("Cannot connect to destination host"));

        PlayFab.PlayFabBackEnd.SetOffline(false);
        NeoManager.NM.CoinQueueList.Add(new CoinQueue { chestName = "N1", coinNumber = "2" });
        // The next loop sends both entries, in order, in one LootCoin call as a JSON string under
        // coinQueue.
        Engine.Run(5.5f);
        Assert.Equal("{\"coinQueue\":\"[{\\\"chestName\\\":\\\"N1\\\",\\\"coinNumber\\\":\\\"1\\\"},{\\\"chestName\\\":\\\"N1\\\",\\\"coinNumber\\\":\\\"2\\\"}]\"}",
            Newtonsoft.Json.JsonConvert.SerializeObject(PlayFab.PlayFabBackEnd.Calls.Last(c => c.FunctionName == "LootCoin").Parameter));
    }
}
