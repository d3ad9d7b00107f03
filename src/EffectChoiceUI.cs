/*
 * Turns each EffectChoiceOptionsEvent into buttons under the option container and shows the root.
 * A click publishes the picked effect and hides the root again. The buttons stay in place until
 * the next offer clears them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the offered effects, one button each labelled with the effect's name; a click picks that
/// effect and hides the options.
/// </summary>
public class EffectChoiceUI : MonoBehaviour
{
    [Header("Root")]
    [SerializeField] private GameObject root;

    [Header("Options")]
    [SerializeField] private Transform optionContainer;
    [SerializeField] private Button optionPrefab;

    private readonly List<Button> _spawned = new();

    private Subscription _subOptions;

    private void OnEnable()
    {
        _subOptions = EventBus.Subscribe<EffectChoiceOptionsEvent>(OnOptions);
    }

    private void OnDisable()
    {
        _subOptions.Dispose();
    }

    private void OnOptions(EffectChoiceOptionsEvent e)
    {
        // Buttons from an earlier offer are destroyed first, so repeated offers never stack.
        ClearOptions();
        // The root is shown before the checks below, so it appears even when no button can be
        // built.
        if (root != null) root.SetActive(true);
        if (optionContainer == null || optionPrefab == null || e.Options == null) return;

        foreach (var def in e.Options)
        {
            if (def == null) continue;

            var button = Instantiate(optionPrefab, optionContainer);
            // Named after its effect, so each option can be told apart.
            button.gameObject.name = def.name;
            // Passing true also searches inactive children; the search includes the button's own
            // object.
            var label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.text = def.name;

            // The lambda captures this iteration's def, so each button picks its own effect.
            button.onClick.AddListener(() => OnOptionClicked(def));
            _spawned.Add(button);
        }
    }

    private void OnOptionClicked(SpecialEffectDef def)
    {
        AudioManager.PlayClick();
        EventBus.Publish(new EffectChoicePickedEvent(def));
        // The options root is hidden right after the pick is published.
        if (root != null) root.SetActive(false);
    }

    private void ClearOptions()
    {
        for (int i = 0; i < _spawned.Count; i++)
        {
            if (_spawned[i] != null) Destroy(_spawned[i].gameObject);
        }
        _spawned.Clear();
    }
}
