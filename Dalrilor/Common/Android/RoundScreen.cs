namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Unlike most of these enums, zero is Round, so default(RoundScreen) is Round.
    /// </summary>
    public enum RoundScreen
    {
        Round = 0,
        NotRound = 1,
    }
}
