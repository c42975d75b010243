/*
 * Input gesture that matches one key press against an exact set of modifiers and prints as
 * modifiers plus key, e.g. "Control, Shift+S" for Control|Shift with S.
 */
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public class SingleKeyGesture : InputGesture
    {
        public SingleKeyGesture(Key key, ModifierKeys mods)
        {
            Key = key;
            Modifiers = mods;
        }

        public override string ToString()
        {
            string tmp = "";

            if (Modifiers != ModifierKeys.None)
            {
                tmp += Modifiers.ToString();
                tmp += "+";
            }
            if (Key != Key.None)
                tmp += Key.ToString();


            return tmp;
        }
        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            KeyEventArgs keyEventArgs = inputEventArgs as KeyEventArgs;
            if (keyEventArgs != null && IsDefinedKey(keyEventArgs.Key))
            {
                // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
                // Alt+F4 is compared as F4.
                Key effectiveKey = keyEventArgs.Key == Key.System ? keyEventArgs.SystemKey : keyEventArgs.Key;
                // Modifiers must equal the current keyboard state exactly, so a Ctrl+S gesture
                // does not match Ctrl+Shift+S.
                return (Key == effectiveKey && Modifiers == Keyboard.Modifiers);
            }
            return false;
        }

        public Key Key { get; internal set; }
        public ModifierKeys Modifiers { get; internal set; }

        internal static bool IsDefinedKey(Key key)
        {
            return key >= Key.None && key <= Key.OemClear;
        }

    }
}
