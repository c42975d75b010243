/*
 * Keeps a process-wide list of view factories and, for a model and a hint, builds a view from the
 * factory that ranks best.
 */
using System.Collections.Generic;

namespace Braveren.AppFramework.WPF
{
	public static class ModelViewManager
	{
		/// <summary>
		/// Add a view factory.
		/// </summary>
		/// <param name="vf">a view factory instance</param>
		public static void RegisterView(IViewFactory vf)
		{
			VFList.Add(vf);
		}
		/// <summary>
		/// Find a matching view, and return an instance of the definition
		/// </summary>
		/// <param name="model"></param>
		/// <param name="hint"></param>
		/// <returns></returns>
		public static IView GetView(IModel model, MvViewHint hint)
		{
			MvRanking ranking = MvRanking.MisMatch;
            IViewFactory bestFactory = null;
			foreach (IViewFactory v in VFList)
			{
				MvRanking r = v.GetRanking(model, hint);
				// At the scripting level the first factory reporting ScriptingMatch wins and all
				// other rankings are ignored.
				if(hint.level == MvExpertLevel.Scripting)
				{
					if (r != MvRanking.ScriptingMatch)
						continue;
					bestFactory = v;
					break;
				}

				// A factory must beat the best ranking so far, so on a tie the one registered
				// earlier stays; ScriptingMatch is never taken outside scripting, and PerfectMatch
				// ends the search.
				if (r <= ranking || r == MvRanking.ScriptingMatch)
					continue;

				bestFactory = v;
				ranking = r;
				if (r == MvRanking.PerfectMatch)
					break;
			}
			if (bestFactory == null)
				return null;

			IView view = bestFactory.Create(model, hint);
			if (view != null)
			{
				// The model and hint are assigned after Create, and only then are child views
				// built, so CreateChildViews can use both.
				view.Model = model;
				view.MvViewHint = hint;
				view.CreateChildViews();
			}
				
			return view;
		}
		static List<IViewFactory> VFList = new List<IViewFactory>();
	}
}
