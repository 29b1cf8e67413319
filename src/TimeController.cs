using UnityEngine;
using UnityEngine.UI;

// The battle clock, shown as minutes and seconds since the map loaded.
public class TimeController : MonoBehaviour
{
    [SerializeField]
    Text clockText;

    float startTime = -1f;

    public void InitializeAfterMapLoad()
    {
        startTime = Time.time;
    }

    private void Update()
    {
        if (startTime >= 0f)
        {
            int seconds = (int)(Time.time - startTime);
            clockText.text = string.Format("{0:D2}:{1:D2}", seconds / 60, seconds % 60);
        }
    }
}
