/// <summary>
/// Two ways of loading events: Remote, or UseInternalEvents.
/// </summary>
public enum EventLoadingMethod
{
    Remote,
    UseInternalEvents
}
