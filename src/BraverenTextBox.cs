/*
 * Extends TextBox with three things: a read-only HasText flag kept in step with Text; Return and
 * Escape handling that commits or discards a bound edit and then drops focus; and an optional
 * regular expression that each typed text input must match.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	public class BraverenTextBox : TextBox
	{
		#region Construction

		static BraverenTextBox()
		{
			// Static field initializers run before this body, so the key already exists when its
			// public property is taken from it.
			HasTextProperty		= HasTextPropertyKey.DependencyProperty;

			TextProperty.OverrideMetadata(typeof(BraverenTextBox), new FrameworkPropertyMetadata(TextPropertyChanged));
		}

		#endregion

		#region AcceptsReturnEscapeEndEdit property

		public bool AcceptsReturnEscapeEndEdit
		{
			get { return m_AcceptsReturnEscapeEndEdit; }
			set { m_AcceptsReturnEscapeEndEdit =value; }
		}
		private bool							m_AcceptsReturnEscapeEndEdit = true;
		#endregion
		
		#region HasText dependency property

		private static readonly DependencyPropertyKey	HasTextPropertyKey = 
			DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(BraverenTextBox), new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty		HasTextProperty;

		public bool HasText
		{
			get { return (bool)GetValue(BraverenTextBox.HasTextProperty); }
		}

		private static void TextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			BraverenTextBox tb = (BraverenTextBox)sender;
			bool hasText = (tb.Text.Length > 0);

			// Writes only on a real change, so HasText listeners are not notified on every
			// keystroke.
			if (hasText != tb.HasText)
			{
				tb.SetValue(HasTextPropertyKey,hasText);
			}
		}
		#endregion

		#region KeyFilter property

		public	Regex	KeyFilter { get; set; }
		#endregion

		#region Overrides

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if(m_AcceptsReturnEscapeEndEdit)
			{
				if(e.Key == Key.Return || e.Key == Key.Escape)
				{
					// Return pushes the text to the binding source, and Escape reloads it from the
					// source to discard the typing; with no binding, only focus is dropped.
					BindingExpression expr = GetBindingExpression(TextProperty);
					if (expr != null)
					{
						if (e.Key == Key.Return)
						{
							expr.UpdateSource();
						}
						else
						{
							expr.UpdateTarget();
						}
					}

					Keyboard.Focus(null);
					e.Handled = true;

					return;
				}
			}
			base.OnKeyDown(e);
		}

		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			Regex keyFilter = KeyFilter;

			if (keyFilter != null)
			{
				// For example, a filter "^[0-9]$" accepts a typed 5 and swallows a typed a.
				if (!keyFilter.IsMatch(e.Text))
				{
					e.Handled	= true;
					return;
				}
			}
			
			base.OnTextInput(e);
		}

		#endregion
	}
}
