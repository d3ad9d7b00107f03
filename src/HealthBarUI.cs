/*
 * Drives one health bar for the side chosen in who, and ignores health events for the other side.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HealthBarUI : MonoBehaviour
{
    [SerializeField] private HealthChangedEvent.Who who;
    [SerializeField] private Image fill;
    [SerializeField] private TMP_Text valueText;

    private Subscription _sub;

    private void OnEnable()
    {
        _sub = EventBus.Subscribe<HealthChangedEvent>(OnHealthChanged);
    }

    private void OnDisable()
    {
        _sub.Dispose();
    }

    private void OnHealthChanged(HealthChangedEvent e)
    {
        if (e.Target != who) return;

        // The ratio is clamped to 0..1 and is zero when Max ≤ 0; for example, 45 of 60 gives a
        // fill of 0.75.
        float p = e.Max <= 0 ? 0f : Mathf.Clamp01((float)e.Current / e.Max);

        // fill 版本
        if (fill != null)
            fill.fillAmount = p;

        // 文本版本
        if (valueText != null)
            valueText.text = $"{e.Current} / {e.Max}";
    }
}
