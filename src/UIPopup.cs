using DG.Tweening;
using UnityEngine;

/// <summary>
/// Base of the popups. Open shows the popup and plays its open tween; OnOpen runs when the tween
/// ends, not on the spot.
/// </summary>
public class UIPopup : MonoBehaviour
{
    public virtual void Open()
    {
        gameObject.SetActive(true);
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.2f).OnComplete(OnOpen);
    }

    protected virtual void OnOpen()
    {
    }

    public virtual void Close()
    {
        gameObject.SetActive(false);
    }

    public virtual void Refresh()
    {
    }
}
