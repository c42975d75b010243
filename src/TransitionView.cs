/*
 * A two-slot presenter: each new VisibleView value is written into whichever of DisplayA and
 * DisplayB is not current, and State flips to that slot, so the previous content remains in the
 * other slot while a template can transition between them. Effect picks the control's Style by
 * resource key from a theme dictionary that each instance merges into its own resources when
 * constructed.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Provides a transitional presentation of the objects set as <see cref="VisibleView"/>.
	/// </summary>
	public class TransitionView : Control
	{
		// static DependencyProperties
		// 
		public static DependencyProperty VisibleViewProperty;
		public static DependencyProperty DisplayAProperty;
		public static DependencyProperty DisplayBProperty;
		public static DependencyProperty StateProperty;
		public static DependencyProperty EffectProperty;

		/// <summary>
		/// WPF calls this only when VisibleView actually changes, so assigning the same object
		/// again does not swap slots.
		/// </summary>
		private static PropertyChangedCallback s_VisibleViewChanged = delegate (DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			TransitionView tView = (TransitionView)obj;
			tView.Swap ();
		};

		private static PropertyChangedCallback s_EffectChanged = delegate (DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			TransitionView tView = (TransitionView)obj;
			tView.SwapEffect ((TransitionViewEffect)args.NewValue);
		};

		static TransitionView ()
		{
			VisibleViewProperty = DependencyProperty.Register ("VisibleView", typeof (System.Object), typeof (TransitionView),
					new PropertyMetadata (s_VisibleViewChanged));
			DisplayAProperty = DependencyProperty.Register ("DisplayA", typeof (System.Object), typeof (TransitionView));
			DisplayBProperty = DependencyProperty.Register ("DisplayB", typeof (System.Object), typeof (TransitionView));
			// State starts at A, so the first VisibleView assignment goes into DisplayB.
			StateProperty = DependencyProperty.Register ("State", typeof (TransitionViewState), typeof (TransitionView),
					new PropertyMetadata (TransitionViewState.A));
			// The Effect callback does not run for the default value, so an untouched view keeps
			// the style chosen through DefaultStyleKey.
			EffectProperty = DependencyProperty.Register ("Effect", typeof (TransitionViewEffect), typeof (TransitionView),
					new PropertyMetadata (TransitionViewEffect.Default, s_EffectChanged));

			// Makes the theme style keyed by the TransitionView type the default, which is the
			// same key the Default effect selects.
			DefaultStyleKeyProperty.OverrideMetadata (typeof (TransitionView), new FrameworkPropertyMetadata (typeof (TransitionView)));
		}

		/// <summary>
		/// Creates a new instance of the <see cref="TransitionView"/> class.
		/// </summary>
		public TransitionView () : base ()
		{
			try
			{
				Uri resourceLocater = new Uri ("/AfWPFTools;component/themes/TransitionView.xaml", UriKind.Relative);
				// Merging the dictionary into this instance's Resources is what lets
				// TryFindResource in SwapEffect find the effect styles; a load failure is only
				// traced, leaving the control without them.
				ResourceDictionary resourceDictionary = Application.LoadComponent (resourceLocater) as ResourceDictionary;
				if (resourceDictionary != null)
					Resources.MergedDictionaries.Add (resourceDictionary);
			}
			catch (Exception e)
			{
				Trace.WriteLine (e.ToString ());
			}
		}

		/// <summary>
		/// The data object currently represented to the UI.
		/// </summary>
		/// <remarks>
		/// Each time this value changes, the view stores it in the inactive one of
		/// <see cref="DisplayA"/> and <see cref="DisplayB"/> and switches its
		/// <see cref="State"/> to that display.
		/// </remarks>
		public object VisibleView
		{
			get { return GetValue (VisibleViewProperty); }
			set { SetValue (VisibleViewProperty, value); }
		}

		/// <summary>
		/// The data object represented in the presenter's "A" mode.
		/// </summary>
		/// <remarks>
		/// Setting this binding does not immediately change the View's state.
		/// </remarks>
		public object DisplayA
		{
			get { return GetValue (DisplayAProperty); }
			set { SetValue (DisplayAProperty, value); }
		}

		/// <summary>
		/// The data object represented in the presenter's "B" mode.
		/// </summary>
		/// <remarks>
		/// Setting this binding does not immediately change the View's state.
		/// </remarks>
		public object DisplayB
		{
			get { return GetValue (DisplayBProperty); }
			set { SetValue (DisplayBProperty, value); }
		}

		/// <summary>
		/// The view's current presentational state.
		/// </summary>
		public TransitionViewState State
		{
			get { return (TransitionViewState)GetValue (StateProperty); }
			set { SetValue (StateProperty, value); }
		}

		/// <summary>
		/// The view's visual effect.
		/// </summary>
		public TransitionViewEffect Effect
		{
			get { return (TransitionViewEffect)GetValue (EffectProperty); }
			set { SetValue (EffectProperty, value); }
		}

		private void Swap ()
		{
			// Example: in state A showing DisplayA, setting VisibleView to X stores X in DisplayB
			// and switches to B; the next value then overwrites DisplayA.
			if (State == TransitionViewState.A)
			{
				DisplayB = VisibleView;
				State = TransitionViewState.B;
			}
			else
			{
				DisplayA = VisibleView;
				State = TransitionViewState.A;
			}
		}

		private void SwapEffect (TransitionViewEffect newEffect)
		{
			// Stays null for any effect value not listed, which leaves the current style in place.
			object resourceKey = null;
			switch (newEffect)
			{
				case TransitionViewEffect.Default:
					resourceKey = typeof (TransitionView);
					break;
				case TransitionViewEffect.Switch:
					resourceKey = "TransitionViewEffectSwitch";
					break;
				// Fade and CrossFade both use the cross-fade style key.
				case TransitionViewEffect.Fade:
					resourceKey = "TransitionViewEffectCrossFade";
					break;
				case TransitionViewEffect.CrossFade:
					resourceKey = "TransitionViewEffectCrossFade";
					break;
				case TransitionViewEffect.Wipe:
					resourceKey = "TransitionViewEffectWipe";
					break;
			}
			if (resourceKey != null)
			{
				// A key that is not found in the resource tree also leaves Style unchanged.
				Style resourceStyle = TryFindResource (resourceKey) as Style;
				if (resourceStyle != null)
					Style = resourceStyle;
			}
		}


	}
}
