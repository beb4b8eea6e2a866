/// <summary>
/// Stages of an event's load: Reading, Parsing, Parsed, Animating.
/// </summary>
public enum EventState
{
    Reading,
    Parsing,
    Parsed,
    Animating
}
