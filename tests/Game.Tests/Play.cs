using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The example's scene (the very builder the start uses) loaded on the stand-in host, with what it printed.
/// </summary>
public sealed class Play
{
    public readonly StringWriter Output = new StringWriter();
    public readonly GameObject Scene;
    public readonly GameManager Game;
    public readonly GameRuntimeData Runtime;

    /// <param name="wire">Changes a field of the built scene before it loads, as the scene's author would.</param>
    public Play(Action<Play> wire = null, int seed = 1)
    {
        EngineHost.Output = Output;
        EventBus.ClearAll();
        UnityEngine.Random.InitState(seed);
        Scene = GameScene.Build();
        Game = Get<GameManager>();
        Runtime = Get<GameRuntimeData>();
        wire?.Invoke(this);
        EngineHost.Load(Scene);
        EngineHost.Step();
    }

    /// <summary>A minimal scene of its own, for the public calls that need no game.</summary>
    public static GameObject Load(Action<GameObject> build)
    {
        EngineHost.Output = TextWriter.Null;
        EventBus.ClearAll();
        var root = new GameObject("Scene");
        root.SetActive(false);
        build(root);
        EngineHost.Load(root);
        return root;
    }

    public T Get<T>() => Scene.GetComponentInChildren<T>(true);

    public static void Set(object target, string field, object value) => EngineHost.SetField(target, field, value);

    public GameObject Obj(string name) => Find(Scene.transform, name)?.gameObject ?? throw new ArgumentException(name);

    private static Transform Find(Transform t, string name)
    {
        if (t.gameObject.name == name) return t;
        for (int i = 0; i < t.childCount; i++)
        {
            var found = Find(t.GetChild(i), name);
            if (found != null) return found;
        }
        return null;
    }

    public string Text(string name) => Obj(name).GetComponent<TMP_Text>().text;

    public List<T> Children<T>(string name)
    {
        var t = Obj(name).transform;
        return Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(c => c.gameObject.activeSelf)
            .Select(c => c.GetComponent<T>()).ToList();
    }

    public int ActiveChildren(string name) => Children<Transform>(name).Count;

    public void Click(string name) => Assert.Null(EngineHost.Click(name));

    public void Wait(float seconds) => EngineHost.Wait(seconds);

    public bool WaitFor(Func<bool> condition, float maxSeconds = 6f)
    {
        for (float t = 0; t < maxSeconds && !condition(); t += EngineHost.FrameTime) EngineHost.Step();
        return condition();
    }

    public static List<T> Record<T>() where T : IGameEvent
    {
        var list = new List<T>();
        EventBus.Subscribe<T>(list.Add);
        return list;
    }

    public void BeginGameplay()
    {
        Game.FinishTutorial();
        EngineHost.Step();
    }

    /// <summary>Confirms the layout and waits for the turn's outcome.</summary>
    public TurnScoredEvent PlayTurn()
    {
        var scored = Record<TurnScoredEvent>();
        Click("ConfirmButton");
        Assert.True(WaitFor(() => scored.Count > 0));
        return scored[0];
    }

    /// <summary>Presses the left mouse at one world point, drags to another and releases.</summary>
    public static void Drag(Vector2 from, Vector2 to)
    {
        EngineHost.MouseDown(from);
        EngineHost.MouseDrag(to);
        EngineHost.MouseUp();
    }

    public Transform Die(int i) => Obj($"Die{i}").transform;

    public int[] DiceValues() => Enumerable.Range(0, 9).Select(i => Die(i).GetComponent<DiceRuntimeData>().value).ToArray();

    public string[] Speaker() => Output.ToString().Split('\n').Where(l => l.StartsWith("[speaker]")).Select(l => l.Trim()).ToArray();
}
