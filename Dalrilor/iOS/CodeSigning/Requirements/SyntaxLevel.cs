namespace Dalrilor.iOS.CodeSigning.Requirements
{
    /// <summary>
    /// How tightly an expression binds when written as text; an expression is put in parentheses
    /// when it stands at a level that binds tighter than its own.
    /// </summary>
    public enum SyntaxLevel
    {
        Primary,
        And,
        Or,
        Top,
    }
}
