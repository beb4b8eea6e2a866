using UnityEngine;

/// <summary>
/// One point of a particle's path, pooled by EventManager. Position in metres, momentum in GeV.
/// </summary>
public class ParticleDataMeasurement
{
    public Vector3 position;
    public Vector3 momentum;
    public float scaledDirection;
    public float spriteSize;
    public int volumeIndex;
    public int detectorIndex;
}
