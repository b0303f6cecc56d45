/*
 * Switches the player between three character models (Doge, Mage, Warrior) and keeps the movement
 * controller, the global active-character setting and the chest X-ray effect in step with that
 * choice. Start and the number keys go through SetActiveDoge, which only forwards a change request
 * to DogeServerProperties; ChangeSkin then does the actual swap of models and jetpacks. Characters
 * are numbered 1 to 3 and map to list index charNum - 1. AddDf is a separate helper that credits
 * PlayFab virtual currency.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DogeAnimationOverrideController : MonoBehaviour
{
    public List<GameObject> dogeCharacters;
    public List<GameObject> rocketPacks;
    /// <summary>
    /// Starts as the first model, which is also what SetActiveDoge compares against, so a stored
    /// choice of Doge (1) is seen as already active and sends no change request.
    /// </summary>
    private GameObject _currentActive;


    private PhotonView _view;
    private DogeMovementController3D _doge;

    /// <summary>
    /// Looked up only for the locally owned player, so calls on it are skipped for remote copies.
    /// </summary>
    private chestsController _chestsController;


    private void Start()
    {
        _currentActive = dogeCharacters[0];
        _doge = GetComponent<DogeMovementController3D>();
        _view = GetComponent<PhotonView>();

        // Reapplies the character last stored on ServerManager; an enum value outside the three
        // handled ones throws.
        switch (ServerManager.SM.ActiveCharacter)
        {
            case ServerManager.CurrentCharacter.Doge:
                SetActiveDoge(1);
                break;
            case ServerManager.CurrentCharacter.Mage:
                SetActiveDoge(2);
                break;
            case ServerManager.CurrentCharacter.Warrior:
                SetActiveDoge(3);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (_view != null)
        {
            if (_view.IsMine)
                _chestsController = FindObjectOfType<chestsController>();
        }
    }

    private void Update()
    {
        // In MainMenu every copy reacts to the keys; elsewhere only the locally owned player does.
        if (SceneManager.GetActiveScene().name != "MainMenu" && !_view.IsMine)
            return;
        
        // Keys 5, 6 and 7 select characters 1, 2 and 3.
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            SetActiveDoge(1);
        }
        
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            SetActiveDoge(2);
        }
        
        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            SetActiveDoge(3);
        }
    }


    /// <summary>
    /// Credits the given amount of the "DF" currency to the logged-in PlayFab user; the result and
    /// error callbacks only print the new balance or the error message.
    /// </summary>
    public void AddDf(int amount)
    {
        PlayFabClientAPI.AddUserVirtualCurrency(
            new AddUserVirtualCurrencyRequest()
            {
                VirtualCurrency = "DF",
                Amount = amount
            },
            OnAddDfResult,
            OnAddDfError);
    }


    private void OnAddDfError(PlayFabError error)
    {
        print(error.ErrorMessage);
    }

    private void OnAddDfResult(ModifyUserVirtualCurrencyResult result)
    {
        print(result.Balance);
    }


    /// <summary>
    /// Expects charNum from 1 to 3; for example 2 sets Mage, then uses rocketPacks[1] and
    /// dogeCharacters[1]. A value outside the switch cases still reaches the indexing below.
    /// </summary>
    public void ChangeSkin(int charNum)
    {
        // In a game scene only the owner updates the global character and the X-ray effect; other
        // copies only change what they show.
        if (_view != null && SceneManager.GetActiveScene().name != "MainMenu")
        {
            switch (charNum)
            {
                case 1:
                    GetComponent<DogeMovementController3D>().activeDoge = ServerManager.CurrentCharacter.Doge;
                    if (_view.IsMine)
                    {
                        // A failure from the chests controller is written to the console so the
                        // character change still completes.
                        try
                        {
                            _chestsController.DeactivateXRayMage();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                        ServerManager.SM.ActiveCharacter = ServerManager.CurrentCharacter.Doge;
                    }

                    break;
                case 2:
                    GetComponent<DogeMovementController3D>().activeDoge = ServerManager.CurrentCharacter.Mage;
                    if (_view.IsMine)
                    {
                        try
                        {
                            // Mage is the one character that turns the chests' X-ray effect on;
                            // the other two turn it off.
                            _chestsController.ActivateXRayMage();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                        ServerManager.SM.ActiveCharacter = ServerManager.CurrentCharacter.Mage;
                    }
                    break;
                case 3:
                    GetComponent<DogeMovementController3D>().activeDoge = ServerManager.CurrentCharacter.Warrior;
                    if (_view.IsMine)
                    {
                        try
                        {
                            _chestsController.DeactivateXRayMage();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                        ServerManager.SM.ActiveCharacter = ServerManager.CurrentCharacter.Warrior;
                    }
                    break;
            }
        }
        else
        {
            print("WE ARE IN MENU!!! NEED TO UPDATE!");
            switch (charNum)
            {
                case 1:
                    GetComponent<DogeMovementController3D>().activeDoge = ServerManager.CurrentCharacter.Doge;
                    ServerManager.SM.ActiveCharacter = ServerManager.CurrentCharacter.Doge;
                    break;
                case 2:
                    GetComponent<DogeMovementController3D>().activeDoge = ServerManager.CurrentCharacter.Mage;
                    ServerManager.SM.ActiveCharacter = ServerManager.CurrentCharacter.Mage;
                    break;
                case 3:
                    GetComponent<DogeMovementController3D>().activeDoge = ServerManager.CurrentCharacter.Warrior;
                    ServerManager.SM.ActiveCharacter = ServerManager.CurrentCharacter.Warrior;
                    break;
            }
        }

        // The jetpack reference is swapped before the models so movement uses the pack belonging
        // to the new character.
        _doge.jetPackGameobject = rocketPacks[charNum - 1];
        // Hides the previous model before showing the new one so exactly one model stays visible.
        _currentActive.SetActive(false);
        _currentActive = dogeCharacters[charNum - 1];
        _currentActive.SetActive(true);
        
        if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            print("scene dela");
            // In the menu, a player whose menu is still locked is set dancing with dance type 1.
            if (!_doge.isMenuUnlocked)
            {
                GetComponent<Animator>().SetBool("isDancing", true);
                GetComponent<Animator>().SetFloat("Dance Type", 1.0f);
                print($"animator dela");
            }
        }
        
        print("Skin changed!");
    }

    /// <summary>
    /// Does nothing when the requested model is already shown; otherwise it leaves the change to
    /// DogeServerProperties.
    /// </summary>
    public void SetActiveDoge(int charNum)
    {
        if (_currentActive == dogeCharacters[charNum - 1])
        {
            print("Doge already active");
            return;
        }
        
        DogeServerProperties.DSP.ChangeCharacter(charNum);
    }
}
