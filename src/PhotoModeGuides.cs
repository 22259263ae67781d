/*
 * Keeps four guide lines on the thirds of this RectTransform, in edit mode and in play mode. Awake
 * and Update both cache the floored rect size and then reposition the guides, and Update does so
 * only when the rect size differs from the cache.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class PhotoModeGuides : MonoBehaviour
{
    [SerializeField] private RectTransform rectTransform;
    [Space()]
    [SerializeField] private RectTransform top;
    [SerializeField] private RectTransform bottom;
    [SerializeField] private RectTransform left;
    [SerializeField] private RectTransform right;

    private int lastWidth = 1024;
    private int lastHeight = 768;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        GetNewResolution();
        ResizeGuides();
    }

    void Update()
    {
        if (rectTransform.rect.height != lastHeight || rectTransform.rect.width != lastWidth)
        {
            GetNewResolution();
            ResizeGuides();
        }

    }

    private void GetNewResolution()
    {
        lastHeight = Mathf.FloorToInt(rectTransform.rect.height);
        lastWidth = Mathf.FloorToInt(rectTransform.rect.width);
    }

    private void ResizeGuides()
    {
        // Integer division truncates before doubling: a height of 768 puts top at 512 and bottom
        // at 256, and a width of 1024 puts left at 341 and right at 682.
        top.anchoredPosition = new Vector2(0, lastHeight / 3 * 2);
        bottom.anchoredPosition = new Vector2(0, lastHeight / 3);
        left.anchoredPosition = new Vector2(lastWidth / 3, 0);
        right.anchoredPosition = new Vector2(lastWidth / 3 * 2, 0);
    }
}
