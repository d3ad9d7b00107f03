/*
 * Plays the start-menu exit. Clicking start disables the button and slides every title image up by
 * moveUpDistance in one DOTween sequence, each image starting stagger seconds after the previous
 * one. When the sequence completes, it asks the game manager to go to the tutorial. Awake caches
 * the images' starting positions before OnEnable first runs, so each re-enable puts them back and
 * re-enables the button, letting the animation play again. OnDisable kills a running sequence so
 * its completion never fires.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StartMenuUI : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private GameManager gameManager;
    [SerializeField] private Button startButton;

    [Header("Title Images (each has its own tween)")]
    [SerializeField] private System.Collections.Generic.List<RectTransform> titleImages = new();
    [SerializeField] private float moveUpDistance = 160f;
    [SerializeField] private float duration = 0.6f;
    [SerializeField] private float stagger = 0.08f;
    [SerializeField] private Ease ease = Ease.OutCubic;

    private Sequence _seq;
    private readonly System.Collections.Generic.List<Vector2> _origPos = new();

    private void Awake()
    {
        if (startButton != null)
            startButton.onClick.AddListener(OnStartClicked);

        CacheOriginalPositions();
    }

    private void OnEnable()
    {
        ResetVisuals();
    }

    private void OnDisable()
    {
        if (_seq != null && _seq.IsActive())
            _seq.Kill();
    }

    private void CacheOriginalPositions()
    {
        _origPos.Clear();
        for (int i = 0; i < titleImages.Count; i++)
        {
            var rt = titleImages[i];
            // Null entries store zero so the cached indices stay aligned with titleImages.
            _origPos.Add(rt != null ? rt.anchoredPosition : Vector2.zero);
        }
    }

    private void ResetVisuals()
    {
        for (int i = 0; i < titleImages.Count; i++)
        {
            var rt = titleImages[i];
            if (rt == null) continue;
            if (i < _origPos.Count) rt.anchoredPosition = _origPos[i];
        }

        if (startButton != null)
            startButton.interactable = true;
    }

    private void OnStartClicked()
    {
        if (startButton != null)
            startButton.interactable = false;

        // Killing does not complete the old sequence, so its OnComplete never fires and only the
        // new one leads to the tutorial.
        if (_seq != null && _seq.IsActive())
            _seq.Kill();

        _seq = DOTween.Sequence();

        for (int i = 0; i < titleImages.Count; i++)
        {
            var rt = titleImages[i];
            if (rt == null) continue;

            // Images added after Awake have no cached slot and start from wherever they are.
            Vector2 start = i < _origPos.Count ? _origPos[i] : rt.anchoredPosition;
            Vector2 target = start + Vector2.up * moveUpDistance;

            // Insert times let the tweens overlap: with stagger 0.08 and duration 0.6, image 3
            // starts at 0.24s and five images finish at 0.92s.
            _seq.Insert(i * stagger,
                rt.DOAnchorPos(target, duration).SetEase(ease)
            );
        }

        _seq.OnComplete(() =>
        {
            if (gameManager != null)
                gameManager.GoToTutorial();
        });
    }
}
