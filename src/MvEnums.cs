namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// the expert level associated with a hint
    /// </summary>
    public enum MvExpertLevel { None, Rookie, Normal, Expert, Scripting}

    /// <summary>
    /// how well a view can render a given view hint
    /// </summary>
    public enum MvRanking
    {
        MisMatch,
        PartialMatch,
        GoodMatch,
        PerfectMatch,
        ScriptingMatch
    }
}
