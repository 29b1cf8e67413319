/*
 * Starts the serialized background music in Start, and StopBGM and RecoverFromPause stop and
 * replay it. Other code reaches it through Instance, which finds the scene's SoundManager and
 * keeps it once found.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    private static SoundManager instance;
    public static SoundManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<SoundManager>();
            }
            return instance;
        }
    }

    [SerializeField]
    private AudioSource bgm;

    private void Start()
    {
        bgm.Play();
    }

    public void StopBGM()
    {
        bgm.Stop();
    }

    public void RecoverFromPause()
    {
        bgm.Play();
    }
}
