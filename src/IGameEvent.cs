/// <summary>
/// Marker of every event that EventBus carries.
/// </summary>
public interface IGameEvent { }

/// <summary>
/// A request sent by the UI, a slot or a hotkey; its handlers decide whether to act.
/// </summary>
public interface IGameRequestEvent : IGameEvent { }

/// <summary>
/// A change of the game's state or flow.
/// </summary>
public interface IGameStateEvent : IGameEvent { }
