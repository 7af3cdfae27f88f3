using Mirror;
using UnityEngine;

public class NetPlayer : NetworkBehaviour
{
    public PlayerType playerType;
    public static NetPlayer localPlayer;

    void Start()
    {
        if (!isLocalPlayer)
            return;

        localPlayer = this;

        if (!GameData.isMaster)
        {
            playerType = PlayerType.Client;
            Shooter.client.player = this;
            Shooter.master.swapButton.gameObject.SetActive(false);
        }
        else
        {
            playerType = PlayerType.Master;
            Shooter.master.player = this;
            Shooter.client.swapButton.gameObject.SetActive(false);
        }

        CmdSetPlayerType(playerType.ToString());
    }

    [Command]
    private void CmdSetPlayerType(string type)
    {
        Shooter side = type == PlayerType.Master.ToString() ? Shooter.master : Shooter.client;
        if (!System.Enum.IsDefined(typeof(PlayerType), type) || (side.player != null && side.player != this))
            return; //an unknown type, or a side that another player holds
        SetPlayerType(type); //setting on the server
        RpcSetPlayerType(type); //the public method to enable everyone to run the set on their side
    }

    [ClientRpc]
    private void RpcSetPlayerType(string type)
    {
        SetPlayerType(type);
    }

    private void SetPlayerType(string type)
    {
        playerType = (PlayerType)System.Enum.Parse(typeof(PlayerType), type); 
        if (playerType == PlayerType.Master)
        {
            Shooter.master.player = this;
        }
        else
        {
            Shooter.client.player = this;
        }
    }

    public void RequestSwapBubbles()
    {
        if (isLocalPlayer && !isServer)
        { //if I am actually a client, run the command to swap bubbles
            CmdSwapBubbles();
        }
        else if (isLocalPlayer && isServer)
        {// if I am the server, swap the bubbles
            swapBubbles();
        }
    }

    [Command]
    private void CmdSwapBubbles()
    {
        swapBubbles();
    }

    private void swapBubbles()
    {
        if (playerType == PlayerType.Master)
        {
            Shooter.master.SwapBubbles();
        }
        else
        {
            Shooter.client.SwapBubbles();
        }
    }

    public void RequestShoot(float lookAngle)
    {
        if (isLocalPlayer && !isServer)
        { //if I am actually a client, run the command to shoot
            CmdShoot(lookAngle);
        }
        else if (isLocalPlayer && isServer)
        {// if I am the server, shoot
            shoot(lookAngle);
        }
    }

    [Command]
    private void CmdShoot(float lookAngle)
    {
        shoot(lookAngle);
    }

    private void shoot(float lookAngle)
    {
        if (playerType == PlayerType.Master)
        {
            Shooter.master.Shoot(lookAngle);
        }
        else
        {
            Shooter.client.Shoot(lookAngle);
        }
    }
}
