/*
 * Three WPF helpers share this file. ViewCommandMenuItem runs a RemoteModelCommand named by
 * ViewCommandName and, once loaded, shows the keyboard gesture registered for that name in its
 * command context, following later changes to that gesture. JogShuttle is a Slider that turns
 * Value into PlaySpeed along an exponential curve while the left mouse button is held, snapping to
 * preset speeds whose positions become the slider's ticks. ObservableCollectionWrapper hands a
 * plain IList to bindings and re-raises its container's change events for that list as
 * CollectionChanged, on a dispatcher thread if one is set.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Braveren.AppFramework;


namespace Braveren.AppFramework.WPF {
    public class ViewCommandMenuItem : MenuItem {

      public ViewCommandMenuItem() : base() {
        this.Loaded += new RoutedEventHandler(OnLoaded);
        this.Unloaded += new RoutedEventHandler(OnUnloaded);
        this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
      }

      /// <summary>
      /// AttachToCommand returns early until IsLoaded is true, so a name set from markup gets its
      /// gesture here; CheckEmpty then applies the empty flags to the items present at load.
      /// </summary>
      private void OnLoaded(object sender, RoutedEventArgs e) {
        AttachToCommand();
        CheckEmpty();
      }
      /// <summary>
      /// Unsubscribing stops the shared gesture from holding a reference to this item; only a
      /// RemoteModelCommand is cleared, so a command of another type stays assigned.
      /// </summary>
      private void OnUnloaded(object sender, RoutedEventArgs e) {
        if (RegisteredContextGesture != null)
          RegisteredContextGesture.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ContextGestureChanged);
        if (base.Command is RemoteModelCommand)
          Command = null;
      }

      /// <summary>
      /// Only becoming visible recomputes IsEnabled from CanExecute(ViewCommandParameter), and this
      /// can override the state CheckEmpty set for DisableWhenEmpty.
      /// </summary>
      private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        if (IsVisible) {
          if (Command != null) {
            IsEnabled = Command.CanExecute(ViewCommandParameter);
          }
        } 
      }

      protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
        base.OnItemsChanged(e);
        CheckEmpty();
      }

      /// <summary>
      /// The flags act independently; with both set, zero items disables and collapses the item,
      /// and one item enables it and makes it Visible again.
      /// </summary>
      private void CheckEmpty() {
        if (DisableWhenEmpty)
          IsEnabled = (Items.Count > 0);
        if (CollapseWhenEmpty)
          Visibility = (Items.Count == 0) ? Visibility.Collapsed : Visibility.Visible;
      }

      private string _ViewCommandName = "";
      private static ContextGestureConverter cgc = new ContextGestureConverter();

      public string ViewCommandName {
        get { return _ViewCommandName; }
        set {
          if (value != _ViewCommandName) {

            // The name is stored first because AttachToCommand looks the gesture up by
            // ViewCommandName, and the old gesture listener is removed so a rename stops following
            // the previous gesture.
            _ViewCommandName = value;
            if (RegisteredContextGesture != null)
              RegisteredContextGesture.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ContextGestureChanged);
            AttachToCommand();
            // A fresh command for the new name always replaces Command, even one AttachToCommand
            // has just created.
            RemoteModelCommand cmd = new RemoteModelCommand();
            cmd.RemoteCommandName = _ViewCommandName;
            Command = cmd;
          }
        }
      }

      // Held as the CommandParameter, so a click hands it to Execute.
      public object ViewCommandParameter { get { return CommandParameter; } set { CommandParameter = value; } }

      private void AttachToCommand() {
        if (!IsLoaded)
          return;
        // A command is created only when none is set, so one assigned elsewhere is kept.
        if (Command == null) {
          RemoteModelCommand cmd = new RemoteModelCommand();
          cmd.RemoteCommandName = _ViewCommandName;
          Command = cmd;
        }
        // An empty context ends the lookup, and so does an unregistered gesture, leaving
        // InputGestureText as it was.
        string context = CommandRegistry.RippleContextUp(this);
        if (context == "")
          return;
        ContextGesture cg = CommandRegistry.GetRegisteredContextGesture(ViewCommandName, context);
        if (cg != null) {
          RegisteredContextGesture = cg;
          InputGestureText = (string)cgc.Convert(cg, typeof(string), null, null);
          // The gesture is stored in RegisteredContextGesture so OnUnloaded and the name setter
          // can unsubscribe; the subscription keeps the shortcut text current if the gesture is
          // rebound.
          cg.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ContextGestureChanged);
        }
      }
      ContextGesture RegisteredContextGesture = null;

      private void ContextGestureChanged(object sender, PropertyChangedEventArgs e) {
          ContextGesture cg = sender as ContextGesture;
          if (cg == null)
              return;
          // Only Gesture changes matter; a null gesture clears the text.
          if (e.PropertyName == "Gesture") {
              if (cg.Gesture != null) {
                  InputGestureText = (string)cgc.Convert(cg, typeof(string), null, null);
              } else {
                  InputGestureText = "";
              }
          }
      }

      public bool DisableWhenEmpty {
        get; set;
      }

      public bool CollapseWhenEmpty {
        get; set; 
      }

    }

  /// <summary>
  /// The sign of Value carries over to PlaySpeed and its magnitude sets the speed, reaching
  /// JogRange at a magnitude of 1.
  /// </summary>
  public class JogShuttle : Slider {
    public JogShuttle()
      : base() {
      ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnValueChanged);
    }

    protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate) {
      base.OnTemplateChanged(oldTemplate, newTemplate);
    }


    public static readonly DependencyProperty PlaySpeedProperty =
      DependencyProperty.Register("PlaySpeed", typeof(double), 
      typeof(JogShuttle), new UIPropertyMetadata((double)0));
    public double PlaySpeed {
      get { return (double)GetValue(PlaySpeedProperty); }
      set { SetValue(PlaySpeedProperty, value); }
    }

    public static readonly DependencyProperty JogRangeProperty =
      DependencyProperty.Register("JogRange", typeof(double),
      typeof(JogShuttle), new UIPropertyMetadata((double)0, RefreshTicks));
    public double JogRange {
      get { return (double)GetValue(JogRangeProperty); }
      set { SetValue(JogRangeProperty, value); }
    }

    /// <summary>
    /// Maps |value| through (10^(|value|·strength) − 1)/(10^strength − 1), which is 0 at 0 and 1 at
    /// 1, then restores the sign and scales by JogRange; with strength 2 and JogRange 4, 0.5 gives
    /// 9/99 × 4 ≈ 0.364.
    /// </summary>
    private double ValueToPlaySpeed(double value, double strength) {
      return Math.Sign(value) * ((Math.Pow(10, Math.Abs(value) * strength) - 1) / (Math.Pow(10, strength) - 1)) * JogRange;
    }


    /// <summary>
    /// Inverse of ValueToPlaySpeed: 0.364/4 × 99 + 1 = 10, log10 gives 1, and dividing by strength
    /// 2 returns 0.5. JogRange must be non-zero here.
    /// </summary>
    private double PlaySpeedToValue(double playSpeed, double strength) {
      return (Math.Sign(playSpeed) * Math.Log10(Math.Abs(playSpeed) / JogRange * (Math.Pow(10, strength) - 1) + 1)) / strength;
    }


    private double ValueToPlaySpeedWithTicks(double value, double strength) {
      return 0;
    }
    

    /// <summary>
    /// Ticks are tried in collection order and the first within ±PlaySpeedTickRange of its position
    /// wins; speed 1 at strength 2 and JogRange 4 sits at log10(25.75)/2 ≈ 0.705, so values from
    /// 0.695 to 0.715 snap to exactly 1. No match gives false and 0.
    /// </summary>
    private bool IsValueInPlayTickRange(double value, out double playSpeed) {
      playSpeed = 0;
      foreach (object o in PlaySpeedTicks) {
        double ps = (double)o;
        double pstv = PlaySpeedToValue(ps, AccelerationStrength);
        if (value >= pstv - PlaySpeedTickRange && value <= pstv + PlaySpeedTickRange) {
          playSpeed = ps;
          return true;
        }
      }
      return false;
    }

    public static readonly DependencyProperty IsValueNearPlayTicksProperty =
      DependencyProperty.Register("IsValueNearPlayTicks", typeof(bool),
      typeof(JogShuttle), new UIPropertyMetadata(false));
    public bool IsValueNearPlayTicks {
      get { return (bool)GetValue(IsValueNearPlayTicksProperty); }
      set { SetValue(IsValueNearPlayTicksProperty, value); }
    }


    /// <summary>
    /// Mouse.LeftButton is global state, so only changes made while the button is held set a speed;
    /// any other change, such as from ResetValue or keyboard input, sets PlaySpeed to 0.
    /// </summary>
    private void OnValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e) {
      if (Mouse.LeftButton == MouseButtonState.Pressed) {
        double playSpeed = 0;
        IsValueNearPlayTicks = IsValueInPlayTickRange(Value, out playSpeed);
        if (IsValueNearPlayTicks)
          PlaySpeed = playSpeed;
        else
          PlaySpeed = ValueToPlaySpeed(Value, AccelerationStrength);
      } else {
        PlaySpeed = 0;
        IsValueNearPlayTicks = false;
      }
    }

    public static readonly DependencyProperty ResetValueProperty =
      DependencyProperty.Register("ResetValue", typeof(bool),
      typeof(JogShuttle), new UIPropertyMetadata(false, OnResetValue));
    public bool ResetValue {
      get { return (bool)GetValue(ResetValueProperty); }
      set { SetValue(ResetValueProperty, value); }
    }

    /// <summary>
    /// Only a change to true resets Value; the callback fires only on change, so ResetValue must
    /// return to false before it can reset again.
    /// </summary>
    private static void OnResetValue(DependencyObject d,
     DependencyPropertyChangedEventArgs e) {
      if ((bool)e.NewValue)
        (d as JogShuttle).Value = 0;
    }

    /// <summary>
    /// The metadata default is one DoubleCollection shared by every JogShuttle, and RefreshTicks
    /// runs when the property is replaced, not when items are added to the collection.
    /// </summary>
    public static readonly DependencyProperty PlaySpeedTicksProperty =
      DependencyProperty.Register("PlaySpeedTicks", typeof(DoubleCollection),
      typeof(JogShuttle), new UIPropertyMetadata(new DoubleCollection(), RefreshTicks));
    public DoubleCollection PlaySpeedTicks {
      get { return (DoubleCollection)GetValue(PlaySpeedTicksProperty); }
      set { SetValue(PlaySpeedTicksProperty, value); }
    }

    private static void RefreshTicks(DependencyObject d,
     DependencyPropertyChangedEventArgs e) {
      (d as JogShuttle).RefreshTicks();
    }

    /// <summary>
    /// Rebuilds Ticks at the positions IsValueInPlayTickRange snaps to; it also runs when
    /// AccelerationStrength or JogRange changes, since every position depends on both.
    /// </summary>
    private void RefreshTicks() {
      Ticks.Clear();
      foreach (object o in PlaySpeedTicks) {
        double ps = (double)o;
        double pstv = PlaySpeedToValue(ps, AccelerationStrength);
        Ticks.Add(pstv);
      }
    }

    public static readonly DependencyProperty PlaySpeedTickRangeProperty =
      DependencyProperty.Register("PlaySpeedTickRange", typeof(double),
      typeof(JogShuttle), new UIPropertyMetadata(0.01, RefreshTicks));
    public double PlaySpeedTickRange {
      get { return (double)GetValue(PlaySpeedTickRangeProperty); }
      set { SetValue(PlaySpeedTickRangeProperty, value); }
    }

    public static readonly DependencyProperty AccelerationStrengthProperty =
      DependencyProperty.Register("AccelerationStrength", typeof(double),
      typeof(JogShuttle), new UIPropertyMetadata((double)2, RefreshTicks));
    /// <summary>
    /// Curve exponent for both mappings; it must be non-zero, since at 0 both compute 0/0.
    /// </summary>
    public double AccelerationStrength {
      get { return (double)GetValue(AccelerationStrengthProperty); }
      set { SetValue(AccelerationStrengthProperty, value); }
    }

  }

  /// <summary>
  /// The wrapper's own members never raise CollectionChanged; notifications come only through the
  /// container's ContainedCollectionChanged event for the wrapped list.
  /// </summary>
  public class ObservableCollectionWrapper<T> : IList, INotifyCollectionChanged
    where T : IList {

    private T _collection;
    private INotifyContainedCollectionChanged _container;
    private System.Windows.Threading.Dispatcher _dispatcher;

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public ObservableCollectionWrapper(T collection, INotifyContainedCollectionChanged container) {
      Init(collection, container);
    }

    public System.Windows.Threading.Dispatcher Dispatcher {
      set { _dispatcher = value; }
    }

    /// <summary>
    /// The old container is unsubscribed before Init subscribes the new one, and Reset makes bound
    /// views reload from the new list.
    /// </summary>
    public void ReplaceListAndContainer(T collection, INotifyContainedCollectionChanged container) {
      _container.ContainedCollectionChanged -= OnCollectionChanged;
      Init(collection, container);
      SendCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    private void Init(T collection, INotifyContainedCollectionChanged container) {
      _collection = collection;
      _container = container;
      container.ContainedCollectionChanged += new ContainedCollectionChangedEventHandler(OnCollectionChanged);
    }

    public void OnCollectionChanged(object sender, ContainedCollectionChangedEventArgs args) {
      if (!args.Collection.Equals(_collection))
        return;
      object target = null;
      int position = 0;
      // Position is used to read the item from the list, so for AboutToRemove the item must still
      // be present; an out-of-range Position gives a null item, and Cleared becomes a Reset with
      // neither.
      if (args.Action != ContainedCollectionChangedAction.Cleared) {
        position = args.Position;
         if (args.Position >= 0 && args.Position < _collection.Count)
          target = _collection[position];
      }
      NotifyCollectionChangedEventArgs notifyArgs = null;
      switch (args.Action) {
        case ContainedCollectionChangedAction.Added:
          notifyArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, target, position);
          break;
        case ContainedCollectionChangedAction.AboutToRemove:
          notifyArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, target, position);
          break;
        case ContainedCollectionChangedAction.Cleared:
          notifyArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
          break;
      }
      SendCollectionChanged(notifyArgs);
    }

    private void SendCollectionChanged(NotifyCollectionChangedEventArgs notifyArgs) {
      if (CollectionChanged == null)
        return;
      // With a dispatcher set and the caller on another thread, Invoke runs the handlers
      // synchronously on the dispatcher thread, blocking the caller; otherwise they run on the
      // calling thread.
      if (_dispatcher != null && !_dispatcher.CheckAccess())
        _dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, CollectionChanged, this, notifyArgs);
      else
        CollectionChanged(this, notifyArgs);
    }

    public System.Collections.IEnumerator GetEnumerator() {
      return ((System.Collections.IEnumerable)_collection).GetEnumerator();
    }

    public int Count {
      get { return _collection.Count; }
    }

    public bool IsSynchronized {
      get { return _collection.IsSynchronized; }
    }

    public object SyncRoot {
      get { return _collection.SyncRoot; }
    }

    public void CopyTo(Array array, int index) {
      _collection.CopyTo(array, index);
    }

    public bool IsFixedSize {
      get { return _collection.IsFixedSize; }
    }

    public bool IsReadOnly {
      get { return _collection.IsReadOnly; }
    }

    public object this[int index] {
      get { return _collection[index]; }
      set { _collection[index] = value; }
    }

    public int Add(object value) {
      return _collection.Add(value);
    }

    public void Clear() {
      _collection.Clear();
    }

    public bool Contains(object value) {
      return _collection.Contains(value);
    }

    public int IndexOf(object value) {
      return _collection.IndexOf(value);
    }
    public void Insert(int index, object value) {
      _collection.Insert(index, value);
    }

    public void Remove(object value) {
      _collection.Remove(value);
    }

    public void RemoveAt(int index) {
      _collection.RemoveAt(index);
    }

  }
}
