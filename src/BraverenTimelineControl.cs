using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Represents a timeline control that contains BraverenTimelinePanel.
	/// </summary>
	[TemplatePart(Name = "PART_ScrollViewer", Type = typeof(BraverenScrollViewer))]
	public class BraverenTimelineControl : ListBox
	{
		private string _AutoToolTipFormatString = @"d";
		private BraverenScrollViewer _ScrollViewer;

		static BraverenTimelineControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenTimelineControl), new FrameworkPropertyMetadata(typeof(BraverenTimelineControl)));

			ItemsPanelProperty.OverrideMetadata(typeof(BraverenTimelineControl), new FrameworkPropertyMetadata(GetDefaultItemsPanelTemplate(), OnItemsPanelChanged));
		}

		/// <summary>
		/// Gets or sets the date time format string to use for the auto tool tip.
		/// </summary>
		/// <remarks>
		/// Passing null or empty string to this property will remove the auto tool tip.
		/// Default value is "d".
		/// </remarks>
		public string AutoToolTipDateTimeFormatString
		{
			get { return _AutoToolTipFormatString; }
			set
			{
				if (_AutoToolTipFormatString != value)
				{
					_AutoToolTipFormatString = value;
					if (_ScrollViewer != null)
					{
						BraverenTimelinePanel panel = TimelinePanel;
						if (panel != null)
						{
							UpdateAutoToolTipBinding(_ScrollViewer, panel);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the BraverenTimelinePanel inside this BraverenTimelineControl.
		/// </summary>
		public BraverenTimelinePanel TimelinePanel
		{
			get { return VisualTree.FindAssignableChild<BraverenTimelinePanel>(this); }
		}

		/// <summary>
		/// Return the ItemsPanelTemplate using BraverenTimelinePanel.
		/// </summary>
		private static ItemsPanelTemplate GetDefaultItemsPanelTemplate()
		{
			ItemsPanelTemplate template = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(BraverenTimelinePanel)));
			template.Seal();
			return template;
		}

		/// <summary>
		/// Redirect to the OnItemsPanelChanged function
		/// </summary>
		private static void OnItemsPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as BraverenTimelineControl).OnItemsPanelChanged((ItemsPanelTemplate)e.OldValue, (ItemsPanelTemplate)e.NewValue);
		}

		/// <summary>
		/// Hook-up to the children in the template.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_ScrollViewer = GetTemplateChild("PART_ScrollViewer") as BraverenScrollViewer;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			Loaded += OnLoaded;
		}

		private static void OnLoaded(object sender, RoutedEventArgs e)
		{
			(sender as BraverenTimelineControl).OnLoaded(e);
		}

		protected virtual void OnLoaded(RoutedEventArgs e)
		{
			SetupPanelBinding();
		}

		/// <summary>
		/// Update the autotoolip binding
		/// </summary>
		protected virtual void UpdateAutoToolTipBinding(BraverenScrollViewer scrollviewer, BraverenTimelinePanel panel)
		{
			if (string.IsNullOrEmpty(_AutoToolTipFormatString))
			{
				scrollviewer.HorizontalScrollBarAutoToolTipPlacement = AutoToolTipPlacement.None;
				return;
			}

			scrollviewer.HorizontalScrollBarAutoToolTipPlacement = AutoToolTipPlacement.TopLeft;
			Binding binding = new Binding("FirstVisibleDate");
			binding.Source = panel;
			binding.Converter = new BraverenTimelineControlAutoToolTipConverter(_AutoToolTipFormatString);
			scrollviewer.SetBinding(BraverenScrollViewer.HorizontalScrollBarAutoToolTipContentProperty, binding);
		}

		/// <summary>
		/// Setup the databinding between the panel and the scrollviewer
		/// </summary>
		private void SetupPanelBinding()
		{
			if (_ScrollViewer != null)
			{
				BraverenTimelinePanel panel = TimelinePanel;
				if (panel != null)
				{
					UpdateAutoToolTipBinding(_ScrollViewer, panel);
				}
			}
		}
	}

	internal class BraverenTimelineControlAutoToolTipConverter : IValueConverter
	{
		private string _FormatString;
		public BraverenTimelineControlAutoToolTipConverter(string formatString)
		{
			_FormatString = formatString;
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return ((DateTime)value).ToString(_FormatString);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
