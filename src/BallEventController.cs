/*
 * Sends a reliable event with a fixed payload (a vector, four integers and a string) to all
 * clients, including the sender, on every other physics step. When such an event arrives, it reads
 * the vector back from the first slot. It is registered for Photon event callbacks only while the
 * component is enabled.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using EventData = ExitGames.Client.Photon.EventData;

public class BallEventController : MonoBehaviour, IOnEventCallback
{
    public const byte MoveUnitsToTargetPositionEventCode = 1;
    int _fixedUpdateCount;
    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    private void FixedUpdate()
    {
        _fixedUpdateCount++;
        // Only odd counts send, so the event goes out at half the physics rate.
        if (_fixedUpdateCount % 2 == 0)
        {
            return;
        }

        MovePlayerAndBall();
    }

    private void MovePlayerAndBall()
    {
        object[] content = new object[]
        {
            new Vector3(10, 2, 5), 1,2,5,10,"supyo"
        };

        RaiseEventOptions raiseEventOptions = new RaiseEventOptions()
        {
            Receivers = ReceiverGroup.All
        };

        PhotonNetwork.RaiseEvent(MoveUnitsToTargetPositionEventCode, content, raiseEventOptions,
            SendOptions.SendReliable);
    }

    public void OnEvent(EventData photonEvent)
    {
        byte eventCode = photonEvent.Code;
        if (eventCode == MoveUnitsToTargetPositionEventCode)
        {
            object[] data = (object[])photonEvent.CustomData;
            Vector3 newPos = (Vector3)data[0];
        }
    }
}
