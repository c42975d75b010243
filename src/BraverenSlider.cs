/*
 * Extends the WPF Slider so that each thumb drag step runs the bound Command with the current
 * Value. It also raises BeginDrag and EndDrag and exposes a read-only IsDragging flag. During a
 * drag it replaces the text of the base slider's own auto tooltip with AutoToolTipContent, which
 * it finds by reflection. IsDragging changes before BeginDrag or EndDrag run, so those handlers
 * already see the new state.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF {
	public class BraverenSlider : Slider {

		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register("Command", typeof(ICommand), typeof(BraverenSlider),
			new FrameworkPropertyMetadata(null));
		public ICommand Command {
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public static readonly DependencyProperty AutoToolTipContentProperty =
		DependencyProperty.Register( "AutoToolTipContent", typeof( string ), typeof( Slider ),
		new FrameworkPropertyMetadata( null ));
		public string AutoToolTipContent {
			get { return (string)GetValue( AutoToolTipContentProperty ); }
			set { SetValue( AutoToolTipContentProperty, value ); }
		}

		/// <summary>
		/// Registered read-only, so only this class can change IsDragging, through the key.
		/// </summary>
		private static readonly DependencyPropertyKey IsDraggingPropertyKey =
		DependencyProperty.RegisterReadOnly( "IsDragging", typeof( bool ), typeof( BraverenSlider ),
		new FrameworkPropertyMetadata( false ) );
		public static readonly DependencyProperty IsDraggingProperty = IsDraggingPropertyKey.DependencyProperty;
		public bool IsDragging {
			get { return (bool)GetValue( IsDraggingProperty ); }
			private set { SetValue( IsDraggingPropertyKey, value ); }
		}

		/// <summary>
		/// Plain delegate fields rather than events, so any caller can also replace or invoke them.
		/// </summary>
		public EventHandler BeginDrag;
		public EventHandler EndDrag;

		protected override void OnThumbDragStarted(DragStartedEventArgs e) {
			IsDragging = true;
			if (BeginDrag != null) {
				BeginDrag( this, EventArgs.Empty );
			}
			base.OnThumbDragStarted(e);
			// Runs after the base call so this text replaces the value text the base slider just
			// put in its tooltip.
			ApplyAutoToolTipContent();
		}

		protected override void OnThumbDragDelta(DragDeltaEventArgs e) {
			base.OnThumbDragDelta(e);

			ICommand command = this.Command;
			if (command != null) {
				// A RoutedCommand is executed with this slider as its target, so routing starts
				// here; any other command receives only the value.
				if (command is RoutedCommand) {
					(command as RoutedCommand).Execute(this.Value, this);
				} else
					command.Execute(this.Value);
			}
			ApplyAutoToolTipContent();
		}

		protected override void OnThumbDragCompleted(DragCompletedEventArgs e) {
			IsDragging = false;
			if (EndDrag != null) {
				EndDrag( this, EventArgs.Empty );
			}
			base.OnThumbDragCompleted(e);
		}

		private ToolTip m_AutoToolTip;
		private ToolTip AutoToolTip {
			get {
				// Only a non-null tooltip is cached, so the lookup repeats until the base slider
				// has created one.
				if (m_AutoToolTip == null) {
					FieldInfo autoToolTipField = typeof( System.Windows.Controls.Slider ).GetField( "_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance );
					m_AutoToolTip = autoToolTipField.GetValue( this ) as ToolTip;
				}
				return m_AutoToolTip;
			}
		}

		private void ApplyAutoToolTipContent() {
			// The base slider creates its tooltip only when AutoToolTipPlacement is not None.
			if (AutoToolTipContent != null && AutoToolTip != null) {
				AutoToolTip.Content = AutoToolTipContent;
				AutoToolTip.Measure( new Size( 800.0, 600.0 ) ); // this causes the popup to show the tooltip to a correct positioning in correct size
			}
		}

	}
}
