/*
 * Reparents the tutorial arrow to the open-box button, keeping its local placement, and shows it.
 */
using UnityEngine;

public class UIPopupTutorial : MonoBehaviour
{
    [SerializeField]
    Transform arrow;
    [SerializeField]
    Transform openBoxButton;

    public void SetOpenBoxArrow()
    {
        arrow.SetParent(openBoxButton, false);
        arrow.gameObject.SetActive(true);
    }
}
