/*
 * Shows the dice faces as sprites and keeps each face value in an array that is mirrored into the
 * die's DiceRuntimeData. A DiceRollStartEvent starts a coroutine that gives every shown die a
 * random face each interval. DiceRollStopEvent ends it and publishes a copy of the last faces as
 * DiceRollResultEvent. TurnResetEvent sets every face to 1, and RequestDiceVisualRefreshEvent
 * redraws the stored values. Every face change goes through ApplyFaceValue, which looks sprites up
 * in a map rebuilt from the inspector entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiceManager : MonoBehaviour
{
    [Header("Dice (9)")]
    [SerializeField] private List<SpriteRenderer> diceRenderers = new List<SpriteRenderer>();

    [Header("Dice Face Mapping")]
    [SerializeField] private List<DiceFaceEntry> faceEntries = new List<DiceFaceEntry>();

    [Header("Rolling")]
    [SerializeField] private float rollInterval = 0.08f;

    /// <summary>
    /// Maps face value to sprite; rebuilt in Awake, in OnEnable and on each turn reset, and entries
    /// outside 1..6 or without a sprite are left out.
    /// </summary>
    private Dictionary<int, Sprite> _faceMap;
    /// <summary>
    /// Fixed at nine; only the first min(9, diceRenderers.Count) slots are used. Slots start at 0
    /// and become 1 on the first refresh, because ApplyFaceValue clamps to 1..6.
    /// </summary>
    private readonly int[] _currentValues = new int[9];

    /// <summary>
    /// Guards start and stop, so a second start while rolling doesn't launch another coroutine or
    /// sound loop, and a stop while idle publishes no result.
    /// </summary>
    private bool _rolling;
    private Coroutine _co;

    private Subscription _subStart;
    private Subscription _subStop;
    private Subscription _subTurnReset;
    private Subscription _subRefresh;

    private void Awake()
    {
        Debug.Log($"[DiceManager] Awake instanceID={GetInstanceID()} faceEntriesCount={faceEntries?.Count}", this);
        BuildFaceMap();
    }

    private void OnEnable()
    {
        BuildFaceMap();
        _subStart = EventBus.Subscribe<DiceRollStartEvent>(_ => StartRolling());
        _subStop = EventBus.Subscribe<DiceRollStopEvent>(_ => StopRolling());
        _subTurnReset = EventBus.Subscribe<TurnResetEvent>(_ => ResetAllToOnes());

        _subRefresh = EventBus.Subscribe<RequestDiceVisualRefreshEvent>(_ => RefreshAllFromRuntime());

        // On first enable, this turns the initial zeros into ones through the clamp.
        RefreshAllFromRuntime(); // 啟用時先顯示當前骰面
    }

    private void OnDisable()
    {
        _subStart.Dispose();
        _subStop.Dispose();
        _subTurnReset.Dispose();

        _subRefresh.Dispose();

    }
    private void StartRolling()
    {

        if (_rolling) return;
        _rolling = true;
        AudioManager.StartDiceRollLoop();
        _co = StartCoroutine(RollRoutine());
    }

    private void StopRolling()
    {
        if (!_rolling) return;
        _rolling = false;
        AudioManager.StopDiceRollLoop();

        if (_co != null)
        {
            StopCoroutine(_co);
            _co = null;
        }

        // A clone, so later rolls writing _currentValues don't alter the array subscribers
        // received. A die whose renderer is null keeps its earlier value here, because
        // ApplyFaceValue returns before storing.
        EventBus.Publish(new DiceRollResultEvent((int[])_currentValues.Clone()));
    }

    private IEnumerator RollRoutine()
    {
        // Cached once per roll, so a change to rollInterval takes effect on the next roll.
        var wait = new WaitForSeconds(rollInterval);

        while (_rolling)
        {
            int count = Mathf.Min(_currentValues.Length, diceRenderers.Count);
            for (int i = 0; i < count; i++)
            {
                // Random.Range with ints excludes the upper bound, so faces run from 1 to 6.
                ApplyFaceValue(i, Random.Range(1, 7));
            }
            yield return wait;
        }
    }
    private void ResetAllToOnes()
    {
        // ✅ 每次都強制重刷，避免 _faceMap 在特殊狀況被 Clear 後不重建
        BuildFaceMap();

        int count = Mathf.Min(_currentValues.Length, diceRenderers.Count);

        // 快速檢查：diceRenderers 是否有 NULL
        for (int i = 0; i < count; i++)
        {
            if (diceRenderers[i] == null)
                Debug.LogError($"[DiceManager] diceRenderers[{i}] is NULL");
        }

        if (_faceMap == null)
            Debug.LogError("[DiceManager] _faceMap is NULL");

        if (!_faceMap.ContainsKey(1))
            Debug.LogError("[DiceManager] _faceMap missing key 1");

        // ✅ 真正把每顆骰子設成 1
        for (int i = 0; i < count; i++)
            ApplyFaceValue(i, 1);

        Debug.Log("[DiceManager] TurnReset -> set all dice to 1.");
    }

    private void RefreshAllFromRuntime()
    {
        int count = Mathf.Min(_currentValues.Length, diceRenderers.Count);
        for (int i = 0; i < count; i++)
        {
            ApplyFaceValue(i, _currentValues[i]);
        }
        Debug.Log("[DiceManager] Refresh visuals from runtime");
    }

    private void ApplyFaceValue(int index, int value)
    {
        if (index < 0 || index >= diceRenderers.Count) return;

        var r = diceRenderers[index];
        if (r == null) return;

        // For example, 0 becomes 1 and 9 becomes 6 before storing.
        value = Mathf.Clamp(value, 1, 6);
        _currentValues[index] = value;

        // With no sprite for the value, the renderer keeps its old sprite, but the value is still
        // stored and mirrored.
        if (_faceMap.TryGetValue(value, out var sprite))
            r.sprite = sprite;

        // ✅ 穩定：優先抓資料容器本體；抓不到才往上/往下找
        // Unity's == null, not ??, so an engine null also falls through to the next search.
        var data = r.GetComponent<DiceRuntimeData>();
        if (data == null) data = r.GetComponentInParent<DiceRuntimeData>();
        if (data == null) data = r.GetComponentInChildren<DiceRuntimeData>();


        if (data != null)
        {
            data.value = value;
            // Raises a multiplier of 0 to 1 without lowering a larger one.
            data.dieMult = Mathf.Max(1, data.dieMult);
        }
    }

    private void BuildFaceMap()
    {
        _faceMap = new Dictionary<int, Sprite>();

        Debug.Log(
            $"[DiceManager] BuildFaceMap BEGIN instanceID={GetInstanceID()} faceEntriesCount={faceEntries?.Count}",
            this
        );

        if (faceEntries != null)
        {
            for (int i = 0; i < faceEntries.Count; i++)
            {
                var e = faceEntries[i];

                Debug.Log(
                    $"[DiceManager] faceEntries[{i}] value={e.value} sprite={(e.sprite ? e.sprite.name : "NULL")}",
                    this
                );

                if (e.value < 1 || e.value > 6)
                {
                    Debug.LogWarning(
                        $"[DiceManager] Invalid face value {e.value} (expected 1..6)",
                        this
                    );
                    continue;
                }

                if (e.sprite == null)
                {
                    Debug.LogWarning(
                        $"[DiceManager] FaceEntry value={e.value} has NULL sprite",
                        this
                    );
                    continue;
                }

                // A later entry with the same value replaces an earlier one.
                _faceMap[e.value] = e.sprite;
            }
        }

        Debug.Log(
            "[DiceManager] FaceMap keys after build: [" +
            string.Join(",", _faceMap.Keys) +
            "]",
            this
        );

        // Missing faces are only logged; ApplyFaceValue then leaves those sprites unchanged.
        for (int v = 1; v <= 6; v++)
        {
            if (!_faceMap.ContainsKey(v))
            {
                Debug.LogError(
                    $"[DiceManager] faceMap MISSING key {v}",
                    this
                );
            }
        }

        Debug.Log(
            $"[DiceManager] BuildFaceMap END instanceID={GetInstanceID()}",
            this
        );
    }
}
