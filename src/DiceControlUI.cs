using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's dice controls: roll (a toggle), confirm the layout and reset it, each sent as a request
/// event for the managers to decide on.
/// </summary>
public class DiceControlUI : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private Button rollButton;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button resetButton;

    private void Awake()
    {
        if (rollButton != null) rollButton.onClick.AddListener(OnRollClicked);
        if (confirmButton != null) confirmButton.onClick.AddListener(OnConfirmClicked);
        if (resetButton != null) resetButton.onClick.AddListener(OnResetClicked);
    }

    private void OnRollClicked()
    {
        AudioManager.PlayClick();
        EventBus.Publish(new DiceToggleRollEvent());
    }

    private void OnConfirmClicked()
    {
        AudioManager.PlayClick();
        EventBus.Publish(new DiceLayoutConfirmEvent());
    }

    private void OnResetClicked()
    {
        AudioManager.PlayClick();
        EventBus.Publish(new DiceLayoutResetEvent());
    }
}
