/*
 * A static publish-subscribe hub that stores handlers as delegates in one list per event type.
 * Subscribe returns a handle whose Dispose removes that delegate, and SubscribeOnce wraps a
 * handler so it removes itself after its first call. Publish calls a copy of the list, skips or
 * prunes delegates whose target is a destroyed Unity object, and logs a throwing handler without
 * stopping the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Unsubscribe Handle
public readonly struct Subscription : IDisposable
{
    /// <summary>
    /// A default Subscription, as returned for a null handler, has null fields, so its Dispose does
    /// nothing.
    /// </summary>
    private readonly Type _type;
    private readonly Delegate _handler;

    internal Subscription(Type t, Delegate h)
    {
        _type = t;
        _handler = h;
    }

    public void Dispose()
    {
        if (_type == null || _handler == null) return;
        EventBus.Unsubscribe(_type, _handler);
    }
}

public static class EventBus
{
    /// <summary>
    /// Keyed by typeof(T) at the Publish call, so a handler subscribed to IGameEvent receives only
    /// events published with that static type, not the concrete events.
    /// </summary>
    private static readonly Dictionary<Type, List<Delegate>> _map = new Dictionary<Type, List<Delegate>>();

    // ✅ 可選：防止重複訂閱 + 回傳 Subscription
    public static Subscription Subscribe<T>(Action<T> handler) where T : IGameEvent
    {
        if (handler == null) return default;

        Type t = typeof(T);
        if (!_map.TryGetValue(t, out var list) || list == null)
        {
            list = new List<Delegate>(4);
            _map[t] = list;
        }

        // One delegate instance is stored once; subscribing it again returns another handle, and
        // either handle's Dispose removes the single entry.
        if (!list.Contains(handler))
            list.Add(handler);

        return new Subscription(t, handler);
    }

    public static Subscription SubscribeOnce<T>(Action<T> handler) where T : IGameEvent
    {
        if (handler == null) return default;

        Action<T> wrapper = null;
        wrapper = (T e) =>
        {
            try { handler(e); } // ✅ 防呆：handler拋錯也一定清掉
            finally { Unsubscribe<T>(wrapper); }
        };

        // The handle refers to the wrapper, so disposing it before the event fires cancels the
        // one-shot handler.
        return Subscribe<T>(wrapper);
    }

    public static void Unsubscribe<T>(Action<T> handler) where T : IGameEvent
    {
        if (handler == null) return;
        Unsubscribe(typeof(T), handler);
    }

    // ✅ 讓 Subscription.Dispose 用
    internal static void Unsubscribe(Type t, Delegate handler)
    {
        if (t == null || handler == null) return;

        if (_map.TryGetValue(t, out var list) && list != null)
        {
            list.Remove(handler);
            if (list.Count == 0) _map.Remove(t);
        }
    }

    public static int Publish<T>(T evt) where T : IGameEvent
    {
        Type t = typeof(T);
        if (!_map.TryGetValue(t, out var list) || list == null || list.Count == 0)
            return 0;

        // Iterating a copy lets handlers subscribe or unsubscribe during dispatch; those changes
        // apply from the next Publish.
        Delegate[] snapshot = list.ToArray();
        int called = 0;

        // ✅ 先清掉已經死掉的 UnityEngine.Object listeners（避免 Unity null 仍被叫到報錯）
        CleanupDeadTargets(t, list);

        for (int i = 0; i < snapshot.Length; i++)
        {
            if (snapshot[i] is Action<T> a)
            {
                // ✅ Unity Object 被 Destroy 後不能呼叫（會報 Object reference not set / 或只印 null）
                // 這行可以避免很多常見 UI/對象刪除後的 callback。
                if (a.Target as UnityEngine.Object == null && a.Target is UnityEngine.Object)
                {
                    // a.Target 是 UnityEngine.Object 但已銷毀（Unity 特殊 null）
                    // 只在 list 裡覆蓋偶發情況（保險）
                    continue;
                }

                try
                {
                    a(evt);
                    called++;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        // Counts handlers that returned without throwing; skipped and throwing ones are excluded,
        // and the result is 0 when the type has no subscribers.
        return called;
    }

    /// <summary>
    /// ✅ 建議：場景切換/重開場時呼叫，防止殘留訂閱
    /// </summary>
    public static void ClearAll()
    {
        _map.Clear();
    }

    // 如果訂閱者是 MonoBehaviour 且被 Destroy，list 可能還留著舊 delegate。
    // Publish 時先踢掉這些 dead target，可顯著降低 NRE。
    private static void CleanupDeadTargets(Type t, List<Delegate> list)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            var del = list[i];
            var target = del?.Target;

            // A destroyed Unity object equals null through Unity's overloaded ==, even though the
            // reference is not null; delegates with a null target are kept.
            if (target is UnityEngine.Object uo && uo == null)
            {
                list.RemoveAt(i);
                continue;
            }
        }

        if (list.Count == 0)
            _map.Remove(t);
    }

    // ✅ Domain Reload 時清殘留（避免重複訂閱/舊物件殘留）
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetOnDomainReload()
    {
        // Runs before the first scene loads, clearing handlers left in the static map by an
        // earlier play session.
        _map.Clear();
    }
}
