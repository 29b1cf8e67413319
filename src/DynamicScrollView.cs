using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list that shows its data through a pool of viewCount rows: data index i is bound to row i,
/// and rows with no data are hidden.
/// </summary>
public class DynamicScrollView : MonoBehaviour
{
    public int viewCount = 8;
    public bool isInit;
    public ScrollRect scrollRect;

    List<DynamicScrollViewItem> items;

    public void Init(List<DynamicScrollViewItem> items, int count)
    {
        this.items = items;
        isInit = true;
        ManualUpdateItems(count);
    }

    public void ManualUpdateItems(int count)
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].gameObject.SetActive(i < count);
            if (i < count)
            {
                items[i].UpdateItem(i);
            }
        }
    }
}
