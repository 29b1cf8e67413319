using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the realtime network when the battle scene starts, and puts the local player's selected
/// hero on the map once it has loaded.
/// </summary>
public class SpawnController : MonoBehaviour
{
    private void Start()
    {
        RealtimeNetworkManager.Instance.StartRealtimeNetwork();
    }

    public void InitializeAfterMapLoad()
    {
        SpawnPoint[] points = FindObjectsOfType<SpawnPoint>();
        SpawnHero(points[Random.Range(0, points.Length)]);
    }

    public void SpawnHero(SpawnPoint point)
    {
        HeroModel hero = ServerNetworkManager.Instance.SelectedHero;
        GameObject character = new GameObject(hero.heroID);
        character.transform.SetParent(point.transform, false);
        character.AddComponent<Text>().text = LanguageManager.Instance.GetTextValue("Hero." + hero.heroID);
        PhotonNetwork.player.TagObject = character;
    }
}
