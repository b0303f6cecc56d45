/*
 * Colors a player's name tag by team in football scenes. In other scenes the component removes
 * itself. For remote players, it looks up the name shown on a nested text child in the room's
 * player list and takes the team from the list position: odd entries are orange, even entries
 * blue.
 */
using UnityEngine;
using TMPro;
using PlayFab;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;


    public class DogeFootballController : MonoBehaviour{

        public TextMeshProUGUI playerNameText;
        public Color BlueTeamPlayerName;
        public Color OrangeTeamPlayerName;
        public string selectedTeam;

        private PhotonView _view;
        private bool _isFound;
        private int _teamCounter;
        public void UpdateTeam(string teamName)
        {
            selectedTeam = teamName;
            print("My team is: " + selectedTeam);
            // Any team name other than "orange" gets the blue color.
            playerNameText.color = selectedTeam == "orange" ? OrangeTeamPlayerName : BlueTeamPlayerName;
        }

        public void CheckMyColor()
        {
            _teamCounter = 1;
            foreach (string key in ServerManager.SM.playersInRoomList)
            {
                string teamColor = _teamCounter % 2 == 0 ? "blue" : "orange";
                _teamCounter++;
                // The name is read through the fixed child path 1 → 0 → 2, so a change to the
                // prefab hierarchy breaks the lookup.
                if (key == transform.GetChild(1).GetChild(0).GetChild(2)
                    .GetComponent<TextMeshProUGUI>().text) // If this player's name matches, take that team
                {
                        UpdateTeam(teamColor);
                }
            }
        }

        void Start()
        {
            if (!SceneManager.GetActiveScene().name.StartsWith("Football"))
            {
                // Destroy takes effect at the end of the frame, so Start returns here.
                Destroy(this);
                return;
            }

            _view = GetComponent<PhotonView>();

            // Only remote players are colored here.
            if (!_view.IsMine)
            {
                CheckMyColor();
            }
        }
    }
