/*
 * Keeps one persistent manager that opens UI widgets by registered id, instantiates each prefab
 * under a resolved parent and tracks open widgets on a stack. Opening a non-overlay locks the
 * widgets beneath it down to the first non-overlay, and closing re-enables that same range.
 * Persistent widgets are never locked, nor closed by CloseTop or CloseWidget. Destroyed widgets
 * compare equal to null and are pruned from the top before opening, closing the top and counting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }
    private readonly Dictionary<string, UIWidget> dict = new();
    private readonly Stack<UIWidget> uiStack = new();
    private readonly Dictionary<string, Transform> _parentMap = new();
    /// <summary>
    /// Holds one cached instance per id for GetOrOpen; an entry whose widget was destroyed compares
    /// equal to null and is replaced on the next call.
    /// </summary>
    private readonly Dictionary<string, UIWidget> _singleton = new();

    [Header("根Canvas")]
    [SerializeField] private Canvas rootCanvas;

    [Header("UI实例父节点（可选覆盖rootCanvas）")]
    [SerializeField] private Transform widgetRoot;
    private Transform _sceneDefaultParent;

    [System.Serializable]
    public struct Entry
    {
        [Tooltip("分类：Ad / Menu / HUD / Overlay / System 等（可空，但建议填）")]
        public string Category;
        [Tooltip("唯一ID")]
        public string Id;
        [Tooltip("对应Prefab（继承UIWidget）")]
        public UIWidget Prefab;
    }

    [Header("UI 注册表：id ⇄ prefab 一一对应（可用 Category 分组）")]
    [SerializeField] private List<Entry> registry = new();


    private void Awake()
    {
        // The first instance survives scene loads and any later copy destroys itself, so the
        // registry is built once.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            EnsureRootCanvas();

            BuildDictOrDie();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void BuildDictOrDie()
    {
        dict.Clear();
        var set = new HashSet<string>();

        foreach (var e in registry)
        {
            // Invalid entries are logged and skipped. The null prefab is checked first so the
            // empty-id message can use its name, and for a repeated id the first entry wins.
            if (e.Prefab == null) { Debug.LogError($"[UI] Registry 里 {e.Id} 的 Prefab 为空"); continue; }
            if (string.IsNullOrWhiteSpace(e.Id)) { Debug.LogError($"[UI] 有空ID的注册项：{e.Prefab.name}"); continue; }
            if (!set.Add(e.Id)) { Debug.LogError($"[UI] 重复ID：{e.Id}"); continue; }

            if (string.IsNullOrWhiteSpace(e.Category))
                Debug.LogWarning($"[UI] Registry {e.Id} 未设置 Category（建议填：Ad/Menu/HUD/Overlay/System 等）");

            if (e.Prefab.Id != e.Id)
                Debug.LogWarning($"[UI] 注册ID({e.Id}) ≠ Prefab.Id({e.Prefab.Id})，以注册ID为准。");

            dict[e.Id] = e.Prefab;
        }
    }

    public T OpenWidget<T>(string id) where T : UIWidget
    {
        PruneDeadStack();

        if (!dict.TryGetValue(id, out var prefab))
        {
            Debug.LogError($"[UI] 未注册ID：{id}");
            return null;
        }


        EnsureRootCanvas();
        if (rootCanvas == null)
        {
            Debug.LogError("[UI] rootCanvas 仍然为 null，无法实例化 UIWidget。");
            return null;
        }

        // 实例化并播放打开动画/状态
        var parent = ResolveParent(prefab);
        var widget = Instantiate(prefab, parent);
        // Run by the widget itself, so PlayClose can stop an open fade that is still running.
        widget.StartCoroutine(widget.PlayOpen());


        // ✅ Overlay 默认不关掉背后（最常见）; an overlay leaves the widgets beneath it live, so
        // a normal window locks them down to the first non-overlay.
        foreach (var currentWidget in uiStack)
        {
            if (!widget.IsOverlay && !currentWidget.IsPersistent)
                currentWidget.SetInteractable(false, "open:" + id);
            if (!currentWidget.IsOverlay) break;
        }

        uiStack.Push(widget);
        // If the prefab is not a T, the widget is still opened and pushed, but null is returned.
        return widget as T;
    }

    /// <summary>
    /// 关闭最上层的UI窗口
    /// </summary>
    public void CloseTop()
    {
        PruneDeadStack();
        if (uiStack.Count == 0) return;

        var top = uiStack.Pop();
        if (top == null) return; // 栈里可能有已销毁引用，直接跳过

        // A persistent top is pushed back, so CloseTop does nothing while one sits on top.
        if (top.IsPersistent)
        {
            uiStack.Push(top);
            return;
        }
        
        // The widget is already off the stack, and the coroutine runs on the manager: OnClose,
        // then PlayClose, then Destroy.
        StartCoroutine(CoCloseAndDestroy(top));

        // Re-enabled down to the first non-overlay, as OpenWidget locked them.
        foreach (var currentWidget in uiStack)
        {
            if (currentWidget != null && !currentWidget.IsPersistent)
            {
                // An overlay beneath is re-enabled only when OverlayConsumesInput is set;
                // otherwise it keeps whatever state opening left it in.
                if (!currentWidget.IsOverlay || currentWidget.OverlayConsumesInput)
                {
                    currentWidget.SetInteractable(true, "closeTop");
                }
            }
            if (currentWidget != null && !currentWidget.IsOverlay) break;
        }
    }

    /// <summary>
    /// 关闭指定的UI窗口
    /// </summary>
    /// <param name="widget"> 要关闭的指定窗口 </param>
    public void CloseWidget(UIWidget widget)
    {
        if (widget == null) return;

        // 持久窗口：不允许通过 CloseWidget 关掉（要关就用别的入口）
        if (widget.IsPersistent)
        {
            Debug.Log($"[UI] Skip closing persistent {widget.Id}");
            return;
        }


        var tempStack = new Stack<UIWidget>();
        bool found = false;

        // Pops until the widget is found, parking the ones above in tempStack. Pushing them back
        // reverses the order twice, so [A, B, C] with B closed becomes [A, C]. If the widget is
        // absent, the whole stack is restored unchanged.
        while (uiStack.Count > 0)
        {
            var top = uiStack.Pop();
            if (!found && top == widget)
            {
                // Unlike CloseTop, the widget is destroyed at once without waiting for PlayClose.
                top.OnClose();
                Destroy(top.gameObject);
                found = true;
                break;
            }
            tempStack.Push(top);
        }

        // 将临时栈中的UI窗口重新推回栈中
        while (tempStack.Count > 0)
        {
            uiStack.Push(tempStack.Pop());
        }

        // As in CloseTop: down to the first non-overlay, and an overlay only if it consumes input.
        foreach (var currentWidget in uiStack)
        {
            // The re-enable pass starts at the current top, whatever depth the closed widget had.
            if (!currentWidget.IsPersistent && (!currentWidget.IsOverlay || currentWidget.OverlayConsumesInput))
                currentWidget.SetInteractable(true, "closeWidget");
            if (!currentWidget.IsOverlay) break;
        }
    }

    /// <summary>
    /// 查看栈顶的UI窗口
    /// </summary>
    /// <returns> 栈顶的UI窗口 </returns>
    public UIWidget Peek()
    {
        return uiStack.Count > 0 ? uiStack.Peek() : null;
    }

    public UIWidget PeekEffective(System.Func<UIWidget, bool> ignorePredicate)
    {
        foreach (var w in uiStack)
        {
            // Walks top-down and returns the first live widget the predicate does not reject; a
            // null predicate rejects none.
            if (w == null) continue;
            if (ignorePredicate != null && ignorePredicate(w)) continue;
            return w;
        }
        return null;
    }



    public bool HasId(string id) => dict.ContainsKey(id);

    private void EnsureRootCanvas()
    {
        if (rootCanvas != null) return;

        // 1) 优先用当前对象下的 Canvas（persistent 自己带一套）
        rootCanvas = GetComponentInChildren<Canvas>();
        if (rootCanvas != null) return;

        // 2) 再找场景里的 RootCanvas
        var found = FindObjectOfType<Canvas>();
        // FindObjectOfType returns a single canvas; if that one is nested, the search stops there
        // and a new canvas is created.
        if (found != null && found.isRootCanvas)
        {
            rootCanvas = found;
            return;
        }

        // 3) 都没有就自动创建一个（兜底）
        var canvasGO = new GameObject("UICanvas");
        canvasGO.layer = LayerMask.NameToLayer("UI");

        var canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Parented under the manager, the fallback canvas persists with it across scenes; sorting
        // order 1000 draws it above canvases with lower orders.
        canvas.sortingOrder = 1000;

        canvasGO.AddComponent<CanvasScaler>();
        canvasGO.AddComponent<GraphicRaycaster>();

        canvasGO.transform.SetParent(transform, false);
        rootCanvas = canvas;
    }

    
    public void SetSceneDefaultParent(Transform t) => _sceneDefaultParent = t;

    public void RegisterParent(string key, Transform t) => _parentMap[key] = t;

    private Transform ResolveParent(UIWidget prefab)
    {
        // 1) Prefab 指定优先
        if (prefab != null && !string.IsNullOrWhiteSpace(prefab.ParentKey))
        {
            // A key that is unregistered or whose transform was destroyed falls through to the
            // scene default, then rootCanvas, then the manager itself.
            if (_parentMap.TryGetValue(prefab.ParentKey, out var p) && p != null)
                return p;
        }

        // 2) 再用场景默认
        if (_sceneDefaultParent != null) return _sceneDefaultParent;

        // 3) 兜底：rootCanvas
        EnsureRootCanvas();
        if (rootCanvas != null) return rootCanvas.transform;

        return transform;
    }


    public UIWidget GetOrOpen(string id)
    {
        // A cached instance is returned as is, without being pushed again or replayed.
        if (_singleton.TryGetValue(id, out var w) && w != null) return w;

        w = OpenWidget<UIWidget>(id);
        if (w != null) _singleton[id] = w;
        return w;
    }

    private IEnumerator CoCloseAndDestroy(UIWidget w)
    {
        if (w == null) yield break;
        w.OnClose();

        yield return w.PlayClose();

        Destroy(w.gameObject);
    }

    private void PruneDeadStack()
    {
        // Only dead entries at the top are removed; deeper ones stay until they surface.
        while (uiStack.Count > 0 && uiStack.Peek() == null)
            uiStack.Pop();
    }

    public bool HasAnyOpenWidget()
    {
        PruneDeadStack();
        return uiStack.Count > 0;
    }

    // =========# 选中注册表里的UI组件分类 #=========
    /// <summary>
    /// 根据 Category 获取对应的 Entry 集合
    /// Category: "Ad", "Menu", "HUD", "Overlay", "System" 等
    /// </summary>
    public List<Entry> GetEntriesByCategory(string category)
    {
        List<Entry> list = new List<Entry>();
        foreach (var entry in registry)
        {
            // Reads the raw registry, so entries skipped by BuildDictOrDie are included; matching
            // is exact and case-sensitive.
            if (entry.Category == category)
                list.Add(entry);
        }
        return list;
    }
}
