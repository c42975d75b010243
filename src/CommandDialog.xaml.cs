/*
 * Lets the user edit the key gestures of commands. The user picks a command in lbCommands and a
 * gesture in cbGestures, then presses a key combination in tbNewGesture. NewGestureKeyDown turns
 * that press into _NewGesture, shows it as text and fills ConflictList with registered commands
 * that use the same keys. AssignClicked then stores _NewGesture on the selected command for the
 * context chosen in cbContexts, and RemoveClicked deletes the selected gesture. A key must be
 * captured before Assign has any effect.
 */
using System.Windows;

using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;

namespace Braveren.AppFramework.WPF
{
    partial class CommandDialog : Window
    {
        /// <summary>
        /// Set by NewGestureKeyDown and used by AssignClicked; it is null until the first capture,
        /// so Assign returns early before any key is pressed.
        /// </summary>
        private ContextGesture _NewGesture;
        /// <summary>
        /// Holds one display string per registered gesture whose key and modifiers match the
        /// captured gesture; cbConflicts shows it through its DataContext.
        /// </summary>
        private ObservableCollection<String> ConflictList;
        private ContextGestureConverter cgc;

        public CommandDialog()
        {
            cgc = new ContextGestureConverter();
            this.InitializeComponent();
            ConflictList = new ObservableCollection<String>();
            // This must run after InitializeComponent, because cbConflicts only exists once the
            // XAML has loaded.
            cbConflicts.DataContext = ConflictList;
        }

        /// <summary>
        /// When the gesture combo's binding target updates, the first gesture is selected so the
        /// combo is not left blank; an empty list leaves the selection as it was.
        /// </summary>
        private void GesturesTargetUpdated(object sender, DataTransferEventArgs e)
        {
            ComboBox src = e.TargetObject as ComboBox;
            if (src == null)
                return;
            ContextGestureList cgl = src.ItemsSource as ContextGestureList;
            if (cgl == null)
                return;
            if (cgl.Count > 0)
                src.SelectedIndex = 0;
        }

        /// <summary>
        /// The gesture is removed only if it belongs to the selected command; the first remaining
        /// gesture is then selected, and if none remain the selection is not changed here.
        /// </summary>
        private void RemoveClicked(object sender, EventArgs e)
        {
            ViewCommand vc = lbCommands.SelectedItem as ViewCommand;
            ContextGesture cg = cbGestures.SelectedItem as ContextGesture;
            if (vc != null && cg != null && vc.ContextGestures.Contains(cg))
            {
                vc.ContextGestures.Remove(cg);
                // update the gesture combo box source
                if (vc.ContextGestures.Count > 0)
                    cbGestures.SelectedItem = vc.ContextGestures[0];
            }
        }

        private void NewGestureKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The key is marked handled so no other handler processes it.
            e.Handled = true;
            // Auto-repeat is ignored, so holding a key down does not rebuild the gesture again and
            // again.
            if (e.IsRepeat)
                return;
            // Modifiers come from the keyboard state, and either the left or the right key counts.
            System.Windows.Input.ModifierKeys mk = System.Windows.Input.ModifierKeys.None;
            // get modifier keys
            if ((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.LeftAlt) & System.Windows.Input.KeyStates.Down) == System.Windows.Input.KeyStates.Down || (e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.RightAlt) & System.Windows.Input.KeyStates.Down) == System.Windows.Input.KeyStates.Down)
                mk |= System.Windows.Input.ModifierKeys.Alt;
            if ((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.LeftCtrl) & System.Windows.Input.KeyStates.Down) == System.Windows.Input.KeyStates.Down || (e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.RightCtrl) & System.Windows.Input.KeyStates.Down) == System.Windows.Input.KeyStates.Down)
                mk |= System.Windows.Input.ModifierKeys.Control;
            if ((e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.LeftShift) & System.Windows.Input.KeyStates.Down) == System.Windows.Input.KeyStates.Down || (e.KeyboardDevice.GetKeyStates(System.Windows.Input.Key.RightShift) & System.Windows.Input.KeyStates.Down) == System.Windows.Input.KeyStates.Down)
                mk |= System.Windows.Input.ModifierKeys.Shift;

            System.Console.WriteLine(mk.ToString() + " " + e.Key.ToString() + " " + e.SystemKey.ToString() + " ");

            System.Windows.Input.Key k = System.Windows.Input.Key.None;
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; for
            // example, Alt+F arrives as Key=System, SystemKey=F, which gives k=F and mk=Alt.
            if (e.Key == System.Windows.Input.Key.System)
                k = e.SystemKey;
            else
                k = e.Key;
            // vaid key?
            if (k == System.Windows.Input.Key.LeftAlt || k == System.Windows.Input.Key.RightAlt || k == System.Windows.Input.Key.LeftCtrl || k == System.Windows.Input.Key.RightCtrl || k == System.Windows.Input.Key.LeftShift || k == System.Windows.Input.Key.RightShift)
                return;
            // A press of a modifier alone has already returned, so capture completes only on a
            // non-modifier key; for example, holding Ctrl and then pressing S gives Control+S.
            tbNewGesture.Text = "";
            // The context is left empty here; AssignClicked fills it from cbContexts.
            _NewGesture = new ContextGesture("", k, mk);
            String s = (String)cgc.Convert(_NewGesture, typeof(String), null, null);
            tbNewGesture.Text = s;
            MakeConflictList(_NewGesture);
            if (ConflictList.Count > 0)
                cbConflicts.SelectedItem = ConflictList[0];
        }

        /// <summary>
        /// If the command already has a gesture for the chosen context, its key and modifiers are
        /// replaced in place; otherwise the captured gesture is appended. Either way, Assign leaves
        /// one gesture per context.
        /// </summary>
        private void AssignClicked(object sender, EventArgs e)
        {
            if (_NewGesture == null || _NewGesture.Gesture == null)
                return;
            _NewGesture.Context = (String)cbContexts.SelectedItem;
            ViewCommand vc = lbCommands.SelectedItem as ViewCommand;
            if (vc == null)
                return;
            Boolean overwritten = false;
            foreach (ContextGesture g in vc.ContextGestures)
            {
                if (g.Context == _NewGesture.Context)
                {
                    // overwrite
                    g.Key = _NewGesture.Key;
                    g.Modifiers = _NewGesture.Modifiers;
                    overwritten = true;
                    break;
                }
            }
            if (overwritten == false)
                vc.ContextGestures.Add(_NewGesture);
            // update the gesture combo box source
            int idx = cbGestures.SelectedIndex;
            // Clearing the index and then restoring it causes a selection change even when the
            // index is the same, so the combo shows the edited gesture again.
            cbGestures.SelectedIndex = -1;
            cbGestures.SelectedIndex = idx;
            // A fresh instance replaces the captured one, so a later Assign cannot add the same
            // object a second time.
            _NewGesture = new ContextGesture();
            tbNewGesture.Text = "";
        }

        /// <summary>
        /// Only Key and Modifiers are compared, not Context, so the same combination in another
        /// context is still listed. Each entry reads as name, gesture and context. A null or
        /// gesture-less input leaves the list empty.
        /// </summary>
        private void MakeConflictList(ContextGesture cgCheck)
        {
            ConflictList.Clear();
            if (cgCheck == null || cgCheck.Gesture == null)
                return;
            foreach (ViewCommand vc in CommandRegistry.RegisteredCommands)
            {
                foreach (ContextGesture g in vc.ContextGestures)
                {
                    if (cgCheck.Key == g.Key && cgCheck.Modifiers == g.Modifiers)
                    {
                        String s = vc.Name + " (" + (String)cgc.Convert(_NewGesture, typeof(String), null, null) + " (" + g.Context + "))";
                        ConflictList.Add(s);
                    }
                }
            }
        }
    }
}
