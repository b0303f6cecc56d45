/*
 * Handles the player's collisions and triggers: wall and death hits, swim areas, chests, coins,
 * wave sounds and, in MainMenu, portals that start or join game modes. Start binds the audio
 * listener, strips components the current scene does not use and registers Adventure managers on
 * ServerManager. Triggers keep per-player state across frames: a count of overlapping swim volumes
 * and a dictionary of chests in reach, which Update opens on the interact input. Almost every
 * handler ignores remote copies unless the scene is MainMenu.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DogeCollisionController3D : MonoBehaviourPunCallbacks, IOnPhotonViewOwnerChange
{
    private float _forceMagnitude = 5f;
    private float _forceDelay;

    public KeyCode interactKey = KeyCode.E;
    private PhotonView _view;

    /// <summary>
    /// Chests in reach, keyed by the parent object's name in game scenes and by the trigger's own
    /// name in MainMenu; entries are added on trigger enter and removed on exit.
    /// </summary>
    private Dictionary<string, chestController> _chestsCloseToUs = new Dictionary<string, chestController>();

    public string interactButton = "Fire3";
    private CharacterController _controller;
    
    public AudioClip Step1AudioClip;
    public AudioClip Step2AudioClip;

    private AudioSource _audioSource;
    private DogeMovementController3D _dogeMovementController;
    private soundManagerAdventure soundManagerAdventure;
    
    /// <summary>
    /// Set when the controller touches an object named "wall" or "cylinder"; the direction and
    /// length of that move are stored next to it for other scripts to read.
    /// </summary>
    public bool isHitObstacle = false;
    public Vector3 wallMoveDirection;
    public float wallMoveSpeed;
    public bool isSwimming;
    /// <summary>
    /// Number of swim volumes currently overlapped, so swimming ends only when the last one is
    /// left.
    /// </summary>
    private int _swimColliderCount;

    public void UpdateKeybinds()
    {
        // The stored preference must be a KeyCode name; with no preference the current key's name
        // is parsed, which keeps E.
        interactKey = (KeyCode) System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("interactKey", interactKey.ToString()));
    }

    void Start()
    {
        _view = GetComponent<PhotonView>();
        UpdateKeybinds();
        _audioSource = GetComponent<AudioSource>();
        _controller = GetComponent<CharacterController>();
        
        _forceDelay = Time.time;
        // Moves the scene's audio listener onto this player, 0.7 up and 1.6 behind; in MainMenu
        // this happens for every copy, in Adventure scenes only for the owner.
        if (SceneManager.GetActiveScene().name == "MainMenu" || SceneManager.GetActiveScene().name == "Adventure" || SceneManager.GetActiveScene().name == "AdventureTest" )
        {
            if (SceneManager.GetActiveScene().name == "MainMenu")
            {
                FindObjectOfType<AudioListener>().gameObject.transform.parent = gameObject.transform;
                FindObjectOfType<AudioListener>().gameObject.transform.localPosition = new Vector3(0, 0.7f, -1.6f);
            }
            else if (_view != null)
            {
                if (_view.IsMine)
                {
                    FindObjectOfType<AudioListener>().gameObject.transform.parent = gameObject.transform;
                    FindObjectOfType<AudioListener>().gameObject.transform.localPosition = new Vector3(0, 0.7f, -1.6f);
                    
                    soundManagerAdventure = FindObjectOfType<soundManagerAdventure>();
                }
            }
            
        }
        
        // Remote players outside MainMenu stop here, so they keep no movement controller reference
        // and skip the setup below.
        if (!_view.IsMine)
        {
            if (SceneManager.GetActiveScene().name != "MainMenu")
                return;
        }
        
        _dogeMovementController = GetComponent<DogeMovementController3D>();
        
        if (!_view.IsMine)
        {
            if (SceneManager.GetActiveScene().name != "MainMenu" &&
                SceneManager.GetActiveScene().name != "Adventure" &&
                SceneManager.GetActiveScene().name != "AdventureTest")
            {
                Destroy(GetComponent<CharacterController>());
                transform.gameObject.layer = 10;
            }
        }
        
        // Clears the game-mode flag so the portal triggers in OnTriggerEnter can start a mode
        // again.
        ServerManager.SM.isGameModeActivated = false;
        
        //Destroy football rb and capsule collider when Doge is not in Football
        if (!SceneManager.GetActiveScene().name.StartsWith("Football"))
        {
            // The Rigidbody and capsule are used only in scenes whose name begins with "Football".
            Destroy(GetComponent<Rigidbody>());
            Destroy(GetComponent<CapsuleCollider>());
        }

        if (SceneManager.GetActiveScene().name == "Adventure" || SceneManager.GetActiveScene().name == "AdventureTest")
        {
            ServerManager.SM.adventureModeUiController = FindObjectOfType<adventureModeUIController>();
            ServerManager.SM.soundManagerAdventure = FindObjectOfType<soundManagerAdventure>();
        }
    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        
        // Only the owner records obstacle hits and respawns, so remote copies do not overwrite
        // these values.
        if (_view != null)
        {
            if (!_view.IsMine)
                return;
        }

        if (hit.gameObject.name == "wall" || hit.gameObject.name == "cylinder")
        {
            isHitObstacle = true;
            wallMoveDirection = hit.moveDirection;
            wallMoveSpeed = hit.moveLength;
        }
        
        if (SceneManager.GetActiveScene().name != "MainMenu" && !_view.IsMine)
            return;
        
        if (hit.gameObject.name == "Death")
        {
            // Falling onto the object named "Death" teleports the player to the object named
            // "SpawnPoint".
            transform.position = GameObject.Find("SpawnPoint").transform.position;
        }

        if (hit.gameObject.name == "Sphere" || hit.gameObject.name == "Sphere1(Clone)")
        {
            print("LOPTA JE UDARICA U CHAR CONTROLER KOD PLAYERA!");
        }
    }


    
    private void Update()
    {
        if (!_view.IsMine)
        {
            if (SceneManager.GetActiveScene().name != "MainMenu")
                return;
        }
        if (_chestsCloseToUs != null)
        {
            // One press opens every chest currently in reach, not just the nearest.
            if (Input.GetKeyDown(interactKey) || Input.GetButtonDown(interactButton))
            {
                foreach (KeyValuePair<string, chestController> keyValue in _chestsCloseToUs)
                {
                    keyValue.Value.OpenChest();
                }
            }
        }
    }

    void Step1()
    {
        // PlayOneShot lets consecutive footsteps overlap instead of cutting each other off.
        _audioSource.PlayOneShot(Step1AudioClip);
    }
    
    void Step2()
    {
        _audioSource.PlayOneShot(Step2AudioClip);
    }

    private void OnTriggerStay(Collider other)
    {
    }

    public void PlayWavesSound()
    {
        
    }

    /// <summary>
    /// Remote copies outside MainMenu ignore triggers; an owner, or any copy in MainMenu, processes
    /// them.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (_view != null && !_view.IsMine)
        {
            if (SceneManager.GetActiveScene().name != "MainMenu")
                return;
        }

        // Each swim volume entered adds one to the count and restarts the swim timer on the
        // movement controller.
        if (other.gameObject.tag == "SwimArea")
        {
            try
            {
                _dogeMovementController.isSwimming = true;
                _dogeMovementController.timeSinceSwimEnded = Time.time;
                _swimColliderCount++;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e);
            }
        }

        if (other.gameObject.name == "Waves")
        {
            this.soundManagerAdventure.PlayWavesSound();
        }
        
        if (other.gameObject.tag == "Chest")
        {
            if (SceneManager.GetActiveScene().name != "MainMenu")
            {
                // Game-scene chests are keyed by the parent's name, since the trigger is a child
                // of the chest; Dictionary.Add throws if a second chest with the same name enters
                // reach.
                _chestsCloseToUs.Add(other.transform.parent.name,
                    other.transform.parent.GetComponent<chestController>());

                _chestsCloseToUs[other.gameObject.transform.parent.name].OpenChestUI();
            }
            else
            {
                _chestsCloseToUs.Add(other.name,
                    other.GetComponent<chestController>());
            
                _chestsCloseToUs[other.name].OpenChestUI();
            }
        }

        if (other.gameObject.tag == "Coin")
        {
            other.gameObject.GetComponent<coinController>().GetCloseToCoin();
        }
        
        

        // Everything below is portal handling and applies only in MainMenu.
        if (SceneManager.GetActiveScene().name != "MainMenu")
            return;


        if (other.gameObject.name == "Adventure")
        {
            // The fixed portals freeze the player by disabling the Animator and movement, raise
            // that mode's selection-UI flag and start the mode, unless a mode is already active.
            if (!ServerManager.SM.isGameModeActivated)
            {
                gameObject.GetComponent<Animator>().enabled = false;
                gameObject.GetComponent<DogeMovementController3D>().enabled = false;
                ServerManager.SM.isAdventureSelectionUIon = true;
                ServerManager.SM.StartGame(ServerManager.GameModes.Adventure);
                return;
            }
        }
        else if (other.gameObject.name == "Football")
        {
            if (!ServerManager.SM.isGameModeActivated)
            {
                gameObject.GetComponent<Animator>().enabled = false;
                gameObject.GetComponent<DogeMovementController3D>().enabled = false;
                ServerManager.SM.isFootballStadiumSelectUIon = true;
                ServerManager.SM.StartGame(ServerManager.GameModes.Football);
                return;
            }
        }
        else if (other.gameObject.name == "Parkour")
        {
            if (!ServerManager.SM.isGameModeActivated)
            {
                gameObject.GetComponent<Animator>().enabled = false;
                gameObject.GetComponent<DogeMovementController3D>().enabled = false;
                ServerManager.SM.isParkourSelectionUIon = true;
                ServerManager.SM.StartGame(ServerManager.GameModes.Parkour);
                return;
            }
        }
        else if (other.gameObject.name == "Mraz")
        {
            if (!ServerManager.SM.isGameModeActivated)
            {
                ServerManager.SM.StartGame(ServerManager.GameModes.Mraz);
                return;
            }
        }
        else if (other.gameObject.tag != "Chest")
        {
            print("Entering portal: " + other.gameObject.name);
            if (!ServerManager.SM.isGameModeActivated)
            {
                if (other.GetComponent<SpawnedPortalInMainMenu>().gameMode == ServerManager.GameModes.Football)
                {
                    ServerManager.SM.selectedStadium = other.GetComponent<SpawnedPortalInMainMenu>().selectedStadium;
                }
                else if (other.GetComponent<SpawnedPortalInMainMenu>().gameMode == ServerManager.GameModes.Parkour)
                {
                    // Parkour portals store their level in the same selectedStadium field, copied
                    // here into selectedParkour.
                    ServerManager.SM.selectedParkour = other.GetComponent<SpawnedPortalInMainMenu>().selectedStadium;
                }

                ServerManager.SM.JoinRoom(other.gameObject.name,
                    other.GetComponent<SpawnedPortalInMainMenu>().gameMode);
            }
            
        }
    }
    
    

    
    
    

    private void OnTriggerExit(Collider other)
    {
        if (_view != null && !_view.IsMine)
        {
            if (SceneManager.GetActiveScene().name != "MainMenu")
                return;
        }
        
        if (other.gameObject.name == "Waves")
        {
            this.soundManagerAdventure.StopWavesSound();
        }
        
        if (other.gameObject.tag == "SwimArea")
        {
            // Example: enter A (1), enter B (2), leave A (1, still swimming), leave B (0, swimming
            // ends and the swim-end time is recorded).
            _swimColliderCount--;
            if (_swimColliderCount == 0)
            {
                _dogeMovementController.isSwimming = false;
                _dogeMovementController.timeSinceSwimEnded = Time.time;
            }
            
        }
        
        if (other.gameObject.tag == "Chest")
        {
            if (SceneManager.GetActiveScene().name != "MainMenu")
            {
                // Uses the same key rule as OnTriggerEnter, closing the chest UI before the entry
                // is removed.
                _chestsCloseToUs[other.gameObject.transform.parent.name].CloseChestUI();
            
                _chestsCloseToUs.Remove(other.transform.parent.name);
            }
            else
            {
                _chestsCloseToUs[other.gameObject.name].CloseChestUI();
            
                _chestsCloseToUs.Remove(other.name);
            }
        }

        if (other.gameObject.tag == "Coin")
        {
            other.gameObject.GetComponent<coinController>().GoAwayFromCoin();
        }
    }
    
    
    #region Photon

    #region Callback

    /// <summary>
    /// Required by IOnPhotonViewOwnerChange; an owner change triggers no action here.
    /// </summary>
    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
        
    }

    #endregion
    
    #endregion
}
