/*
 * Updates the HUD's health bars, gold, turn, target and scoring result texts from event-bus events
 * while enabled. Each handler writes only to the widgets that are assigned, so any of them can be
 * left empty in the Inspector. OnEnable subscribes before publishing RequestHUDSyncEvent, so any
 * events sent in answer to that request reach the handlers. A TurnResetEvent clears the result and
 * breakdown texts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;

public class HUDPanelUI : MonoBehaviour
{
    [Header("Player UI")]
    [SerializeField] private Image playerHpFill;
    [SerializeField] private TMP_Text playerHpText;

    [Header("Dealer UI")]
    [SerializeField] private Image dealerHpFill;
    [SerializeField] private TMP_Text dealerHpText;

    [Header("Round UI")]
    [SerializeField] private TMP_Text turnIdText;
    [SerializeField] private TMP_Text targetText;

    [Header("Economy UI")]
    [SerializeField] private TMP_Text goldText;

    [Header("Result UI")]
    [SerializeField] private TMP_Text resultText;
    [SerializeField] private TMP_Text breakdownText;

    private Subscription _subHp;
    private Subscription _subGold;
    private Subscription _subTurnInfo;
    private Subscription _subBreakdown;
    private Subscription _subNextTurnVisible;
    private Subscription _subTurnReset;

    private void OnEnable()
    {
        // 订阅逻辑事件
        _subHp = EventBus.Subscribe<HealthChangedEvent>(OnHealthChanged);
        _subGold = EventBus.Subscribe<GoldChangedEvent>(OnGoldChanged);
        _subTurnInfo = EventBus.Subscribe<TurnInfoChangedEvent>(OnTurnInfoChanged);
        _subBreakdown = EventBus.Subscribe<ScoringBreakdownEvent>(OnBreakdown);
        _subTurnReset = EventBus.Subscribe<TurnResetEvent>(_ => OnTurnReset());

        EventBus.Publish(new RequestHUDSyncEvent()); // 让 HUD 初始化
    }

    private void OnDisable()
    {
        _subHp.Dispose();
        _subGold.Dispose();
        _subTurnInfo.Dispose();
        _subBreakdown.Dispose();
        _subNextTurnVisible.Dispose();
        _subTurnReset.Dispose();
    }

    // -------- handlers --------

    private void OnHealthChanged(HealthChangedEvent e)
    {
        // A non-positive Max gives an empty bar instead of dividing by zero; for example, 30 of
        // 120 fills 0.25, and 150 of 120 is clamped to 1.
        float p = e.Max <= 0 ? 0f : Mathf.Clamp01((float)e.Current / e.Max);

        // Any target other than Player updates the dealer widgets.
        if (e.Target == HealthChangedEvent.Who.Player)
        {
            if (playerHpFill != null) playerHpFill.fillAmount = p;
            if (playerHpText != null) playerHpText.text = $"{e.Current} / {e.Max}";
        }
        else
        {
            if (dealerHpFill != null) dealerHpFill.fillAmount = p;
            if (dealerHpText != null) dealerHpText.text = $"{e.Current} / {e.Max}";
        }
    }

    private void OnGoldChanged(GoldChangedEvent e)
    {
        if (goldText != null) goldText.text = $"{e.Gold}";
    }

    private void OnTurnInfoChanged(TurnInfoChangedEvent e)
    {
        if (turnIdText != null) turnIdText.text = $"Turn {e.TurnId}";
        if (targetText != null) targetText.text = $"Target: {e.Target}";
    }

    private void OnBreakdown(ScoringBreakdownEvent e)
    {
        if (resultText != null)
        {
            // The colors are TextMeshPro rich-text tags, rendered by the TMP_Text.
            string tag = e.Success ? "<color=#3BD671>SUCCESS</color>" : "<color=#FF5A5A>FAIL</color>";
            resultText.text = $"Total: <b>{e.Total}</b> / <b>{e.Target}</b>  {tag}";
        }

        if (breakdownText != null)
        {
            var sb = new StringBuilder(256);
            // A term with idx 4, dice 6, mask 3, die 1 and subtotal 18 renders as "#4: 6 × 3 × 1 =
            // 18".
            for (var i = 0; i < e.Terms.Count; i++)
            {
                var t = e.Terms[i];
                sb.Append($"#{t.idx}: {t.diceValue} × {t.maskMult} × {t.dieMult} = {t.subtotal}");
                // A newline goes only between terms, so the text has no trailing empty line.
                if (i < e.Terms.Count - 1) sb.AppendLine();
            }
            breakdownText.text = sb.ToString();
        }
    }

    private void OnTurnReset()
    {
        if (resultText != null) resultText.text = "";
        if (breakdownText != null) breakdownText.text = "";
        Debug.Log("[HUDPanelUI] TurnReset -> clear result/breakdown and hide next turn");
    }
}
