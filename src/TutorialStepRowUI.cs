/*
 * Displays one tutorial step and records a single agreement. Bind sets the text, resets the row to
 * unchecked and replaces the agree button's listeners. The first click then marks the row checked,
 * swaps the button for a check mark and invokes the callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStepRowUI : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TMP_Text contentText;
    [SerializeField] private Button agreeButton;
    [SerializeField] private GameObject agreeButtonRoot;
    [SerializeField] private GameObject checkMarkRoot;

    public bool IsChecked { get; private set; }

    public void Bind(string text, Action onChecked)
    {
        if (contentText != null) contentText.text = text;

        SetChecked(false);

        if (agreeButton != null)
        {
            agreeButton.onClick.RemoveAllListeners();
            agreeButton.onClick.AddListener(() =>
            {
                // Keeps the callback to one call per Bind even if the click handler runs again.
                if (IsChecked) return;
                SetChecked(true);
                onChecked?.Invoke();
            });
        }

        if (agreeButtonRoot != null) agreeButtonRoot.SetActive(true);
        if (checkMarkRoot != null) checkMarkRoot.SetActive(false);
    }

    public void SetChecked(bool checkedState)
    {
        IsChecked = checkedState;

        if (agreeButton != null)
            agreeButton.interactable = !checkedState;

        if (agreeButtonRoot != null)
            agreeButtonRoot.SetActive(!checkedState);

        if (checkMarkRoot != null)
            checkMarkRoot.SetActive(checkedState);
    }
}
