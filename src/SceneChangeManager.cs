/*
 * Loads the game's main scenes by name, counting each real switch and remembering the scene left,
 * and adds numbered map scenes on top of Ingame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneChangeManager : MonoBehaviour
{
    private static SceneChangeManager instance = null;
    public static SceneChangeManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<SceneChangeManager>();
            }

            return instance;
        }
    }

    private int numberOfSceneChanges;
    public int NumberOfSceneChanges
    {
        get { return numberOfSceneChanges; }
    }

    private string previousSceneName = string.Empty;
    public string PreviousSceneName
    {
        get { return previousSceneName; }
    }

    /// <summary>
    /// Does nothing while Outgame is active unless forceRestart is true; then it reloads Outgame
    /// and still counts the change.
    /// </summary>
    public void LoadOutGame(bool forceRestart = false)
    {
        if ("Outgame" != SceneManager.GetActiveScene().name || forceRestart)
        {
            ++numberOfSceneChanges;
            previousSceneName = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene("Outgame");
        }
    }

    public void LoadInGame()
    {
        if ("Ingame" != SceneManager.GetActiveScene().name)
        {
            ++numberOfSceneChanges;
            previousSceneName = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene("Ingame");
        }
    }

    /// <summary>
    /// Map ids are padded to two digits, so 3 loads "Map_03". The map is added to Ingame; in any
    /// other scene the call is ignored and the counter stays the same.
    /// </summary>
    public void LoadMap(int mapID)
    {
        if ("Ingame" == SceneManager.GetActiveScene().name)
        {
            SceneManager.LoadScene("Map_" + mapID.ToString("D2"), LoadSceneMode.Additive);
        }
    }
}
