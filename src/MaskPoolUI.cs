/*
 * Shows the player's mask pool as a row of icons under content. Pool-changed events feed SetPool,
 * which copies the new list and calls Rebuild. Rebuild destroys the previously spawned icons and
 * creates one icon per non-null entry, in pool order. OnEnable also rebuilds once from the
 * serialized pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MaskPoolUI : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private RectTransform content;   // HorizontalLayoutGroup 的容器
    [SerializeField] private Image iconPrefab;        // 一个 Image 即一个面具

    [Header("Data (runtime)")]
    [SerializeField] private List<MaskPieceDef> pool = new List<MaskPieceDef>();

    private readonly List<Image> _spawned = new List<Image>();

    private Subscription _subPoolChanged;

    private void OnEnable()
    {
        _subPoolChanged = EventBus.Subscribe<PlayerMaskPoolChangedEvent>(e =>
        {
            SetPool(e.Types);
        });
        Rebuild();
    }

    private void OnDisable()
    {
        _subPoolChanged.Dispose();
    }

    /// <summary>运行时设置一整袋</summary>
    public void SetPool(IReadOnlyList<MaskPieceDef> newPool)
    {
        // Entries are copied rather than keeping the caller's list, and a null newPool leaves the
        // pool empty.
        pool.Clear();
        if (newPool != null)
        {
            for (int i = 0; i < newPool.Count; i++)
                pool.Add(newPool[i]);
        }
        Rebuild();
    }

    /// <summary>重建 UI（当你改了 pool 内容后调用）</summary>
    public void Rebuild()
    {
        // With either reference missing, nothing is destroyed or spawned, so any old icons stay on
        // screen.
        if (content == null || iconPrefab == null) return;

        // clean
        for (int i = 0; i < _spawned.Count; i++)
            if (_spawned[i] != null) Destroy(_spawned[i].gameObject);
        _spawned.Clear();

        // spawn in order
        for (int i = 0; i < pool.Count; i++)
        {
            var def = pool[i];
            // Null entries get no icon, so there can be fewer icons than pool.Count.
            if (def == null) continue;

            var img = Instantiate(iconPrefab, content);
            img.sprite = def.icon;
            img.enabled = img.sprite != null; // no icon -> hide
            _spawned.Add(img);
        }
    }
}
