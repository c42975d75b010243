/*
 * Shows a text value that the user can switch into an editable TextBox taken from the template
 * part PART_TextBox, started by keyboard, mouse or focus according to EditTextControlFlags.
 * Entering edit mode records the current Text and fills the text box with it. Return in the text
 * box, or the box losing focus, calls EndEdit, which copies the box's text into Text and raises the
 * bubbling EditTextChanged event only when the text differs from that record. Escape calls
 * CancelEdit and leaves Text untouched. IsReadOnly blocks edit mode by coercing IsInEditMode.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	public class EditTextControl : ContentControl
	{
		#region Member variables

		private TextBox		m_TextBox;
		private string		m_OriginalText;
		#endregion

		#region Construction

		static EditTextControl()
		{
			EditTextChangedEvent = EventManager.RegisterRoutedEvent("EditTextChanged", RoutingStrategy.Bubble, typeof(EditTextChangedEventHandler), typeof(EditTextControl));

			// Coercion runs whenever IsInEditMode is set, so while IsReadOnly is true every
			// attempt to set it resolves to false and the change callback sees no transition.
			IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditTextControl), new PropertyMetadata(false, OnIsInEditModeChanged, OnCoerceIsInEditMode));
			IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EditTextControl), new PropertyMetadata(false));
			TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditTextControl), new PropertyMetadata(null));

			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditTextControl), new FrameworkPropertyMetadata(typeof(EditTextControl)));
		}

		public EditTextControl()
		{
			// The defaults turn on both SetCursorToClickPosition and SelectTextOnStart, but the
			// text box Loaded handler tests the cursor flag first, so with these defaults the text
			// is not selected on start.
			EditTextControlFlags = EditTextControlFlags.StartEditOnDoubleClick | EditTextControlFlags.StartEditOnEnter | EditTextControlFlags.StartEditOnF2 | EditTextControlFlags.SelectTextOnStart | EditTextControlFlags.SetCursorToClickPosition;
		}

		#endregion

		#region EditTextChanged event

		public event EditTextChangedEventHandler EditTextChanged
		{
			add		{ AddHandler(EditTextChangedEvent, value); }
			remove	{ RemoveHandler(EditTextChangedEvent, value); }
		}

		public static readonly RoutedEvent EditTextChangedEvent;
		#endregion

		#region IsInEditMode dependency property

		public bool IsInEditMode
		{
			get { return (bool)GetValue(IsInEditModeProperty); }
			set { SetValue(IsInEditModeProperty, value); }
		}

		public static readonly DependencyProperty IsInEditModeProperty;
		#endregion

		#region IsReadOnly dependency property

		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value);}
		}

		public static readonly DependencyProperty IsReadOnlyProperty;
		#endregion

		#region Text property

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty TextProperty;
		#endregion

		#region EditTextControlFlags property

		public EditTextControlFlags EditTextControlFlags { get; set; }

		#endregion

		#region Methods

		public void CancelEdit()
		{
			IsInEditMode = false;
		}

		public void EndEdit()
		{
			// The comparison is against the text recorded on entering edit mode, so a Return with
			// unchanged text leaves Text alone and raises no event; a missing template part, or an
			// edit already ended or cancelled (the queued call after the box lost focus), also
			// skips the commit.
			if (IsInEditMode && m_TextBox != null && m_TextBox.Text != m_OriginalText)
			{
				Text = m_TextBox.Text;
				OnEditTextChanged(new EditTextChangedEventArgs(EditTextChangedEvent, Text));
			}

			IsInEditMode = false;
		}
		#endregion

		#region Event handling

		protected virtual void OnEditTextChanged(EditTextChangedEventArgs e)
		{
			RaiseEvent(e);
		}
		#endregion

		#region Private methods

		private static object OnCoerceIsInEditMode(DependencyObject d, Object baseValue)
		{
			EditTextControl etc = (EditTextControl)d;

			// The user can't enter edit mode if the control is in ReadOnly mode
			return etc.IsReadOnly ? false : baseValue;
		}

		private static void OnIsInEditModeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			EditTextControl editTextControl = (EditTextControl)depObj;

			// Store the original text so that we can decide later whether or not to raise a changed event,
			// and start the edit from it in a text box that the template keeps between edits
			if ((bool)e.NewValue)
			{
				editTextControl.m_OriginalText = editTextControl.Text;
				if (editTextControl.m_TextBox != null)
					editTextControl.m_TextBox.Text = editTextControl.Text;
			}

			// Leaving edit mode while the inner text box still has keyboard focus moves focus to
			// the control itself, so keys such as Return and F2 reach OnKeyDown again.
			if (!editTextControl.IsInEditMode && editTextControl.IsKeyboardFocusWithin)
			{
				editTextControl.Focus();
			}
		}
		#endregion

		#region Overrides

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			m_TextBox = GetTemplateChild("PART_TextBox") as TextBox;

			if (m_TextBox != null)
			{
				// The text box is filled from Text here, when the template is applied, and again
				// whenever edit mode starts.
				m_TextBox.Text = Text;

				m_TextBox.Loaded += OnTextBoxLoaded;
				m_TextBox.LostFocus += OnTextBoxLostFocus;
				m_TextBox.KeyDown += OnTextBoxKeyDown;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if ((e.Key == Key.Return && (EditTextControlFlags & EditTextControlFlags.StartEditOnEnter) != 0) ||
			    (e.Key == Key.F2     && (EditTextControlFlags & EditTextControlFlags.StartEditOnF2)    != 0))
			{
				IsInEditMode = true;
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			if (!IsReadOnly)
			{
				if (((EditTextControlFlags & EditTextControlFlags.StartEditOnClick)       != 0 && e.ClickCount == 1) ||
				    ((EditTextControlFlags & EditTextControlFlags.StartEditOnDoubleClick) != 0 && e.ClickCount == 2))
				{
					IsInEditMode = true;
					e.Handled = true;
				}
			}
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);

			// GotFocus also bubbles up from PART_TextBox, which must not end the edit it belongs to.
			if (e.OriginalSource == this)
				IsInEditMode = ((EditTextControlFlags & EditTextControlFlags.StartEditOnGotFocus) != 0);
		}
		#endregion

		#region Event handlers

		private void OnTextBoxLoaded(object sender, RoutedEventArgs e)
		{
			// this is the textBox within the control
			TextBox textBox = sender as TextBox;

			textBox.Focus();

			if ((EditTextControlFlags & EditTextControlFlags.SetCursorToClickPosition) != 0)
			{
				// The mouse position is shifted by the text box's left margin before hit testing;
				// GetCharacterIndexFromPoint with snapping returns -1 when no character is found,
				// and then the selection is left as it is.
				Point pos = MouseUtil.GetPosition(this);
				pos.X -= textBox.Margin.Left;
				int index = textBox.GetCharacterIndexFromPoint(pos, true);
				if (index > -1)
				{
					textBox.SelectionStart = index;
				}
			}
			else if ((EditTextControlFlags & EditTextControlFlags.SelectTextOnStart) != 0)
			{
				textBox.SelectAll();
			}
		}

		private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			// Marking Return handled stops it bubbling to this control's OnKeyDown, which would
			// otherwise see Return and start edit mode again right after the commit.
			if (e.Key == Key.Return)
			{
				EndEdit();
				e.Handled = true;
			}
			else if (e.Key == Key.Escape)
			{
				CancelEdit();
				e.Handled = true;
			}
		}

		private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			// EndEdit is queued at Background priority instead of being run at once, so it
			// executes after the pending focus change and input handling have finished.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT(() => EndEdit()));
		}
		#endregion
	}
}
