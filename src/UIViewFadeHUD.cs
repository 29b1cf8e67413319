using UnityEngine;

// The battle HUD's black overlay: FadeIn uncovers the battle, FadeOut covers it.
public class UIViewFadeHUD : MonoBehaviour
{
    [SerializeField]
    Transform overlay;

    public void FadeIn()
    {
        overlay.gameObject.SetActive(false);
    }

    public void FadeOut()
    {
        overlay.gameObject.SetActive(true);
    }
}
