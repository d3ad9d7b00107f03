/*
 * Slides the next-turn button between posA (hidden) and posB (shown) with DOTween whenever a
 * NextTurnAvailabilityChangedEvent arrives. Awake starts the button at posA and non-interactable.
 * A click publishes RequestNextTurnEvent and sends the button back to posA. Each change kills the
 * previous tween first, so a new slide never runs alongside an old one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class NextTurnButton : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private Button button;
    private RectTransform _rect;

    [SerializeField] private float inDuration = 0.25f;
    [SerializeField] private float outDuration = 0.20f;
    [SerializeField] private Ease inEase = Ease.OutCubic;
    [SerializeField] private Ease outEase = Ease.InCubic;

    [Header("Move A <-> B")]
    [SerializeField] private Vector2 posA;
    [SerializeField] private Vector2 posB;

    private Subscription _subVisible;
    private Tween _tween;

    private void Awake()
    {
        if (button == null) button = GetComponent<Button>();

        _rect = button.GetComponent<RectTransform>();

        // The listener is added once in Awake rather than on each enable, so it is never
        // duplicated.
        button.onClick.AddListener(OnClick);

        _rect.anchoredPosition = posA;
        button.interactable = false;
    }

    private void OnEnable()
    {
        _subVisible = EventBus.Subscribe<NextTurnAvailabilityChangedEvent>(e =>
        {
            ApplyVisibility(e.Visible);
        });
        
    }

    private void OnDisable()
    {
        KillTween();
        _subVisible.Dispose();
    }

    private void ApplyVisibility(bool visible)
    {
        // Kill(false) stops the slide in progress where it is, so the new tween starts from the
        // current position instead of fighting the old one.
        KillTween();

        if (visible)
        {
            button.interactable = true;
            // SetUpdate(true) runs the tween on unscaled time, so it still moves when
            // Time.timeScale is 0.
            _tween = _rect.DOAnchorPos(posB, inDuration)
                          .SetEase(inEase)
                          .SetUpdate(true);
        }
        else
        {
            button.interactable = false;
            _tween = _rect.DOAnchorPos(posA, outDuration)
                          .SetEase(outEase)
                          .SetUpdate(true);
        }
    }

    private void OnClick()
    {
        AudioManager.PlayClick();

        // The request is published before the button hides itself, while it is still at posB.
        EventBus.Publish(new RequestNextTurnEvent());

        button.interactable = false;
        ApplyVisibility(false);
    }

    private void KillTween()
    {
        if (_tween != null && _tween.IsActive())
        {
            _tween.Kill(false);
            _tween = null;
        }
    }
}
