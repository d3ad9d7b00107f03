/*
 * Shows a scoring breakdown as a text block, as rows revealed one at a time, or both, and
 * publishes ScoringRevealFinishedEvent when the display is complete. OnBreakdown fills the text at
 * once and, in row mode, starts RevealRowsRoutine, which shows one pooled row per term plus an
 * optional total row and scrolls and waits between rows. _revealToken marks the newest reveal, so
 * a reveal replaced by a newer breakdown stops without publishing. Enabling the component and
 * TurnResetEvent both call Clear, which stops any reveal and hides root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScoreBreakDownUI : MonoBehaviour
{
    [Header("Root")]
    [SerializeField] private GameObject root;

    [Header("Text Mode (optional)")]
    [SerializeField] private TMP_Text breakdownText;   // 旧UI继续支持

    [Header("Row Mode (optional)")]
    [SerializeField] private Transform rowContainer;   // vertical layout parent
    [SerializeField] private ScoreTermRowUI rowPrefab;

    [Header("Reveal (Row Mode)")]
    [SerializeField, Min(0f)] private float revealInterval = 0.25f; // 每行间隔
    [SerializeField] private bool useUnscaledTime = true;          // 转盘暂停也能显示
    [SerializeField] private bool clearThenReveal = true;
    [SerializeField] private bool showTotalRowAtEnd = true;

    [Header("Scroll (optional)")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private bool autoScrollToBottom = true;
    [SerializeField, Min(0f)] private float scrollSnapDelay = 0.01f;

    private readonly List<ScoreTermRowUI> _rows = new List<ScoreTermRowUI>();

    private Subscription _subBreakdown;
    private Subscription _subTurnReset;

    private Coroutine _revealCo;
    private int _revealToken;

    private Subscription _subTurnInfo;
    private int _currentTurnId;


    private void OnEnable()
    {
        _subBreakdown = EventBus.Subscribe<ScoringBreakdownEvent>(OnBreakdown);
        _subTurnReset = EventBus.Subscribe<TurnResetEvent>(_ => Clear());
        _subTurnInfo = EventBus.Subscribe<TurnInfoChangedEvent>(OnTurnInfoChanged);
        Clear();
    }

    private void OnDisable()
    {
        _subBreakdown.Dispose();
        _subTurnReset.Dispose();
        _subTurnInfo.Dispose();
        StopReveal();
    }

    private void OnTurnInfoChanged(TurnInfoChangedEvent e)
    {
        // The stored turn id is the one sent with ScoringRevealFinishedEvent.
        _currentTurnId = e.TurnId;
    }
    private void OnBreakdown(ScoringBreakdownEvent e)
    {
        // root is shown only if at least one display mode is configured.
        bool anyVisible = false;

        // 1) 文本UI
        if (breakdownText != null)
        {
            breakdownText.text = BuildBreakdownString(e);
            anyVisible = true;

            // In text-only mode the breakdown is complete at once, so the finished event is sent
            // here; in row mode the routine sends it instead.
            if (rowContainer == null || rowPrefab == null)
                EventBus.Publish(new ScoringRevealFinishedEvent(_currentTurnId));
        }

        // 2) 逐行UI
        if (rowContainer != null && rowPrefab != null)
        {
            anyVisible = true;

            if (clearThenReveal)
                ClearRowsOnly(); // 不清 breakdownText

            // Stops the earlier reveal and its scoring loop before a new loop starts.
            StopReveal();
            AudioManager.StartScoringLoop();
            // Incrementing the token makes any earlier routine that is still running see token !=
            // _revealToken and exit.
            _revealToken++;
            _revealCo = StartCoroutine(RevealRowsRoutine(e, _revealToken));
        }

        if (root != null) root.SetActive(anyVisible);
    }


    private void Clear()
    {
        StopReveal();

        if (breakdownText != null) breakdownText.text = "";
        ClearRowsOnly();

        if (root != null) root.SetActive(false);

        Debug.Log("[ScoreBreakDownUI] TurnReset -> clear breakdown");
    }

    private void ClearRowsOnly()
    {
        // Rows are only deactivated and kept in _rows, so EnsureRowCount can reuse them later.
        if (rowContainer != null)
        {
            for (var i = 0; i < _rows.Count; i++)
                _rows[i].gameObject.SetActive(false);
        }
    }

    private void StopReveal()
    {
        if (_revealCo != null)
        {
            StopCoroutine(_revealCo);
            _revealCo = null;
        }
        AudioManager.StopScoringLoop(false);
    }

    private IEnumerator RevealRowsRoutine(ScoringBreakdownEvent e, int token)
    {
        // With 5 terms and a total row, 6 rows are needed: indexes 0–4 hold the terms and 5 holds
        // the total.
        int need = e.Terms.Count + (showTotalRowAtEnd ? 1 : 0);
        EnsureRowCount(need);

        // 全部先关掉
        for (int i = 0; i < _rows.Count; i++)
            _rows[i].gameObject.SetActive(false);

        // 逐行显示
        for (int i = 0; i < e.Terms.Count; i++)
        {
            // Checked before each row because the routine resumes after waits, during which a
            // newer breakdown may have started.
            if (token != _revealToken) yield break;

            _rows[i].Set(e.Terms[i]);
            _rows[i].gameObject.SetActive(true);

            yield return ScrollAndWait();
        }

        
        if (showTotalRowAtEnd)
        {
            if (token != _revealToken) yield break;

            int totalIdx = e.Terms.Count;
            _rows[totalIdx].SetTotal(e.Total);
            _rows[totalIdx].gameObject.SetActive(true);

            yield return ScrollAndWait();
        }

        for (int i = need; i < _rows.Count; i++)
            _rows[i].gameObject.SetActive(false);
        
        // Only the newest reveal stops the loop with true and reports completion.
        if (token == _revealToken)
        {
            AudioManager.StopScoringLoop(true);
            EventBus.Publish(new ScoringRevealFinishedEvent(_currentTurnId));
        }
    }
    
    private IEnumerator ScrollAndWait()
    {
        // 自动滚动到底（等Layout/ContentSizeFitter重算后再滚）
        if (autoScrollToBottom && scrollRect != null)
        {
            // Waiting one frame lets the layout group and size fitter resize the content for the
            // row just shown before scrolling.
            yield return null;                    // 等本帧 layout 更新
            Canvas.ForceUpdateCanvases();         // 强制刷新
            // 0 is the bottom of a vertical ScrollRect.
            scrollRect.verticalNormalizedPosition = 0f;

            if (scrollSnapDelay > 0f)
            {
                if (useUnscaledTime) yield return new WaitForSecondsRealtime(scrollSnapDelay);
                else yield return new WaitForSeconds(scrollSnapDelay);
            }
        }

        // 行间隔：如果是 0，就不等直接下一行
        if (revealInterval > 0f)
        {
            if (useUnscaledTime) yield return new WaitForSecondsRealtime(revealInterval);
            else yield return new WaitForSeconds(revealInterval);
        }
    }

    private void EnsureRowCount(int count)
    {
        // The pool only grows: rows beyond the current need are hidden by the reveal, never
        // destroyed.
        while (_rows.Count < count)
        {
            var r = Instantiate(rowPrefab, rowContainer);
            r.gameObject.SetActive(false);
            _rows.Add(r);
        }
    }

    private string BuildBreakdownString(ScoringBreakdownEvent e)
    {
        var sb = new System.Text.StringBuilder(256);
        for (var i = 0; i < e.Terms.Count; i++)
        {
            var t = e.Terms[i];
            sb.Append($"#{t.idx}: {t.diceValue} × {t.maskMult} × {t.dieMult} = {t.subtotal}");
            if (i < e.Terms.Count - 1) sb.AppendLine();
        }
        // The total always goes on its own line, so with no terms the text starts with a newline.
        sb.Append($"\nTotal Score: {e.Total}");
        return sb.ToString();
    }
}
