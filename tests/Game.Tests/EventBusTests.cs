using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine and the event bus are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EventBusTests
{
    private sealed class Listener : MonoBehaviour
    {
        public int Calls;
        public void On(TurnResetEvent e) => Calls++;
    }

    [Fact]
    public void HandlersByExactTypeOnceHandlersThrowingHandlersAndDestroyedSubscribers()
    {
        EventBus.ClearAll();
        var errors = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
        Application.logMessageReceived += log;
        try
        {
            var root = new GameObject("Scene");
            var listener = new GameObject("Listener").AddComponent<Listener>();
            listener.transform.SetParent(root.transform);
            EngineHost.Load(root);

            int plain = 0, once = 0, other = 0;
            EventBus.Subscribe<TurnResetEvent>(_ => plain++);
            EventBus.SubscribeOnce<TurnResetEvent>(_ => once++);
            EventBus.Subscribe<TurnResetEvent>(_ => throw new InvalidOperationException("boom"));
            EventBus.Subscribe<TurnResetEvent>(listener.On);
            EventBus.Subscribe<RequestStartNextTurnEvent>(_ => other++);

            Assert.Equal(3, EventBus.Publish(new TurnResetEvent()));
            Assert.Equal(2, EventBus.Publish(new TurnResetEvent()));
            Assert.Equal((2, 1, 0, 2), (plain, once, other, listener.Calls));
            Assert.Equal(new[] { "InvalidOperationException: boom", "InvalidOperationException: boom" }, errors);

            UnityEngine.Object.Destroy(listener);
            EngineHost.Step();
            Assert.Equal(1, EventBus.Publish(new TurnResetEvent()));
            Assert.Equal(2, listener.Calls);
        }
        finally
        {
            Application.logMessageReceived -= log;
            EventBus.ClearAll();
        }
    }
}
