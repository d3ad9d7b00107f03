/*
 * Serves the choice phase. A RequestEffectChoiceEvent makes it draw distinct effects and publish
 * them as options, and an EffectChoicePickedEvent adds the pick to the runtime data and then
 * announces the choice resolved.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Answers the choice phase: offers up to optionCount different effects drawn at random, and adds the
/// picked one to the active effects before the game goes on.
/// </summary>
public class EffectChoiceManager : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private GameRuntimeData runtimeData;

    [Header("Effects")]
    [SerializeField] private List<SpecialEffectDef> effects = new();
    [SerializeField, Min(1)] private int optionCount = 3;

    private Subscription _subRequest;
    private Subscription _subPicked;

    private void OnEnable()
    {
        _subRequest = EventBus.Subscribe<RequestEffectChoiceEvent>(_ => OfferOptions());
        _subPicked = EventBus.Subscribe<EffectChoicePickedEvent>(OnPicked);
    }

    private void OnDisable()
    {
        _subRequest.Dispose();
        _subPicked.Dispose();
    }

    private void OfferOptions()
    {
        var remaining = new List<SpecialEffectDef>();
        foreach (var def in effects)
        {
            // Nulls and repeated references are dropped, so an offer never shows the same effect
            // twice.
            if (def != null && !remaining.Contains(def)) remaining.Add(def);
        }

        var options = new List<SpecialEffectDef>();
        // The loop stops at optionCount or when effects run out, whichever comes first: with 3
        // effects and optionCount 5, three are offered. An empty list still publishes an empty
        // offer.
        while (options.Count < optionCount && remaining.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so i is always a valid index.
            int i = Random.Range(0, remaining.Count);
            options.Add(remaining[i]);
            remaining.RemoveAt(i);
        }

        EventBus.Publish(new EffectChoiceOptionsEvent(options));
    }

    private void OnPicked(EffectChoicePickedEvent e)
    {
        if (runtimeData != null) runtimeData.AddEffect(e.Picked);
        EventBus.Publish(new EffectChoiceResolvedEvent());
    }
}
