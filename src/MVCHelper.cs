/*
 * Static helpers that give an element a model and item template, and swap the drop-target advisor
 * DragDropManager keeps for an element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Helper methods to connect models and drop behaviour to WPF elements.
	/// </summary>
	public static class MVCHelper
	{
		/// <summary>
		/// Setup something to render a model in WPF
		/// </summary>
		/// <param name="element"></param>
		/// <param name="context"></param>
		/// <param name="template"></param>
		/// <returns></returns>
		public static bool SetContext(UIElement element, object context, DataTemplate template)
		{
			// Returns false with nothing set for a non-FrameworkElement; the DataContext is set
			// before the template check, so a template given to a non-ItemsControl still leaves
			// the context applied but returns false.
			FrameworkElement fe = element as FrameworkElement;
			if (fe == null)
				return false;

			fe.DataContext = context;
			if (template == null)
				return true;

			// A template is only applied as ItemTemplate, so only ItemsControls can take one.
			ItemsControl ic = fe as ItemsControl;
			if (ic == null)
				return false;

			ic.ItemTemplate = template;

			return true;
		}

        /// <summary>
        /// Attach a drop target advisor to a UIElement.
        /// The drop target advisor is able to control 
        /// the drop behaviour of the element.
        /// </summary>
        /// <param name="element">UIElement that should accept a drop</param>
        /// <param name="NewAdvisor">Interface that controlls various aspects of drop behaviour</param>
        /// <returns>Old advisor (if present)</returns>
        public static IDropTargetAdvisor HookDrop(UIElement element, IDropTargetAdvisor NewAdvisor)
        {
            // The previous advisor is read before the new one is stored, so a caller can restore
            // it later by passing the returned value back in.
            IDropTargetAdvisor OldAdvisor = DragDropManager.GetDropTargetAdvisor(element);
            DragDropManager.SetDropTargetAdvisor(element, NewAdvisor);
            return OldAdvisor;
        }
    }
}
