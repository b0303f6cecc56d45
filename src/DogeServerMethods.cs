/*
 * Registers the player's PhotonView owner with this component in the shared room list when it
 * starts, and exposes an RPC that forwards a character number to the skin changer.
 */
using Photon.Pun;
using UnityEngine;

public class DogeServerMethods : MonoBehaviour
{
    void Start()
    {
        try
        {
            // Any exception while registering is caught and written to the console, so Start never
            // fails.
            DogeServerProperties.DSP.playersInRoom.Add(GetComponent<PhotonView>().Owner, GetComponent<DogeServerMethods>());
            print("Added player: " + GetComponent<PhotonView>().Owner.NickName + " to the DSP playersinroom list!");
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine(ex);
        }
    }

    [PunRPC]
    public void ChangeCharacter(int charNum)
    {
        GetComponent<DogeAnimationOverrideController>().ChangeSkin(charNum);
    }
}
