/*
 * Holds the last battle's result as JSON on the scene's PlayerInfoManager, which Instance finds on
 * first use and caches.
 */
using LitJson;
using UnityEngine;

public class PlayerInfoManager : MonoBehaviour
{
    private static PlayerInfoManager instance;
    public static PlayerInfoManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<PlayerInfoManager>();
            }
            return instance;
        }
    }

    // Stays null until a battle has a result.
    public JsonData lastBattleResult;
}
