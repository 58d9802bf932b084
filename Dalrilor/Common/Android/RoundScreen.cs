namespace Dalrilor.Common.Android
{
    /// <summary>
    /// The values are the configuration's roundness codes; 0, unspecified, has no member.
    /// </summary>
    public enum RoundScreen
    {
        Round = 2,
        NotRound = 1,
    }
}
