/// <summary>
/// Names three outcomes in order, Miss, ObstructedHit and UnobstructedHit, valued 0 to 2.
/// </summary>
internal enum HitResult
{
    Miss,
    ObstructedHit,
    UnobstructedHit
}
