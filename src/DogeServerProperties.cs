/*
 * Keeps one persistent Photon callback object that spreads each player's chosen character. In the
 * main menu a choice only reskins the local preview; elsewhere it is published as the "character"
 * custom property. Each client's OnPlayerPropertiesUpdate then applies it to the matching entry in
 * playersInRoom. Players are matched by NickName, and if the target isn't in the dictionary yet, a
 * coroutine polls for it before applying the change.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class DogeServerProperties : MonoBehaviourPunCallbacks
{
    // Singleton instance.
    public static DogeServerProperties DSP;
    /// <summary>
    /// Maps room players to their in-scene DogeServerMethods. Nothing in this class adds to it, and
    /// every lookup compares NickName rather than the Player key itself.
    /// </summary>
    public Dictionary<Player, DogeServerMethods> playersInRoom = new Dictionary<Player, DogeServerMethods>();
    public bool isDogeMoving;
    /// <summary>
    /// Rebuilt on each ChangeCharacter call so that only the "character" key is sent.
    /// </summary>
    private Hashtable _dogeProperties = new Hashtable();
    private bool _doesPlayerExist;
    private void Awake()
    {
        //Singleton Manager so that only one manager exists
        if (DSP != null && DSP != this)
        {
            Destroy(gameObject);
        } else
        {
            DSP = this;
        }
        DontDestroyOnLoad(this);
    }
    public void ChangeCharacter(int charNum)
    {
        if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            FindObjectOfType<DogeAnimationOverrideController>().ChangeSkin(charNum);
        }
        else
        {
            _dogeProperties = new Hashtable();
            _dogeProperties["character"] = charNum;
            PhotonNetwork.SetPlayerCustomProperties(_dogeProperties);
            print("Sending new player properties: " + PhotonNetwork.LocalPlayer.ToStringFull());
            print("Postavljeni properties: " + _dogeProperties);
        }
    }
    /// <summary>
    /// Photon calls this on each client for changes to any player's properties, the local player's
    /// own included.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        _doesPlayerExist = false;
        foreach (var player in playersInRoom)
        {
            if (targetPlayer.NickName == player.Key.NickName)
            {
                _doesPlayerExist = true;
            }
        }

        if (_doesPlayerExist)
        {
            ChangePlayerCharacter(targetPlayer, changedProps);
        }
        else
        {
            // Only a "character" change is worth waiting for; other keys for a player not yet in
            // the dictionary are dropped.
            if (changedProps.ContainsKey("character"))
            {
                StartCoroutine(WaitForPlayerToSpawn(targetPlayer, changedProps));
            }
        }
    }

    void ChangePlayerCharacter(Player targetPlayer, Hashtable changedProps)
    {
        if (changedProps.ContainsKey("character"))
        { 
            foreach (Player player in playersInRoom.Keys)
            {
                if (player.NickName == targetPlayer.NickName)
                {
                    // The value is turned into text and then parsed, so it is accepted whether it
                    // arrives as an int or as a numeric string.
                    playersInRoom[player].ChangeCharacter(int.Parse(changedProps["character"].ToString()));
                    print("We changed character! We found the player with matching nickname!: " + player.NickName);
                }
            }
        }
        else if (changedProps.ContainsKey("agoraID"))
        {
            print("Recived my agoraID, connected!");
        }
        else
        {
            print("RECEIVED UNDEFINED PLAYER PROPERTIES! FOR PLAYER: " + targetPlayer.NickName);
        }
    }

    IEnumerator WaitForPlayerToSpawn(Player targetPlayer, Hashtable changedProps)
    {
        int i = 0;
        bool didPlayerSpawn = false;

        // Polls every 0.2 s for at most 40 tries, about 8 s in all; if the player never shows up
        // in playersInRoom the change is dropped.
        while (!didPlayerSpawn && i < 40)
        {
            yield return new WaitForSeconds(0.2f);
            i++;
            foreach (var player in playersInRoom)
            {
                if (targetPlayer.NickName == player.Key.NickName)
                {
                    didPlayerSpawn = true;
                }
            }
        }
        
        if (didPlayerSpawn)
        {
            ChangePlayerCharacter(targetPlayer, changedProps);
        }
    }
}
