/*
 * Runs one football match on the client: score display, a three-second countdown, a match clock of
 * about two minutes, background music, player rows for each team, and the end-of-game screen.
 * Start only prepares the UI and sets the timer to -3. Nothing counts until SpawnBots runs on the
 * master client and calls StartNewGame, which sets _isGameStarted. Other code calls ScoreGoal,
 * RespawnBotsAfterGoal, UpdateBallOwner and the roster methods. Update drives the countdown and
 * clock, and calls EndGame once when the clock reads 0:00. The bots read the public timer to stay
 * still during the countdown.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

public class FootballUIController : MonoBehaviourPunCallbacks
{
    public Transform blueGoal; // Assign the blue goal transform in the inspector
    public Transform orangeGoal; // Assign the orange goal transform in the inspector
    public Rigidbody BallRigidbody;

    // UI Elements for match time and team scores
    public TextMeshProUGUI matchTimeText;
    public TextMeshProUGUI blueTeamScoreText;
    public TextMeshProUGUI orangeTeamScoreText;
    
    private int _minutes;
    private int _seconds;
    
    /// <summary>
    /// Scores are counted here and compared in EndGame to choose the win, draw or lose sprite.
    /// </summary>
    private float _blueScore = 0;
    private float _orangeScore = 0;
    
    public GameObject playerUiTemplate;
    
    public Transform orangeTeamUI;
    public Transform blueTeamUI;
    
    public Color BlueTeamPlayerName;
    public Color OrangeTeamPlayerName;

    public Sprite orangeBorderImage;
    public Sprite orangeBorderGlowImage;
    
    public Sprite blueBorderImage;
    public Sprite blueBorderGlowImage;

    public AudioClip ChillBackgroudAudioClip;
    public AudioClip IntensiveBackgroundAudioClip;
    public AudioClip GameStartAudioClip;
    
    private AudioSource _audioSource;
    
    public GameObject EndGamePanel;
    
    public Sprite WinSprite;
    public Sprite DrawSprite;
    public Sprite LoseSprite;
    
    public Image EndGameScreen;

    public Transform goalKeeperSpawnPosition;
    public Transform strikerSpawnPosition;
    public Transform spectatePosition;
    
    private GoalkeeperBot _goalKeeper;
    private Bot _striker;

    private GameObject _playerRow;

    /// <summary>
    /// Negative values are the countdown: -3 to -2 shows THREE, -2 to -1 shows TWO, -1 to 0 shows
    /// ONE. The clock runs from 0 upward.
    /// </summary>
    public float timer;

    private bool _isGameStarted;

    public bool isGameEnded;
    public float lastGoalTime;

    private void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        
        blueTeamScoreText.text = "0";
        orangeTeamScoreText.text = "0";
        
        ServerManager.SM.wasInLevel = true;
        
        timer = -3f;
    }

    public void SpawnBots()
    {
        // Only the master client spawns bots, through PhotonNetwork.Instantiate, so the other
        // clients receive them over the network. Only the master calls StartNewGame from here, so
        // on other clients _isGameStarted stays false through this path.
        if (PhotonNetwork.IsMasterClient)
        {
            print("Current bot difficulty: " + ServerManager.SM.playerFootballScoreForBots);
            // A goalkeeper exists only at a bot score of 30 or more. The blocks at 90 and above
            // can touch _goalKeeper safely because 90 already implies 30.
            if (ServerManager.SM.playerFootballScoreForBots >= 30)
            {
                _goalKeeper = PhotonNetwork.Instantiate("GoalKeeperBot", goalKeeperSpawnPosition.position,
                    Quaternion.identity).GetComponent<GoalkeeperBot>();
                _goalKeeper.ballRigidbody = BallRigidbody;
                _goalKeeper.goal = blueGoal;
                _goalKeeper.FootballUIController = this;
            }
            
            _striker = PhotonNetwork.Instantiate("Bot", strikerSpawnPosition.position, Quaternion.identity)
                .GetComponent<Bot>();
            _striker.ballRigidbody = BallRigidbody;
            _striker.enemyGoal = orangeGoal;
            _striker.myGoal = blueGoal;
            _striker.FootballUIController = this;
            _striker.moveSpeed = 5;
            _striker.animationSpeed = 1.2f;

            // Tiers are checked in order, and the later independent ifs override earlier ones. A
            // score of 200 sets 5.5, then 6, then 7, ending at 7 with animation 1.68. A score of 2
            // ends at 4 and 1.
            if (ServerManager.SM.playerFootballScoreForBots <= 3)
            {
                _striker.moveSpeed = 4;
                _striker.animationSpeed = 1;
            }
            else if (ServerManager.SM.playerFootballScoreForBots <= 9)
            {
                _striker.moveSpeed = 4.5f;
                _striker.animationSpeed = 1.1f;
            }
            else if (ServerManager.SM.playerFootballScoreForBots < 45)
            {
                _striker.moveSpeed = 5;
                _striker.animationSpeed = 1.2f;
            }

            if (ServerManager.SM.playerFootballScoreForBots >= 45)
            {
                _striker.moveSpeed = 5.5f;
                _striker.animationSpeed = 1.32f;
            }
            if (ServerManager.SM.playerFootballScoreForBots >= 90)
            {
                _striker.moveSpeed = 6f;
                _striker.animationSpeed = 1.44f;
                _goalKeeper.moveSpeed = 6f;
                _goalKeeper.animationSpeed = 1.44f;
            }
            if (ServerManager.SM.playerFootballScoreForBots >= 180)
            {
                _striker.moveSpeed = 7f;
                _striker.animationSpeed = 1.68f;
                _goalKeeper.moveSpeed = 7f;
                _goalKeeper.animationSpeed = 1.68f;
            }
            if (ServerManager.SM.playerFootballScoreForBots >= 300)
            {
                _striker.moveSpeed = 7.5f;
                _striker.animationSpeed = 1.77f;
                _goalKeeper.moveSpeed = 7.5f;
                _goalKeeper.animationSpeed = 1.77f;
            }
            
            StartNewGame();
        }
    }

    public void RespawnBotsAfterGoal()
    {
        StartCoroutine(delayBotRespawn());
    }

    /// <summary>
    /// After a goal, waits two seconds, then moves the bots back to their spawn points. Stamping
    /// respawnTime makes GoalkeeperBot sit idle for 0.2 s after the move.
    /// </summary>
    IEnumerator delayBotRespawn()
    {
        yield return new WaitForSeconds(2f);
        if (_striker != null)
        {
            _striker.gameObject.transform.position = strikerSpawnPosition.position;
            _striker.respawnTime = Time.time;
        }
        if (_goalKeeper != null)
        {
            _goalKeeper.gameObject.transform.position = goalKeeperSpawnPosition.position;
            _goalKeeper.respawnTime = Time.time;
        }
    }

    public void ChangeToChillBackground()
    {
        _audioSource.clip = ChillBackgroudAudioClip;
        _audioSource.Play();
    }
    
    public void ChangeToIntensiveBackground()
    {
        _audioSource.clip = IntensiveBackgroundAudioClip;
        _audioSource.Play();
    }

    /// <summary>
    /// Clears both team rosters so the caller can rebuild them with AddPlayerJoinOrLeftToUI.
    /// </summary>
    public void ResetUIonPlayerJoinOrLeft()
    {
        foreach (Transform child in orangeTeamUI)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in blueTeamUI)
        {
            Destroy(child.gameObject);
        }
    }
    
    public void AddPlayerJoinOrLeftToUI(string playerName, string color)
    {
        // Any colour string other than exactly "orange" puts the row in the blue team.
        _playerRow = Instantiate(playerUiTemplate, color == "orange" ? orangeTeamUI : blueTeamUI);
        
        // The template's third child (index 2) holds the name label. UpdateBallOwner finds rows by
        // matching this text.
        _playerRow.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = playerName;
        _playerRow.transform.GetChild(2).GetComponent<TextMeshProUGUI>().color = color == "orange" ? OrangeTeamPlayerName : BlueTeamPlayerName;

        _playerRow.GetComponent<Image>().sprite = color == "orange" ? orangeBorderImage : blueBorderImage;
    }

    /// <summary>
    /// Every row is reset to its plain border, and the row whose name equals playerName gets the
    /// glow border. A name found in neither list leaves all rows plain.
    /// </summary>
    public void UpdateBallOwner(string playerName)
    {
        print("UPDATE UI, NEW BALL OWNER!" + playerName);
        foreach (Transform child in orangeTeamUI)
        {
            if (child.GetChild(2).GetComponent<TextMeshProUGUI>().text == playerName)
            {
                child.GetComponent<Image>().sprite = orangeBorderGlowImage;
            }
            else
            {
                child.GetComponent<Image>().sprite = orangeBorderImage;
            }
        }

        foreach (Transform child in blueTeamUI)
        {
            if (child.GetChild(2).GetComponent<TextMeshProUGUI>().text == playerName)
            {
                child.GetComponent<Image>().sprite = blueBorderGlowImage;
            }
            else
            {
                child.GetComponent<Image>().sprite = blueBorderImage;
            }
        }
    }

    /// <summary>
    /// Re-fetches the AudioSource in case this runs before Start has cached it. Scores are reset
    /// and the start jingle plays, and the intensive music follows three seconds later.
    /// </summary>
    private void StartNewGame()
    {
        if(_audioSource == null)
        {
            _audioSource = GetComponent<AudioSource>();
        }

        print("Starting new game!");
        
        _isGameStarted = true;
        
        _orangeScore = 0;
        _blueScore = 0;
            
        orangeTeamScoreText.text = _orangeScore.ToString();
        blueTeamScoreText.text = _blueScore.ToString();
            
        _audioSource.Stop();
        _audioSource.PlayOneShot(GameStartAudioClip);
        
        StartCoroutine(DelayChangeToIntensiveBackground());
    }

    /// <summary>
    /// The isGameEnded guard makes repeated calls harmless, because Update keeps checking for 0:00.
    /// </summary>
    private void EndGame()
    {
        if (isGameEnded)
        {
            return;
        }
        
        isGameEnded = true;
        
        ChangeToChillBackground();
        
        // Disabling the free-look camera freezes the view behind the end panel, and the cursor is
        // released through CheckMouseVisibleOrNot(false).
        FindObjectOfType<CinemachineFreeLook>().enabled = false;
        
        ServerManager.SM.isMenuDogeLoaded = true;
        ServerManager.SM.isEndGameWin = true;

        ServerManager.SM.CheckMouseVisibleOrNot(false);
        
        EndGamePanel.SetActive(true);
        _audioSource.PlayOneShot(BallRigidbody.GetComponent<BallController>().WhistleAudioClip3);
        // The local result is judged for the orange side. SendScoreGoalData gets true on a win and
        // false on a draw, and is not called on a loss.
        if (_orangeScore > _blueScore)
        {
            print("WIN");
            EndGameScreen.sprite = WinSprite;
            BallRigidbody.GetComponent<BallController>().SendScoreGoalData(true);
        }
        else if (_orangeScore == _blueScore)
        {
            print("DRAW");
            EndGameScreen.sprite = DrawSprite;
            BallRigidbody.GetComponent<BallController>().SendScoreGoalData(false);
        }
        else
        {
            print("LOSE");
            EndGameScreen.sprite = LoseSprite;
        }
    }

    /// <summary>
    /// Clears the win flag before leaving the Photon room through ServerManager.
    /// </summary>
    public void OnButtonContinueAfterGameIsOver()
    {
        ServerManager.SM.isEndGameWin = false;
        ServerManager.SM.LeaveRoom();
    }

    IEnumerator DelayChangeToIntensiveBackground()
    {
        yield return new WaitForSeconds(3f);
        
        ChangeToIntensiveBackground();
        
        yield return new WaitForSeconds(2f);
    }
    
    void Update()
    {
        if (!_isGameStarted)
        {
            return;
        }
        if (isGameEnded)
        {
            matchTimeText.text = "0:00";
            return;
        }
        timer += Time.deltaTime; 
        
        // The cascade picks the countdown word. The next check then stops the clock from showing
        // until the timer reaches zero.
        if(timer < -2)
        {
            matchTimeText.text = "THREE!";
        }
        else if(timer < -1)
        {
            matchTimeText.text = "TWO!";
        }
        else if(timer < 0)
        {
            matchTimeText.text = "ONE!";
        }
        
        if (timer < 0)
        {
            return;
        }

        // The clock counts down from 1:59. At timer 0 it shows 1:59. At 59.5 it shows 1:00. At 60
        // it shows 0:59. From 119 it shows 0:00, which ends the game.
        _minutes = 1 - Mathf.FloorToInt(timer / 60);
        _seconds = 59 - (int) (timer % 60);
        if(_seconds < 0)
        {
            _seconds += 60;
            _minutes--;
        }

        // Pads single-digit seconds, so 5 shows as "1:05".
        if (_seconds < 10)
        {
            matchTimeText.text = _minutes + ":0" + _seconds;
        }
        else
        {
            matchTimeText.text = _minutes + ":" + _seconds;
        }

        if (_minutes == 0 && _seconds == 0)
        {
            EndGame();
        }
    }

    /// <summary>
    /// whichGoal names the goal the ball went into. "Blue" credits orange, and any other string
    /// credits blue. Goals after the end are ignored. lastGoalTime is kept public for other code to
    /// read.
    /// </summary>
    public void ScoreGoal(string whichGoal)
    {
        if (isGameEnded)
        {
            return;
        }
        
        lastGoalTime = Time.time;
        
        if (whichGoal == "Blue")
        {
            print("Orange team scored goal");
            _orangeScore++;
            orangeTeamScoreText.text = _orangeScore.ToString();
        }
        else
        {
            print("Blue team scored goal");
            _blueScore++;
            blueTeamScoreText.text = _blueScore.ToString();
        }
    }
}
