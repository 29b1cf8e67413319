using UnityEngine;

// A pooled row of a DynamicScrollView, instantiated from a Resources prefab under the view's content.
public class DynamicScrollViewItem
{
    public GameObject gameObject;
    protected int index;

    public DynamicScrollViewItem(DynamicScrollView view, string prefabPath, int index)
    {
        this.index = index;
        gameObject = Object.Instantiate(Resources.Load<GameObject>(prefabPath));
        gameObject.name = prefabPath + " " + index;
        gameObject.transform.SetParent(view.scrollRect.content, false);
    }

    public virtual void UpdateItem(int dataIndex)
    {
        index = dataIndex;
    }
}
