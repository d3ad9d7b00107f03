/*
 * Spawns a floating "+amount" text near the gold counter for each GoldGainedEvent. OnGoldGained
 * clones the popup prefab, places it at the gold text's position plus startOffset and plays a
 * sound. FloatFadeRoutine then moves it up by floatUp, scales it and fades it over duration
 * seconds before destroying it.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class GoldAddPopupSpawner : MonoBehaviour
{
    [Header("Anchor")]
    [SerializeField] private RectTransform goldTextRect;
    [SerializeField] private RectTransform spawnParent;

    [Header("Prefab")]
    [SerializeField] private TMP_Text popupPrefab;

    [Header("Anim")]
    [SerializeField] private Vector2 startOffset = new Vector2(0f, 20f);
    [SerializeField] private float floatUp = 60f;
    [SerializeField] private float duration = 0.8f;
    [SerializeField] private float startScale = 1f;
    [SerializeField] private float endScale = 1f;

    private Subscription _subGoldGained;

    private void OnEnable()
    {
        _subGoldGained = EventBus.Subscribe<GoldGainedEvent>(OnGoldGained);
    }

    private void OnDisable()
    {
        _subGoldGained.Dispose();
    }

    private void OnGoldGained(GoldGainedEvent e)
    {
        // Without a prefab there is nothing to clone, and without the anchor there is no start
        // position, so the event is ignored.
        if (popupPrefab == null || goldTextRect == null) return;

        RectTransform parent = spawnParent != null
            ? spawnParent
            : goldTextRect.parent as RectTransform;

        if (parent == null) return;

        TMP_Text instance = Instantiate(popupPrefab, parent);
        instance.gameObject.SetActive(true);

        instance.text = $"+{e.Amount}";
        instance.alpha = 1f;

        RectTransform rt = instance.rectTransform;

        Vector2 startAnchored;
        // When the popup shares the gold text's parent, both anchoredPositions are in the same
        // space and can be copied directly.
        if (goldTextRect.parent == parent)
        {
            startAnchored = goldTextRect.anchoredPosition;
        }
        else
        {
            // goldTextRect 中心的世界坐标
            Vector3 worldCenter = goldTextRect.TransformPoint(goldTextRect.rect.center);

            // 转到 parent local 空间（需要投射到 parent 的 XY 平面）
            Vector3 localInParent = parent.InverseTransformPoint(worldCenter);
            startAnchored = new Vector2(localInParent.x, localInParent.y);
        }

        rt.anchoredPosition = startAnchored + startOffset;
        rt.localScale = Vector3.one * startScale;

        AudioManager.PlayGoldAdd();
        
        // Run by the popup itself, so it still fades and goes if the spawner is disabled.
        instance.StartCoroutine(FloatFadeRoutine(instance, rt));
    }

    private IEnumerator FloatFadeRoutine(TMP_Text text, RectTransform rt)
    {
        float t = 0f;

        var start = rt.anchoredPosition;
        var end = start + new Vector2(0f, floatUp);

        while (t < duration)
        {
            // Unscaled time keeps the popup moving and fading even when Time.timeScale is 0.
            t += Time.unscaledDeltaTime;
            float k = Mathf.Clamp01(t / duration);

            // Ease-out cubic: at k = 0.5, eased = 1 - 0.5³ = 0.875, so the popup has covered 87.5%
            // of its rise by half the duration.
            float eased = 1f - Mathf.Pow(1f - k, 3f);
            rt.anchoredPosition = Vector2.LerpUnclamped(start, end, eased);
            rt.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, eased);
            // Alpha follows the linear k rather than the eased value, so at half time the popup is
            // half faded but mostly risen.
            text.alpha = 1f - k;

            yield return null;
        }

        // Reached once t passes duration, after the last frame has set alpha to 0.
        Destroy(text.gameObject);
    }
}
