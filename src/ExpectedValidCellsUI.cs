/*
 * Shows the latest expected-valid-cells value from the event bus as text, and listens only while
 * enabled.
 */
using UnityEngine;
using TMPro;

public class ExpectedValidCellsUI : MonoBehaviour
{
    [Header("Format")]
    [SerializeField] private string prefix = "EV(ValidCells): ";
    [SerializeField] private int decimals = 2;

    [Header("UI")]
    [SerializeField] private TMP_Text text;

    private Subscription _sub;

    private void OnEnable()
    {
        _sub = EventBus.Subscribe<ExpectedValidCellsChangedEvent>(OnChanged);
    }

    private void OnDisable()
    {
        _sub.Dispose();
    }

    private void OnChanged(ExpectedValidCellsChangedEvent e)
    {
        if (text == null) return;
        // With decimals = 2 the format string is "F2", so 3.14159 shows as "EV(ValidCells): 3.14".
        text.text = prefix + e.ExpectedValidCells.ToString("F" + decimals);
    }
}
