/*
 * Runs the tutorial panel. On each enable it slides the root down from above while fading it in,
 * then spawns one hidden row per step string and reveals the rows one at a time through chained
 * DOTween sequences. Each row's agree click counts toward unlocking the confirm button. Confirming
 * shows the fingerprint, waits fingerprintHoldSeconds and asks the game manager to finish the
 * tutorial. Every tween is tagged with this component, so one Kill cancels the whole chain, and
 * _busy keeps reveals and the confirm from overlapping.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private GameManager gameManager;

    [Header("Root Entrance Tween (top -> down + fade)")]
    [SerializeField] private RectTransform tutorialRootRect;       // tutorialRoot 的 RectTransform，不填则用自身
    [SerializeField] private CanvasGroup tutorialRootCanvasGroup;  // 挂到 tutorialRoot 上；不填则运行时自动加
    [SerializeField] private float rootEnterOffsetY = 220f;        // 从上往下的偏移量（越大越“从上面盖下来”）
    [SerializeField] private float rootEnterDuration = 0.45f;      // 进场时间
    [SerializeField] private Ease rootEnterEase = Ease.OutCubic;   // 动画曲线

    [Header("Steps Data")]
    [TextArea(2, 6)]
    [SerializeField] private List<string> steps = new();

    [Header("Reveal")]
    [SerializeField] private float revealInterval = 0.15f;
    [SerializeField] private bool tweenReveal = true;
    [SerializeField] private float revealTweenDuration = 0.25f;

    [Header("Steps UI")]
    [SerializeField] private Transform stepContainer;
    [SerializeField] private TutorialStepRowUI stepPrefab;

    [Header("Final Confirm")]
    [SerializeField] private GameObject confirmFileRoot;
    [SerializeField] private Button confirmFileButton;
    [SerializeField] private float fingerprintHoldSeconds = 2f;

    [Header("Fingerprint")]
    [SerializeField] private GameObject fingerprintRoot;

    private readonly List<TutorialStepRowUI> _spawned = new();
    private int _revealedCount = 0;
    private int _checkedCount = 0;
    private bool _busy = false;

    private Vector2 _rootOrigPos; // tutorialRootRect 的原始 anchoredPosition

    private void Awake()
    {
        if (tutorialRootRect == null)
            tutorialRootRect = transform as RectTransform;

        if (tutorialRootCanvasGroup == null && tutorialRootRect != null)
            tutorialRootCanvasGroup = tutorialRootRect.GetComponent<CanvasGroup>();

        if (tutorialRootCanvasGroup == null && tutorialRootRect != null)
            tutorialRootCanvasGroup = tutorialRootRect.gameObject.AddComponent<CanvasGroup>();

        if (tutorialRootRect != null)
            _rootOrigPos = tutorialRootRect.anchoredPosition;
    }

    private void OnEnable()
    {
        // Kills tweens tagged with this component without completing them, so re-enabling
        // mid-entrance or mid-reveal never stacks a second chain.
        DOTween.Kill(this, false);
        PlayRootEnterTweenThenBuild();
    }

    private void OnDisable()
    {
        DOTween.Kill(this, false);
    }

    private void PlayRootEnterTweenThenBuild()
    {
        // 如果没有RectTransform，直接 build（兜底）
        if (tutorialRootRect == null)
        {
            BuildAndStart();
            return;
        }

        // 从上方偏移处开始，向下回到原位并淡入
        tutorialRootRect.anchoredPosition = _rootOrigPos + Vector2.up * rootEnterOffsetY;

        if (tutorialRootCanvasGroup != null)
        {
            // Input stays off until the entrance finishes, so rows and buttons cannot be clicked
            // while the panel moves.
            tutorialRootCanvasGroup.alpha = 0f;
            tutorialRootCanvasGroup.interactable = false;       
            tutorialRootCanvasGroup.blocksRaycasts = false;    
        }

        // Join on a fresh sequence starts the fade and the move together at time zero; the
        // appended callback runs after both, at rootEnterDuration (0.45s by default).
        var seq = DOTween.Sequence().SetId(this);

        if (tutorialRootCanvasGroup != null)
            seq.Join(tutorialRootCanvasGroup.DOFade(1f, rootEnterDuration));

        seq.Join(tutorialRootRect.DOAnchorPos(_rootOrigPos, rootEnterDuration).SetEase(rootEnterEase));

        seq.AppendCallback(() =>
        {
            if (tutorialRootCanvasGroup != null)
            {
                tutorialRootCanvasGroup.interactable = true;
                tutorialRootCanvasGroup.blocksRaycasts = true;
            }
            BuildAndStart();
        });
    }

    private void BuildAndStart()
    {
        Clear();

        if (confirmFileRoot != null) confirmFileRoot.SetActive(false);
        if (fingerprintRoot != null) fingerprintRoot.SetActive(false);
        

        if (confirmFileButton != null)
        {
            // Clearing first keeps repeated builds from attaching the handler more than once.
            confirmFileButton.onClick.RemoveAllListeners();
            confirmFileButton.onClick.AddListener(OnConfirmFileClicked);
            confirmFileButton.interactable = false;
        }

        // Without a container or prefab the panel stays empty and the confirm stays hidden.
        if (stepContainer == null || stepPrefab == null) return;

        for (int i = 0; i < steps.Count; i++)
        {
            var row = Instantiate(stepPrefab, stepContainer);
            // Rows start hidden and are shown one by one by RevealNextStep.
            row.gameObject.SetActive(false);
            _spawned.Add(row);
        }

        // The reset must come before the first reveal, because a reveal chain killed by Clear
        // leaves _busy true, which would block RevealNextStep.
        _revealedCount = 0;
        _checkedCount = 0;
        _busy = false;

        RevealNextStep();
    }

    private void Clear()
    {
        DOTween.Kill(this, false);

        for (int i = 0; i < _spawned.Count; i++)
        {
            if (_spawned[i] != null) Destroy(_spawned[i].gameObject);
        }
        _spawned.Clear();
    }

    private void RevealNextStep()
    {
        // _busy holds while a row's reveal sequence runs, so only one chain advances at a time.
        // With no rows nothing is revealed, TryUnlockConfirm is never called, and the confirm
        // stays hidden.
        if (_busy) return; 

        if (_revealedCount >= _spawned.Count)
            return;

        _busy = true;

        int idx = _revealedCount;
        var row = _spawned[idx];
        row.gameObject.SetActive(true);

        // Rows are bound when revealed, pairing steps[idx] with _spawned[idx], and each row
        // reports its agree click once.
        row.Bind(steps[idx], () =>
        {
            _checkedCount++;
            TryUnlockConfirm();
        });

        if (tweenReveal)
        {
            var cg = row.GetComponent<CanvasGroup>();
            if (cg == null) cg = row.gameObject.AddComponent<CanvasGroup>();
            cg.alpha = 0f;
            row.transform.localScale = Vector3.one * 0.98f;

            // Each row takes revealTweenDuration plus revealInterval before the next: 0.25 + 0.15
            // = 0.4s by default, so the fifth row starts at 1.6s.
            DOTween.Sequence().SetId(this)
                .Append(cg.DOFade(1f, revealTweenDuration))
                .Join(row.transform.DOScale(1f, revealTweenDuration).SetEase(Ease.OutCubic))
                .AppendInterval(revealInterval)
                .AppendCallback(() =>
                {
                    _revealedCount++;
                    _busy = false;
                    RevealNextStep();
                });
        }
        else
        {
            DOTween.Sequence().SetId(this)
                .AppendInterval(revealInterval)
                .AppendCallback(() =>
                {
                    _revealedCount++;
                    _busy = false;
                    RevealNextStep();
                });
        }
    }

    private void TryUnlockConfirm()
    {
        // Unlocks only when every spawned row has been agreed to; rows can be agreed only once
        // shown, so this implies all were revealed.
        if (_checkedCount < _spawned.Count) return;

        if (confirmFileRoot != null) confirmFileRoot.SetActive(true);
        if (confirmFileButton != null) confirmFileButton.interactable = true;
    }

    private void OnConfirmFileClicked()
    {
        // A click that arrives while the last row's reveal sequence is still in its interval
        // returns here, since that chain still holds _busy.
        if (_busy) return;
        _busy = true;

        if (confirmFileButton != null) confirmFileButton.interactable = false;
        if (fingerprintRoot != null) fingerprintRoot.SetActive(true);

        // The hold is tagged with this component, so disabling it during the wait cancels the
        // FinishTutorial call.
        DOTween.Sequence().SetId(this)
            .AppendInterval(fingerprintHoldSeconds)
            .AppendCallback(() =>
            {
                _busy = false;
                if (gameManager != null)
                    gameManager.FinishTutorial();

            });
    }
}
