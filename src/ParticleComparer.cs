using System.Collections.Generic;

/// <summary>
/// Orders particles by type.
/// </summary>
public class ParticleComparer : IComparer<ParticleData>
{
    public int Compare(ParticleData x, ParticleData y)
    {
        return x.particleTypeIndex.CompareTo(y.particleTypeIndex);
    }
}
