/*
 * Shows only the content at index tabID, and an out-of-range id hides all of them.
 */
using UnityEngine;

public class UITab : MonoBehaviour
{
    [SerializeField]
    Transform[] tabContents;

    public void OnTabButton(int tabID)
    {
        for (int i = 0; i < tabContents.Length; i++)
        {
            tabContents[i].gameObject.SetActive(i == tabID);
        }
    }
}
