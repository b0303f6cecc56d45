using Newtonsoft.Json;
using Photon.Pun; using Photon.Realtime; using PlayFab;
using PlayFab.ClientModels;
using System.Collections; using System.Collections.Generic;
using TMPro; using UnityEngine;
using UnityEngine.UI;
using static ServerManager;


/// <summary>
/// This section deals with how our portals in main menu work (to teleport us into other game rooms/modes depending on in-game character location) and add stadiums.
/// </summary>
public class SpawnedPortalInMainMenu : MonoBehaviour
{
    public GameModes gameMode;

    /// <summary>
    /// Defaults to 1 when a Football room does not set one.
    /// </summary>
    public int selectedStadium =1;
    void Start()
    {
        print("Hello, I'm a spawned portal of other player and my game mode is: "+gameMode);
    }

}
