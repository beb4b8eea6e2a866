/// <summary>
/// Particle states; Undefined is the only value, and the default.
/// </summary>
public enum ParticleState
{
    Undefined
}
