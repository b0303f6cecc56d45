/*
 * Lets the player pick one of three adventure zones and start an adventure game. Start wires the
 * buttons to SelectStadium with zones 1 to 3 and preselects zone 1. SelectStadium stores the
 * choice in ServerManager.SM.selectedAdventureZone, and PlayGame reads that shared state when
 * creating the Adventure room.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AdventureLoadingscreenController : MonoBehaviour
{
    public Button parkourButton1;
    public Button parkourButton2;
    public Button parkourButton3;
    public Button playButton;
    private List<Button> parkourButtons;
    private List<Image> parkourImages;
    private Color initialColor;
    
    public AudioClip StageSelectioAudioClip;
    
    public Sprite selectedImage;
    public Sprite notSelectedImage;
    
    
    
    /// <summary>
    /// Runs each time the screen is enabled, switching the main camera's AudioSource to the stage
    /// selection clip and restarting it.
    /// </summary>
    void OnEnable()
    {
        var audio = Camera.main.GetComponent<AudioSource>();
        audio.clip = StageSelectioAudioClip;
        audio.Play();
    }

    void Start()
    {
        // Add listeners to the buttons
        parkourButton1.onClick.AddListener(() => SelectStadium(1));
        parkourButton2.onClick.AddListener(() => SelectStadium(2));
        parkourButton3.onClick.AddListener(() => SelectStadium(3));
        playButton.onClick.AddListener(PlayGame);

        // Initialize list of stadium buttons
        parkourButtons = new List<Button> { parkourButton1, parkourButton2, parkourButton3 };
        parkourImages = new List<Image>();

        foreach (var btn in parkourButtons)
        {
            // Each button's first child must carry an Image, and parkourImages stays index-aligned
            // with parkourButtons for SelectStadium.
            parkourImages.Add(btn.transform.GetChild(0).GetComponent<Image>());
        }

        // Read before SelectStadium(1) recolors anything, so it holds the unselected tint that
        // deselected buttons get back.
        initialColor = parkourImages[0].color;

        // Select the first stadium by default
        SelectStadium(1);
    }

    void SelectStadium(int zone)
    {
        ServerManager.SM.selectedAdventureZone = zone;
        Debug.Log("Adventure zone " + zone + " selected.");

        // Update the color and sprite of each parkour button's image
        for (int i = 0; i < parkourImages.Count; i++)
        {
            Image image = parkourImages[i];
            Color color = image.color;

            Image buttonImage = parkourButtons[i].GetComponent<Image>();
            
            // Index i stands for zone i + 1. For zone 2, only i == 1 turns white with
            // selectedImage, while the other two get initialColor and notSelectedImage.
            if (i == ServerManager.SM.selectedAdventureZone - 1)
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
    
    
    void PlayGame()
    {
        ServerManager.SM.isMenuSelectionOn = false;
        ServerManager.SM.isParkourSelectionUIon = false;
        ServerManager.SM.CheckMouseVisibleOrNot(true);
        ServerManager.SM.activeGameMode = ServerManager.GameModes.Adventure;
        ServerManager.SM.OpenLoadingScreenAfterSelectingGameMap();
        // The room is created only after the menu flags are cleared and the mode is set. The first
        // argument combines the Adventure mode with ServerManager.DogeRiftVersion.
        ServerManager.SM.CreateRoom(ServerManager.GameModes.Adventure + ServerManager.DogeRiftVersion, ServerManager.GameModes.Adventure);
        Debug.Log("Starting game at adventure " + ServerManager.SM.selectedAdventureZone);
    }
}
