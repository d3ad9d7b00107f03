/*
 * Formats one pooled breakdown row into its TMP text, either as a single scoring term or as the
 * total.
 */
using UnityEngine;
using TMPro;

public class ScoreTermRowUI : MonoBehaviour
{
    [SerializeField] private TMP_Text text; // 用一个Text即可；想更漂亮可拆成左右两个Text

    public void Set(ScoringBreakdownEvent.ScoreTerm t)
    {
        if (text == null) { return; }
        // 格式：[0] (0,0)  6 × 3 × 1 = 18
        var x = t.idx % 3;
        var y = t.idx / 3;
        text.text = $"[{t.idx}] ({x},{y})  {t.diceValue} × {t.maskMult} × {t.dieMult} = <b>{t.subtotal}</b>";
    }

    public void SetTotal(int total)
    {
        if (text == null) { return; }
        text.text = $"<b>Total Score: {total}</b>";
    }
}
