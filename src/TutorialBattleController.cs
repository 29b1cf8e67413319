/*
 * Puts the hero at the tutorial helper's playerSpawnPoint0 instead of at a random spawn point.
 */
using UnityEngine;

public class TutorialBattleController : MonoBehaviour
{
    public void InitializeAfterMapLoad()
    {
        FindObjectOfType<SpawnController>().SpawnHero(FindObjectOfType<TutorialBattleHelper>().playerSpawnPoint0);
    }
}
