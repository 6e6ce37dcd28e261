/*
 * Base for dialogs that lay out a horizontal row of SelectableFriendItem copies inside a scroll
 * view. Awake caches the sibling ScreenBase, the child scroll view, its panel and their starting
 * position and clip offset, then deactivates the dialog. SpawnItem clones the prefab under the
 * scroll view, places it and starts a staggered scale-in tween. ClearBoard, which also runs on
 * disable, restores the scroll position and destroys the spawned items.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class SelectableFriendsRowDialogBase : MonoBehaviour
{
    const int START_X = -186;
    const int OFFSET_X = 110;
    const float ITEM_INTRO_ANIM_TIME = 0.25f;
    const float ITEM_INTRO_ANIM_DELAY = 0.1f;
    const MyTween.Ease ITEM_INTRO_ANIM_TWEEN_EASE = MyTween.Ease.easeOutBack;

    public SelectableFriendItem friendItemPrefab;
    protected int START_Y;

    private UIScrollView _scrollView;
    private UIPanel _scrollViewPanel;
    private Vector3 _originalPos;
    private Vector2 _originalClipOffset;

    protected List<SelectableFriendItem> _items = new List<SelectableFriendItem>(10);
    protected ScreenBase _screen;


    protected virtual void Awake()
    {
        _screen = GetComponent<ScreenBase>();
        _scrollView = GetComponentInChildren<UIScrollView>();
        _scrollViewPanel = _scrollView.GetComponent<UIPanel>();
        _originalPos = _scrollView.transform.localPosition;
        _originalClipOffset = _scrollViewPanel.clipOffset;

        gameObject.SetActive(false);
    }


    void OnDisable()
    {
        if (App.isQuitting)
            return;

        ClearBoard();
    }

    protected void ClearBoard()
    {
        _scrollView.transform.localPosition = _originalPos;
        _scrollViewPanel.clipOffset = _originalClipOffset;

        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i] != null)
                Destroy(_items[i].gameObject);
        }

        _items.Clear();
    }


    protected SelectableFriendItem SpawnItem(int i)
    {
        SelectableFriendItem item = Instantiate(friendItemPrefab);
        item.GetComponentInChildren<UIDragScrollView>().scrollView = _scrollView;
        var trans = item.transform;
        trans.parent = _scrollView.transform;
        trans.localScale = Vector3.one;
        MyTween.ScaleFrom(item, Vector3.zero, ITEM_INTRO_ANIM_TIME, i * ITEM_INTRO_ANIM_DELAY, ITEM_INTRO_ANIM_TWEEN_EASE);
        // Item i starts i * 0.1 s late and sits at x = -186 + i * 110, so index 2 appears after
        // 0.2 s at x = 34. Its y comes from START_Y, which subclasses must set.
        trans.localPosition = new Vector3(START_X + i * OFFSET_X, START_Y);
        _items.Add(item);
        return item;
    }
}
