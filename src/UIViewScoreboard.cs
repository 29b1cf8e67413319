/*
 * After the map loads, lists the nicknames of PhotonNetwork.playerList in its text, one per line.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIViewScoreboard : MonoBehaviour
{
    [SerializeField]
    Text playersText;

    public void InitializeAfterMapLoad()
    {
        playersText.text = string.Join("\n", PhotonNetwork.playerList.Select((PhotonPlayer p) => p.NickName));
    }
}
