/*
 * A templated control that gives its hosting Window minimize, maximize/restore and close buttons.
 * OnApplyTemplate finds the named template parts and wires their clicks. It also subscribes to the
 * window's StateChanged so that the maximize toggle mirrors the real state, and sets the
 * visibility properties from ResizeMode. Each button action looks up the window again when
 * clicked, so it does nothing when the control is not inside a Window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Every part is optional; OnApplyTemplate skips any part that is missing or has another type.
	/// </summary>
	[TemplatePart(Name = "PART_ButtonMinimize", Type = typeof(ButtonBase))]
	[TemplatePart(Name = "PART_ButtonMaximize", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "PART_ButtonClose", Type = typeof(ButtonBase))]
	public class WindowControlBox : Control
	{
		static WindowControlBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowControlBox), new FrameworkPropertyMetadata(typeof(WindowControlBox)));
		}

		private ButtonBase		m_ButtonClose;
		private ButtonBase		m_ButtonMinimize;
		private ToggleButton	m_ButtonMaximize;

		#region Dependency Properties

		/// <summary>
		/// Both default to true. OnApplyTemplate overwrites them from ResizeMode whenever a window
		/// is found, replacing any earlier value.
		/// </summary>
		public static readonly DependencyProperty IsMinimizeVisibleProperty = DependencyProperty.Register("IsMinimizeVisible", typeof(bool), typeof(WindowControlBox), new UIPropertyMetadata(true));
		public static readonly DependencyProperty IsMaximizeVisibleProperty = DependencyProperty.Register("IsMaximizeVisible", typeof(bool), typeof(WindowControlBox), new UIPropertyMetadata(true));
		
		public bool IsMinimizeVisible
		{
			get
			{
				return (bool)GetValue(IsMinimizeVisibleProperty);
			}
			set
			{
				SetValue(IsMinimizeVisibleProperty, value);
			}
		}
		
		public bool IsMaximizeVisible
		{
			get
			{
				return (bool)GetValue(IsMaximizeVisibleProperty);
			}
			set
			{
				SetValue(IsMaximizeVisibleProperty, value);
			}
		}

		#endregion

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Close
			m_ButtonClose = GetTemplateChild("PART_ButtonClose") as ButtonBase;
			if (m_ButtonClose != null)
			{
				m_ButtonClose.Click += OnClose;
			}

			// Maximize
			m_ButtonMaximize = GetTemplateChild("PART_ButtonMaximize") as ToggleButton;
			if (m_ButtonMaximize != null)
			{
				m_ButtonMaximize.Click += OnMaximize;
			}
			
			// Minimize
			m_ButtonMinimize = GetTemplateChild("PART_ButtonMinimize") as ButtonBase;
			if (m_ButtonMinimize != null)
			{
				m_ButtonMinimize.Click += OnMinimize;
			}
			
			// Window
			Window window = Window.GetWindow(this);
			if (window != null)
			{
				window.StateChanged += OnStateChanged;
				
				// Example: NoResize hides both buttons. CanMinimize shows only minimize. CanResize
				// or CanResizeWithGrip shows both.
				IsMinimizeVisible = window.ResizeMode != ResizeMode.NoResize;
				IsMaximizeVisible = window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip;
			}
		}

		private void OnStateChanged(object sender, System.EventArgs e)
		{
			if (m_ButtonMaximize != null)
			{
				// The sender is the window, so the toggle stays in step even when the state
				// changes by other means than this button.
				m_ButtonMaximize.IsChecked =  (((Window)sender).WindowState == System.Windows.WindowState.Maximized);
			}
		}

		private void OnClose(object sender, RoutedEventArgs e)
		{
			Window window = Window.GetWindow(this);
			if (window != null)
			{
				window.Close();
			}
		}

		private void OnMaximize(object sender, RoutedEventArgs e)
		{
			// The ToggleButton has already flipped IsChecked by itself; the resulting StateChanged
			// then resets it to the window's actual state.
			ToggleMaximize();
		}

		private void OnMinimize(object sender, RoutedEventArgs e)
		{
			Window window = Window.GetWindow(this);
			if (window != null)
			{
                window.WindowState = System.Windows.WindowState.Minimized;
            }
		}

		/// <summary>
		/// Maximized becomes Normal and Normal becomes Maximized.
		/// </summary>
		public void ToggleMaximize()
		{
			Window window = Window.GetWindow(this);
			if (window != null)
			{
                if (window.WindowState == System.Windows.WindowState.Maximized)
					window.WindowState = System.Windows.WindowState.Normal;
                else if (window.WindowState == System.Windows.WindowState.Normal) // it was possibly Minimized, leave at that state
					window.WindowState = System.Windows.WindowState.Maximized;
			}
		}
	}
}
