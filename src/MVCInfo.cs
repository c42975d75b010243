namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// The context given once to a fully built model and view tree and handed down to every node
	/// (IModel.Initialize, IView.Initialize). Its contents are the application's to define.
	/// </summary>
	public class MVCInfo
	{
	}
}
