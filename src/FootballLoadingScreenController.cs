/*
 * Runs the stadium-selection screen for football, writing the player's choices into the shared
 * ServerManager.SM singleton, which later code reads. OnEnable swaps the main camera's music to
 * the selection clip. Start wires the five stadium buttons, the two room-visibility toggles and
 * the play button, then selects stadium 1 so a choice always exists. SelectStadium records the
 * chosen number and restyles every button. PlayGame clears the menu flags, sets the mode to
 * football, opens the loading screen and asks ServerManager to create a Photon room.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;

public class FootballLoadingScreenController : MonoBehaviour
{
    public Button stadiumButton1;
    public Button stadiumButton2;
    public Button stadiumButton3;
    public Button stadiumButton4;
    public Button stadiumButton5;
    
    public Toggle privateToggle;
    public Toggle friendsOnlyToggle;

    public Button playButton;
    
    public AudioClip StageSelectioAudioClip;

    public Sprite selectedImage;
    public Sprite notSelectedImage;
    
    private List<Button> stadiumButtons;
    private List<Image> stadiumImages;
    private Color initialColor;
    
    private void OnEnable()
    {
        AudioSource audioSource = Camera.main.GetComponent<AudioSource>();
        audioSource.clip = StageSelectioAudioClip;
        audioSource.Play();
    }

    private void Start()
    {
        // Each button passes its 1-based number; SelectStadium turns it back into a list index by
        // subtracting one.
        stadiumButton1.onClick.AddListener(() => { SelectStadium(1); });
        stadiumButton2.onClick.AddListener(() => { SelectStadium(2); });
        stadiumButton3.onClick.AddListener(() => { SelectStadium(3); });
        stadiumButton4.onClick.AddListener(() => { SelectStadium(4); });
        stadiumButton5.onClick.AddListener(() => { SelectStadium(5); });
        
        // The two toggles are kept mutually exclusive, so a room is never both private and
        // friends-only. Turning one on forces the other off, and the stored flag is cleared along
        // with it.
        privateToggle.onValueChanged.AddListener((a) =>
        {
            ServerManager.SM.isGamePrivate = privateToggle.isOn;

            if (privateToggle.isOn && friendsOnlyToggle.isOn)
            {
                friendsOnlyToggle.isOn = false;
                ServerManager.SM.isGameFriendsOnly = false;
            }
        });
        friendsOnlyToggle.onValueChanged.AddListener((a) =>
        {
            ServerManager.SM.isGameFriendsOnly = friendsOnlyToggle.isOn;

            if (friendsOnlyToggle.isOn && privateToggle.isOn)
            {
                privateToggle.isOn = false;
                ServerManager.SM.isGamePrivate = false;
            }
        });
        
        playButton.onClick.AddListener(PlayGame);
        
        // List order must match the numbers passed above, because SelectStadium pairs the list
        // index with stadium number minus one.
        stadiumButtons = new List<Button> { stadiumButton1, stadiumButton2, stadiumButton3, stadiumButton4, stadiumButton5 };
        stadiumImages = new List<Image>();
        
        foreach (Button button in stadiumButtons)
        {
            // Each button's first child holds the thumbnail Image that gets tinted.
            stadiumImages.Add(button.transform.GetChild(0).GetComponent<Image>());
        }

        // The untinted colour is read before SelectStadium first runs; after that call the first
        // thumbnail has been turned white.
        initialColor = stadiumImages[0].color;
        
        SelectStadium(1);
    }

    void SelectStadium(int stadium)
    {
        ServerManager.SM.selectedStadium = stadium;
        
        Debug.Log("Stadium " + stadium + " selected.");
        
        for (int i = 0; i < stadiumImages.Count; i++)
        {
            Image image = stadiumImages[i];
            Color color = image.color;
            Image buttonImage = stadiumButtons[i].GetComponent<Image>();
            
            // Stadium 3 highlights index 2. Only that entry gets a white tint and the selected
            // sprite, and every other entry is reset, so an earlier highlight is always cleared.
            if (i == ServerManager.SM.selectedStadium - 1)
            {
                color = Color.white;
                buttonImage.sprite = selectedImage;
            }
            else
            {
                color = initialColor;
                buttonImage.sprite = notSelectedImage;
            }

            image.color = color;
        }
    }

    private void PlayGame()
    {
        ServerManager.SM.isMenuSelectionOn = false;
        ServerManager.SM.isFootballStadiumSelectUIon = false;
        ServerManager.SM.isParkourSelectionUIon = false;
        
        ServerManager.SM.CheckMouseVisibleOrNot(true);
        
        ServerManager.SM.activeGameMode = ServerManager.GameModes.Football;
        ServerManager.SM.OpenLoadingScreenAfterSelectingGameMap();
        // The room name joins the enum name, the local Photon nickname and the version string, so
        // each player's football room gets its own name.
        ServerManager.SM.CreateRoom(ServerManager.GameModes.Football + PhotonNetwork.LocalPlayer.NickName + ServerManager.DogeRiftVersion, ServerManager.GameModes.Football); // Create room to start game

        Debug.Log("Starting game at stadium " + ServerManager.SM.selectedStadium);
    }
}
