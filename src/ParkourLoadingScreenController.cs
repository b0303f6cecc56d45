/*
 * Drives the parkour map picker. It plays the selection music on the main camera when shown,
 * highlights the chosen map button and stores the choice in ServerManager, and the play button
 * switches the game mode to Parkour and creates a room.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ParkourLoadingScreenController : MonoBehaviour
{
    public Button parkourButton1;
    public Button parkourButton2;
    public Button parkourButton3;
    public Button parkourButton4;
    public Button playButton;

    public AudioClip StageSelectioAudioClip;

    public Sprite selectedImage;
    public Sprite notSelectedImage;

    private List<Button> parkourButtons;
    private List<Image> parkourImages;
    private Color initialColor;

    private void OnEnable()
    {
        AudioSource audioSource = Camera.main.GetComponent<AudioSource>();
        audioSource.clip = StageSelectioAudioClip;
        audioSource.Play();
    }

    void Start()
    {
        // Each button passes its 1-based map number, which SelectStadium stores as
        // selectedParkour.
        parkourButton1.onClick.AddListener(() => SelectStadium(1));
        parkourButton2.onClick.AddListener(() => SelectStadium(2));
        parkourButton3.onClick.AddListener(() => SelectStadium(3));
        parkourButton4.onClick.AddListener(() => SelectStadium(4));
        playButton.onClick.AddListener(PlayGame);

        parkourButtons = new List<Button>() { parkourButton1, parkourButton2, parkourButton3, parkourButton4 };

        parkourImages = new List<Image>();
        foreach (Button button in parkourButtons)
        {
            parkourImages.Add(button.transform.GetChild(0).GetComponent<Image>());
        }
        // The first picture's starting colour is used as the tint for every unselected map.
        initialColor = parkourImages[0].color;

        // Select stadium 1 by default.
        SelectStadium(1);
    }

    private void SelectStadium(int stadium)
    {
        ServerManager.SM.selectedParkour = stadium;
        Debug.Log("Stadium " + stadium + " selected.");
        // Highlight the button of the selected stadium.
        for (int i = 0; i < parkourImages.Count; i++)
        {
            var image = parkourImages[i];
            Color color = image.color;

            var buttonImage = parkourButtons[i].GetComponent<Image>();

            // Button index i is 0-based, so map 3 highlights index 2 with white and the selected
            // sprite, while the rest get the initial tint and the unselected sprite.
            if (i == ServerManager.SM.selectedParkour - 1)
            {
                color = Color.white;
                buttonImage.sprite = selectedImage;
            }
            else
            {
                color = initialColor; // Unselected stadium, color to default.
                buttonImage.sprite = notSelectedImage;
            }

            image.color = color;
        }
    }

    private void PlayGame()
    {
        ServerManager.SM.isMenuSelectionOn = false;
        ServerManager.SM.isParkourSelectionUIon = false;
        ServerManager.SM.CheckMouseVisibleOrNot(true);
        ServerManager.SM.activeGameMode = ServerManager.GameModes.Parkour;

        ServerManager.SM.OpenLoadingScreenAfterSelectingGameMap();

        // The room name concatenates the Parkour enum name with the version string.
        ServerManager.SM.CreateRoom(ServerManager.GameModes.Parkour + ServerManager.DogeRiftVersion, ServerManager.GameModes.Parkour);
        Debug.Log("Starting game at parkour " + ServerManager.SM.selectedParkour);
    }
}
