/// <summary>
/// One particle of the event, pooled by EventManager. Its steps are the measurements from
/// measurementsFirstIndex to measurementsLastIndex.
/// </summary>
public class ParticleData
{
    public int trackID;
    public int parentTrackID;
    public int particleTypeIndex;
    public int measurementsFirstIndex;
    public int measurementsLastIndex;
    public int measurementsPreviousIndex;
    public int trailIndex;
    public int isHidden;
    public bool kineticEnergyAboveThreshold;
    public ParticleState currentState;
}
