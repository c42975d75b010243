/*
 * Carries the committed text of an edit as routed event data, with the routed event identity fixed
 * when the args are created.
 */
#region Using directives

using System;
using System.Windows;

#endregion // Using directives

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Event data for a routed event raised when edited text is committed.
	/// </summary>
	/// <remarks>
	/// The constructor gets the routed event and the new text directly.
	/// </remarks>
	public class EditTextChangedEventArgs : RoutedEventArgs
	{
		#region Constructor(s) & Finalizer
	
		/// <summary>
		/// Inititalizes a new instance of the EditTextChangedEventArgs class, using the
		/// supplied routed event identifier and new text string.
		/// </summary>
		/// <param name="id">The identifier for the EditTextChangedEvent event that
		/// should be raised.</param>
		/// <param name="newText">The text that is committed to
		/// the control as the result of the EditTextChangedEvent.
		/// </param>
		/// <exception cref="ArgumentNullException">id is null.</exception>
		public EditTextChangedEventArgs( RoutedEvent id, string newText )
		{
            // Rejects a null event identifier up front, since the args would otherwise carry no
            // routed event to raise.
            if ( id == null )
            {
                throw new ArgumentNullException( "id" );
            }

			this.RoutedEvent = id;
			// The text is stored as given, so a null or empty string is kept and returned by
			// NewText unchanged.
			this.m_NewText = newText;
		}

		#endregion // Constructors & Finalizer
		#region Public Properties

		/// <summary>
		/// Gets the text that is committed to the control as the result
		/// of the EditTextChangedEvent. This property is read-only.
		/// </summary>
		public string NewText
		{
			get
			{
				return m_NewText;
			}
		}
		
		#endregion // Public Properties

		#region Private Fields
		
		/// <summary>
		/// Assigned only in the constructor, which makes NewText read-only for handlers.
		/// </summary>
		private string m_NewText;

		#endregion // Private Fields
	} // class EditTextChangedEventArgs
} // namespace Braveren.AppFramework.WPF
