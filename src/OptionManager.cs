/*
 * Holds the server mode, RELEASE by default, on the scene instance that Instance finds and caches.
 */
using UnityEngine;

public class OptionManager : MonoBehaviour
{
    private static OptionManager instance;
    public static OptionManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<OptionManager>();
            }
            return instance;
        }
    }

    public ServerModeType Server = ServerModeType.RELEASE;
}
