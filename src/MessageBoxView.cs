/*
 * Body of a message box dialog, laid out by its control template and filled in from code. The
 * internal constructor takes the text, button set, icon, default result, an optional
 * don't-ask-again id and the result to remember with it. When the template is applied, the named
 * parts are looked up, the text is shown, and one to three buttons are labelled, tagged and shown
 * for the button set. A click stores the clicked button's tagged result, records the
 * don't-ask-again choice through BraverenMessageBox when the box is checked, and closes the window
 * hosting the view.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	[TemplatePart( Name = "PART_Button3", Type = typeof( Button ) )]
	[TemplatePart( Name = "PART_Message", Type = typeof( TextBlock ) )]
	[TemplatePart( Name = "PART_CheckBox", Type = typeof( CheckBox ) )]
	[TemplatePart( Name = "PART_Button1", Type = typeof( Button ) )]
	[TemplatePart( Name = "PART_Button2", Type = typeof( Button ) )]
	public class MessageBoxView : Control
	{
		/// <summary>
		/// Stays at its default, MessageBoxResult.None, until a button is clicked, so closing the
		/// window any other way leaves it None.
		/// </summary>
		private MessageBoxResult m_MessageBoxResult;
		private string m_MessageBoxText;
		private MessageBoxButton m_MessageBoxButton;
		private MessageBoxResult m_DefaultResult;
		/// <summary>
		/// Result stored under the don't-ask-again id when the box is checked; it comes from the
		/// constructor and does not depend on which button was clicked.
		/// </summary>
		private MessageBoxResult m_DAAResult;
		/// <summary>
		/// A null id hides the check box.
		/// </summary>
		private string m_DontAskAgainId;

		private Button m_Button1;
		private Button m_Button2;
		private Button m_Button3;
		private TextBlock m_TextBlock;
		private CheckBox m_CbDontAskAgain;

		public static readonly DependencyProperty IconProperty = DependencyProperty.Register( "Icon", typeof( MessageBoxImage ), typeof( MessageBoxView ), new UIPropertyMetadata( MessageBoxImage.None ) );

		static MessageBoxView()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof( MessageBoxView ), new FrameworkPropertyMetadata( typeof( MessageBoxView ) ) );
		}

		public string Message
		{
			get { return this.m_MessageBoxText; }
		}

		public MessageBoxImage Icon
		{
			get { return ( MessageBoxImage ) GetValue( IconProperty ); }
			set { SetValue( IconProperty, value ); }
		}

		public bool HasIcon
		{
			get { return this.Icon != MessageBoxImage.None; }
		}

		internal MessageBoxView( string dontAskAgainId, MessageBoxResult daaResult, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult )
		{
			this.m_DontAskAgainId = dontAskAgainId;
			this.m_DAAResult = daaResult;
			this.m_MessageBoxText = messageBoxText;
			this.m_MessageBoxButton = button;
			Icon = icon;
			this.m_DefaultResult = defaultResult;
		}

		public MessageBoxResult MessageBoxResult
		{
			get { return this.m_MessageBoxResult; }
		}
		
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.m_Button1 = this.GetTemplateChild( "PART_Button1" ) as Button;
			this.m_Button2 = this.GetTemplateChild( "PART_Button2" ) as Button;
			this.m_Button3 = this.GetTemplateChild( "PART_Button3" ) as Button;
			this.m_TextBlock = this.GetTemplateChild( "PART_Message" ) as TextBlock;
			this.m_CbDontAskAgain = this.GetTemplateChild( "PART_CheckBox" ) as CheckBox;

			// All three buttons share one handler; each button's Tag carries the result it stands
			// for.
			if ( this.m_Button1 != null )
				this.m_Button1.Click += OnButtonClick;
			if ( this.m_Button2 != null )
				this.m_Button2.Click += OnButtonClick;
			if ( this.m_Button3 != null )
				this.m_Button3.Click += OnButtonClick;

			if ( this.m_TextBlock != null )
				this.m_TextBlock.Text = this.m_MessageBoxText;

			if ( this.m_CbDontAskAgain != null )
			{
				this.m_CbDontAskAgain.Content = "Don't ask again";
				// The Tag carries the id through to OnButtonClick. Hidden rather than Collapsed
				// keeps the check box's space in the layout.
				this.m_CbDontAskAgain.Tag = this.m_DontAskAgainId;
				if ( this.m_DontAskAgainId == null )
					this.m_CbDontAskAgain.Visibility = Visibility.Hidden;
			}

			// Buttons fill from PART_Button1 with the cancelling or negative choice first and the
			// affirmative last, e.g. YesNoCancel gives Cancel, No, Yes. A missing part ends the
			// method at that point and leaves later buttons unset. Buttons the set does not use
			// keep whatever visibility the template gives them.
			switch ( this.m_MessageBoxButton )
			{
				case MessageBoxButton.OK:
					if ( this.m_Button1 == null )
						return;
					this.m_Button1.Content = "OK";
					this.m_Button1.Tag = MessageBoxResult.OK;
					this.m_Button1.Visibility = Visibility.Visible;
					// With a single OK button it is always the default, whatever defaultResult
					// says.
					this.m_Button1.IsDefault = true;
					break;
				case MessageBoxButton.OKCancel:
					if ( this.m_Button1 != null )
					{
						this.m_Button1.Content = "Cancel";
						this.m_Button1.Tag = MessageBoxResult.Cancel;
						this.m_Button1.Visibility = Visibility.Visible;
						// IsDefault lets Enter press the button matching defaultResult; IsCancel
						// lets Escape press Cancel.
						this.m_Button1.IsDefault = ( this.m_DefaultResult == MessageBoxResult.Cancel );
						this.m_Button1.IsCancel = true;
					}
					if ( this.m_Button2 == null )
						return;
					this.m_Button2.Content = "OK";
					this.m_Button2.Tag = MessageBoxResult.OK;
					this.m_Button2.Visibility = Visibility.Visible;
					this.m_Button2.IsDefault = ( this.m_DefaultResult == MessageBoxResult.OK );
					break;
				case MessageBoxButton.YesNo:
					if ( this.m_Button1 != null )
					{
						this.m_Button1.Content = "No";
						this.m_Button1.Tag = MessageBoxResult.No;
						this.m_Button1.Visibility = Visibility.Visible;
						this.m_Button1.IsDefault = ( this.m_DefaultResult == MessageBoxResult.No );
					}
					if ( this.m_Button2 == null )
						return;
					this.m_Button2.Content = "Yes";
					this.m_Button2.Tag = MessageBoxResult.Yes;
					this.m_Button2.Visibility = Visibility.Visible;
					this.m_Button2.IsDefault = ( this.m_DefaultResult == MessageBoxResult.Yes );
					break;
				case MessageBoxButton.YesNoCancel:
					if ( this.m_Button1 != null )
					{
						this.m_Button1.Content = "Cancel";
						this.m_Button1.Tag = MessageBoxResult.Cancel;
						this.m_Button1.Visibility = Visibility.Visible;
						this.m_Button1.IsDefault = ( this.m_DefaultResult == MessageBoxResult.Cancel );
						this.m_Button1.IsCancel = true;
					}
					if ( this.m_Button2 != null )
					{
						this.m_Button2.Content = "No";
						this.m_Button2.Tag = MessageBoxResult.No;
						this.m_Button2.Visibility = Visibility.Visible;
						this.m_Button2.IsDefault = ( this.m_DefaultResult == MessageBoxResult.No );
					}
					if ( this.m_Button3 == null )
						return;
					this.m_Button3.Content = "Yes";
					this.m_Button3.Tag = MessageBoxResult.Yes;
					this.m_Button3.Visibility = Visibility.Visible;
					this.m_Button3.IsDefault = ( this.m_DefaultResult == MessageBoxResult.Yes );
					break;
			}
		}

		private void OnButtonClick( object sender, RoutedEventArgs e )
		{
			// The tag set in OnApplyTemplate is unboxed back to the result.
			this.m_MessageBoxResult = ( MessageBoxResult ) ( ( Button ) sender ).Tag;
			if ( this.m_CbDontAskAgain.IsChecked.Value )
				BraverenMessageBox.SetDontAskAgain( ( string ) this.m_CbDontAskAgain.Tag, this.m_DAAResult );
			// Closes the window found by walking up from this view, which ends the dialog.
			Window.GetWindow( this ).Close();
		}
	}
}
