namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The IViewFactory interface defines the entry points used by the MVC framework to create views based on the orientation provided
    /// by the MVCInfo object
    /// 
    /// </summary>
    public interface IViewFactory
    {
        /// <summary>
        /// creates an instance of a view supporting the specified visual orientation hint
        /// </summary>
        IView Create(IModel model, MvViewHint hint);

        /// <summary>
        /// ask's the view about how well it can render the specific view orientation
        /// </summary>
        MvRanking GetRanking(IModel model, MvViewHint hint);
    }
}
