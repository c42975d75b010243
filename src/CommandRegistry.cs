/*
 * Keeps one static, app-wide registry of named view commands and their key gestures per context,
 * and ties them to WPF elements through attached properties. Setting Context or ViewCommands on a
 * FrameworkElement hooks its Loaded, Unloaded and DataContextChanged events. On load, the
 * element's context goes into ActiveContexts, its command list is rebound to its data context,
 * merged by name with the registered defaults or user gestures, and stored in ActiveCommands. On
 * unload these steps run in reverse. A second set of attached properties marks ItemsControl,
 * ToolBarTray or Panel elements as listeners, and menu templates from active command lists are
 * inserted into them with reference counts and MenuID-based ordering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Core CommandRegistry class implementation
    /// </summary>
    public class CommandRegistry : DependencyObject
    {
        /// <summary>
        /// Static field initializers run before this body, so RegisteredContexts already exists
        /// here. If the resource cannot be loaded or read, the exception is swallowed: both context
        /// names stay empty and RegisteredContexts stays empty. On success the default context
        /// becomes entry 0, which RegisterContext relies on because it inserts at index 1.
        /// </summary>
        static CommandRegistry()
        {
            ResourceDictionary Strings = new ResourceDictionary();
            try
            {
                Strings.Source = new Uri("pack://application:,,,/AfWPFTools;component/KeyMapping/ModelViewCommandStrings.xaml", UriKind.Absolute);
                _DefaultContext = (string)Strings["DefaultContextName"];
                _GlobalContext = (string)Strings["GlobalContextName"];
                RegisteredContexts.Add(DefaultContext);
            }
            catch
            {
            }
        }

        #region Core ModelCommands

        /// <summary>
        /// Backs CustomizeCommand; its execute delegate opens the key-mapping dialog and is built
        /// with no second delegate.
        /// </summary>
        static ModelCommand _CustomizeCommand = new ModelCommand(new ModelCommandExecute(ShowCommandDialog), null);

        /// <summary>
        /// The dialog edits RegisteredCommands directly through its data context, and ShowDialog
        /// blocks until it closes. Index 0 of RegisteredContexts is the default context, so the
        /// dialog opens on it.
        /// </summary>
        private static void ShowCommandDialog(object Parameter)
        {
            CommandDialog dialog = new CommandDialog();
            dialog.lbCommands.DataContext = RegisteredCommands;
            dialog.cbContexts.DataContext = RegisteredContexts;
            dialog.cbContexts.SelectedIndex = 0;
            dialog.ShowDialog();

            // After editing, every command in every active list is run through UpdateCommand
            // again, so gesture changes made in the registry reach the per-element copies that are
            // currently live.
            foreach (KeyValuePair<object, ViewCommandList> entry in ActiveCommands)
            {
                foreach (ViewCommand cmd in entry.Value)
                {
                    UpdateCommand(cmd, entry.Key);
                }
            }
        }

        public static ModelCommand CustomizeCommand
        {
            get
            {
                return _CustomizeCommand;
            }
        }

        #endregion // Core ModelCommands

        #region Command Registration

        /// <summary>
        /// Holds the master entry for each command name: its default or user gestures and its model
        /// command. The lists attached to elements hold separate ViewCommand objects that are
        /// matched to these entries by Name in UpdateCommandGestures, GetModelCommand and the other
        /// lookups.
        /// </summary>
        internal static ViewCommandList RegisteredCommands = new ViewCommandList();

        /// <summary>
        /// Add a new command to the list of commands that can be mapped to UI elements.
        /// </summary>
        /// <param name="NewCommand">The command to be added.</param>
        public static void RegisterCommand(ViewCommand NewCommand)
        {
            // The first registration of a name wins, and later commands with the same name are
            // dropped without notice. The convenience overloads below still return their newly
            // built object in that case, and that object is not the one stored in the registry.
            foreach (ViewCommand cmd in RegisteredCommands)
            {
                if (NewCommand.Name == cmd.Name)
                {
                    return;
                }
            }

            // Gestures with no context are given DefaultContext before storage, so lookups by
            // context never see an empty context on a registered command.
            UpdateDefaultGestures(NewCommand);
            RegisteredCommands.Add(NewCommand);
        }

        /// <summary>
        /// A null list is ignored, and each entry goes through the same duplicate-name check.
        /// </summary>
        public static void RegisterCommandList(ViewCommandList NewCommands)
        {
            if (NewCommands != null)
            {
                foreach (ViewCommand cmd in NewCommands)
                {
                    RegisterCommand(cmd);
                }
            }
        }

        /// <summary>
        /// Setter for the user defined gestures/keymapping.  Users of this library may
        /// store user customzed keymapping (e.g. user file or registry). Set these
        /// customized mappings using the UserSettings property.
        /// </summary>
        public static ViewCommandList UserSettings
        {
            // Returns the live registry list itself, so callers that persist it see the current
            // registered gestures.
            get
            {
                return RegisteredCommands;
            }
            // Each saved command whose Name matches a registered entry replaces that entry in
            // place, keeping its list position. Saved names with no registered entry are ignored,
            // and registered entries with no saved counterpart keep their defaults. Active
            // per-element copies take up the new gestures the next time UpdateCommand runs on
            // them, for example on reload or after the dialog closes.
            set
            {
                foreach (ViewCommand cmd in value)
                {
                    for(int i = 0; i<RegisteredCommands.Count; i++)
                    {
                        if (RegisteredCommands[i].Name == cmd.Name)
                        {
                            UpdateDefaultGestures(cmd);
                            // the saved form holds no Command or Parameter: keep the registered ones
                            cmd.Command = RegisteredCommands[i].Command;
                            cmd.Parameter = RegisteredCommands[i].Parameter;
                            RegisteredCommands[i] = cmd;
                        }
                    }
                }
            }
        }

        #region Convenience overloads
        /// <summary>
        /// Add a new command to the list of commands that can be mapped to UI elements.
        /// The command is constructed from the supplied parameters.
        /// </summary>
        public static ViewCommand RegisterCommand(String Name,
                                                     String Description)
        {
            // Builds the command from the arguments and registers it. The new object is returned
            // even when the name was already taken, in which case the registry keeps the earlier
            // entry.
            ViewCommand NewCommand = new ViewCommand(Name, Description);
            RegisterCommand(NewCommand);
            return NewCommand;
        }
        public static ViewCommand RegisterCommand(String Name,
                                                     String Description,
                                                     Object Parameter)
        {
            ViewCommand NewCommand = new ViewCommand(Name, Description, Parameter);
            RegisterCommand(NewCommand);
            return NewCommand;
        }

        public static ViewCommand RegisterCommand(String Name,
                                                     String Description,
                                                     Object Parameter,
                                                     ContextGesture GestureContext)
        {
            ViewCommand NewCommand = new ViewCommand(Name, Description, Parameter, GestureContext);
            RegisterCommand(NewCommand);
            return NewCommand;
        }

        public static ViewCommand RegisterCommand(String Name,
                                                     String Description,
                                                     Object Parameter,
                                                     ContextGesture[] ContextList)
        {
            ViewCommand NewCommand = new ViewCommand(Name, Description, Parameter, ContextList);
            RegisterCommand(NewCommand);
            return NewCommand;
        }
        #endregion // Convenience overloads
        #endregion // Command Registration

        /// <summary>
        /// Duplicates are ignored. Inserting at index 1 keeps the default context first, and later
        /// contexts go in front of earlier ones: registering "A" and then "B" gives [default, B,
        /// A]. The collection needs at least one entry already, otherwise Insert(1) throws.
        /// </summary>
        public static void RegisterContext(String NewContext)
        {
            if(!RegisteredContexts.Contains(NewContext))
                RegisteredContexts.Insert(1, NewContext);
        }

        /// <summary>
        /// An observable collection, so the dialog's context combo box follows additions.
        /// </summary>
        public static ObservableCollection<String> RegisteredContexts = new ObservableCollection<String>();
        /// <summary>
        /// Both names stay empty until the static constructor reads them from the resource
        /// dictionary.
        /// </summary>
        static string _GlobalContext = "";
        static string _DefaultContext = "";
        public static string GlobalContext { get { return _GlobalContext; } }
        public static string DefaultContext { get { return _DefaultContext; } }



       

        #region Active Context/Commands helpers

        // All of the ui elements that have become active since loaded
        public static ContextDictionary ActiveContexts = new ContextDictionary();

        // All of the element/commands that have become active since loaded
        private static ActiveCommandDictionary ActiveCommands = new ActiveCommandDictionary();




        #region Active Context helpers

        /// <summary>
        /// Null or empty names return before anything is recorded or raised. Each name maps to a
        /// list of loaded elements, and an element is listed only once per name.
        /// </summary>
        public static void AddContext(String ContextName, UIElement ui)
        {
            if (ContextName == null || ContextName == "")
                return;

            List<UIElement> ContextList;
            if (ActiveContexts.TryGetValue(ContextName, out ContextList))
            {
                if (!ContextList.Contains(ui))
                    ContextList.Add(ui);
            }
            else
            {
                ContextList = new List<UIElement>();
                ContextList.Add(ui);
                ActiveContexts.Add(ContextName, ContextList);
            }

            // Every active gesture in this context is pointed at the newly loaded element. The
            // exception is an element that already has an input binding comparing equal to that
            // gesture. So with several elements in one context, the most recently loaded one
            // receives the original gestures.
            foreach (ViewCommandList vl in ActiveCommands.Values)
            {
                foreach (ViewCommand rvc in vl)
                {
                    foreach (ContextGesture cg in rvc.ContextGestures)
                    {
                        if (cg.Context == ContextName && !UIHasGesture(ui, cg))
                            cg.UI = ui;
                    }
                }
            }

            // Raised with the element as sender only after both the dictionary and the gestures
            // are updated.
            if (ActiveContextsChanged != null)
                ActiveContextsChanged(ui, ContextName, ActiveChangedAction.Loaded);
        }

        /// <summary>
        /// Removing the last element for a name drops the name, so UpdateCommand's ContainsKey test
        /// stops creating clones for that context.
        /// </summary>
        public static void RemoveContext(String ContextName, UIElement ui)
        {
            if (ContextName == null || ContextName == "")
                return;

            List<UIElement> ContextList;
            if (ActiveContexts.TryGetValue(ContextName, out ContextList))
            {

                ContextList.Remove(ui);
                if (ContextList.Count == 0)
                    ActiveContexts.Remove(ContextName);
            }

            // Clears every active gesture aimed at this element, whatever its context, so no
            // gesture keeps pointing at an unloaded element. The event is raised even if the
            // element was never recorded.
            foreach (ViewCommandList vl in ActiveCommands.Values)
            {
                foreach (ViewCommand rvc in vl)
                {
                    foreach (ContextGesture cg in rvc.ContextGestures)
                    {
                        if (cg.UI == ui)
                            cg.UI = null;
                    }
                }
            }

            if (ActiveContextsChanged != null)
                ActiveContextsChanged(ui, ContextName, ActiveChangedAction.Unloaded);
        }
        #endregion // Active Context helpers

        /// <summary>
        /// Scans the element's InputBindings in order and uses ContextGesture.CompareGesture; it
        /// returns on the first match.
        /// </summary>
        private static bool UIHasGesture(UIElement ui, ContextGesture mbcg)
        {
            foreach (InputBinding ib in ui.InputBindings)
            {
                if (mbcg.CompareGesture(ib.Gesture))
                    return true;
            }

            return false;
        }

        
        /// <summary>
        /// Raised by AddContext with Loaded and by RemoveContext with Unloaded.
        /// </summary>
        public static event ActiveContextsChangedHandler ActiveContextsChanged;

        /// <summary>
        /// Walks upward from d and returns the first non-empty Context value, or "" if none is
        /// found. A FrameworkElement is followed through its logical Parent, so a null Parent ends
        /// the walk even when a visual parent exists; other nodes go through VisualTreeHelper.
        /// </summary>
        public static String RippleContextUp(DependencyObject d)
        {
            String Context = null;
            while (d != null)
            {
                // Get the context
                if (d is UIElement)
                {
                    Context = GetContext(d as UIElement);
                }

                // Are we done?
                if (Context != null && Context != "")
                {
                    return Context;
                }

                // Go up the element tree
                if (d is FrameworkElement)
                {
                    d = ((FrameworkElement)d).Parent;
                }
                else
                {

                    d = VisualTreeHelper.GetParent(d);
                }
            }

            // Didn't find a context.
            return "";
        }

        /// <summary>
        /// Null list or null source returns at once. Every call refreshes all commands in the list
        /// through UpdateCommand. Storing the list, raising the event and inserting templates
        /// happen only the first time a given source is added, so a second Loaded for the same
        /// element does not duplicate menu items.
        /// </summary>
        public static void AddCommands(ViewCommandList vl, object source)
        {
            if (vl == null ||
                source == null)
                return;

            foreach (ViewCommand rvc in vl)
            {
                UpdateCommand(rvc, source);
            }

            if (!ActiveCommands.ContainsKey(source))
            {
                ActiveCommands.Add(source, vl);
                if (ActiveViewCommandListsChanged != null)
                    ActiveViewCommandListsChanged(source, vl, ActiveChangedAction.Loaded);

                // Template source contexts must be filled in from the element's position before
                // AddMenuTemplates matches them to listeners by context. AddCommands ignores the
                // value AddMenuTemplates returns.
                if (source is UIElement)
                    UpdateMenuTemplates(vl, (source as UIElement));

                AddMenuTemplates(vl);
            }
        }

        /// <summary>
        /// Each gesture loses its UI target, and clones that UpdateCommand made for other elements
        /// in the same context are deleted, so the list goes back to its own gestures before any
        /// reload.
        /// </summary>
        public static void RemoveCommands(ViewCommandList vl, object source)
        {
            if (vl == null)
                return;

            foreach (ViewCommand rvc in vl)
            {
                int i = 0;
                // Indexed loop because gestures are removed during the walk; i advances only past
                // kept entries. For example [own, clone, clone]: at i=0 keep, at i=1 remove giving
                // [own, clone], again at i=1 remove giving [own], then stop.
                while(i < rvc.ContextGestures.Count)
                {
                    ContextGesture c = rvc.ContextGestures[i];
                   
                    c.UI = null;
                    if (c._CreatedForMultipleInstance)
                    {
                        rvc.ContextGestures.Remove(c);
                    }
                    else
                    {
                        i++;
                    }
                    
                }
            }
            ActiveCommands.Remove(source);

            // Runs after the list leaves ActiveCommands; it decrements or removes the items that
            // AddMenuTemplates inserted for this list.
            RemoveViewCommandTemplates(vl);

            if (ActiveViewCommandListsChanged != null)
                ActiveViewCommandListsChanged(source, vl, ActiveChangedAction.Unloaded);
        }

        public static event ActiveViewCommandListsChangedHandler ActiveViewCommandListsChanged;
        #endregion // Active Context/Commands helpers

        #region Utility functions

        /// <summary>
        /// Brings an active command in line with the registered entry of the same name. A non-null
        /// registered model command replaces the active one. Gestures are then reconciled by
        /// context: keys and modifiers are copied onto matching contexts, registered contexts that
        /// are missing are added, and contexts the registry lacks are removed. Example: registry
        /// {Default: Ctrl+S, Editor: F2}, command {Default: Ctrl+X, Viewer: F3} ends as {Default:
        /// Ctrl+S, Editor: F2}.
        /// </summary>
        private static void UpdateCommandGestures(ViewCommand command)
        {
            List<ContextGesture> ToRemove = new List<ContextGesture>();

            foreach (ViewCommand rvc in RegisteredCommands)
            {
                if (rvc.Name == command.Name)
                {
                    if(rvc.Command != null)
                        command.Command = rvc.Command;
                    

                    // Step through the list of defaults
                    ToRemove.Clear();
                    // First pass: ToRemove here collects the registered gestures whose context the
                    // command lacks, which are then added. Every command gesture in a matching
                    // context is updated, including clones.
                    foreach (ContextGesture cg in rvc.ContextGestures)
                    {
                        bool FoundIt = false;
                        foreach (ContextGesture ccg in command.ContextGestures)
                        {
                            // Compare the gestures and adjust the command gesture to match the user mapping
                            if (ccg.Context == cg.Context)
                            {
                                ccg.Key = cg.Key;
                                ccg.Modifiers = cg.Modifiers;
                                FoundIt = true;
                            }
                        }

                        if (!FoundIt)
                            ToRemove.Add(cg);
                    }

           
                    foreach (ContextGesture tr in ToRemove)
                    {
                        // The registered ContextGesture objects themselves are added, so these
                        // gestures are shared between the registry entry and this command rather
                        // than copied.
                        command.ContextGestures.Add(tr);
                    }

                    // Second pass: any command gesture whose context has no registered counterpart
                    // is dropped.
                    ToRemove.Clear();
                    foreach (ContextGesture ccg in command.ContextGestures)
                    {
                        bool FoundIt = false;
                        foreach (ContextGesture cg in rvc.ContextGestures)
                        {
                            if (ccg.Context == cg.Context)
                                FoundIt = true;
                        }
                        if (!FoundIt)
                            ToRemove.Add(ccg);
                    }

                    foreach (ContextGesture tr in ToRemove)
                    {
                        command.ContextGestures.Remove(tr);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces a null or empty context with DefaultContext; gestures with any other context
        /// keep it.
        /// </summary>
        private static void UpdateDefaultGestures(ViewCommand command)
        {
            foreach (ContextGesture cg in command.ContextGestures)
            {
                if ((cg.Context == null || cg.Context == ""))
                    cg.Context = DefaultContext;
            }
        }

        /// <summary>
        /// Merges the command with the registry, then binds each gesture to the nearest matching
        /// ancestor of source. For every other loaded element in that gesture's context that lacks
        /// an equal binding, a flagged clone aimed at that element is made. Clones are collected
        /// separately and appended afterwards because adding to v.ContextGestures inside its own
        /// foreach would throw.
        /// </summary>
        private static void UpdateCommand(ViewCommand v, Object source)
        {
            UpdateDefaultGestures(v);

            UpdateCommandGestures(v);

            ContextGestureList newContextGestures = new ContextGestureList();

            foreach (ContextGesture cg in v.ContextGestures)
            {
                // If source is not a UIElement, ui is null, and a clone is made for every element
                // registered in the context.
                UIElement ui = RippleCommandUp(cg, source);

                if (ActiveContexts.ContainsKey(cg.Context))
                {
                    foreach (UIElement ctxUI in ActiveContexts[cg.Context])
                    {
                        if (ctxUI != ui)
                        {
                            // Clones copy context, key and modifiers. The flag marks them for
                            // deletion in RemoveCommands.
                            ContextGesture newCG = new ContextGesture(cg.Context, cg.Key, cg.Modifiers);
                            if(!UIHasGesture(ctxUI, newCG))
                            {
                                newCG.Parent = cg.Parent;
                                newCG.UI = ctxUI;
                                newCG._CreatedForMultipleInstance = true;
                                newContextGestures.Add(newCG);
                            }
                        }
                    }
                }
            }

            foreach (ContextGesture ncg in newContextGestures)
            {
                v.ContextGestures.Add(ncg);
            }
        }

        /// <summary>
        /// Walks only the visual tree, starting at key itself. The first element with a non-empty
        /// Context claims the gesture when the gesture is in the default context or the same
        /// context, and a default gesture adopts that element's context. Example: a default Ctrl+S
        /// under an element with Context "Editor" becomes Editor/Ctrl+S aimed at it. With no match,
        /// the gesture is left as is and null is returned.
        /// </summary>
        private static UIElement RippleCommandUp(ContextGesture cg, Object key)
        {

            UIElement k = key as UIElement;
            while (k != null)
            {
                string Context = CommandRegistry.GetContext(k);

                if (Context != null && Context != "")
                {
                    if ((cg.Context == DefaultContext) ||
                        (cg.Context == Context))
                    {
                        cg.Context = Context;
                        cg.UI = k;
                        return k;
                    }
                }

                k = VisualTreeHelper.GetParent(k) as UIElement;
            }

            return null;
        }
        #endregion // Utility functions

        #region ModelCommand management

        /// <summary>
        /// Searches only the registry; the first name match wins, and the result is null if none
        /// matches.
        /// </summary>
        public static ICommand GetModelCommand(String ViewCommandName)
        {
            foreach (ViewCommand rvc in RegisteredCommands)
            {
                if (ViewCommandName == rvc.Name)
                    return rvc.Command;
            }

            return null;
        }

        /// <summary>
        /// Sets the command on the registry entry and on every active copy with this name. The
        /// result is always true, even when no name matched.
        /// </summary>
        public static bool SetModelCommand(String ViewCommandName, ICommand NewCommand)
        {
            foreach (ViewCommand rvc in RegisteredCommands)
            {
                if (ViewCommandName == rvc.Name)
                {
                    rvc.Command = NewCommand;
                }
            }

            foreach (ViewCommandList vl in ActiveCommands.Values)
            {
                foreach (ViewCommand rvc in vl)
                {
                    if (ViewCommandName == rvc.Name)
                    {
                        rvc.Command = NewCommand;
                        // force refresh 
                        foreach(ContextGesture rcg in rvc.ContextGestures)
                        {
                            UIElement ui = rcg.UI;
                            rcg.UI = null;
                            rcg.UI = ui;
                        }
                    }
                }
            }

            return true;
        }
        #endregion // ModelCommand management

        #region Command Gesture Management

        /// <summary>
        /// Updates every gesture in the given context on the registered entry and on each active
        /// copy, clones included. Active gestures cycle UI through null and back, as
        /// SetModelCommand does, so their element takes up the change. Returns true only if at
        /// least one gesture matched.
        /// </summary>
        public static bool SetGesture(String ViewCommandName, String context, InputGesture NewGesture)
        {
            bool rv = false;
            foreach (ViewCommand rvc in RegisteredCommands)
            {
                if (ViewCommandName == rvc.Name)
                {
                    foreach (ContextGesture rcg in rvc.ContextGestures)
                    {
                        if (context == rcg.Context)
                        {
                            rcg.Gesture = NewGesture;
                            rv = true;
                        }
                    }
                }
            }

            foreach (ViewCommandList vl in ActiveCommands.Values)
            {
                foreach (ViewCommand rvc in vl)
                {
                    if (ViewCommandName == rvc.Name)
                    {
                        foreach (ContextGesture rcg in rvc.ContextGestures)
                        {
                            if (context == rcg.Context)
                            {
                                rcg.Gesture = NewGesture;
                                UIElement ui = rcg.UI;
                                rcg.UI = null;
                                rcg.UI = ui;

                                rv = true;
                            }
                        }
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// The registry is checked first, and active lists only for names or contexts it lacks. The
        /// first match is returned; null means no match.
        /// </summary>
        public static InputGesture GetGesture(String ViewCommandName, String context)
        {
            foreach (ViewCommand rvc in RegisteredCommands)
            {
                if (ViewCommandName == rvc.Name)
                {
                    foreach (ContextGesture rcg in rvc.ContextGestures)
                    {
                        if (context == rcg.Context)
                        {
                            return rcg.Gesture;
                        }
                    }
                }
            }


            foreach (ViewCommandList vl in ActiveCommands.Values)
            {
                foreach (ViewCommand rvc in vl)
                {
                    if (ViewCommandName == rvc.Name)
                    {
                        foreach (ContextGesture rcg in rvc.ContextGestures)
                        {
                            if (context == rcg.Context)
                            {
                                return rcg.Gesture;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Exact, case-sensitive name match in registration order; null if absent.
        /// </summary>
        public static ViewCommand GetRegisteredViewCommand(string ViewCommandName)
        {

            foreach (ViewCommand rvc in RegisteredCommands)
            {
                if (ViewCommandName == rvc.Name)
                {
                    return rvc;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the registry's own gesture object, not a copy, so changes made through it alter
        /// the registered mapping.
        /// </summary>
        public static ContextGesture GetRegisteredContextGesture(String ViewCommandName, String context)
        {
            ViewCommand rvc = GetRegisteredViewCommand(ViewCommandName);
            if (rvc == null)
                return null;

            foreach (ContextGesture rcg in rvc.ContextGestures)
            {
                if (context == rcg.Context)
                {
                    return rcg;
                }
            }
            return null;
        }

 
        #endregion // Command Gesture Management

        #region Attached Properties

        /// <summary>
        /// The default is null, and any change hooks the element's lifecycle handlers through
        /// ContextChanged.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached(
                "Context",
                typeof(String),
                typeof(CommandRegistry),
                new PropertyMetadata(null, new PropertyChangedCallback(ContextChanged)));

        public static void SetContext(UIElement element, String value)
        {
            element.SetValue(ContextProperty, value);
        }

        public static String GetContext(UIElement element)
        {
            return (string)element.GetValue(ContextProperty);
        }

        /// <summary>
        /// Only FrameworkElements get handlers. A Context set on a plain UIElement is still read by
        /// the upward walks but is never added to ActiveContexts.
        /// </summary>
        public static void ContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement)
            {
                AddHandlers(d as FrameworkElement);
            }
        }

        public static readonly DependencyProperty ViewCommandsProperty =
            DependencyProperty.RegisterAttached(
                "ViewCommands", typeof(ViewCommandList),
                typeof(CommandRegistry),
                new PropertyMetadata(null, new PropertyChangedCallback(ViewCommandsChanged)));

        public static void SetViewCommands(UIElement element, ViewCommandList value)
        {
            element.SetValue(ViewCommandsProperty, value);
        }

        public static ViewCommandList GetViewCommands(UIElement element)
        {
            return (ViewCommandList)element.GetValue(ViewCommandsProperty);
        }

        /// <summary>
        /// Changing the list on an element that is already loaded only hooks handlers. The new list
        /// reaches AddCommands on the element's next Loaded event.
        /// </summary>
        public static void ViewCommandsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement)
            {
                AddHandlers(d as FrameworkElement);
            }
        }

        // handling input gestures requires putting elements in the logical tree.  This
        // requires taking extra steps to make sure that gestures sent to visual parents
        // that do not set context are handled by elements with context.

        // Need to listen for loaded events and add input gestures to the logical tree then too
        private static void AddHandlers(FrameworkElement e)
        {
            // Removing first keeps exactly one subscription even when both Context and
            // ViewCommands are set or changed repeatedly. Delegates to the same static method
            // compare equal, and removing one that was never added does nothing.
            e.Loaded -= new RoutedEventHandler(OnAttachedObjectLoaded);
            e.Loaded += new RoutedEventHandler(OnAttachedObjectLoaded);
            e.Unloaded -= new RoutedEventHandler(OnAttachedObjectUnloaded);
            e.Unloaded += new RoutedEventHandler(OnAttachedObjectUnloaded);

            // ensure bindings are kept up to date otherwise and UI events that
            // happen between loading and datacontext being set/updated will
            // use the wrong datacontext.
            e.DataContextChanged -= new DependencyPropertyChangedEventHandler(OnAttachedObjectDataContextChanged);
            e.DataContextChanged += new DependencyPropertyChangedEventHandler(OnAttachedObjectDataContextChanged);
        }

        /// <summary>
        /// Order matters. The context is recorded first so UpdateCommand sees this element in
        /// ActiveContexts. Bindings are retargeted before AddCommands so Command and Parameter come
        /// from the current data context. CanExecute is refreshed last, once the commands are in
        /// place.
        /// </summary>
        private static void OnAttachedObjectLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is UIElement)
            {
                String Context = GetContext(sender as UIElement);

                AddContext(Context, sender as UIElement);

                ViewCommandList vl = GetViewCommands(sender as UIElement);

                if (sender is FrameworkElement)
                {
                    BindCommandsToDataContext(sender as FrameworkElement);
                }

                AddCommands(vl, sender as UIElement);

                RefreshCanExecutes(sender as UIElement);
            }
        }

        // if a uielement's datacontext changes, we nee to update the
        // data binding on its ViewCommands and retrigger CanExecutes.
        // Should only happen if datacontext is modified after Loaded
        // event is fired.
        private static void OnAttachedObjectDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The test is by reference; only a real change rebinds and refreshes.
            if (sender is FrameworkElement && e.OldValue != e.NewValue)
            {
                BindCommandsToDataContext(sender as FrameworkElement);
                RefreshCanExecutes(sender as UIElement);
            }
        }

        /// <summary>
        /// For each ViewCommand whose Command or Parameter is data-bound, a binding whose Source is
        /// not the element's DataContext is replaced with a new Binding on the same path. Only the
        /// path is carried over. With a null DataContext, the new binding is left without a Source.
        /// </summary>
        private static void BindCommandsToDataContext(FrameworkElement sender)
        {
            ViewCommandList vl = GetViewCommands(sender);
            if (vl == null)
                return;

            foreach (ViewCommand vc in vl)
            {
                if (BindingOperations.IsDataBound(vc, ViewCommand.CommandProperty))
                {
                    // Get the current data binding
                    Binding b = BindingOperations.GetBinding(vc, ViewCommand.CommandProperty);

                    // If the bound source isn't this window's data context
                    // then reattach to the data context.
                    if (b.Source != sender.DataContext)
                    {
                        Binding newb = new Binding(b.Path.Path);

                        // Calling SetBinding with Source = null is illegal, so
                        // have to test for null datacontext.
                        if (sender.DataContext != null)
                            newb.Source = sender.DataContext;

                        BindingOperations.ClearBinding(vc, ViewCommand.CommandProperty);
                        BindingOperations.SetBinding(vc, ViewCommand.CommandProperty, newb);
                    }
                }


                // repeat for ViewCommand.Parameter
                if (BindingOperations.IsDataBound(vc, ViewCommand.ParameterProperty))
                {
                    // Get the current data binding
                    Binding b = BindingOperations.GetBinding(vc, ViewCommand.ParameterProperty);

                    // If the bound source isn't this window's data context
                    // then reattach to the data context.
                    if (b.Source != sender.DataContext)
                    {
                        Binding newb = new Binding(b.Path.Path);

                        // Calling SetBinding with Source = null is illegal, so
                        // have to test for null datacontext.
                        if (sender.DataContext != null)
                            newb.Source = sender.DataContext;

                        BindingOperations.ClearBinding(vc, ViewCommand.ParameterProperty);
                        BindingOperations.SetBinding(vc, ViewCommand.ParameterProperty, newb);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each bound Command and Parameter with a path-only binding that has no Source,
        /// detaching it from the old data context. The kept path lets BindCommandsToDataContext
        /// rebuild the binding when the element loads again, because a null Source then differs
        /// from the DataContext.
        /// </summary>
        private static void ClearBindCommandsFromDataContext(UIElement sender)
        {
            ViewCommandList vl = GetViewCommands(sender);
            if (vl == null)
                return;

            foreach (ViewCommand vc in vl)
            {
                if (BindingOperations.IsDataBound(vc, ViewCommand.CommandProperty))
                {
                    // Get the current data binding
                    Binding b = BindingOperations.GetBinding(vc, ViewCommand.CommandProperty);

                    // now detach from the datacontext we were bound to
                    Binding nullBinding = new Binding(b.Path.Path);

                    BindingOperations.ClearBinding(vc, ViewCommand.CommandProperty);
                    BindingOperations.SetBinding(vc, ViewCommand.CommandProperty, nullBinding);
                }

                // repeat for the command parameter
                if (BindingOperations.IsDataBound(vc, ViewCommand.ParameterProperty))
                {
                    Binding b = BindingOperations.GetBinding(vc, ViewCommand.ParameterProperty);
                    Binding nullBinding = new Binding(b.Path.Path);

                    BindingOperations.ClearBinding(vc, ViewCommand.ParameterProperty);
                    BindingOperations.SetBinding(vc, ViewCommand.ParameterProperty, nullBinding);
                }
            }
        }

        /// <summary>
        /// Commands are removed before the context, so the command gestures are already cleared
        /// when RemoveContext scans active lists. CanExecute is refreshed after both.
        /// </summary>
        private static void OnAttachedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is UIElement)
            {
                UIElement ui = sender as UIElement;

                // Removing the commands updates commands that are on the active list
                // and when they are associated with the same ui element. The datasource
                // is disconnected from the data context prior to calling RemoveCommands
                // to ensure that ModelCommands are not running against a useless data context.
                // If the element is re-loaded, reestablish the data binding.
                ClearBindCommandsFromDataContext(ui);

                ViewCommandList vl = GetViewCommands(ui);
                RemoveCommands(vl, ui);

                String Context = GetContext(ui);
                RemoveContext(Context, ui);

                RefreshCanExecutes(sender as UIElement);
            }
        }

        /// <summary>
        /// Returns the model command of the matched ViewCommand, or null.
        /// </summary>
        internal static ICommand FindCommandToFire(string CommandName)
        {
            ViewCommand vc = FindViewCommandToFire(CommandName);
            if (vc != null)
                return vc.Command;
            return null;
        }

        /// <summary>
        /// Matching is by case-insensitive name suffix under the current culture, so "save" matches
        /// "File.Save" and also "AutoSave". Only the empty string is screened here; a null name
        /// reaches EndsWith, which throws ArgumentNullException.
        /// </summary>
        internal static ViewCommand FindViewCommandToFire(String CommandName)
        {
            if (CommandName == "")
                return null;

            // Look in local hierarchy first
            for (UIElement k = Keyboard.FocusedElement as UIElement;
                        k != null;
                        k = VisualTreeHelper.GetParent(k) as UIElement)
            {
                // The focused element and its visual ancestors are searched nearest first, so a
                // command on the focused view beats one of the same suffix elsewhere.
                ViewCommandList kvcl = GetViewCommands(k);
                if (kvcl != null)
                {
                    foreach (ViewCommand rvc in kvcl)
                    {
                        if (rvc.Name.EndsWith(CommandName, StringComparison.CurrentCultureIgnoreCase))
                            return rvc;
                    }
                }
            }

            // Look in active commands
            foreach (ViewCommandList vcl in ActiveCommands.Values)
            {
                foreach (ViewCommand rvc in vcl)
                {
                    if (rvc.Name.EndsWith(CommandName, StringComparison.CurrentCultureIgnoreCase))
                        return rvc;
                }
            }
            return null;
        }


        /// <summary>
        /// Only commands that are ModelCommand instances raise CanExecuteChanged, with the
        /// ViewCommand as sender; other ICommand types are left alone. The remote refresh runs
        /// whenever the element has a command list.
        /// </summary>
        private static void RefreshCanExecutes(UIElement element)
        {
            if (element == null)
                return;

            ViewCommandList vl = GetViewCommands(element);
            if (vl == null)
                return;

            foreach (ViewCommand cmd in vl)
            {
                if (cmd.Command is ModelCommand)
                {
                    ((ModelCommand)cmd.Command).OnCanExecuteChanged(cmd, new EventArgs());
                }
            }

            RemoteModelCommand.RefreshRemoteCanExeutes();
        }

        
        #endregion // Attached Properties

        #region Dynamic Template Insertion Management

        /// <summary>
        /// Listener elements currently loaded, in load order; template insertion and removal only
        /// scan these.
        /// </summary>
        static List<FrameworkElement> ContextListeners = new List<FrameworkElement>();
        public static readonly DependencyProperty ListenToContextProperty =
            DependencyProperty.RegisterAttached(
                "ListenToContext",
                typeof(bool),
                typeof(CommandRegistry),
                new PropertyMetadata(false, new PropertyChangedCallback(ContextListenerChanged)));

        public static void SetListenToContext(FrameworkElement element, bool value)
        {
            element.SetValue(ListenToContextProperty, value);
        }

        public static bool GetListenToContext(FrameworkElement element)
        {
            return (bool)element.GetValue(ListenToContextProperty);
        }

        /// <summary>
        /// Only ItemsControl, ToolBarTray and Panel elements are hooked. The new value is not read,
        /// so setting ListenToContext to false also hooks the handlers.
        /// </summary>
        public static void ContextListenerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ItemsControl || d is ToolBarTray || d is Panel)
            {
                AddListenerHandlers(d as FrameworkElement);
            }
        }


        // handling input gestures requires putting elements in the logical tree.  This
        // requires taking extra steps to make sure that gestures sent to visual parents
        // that do not set context are handled by elements with context.

        // Need to listen for loaded events and add input gestures to the logical tree then too
        private static void AddListenerHandlers(FrameworkElement e)
        {
            // The same remove-then-add pattern as AddHandlers keeps a single subscription per
            // event.
            e.Loaded -= new RoutedEventHandler(OnListenerLoaded);
            e.Loaded += new RoutedEventHandler(OnListenerLoaded);
            e.Unloaded -= new RoutedEventHandler(OnListenerUnloaded);
            e.Unloaded += new RoutedEventHandler(OnListenerUnloaded);
        }

        /// <summary>
        /// A listener loading after commands are active gets their matching templates here.
        /// AddMenuTemplates covers the opposite order, when commands load after listeners.
        /// </summary>
        private static void OnListenerLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement &&
                !ContextListeners.Contains(sender as FrameworkElement))
            {
                ContextListeners.Add(sender as FrameworkElement);
                InitListener(sender as FrameworkElement);
            }

        }
        /// <summary>
        /// Unloading only stops tracking the listener; items already inserted into it stay there.
        /// </summary>
        private static void OnListenerUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement &&
                ContextListeners.Contains(sender as FrameworkElement))
            {
                ContextListeners.Remove(sender as FrameworkElement);
            }
        }

        /// <summary>
        /// A MenuID is a '|' separated path. All but the last segment locate the host through
        /// FindTemplateHost, and the full string is the item's identity for reference counting and
        /// its sort key for ordering.
        /// </summary>
        public static readonly DependencyProperty MenuIDProperty =
            DependencyProperty.RegisterAttached(
                "MenuID",
                typeof(string),
                typeof(CommandRegistry),
                null);

        public static void SetMenuID(UIElement element, string value)
        {
            element.SetValue(MenuIDProperty, value);
        }

        public static string GetMenuID(UIElement element)
        {
            return (string)element.GetValue(MenuIDProperty);
        }

        /// <summary>
        /// Marks the host's item that starts the region where dynamic items are sorted in; it is
        /// compared against item MenuIDs.
        /// </summary>
        public static readonly DependencyProperty MenuDynamicInsertStartIDProperty =
            DependencyProperty.RegisterAttached(
                "MenuDynamicInsertStartID",
                typeof(string),
                typeof(CommandRegistry),
                null);

        public static void SetMenuDynamicInsertStartID(FrameworkElement element, string value)
        {
            element.SetValue(MenuDynamicInsertStartIDProperty, value);
        }

        public static string GetMenuDynamicInsertStartID(FrameworkElement element)
        {
            return (string)element.GetValue(MenuDynamicInsertStartIDProperty);
        }

        /// <summary>
        /// Marks the host's item that ends the dynamic region; it is used alone when no start ID is
        /// set.
        /// </summary>
        public static readonly DependencyProperty MenuDynamicInsertEndIDProperty =
            DependencyProperty.RegisterAttached(
                "MenuDynamicInsertEndID",
                typeof(string),
                typeof(CommandRegistry),
                null);
        public static void SetMenuDynamicInsertEndID(FrameworkElement element, string value)
        {
            element.SetValue(MenuDynamicInsertEndIDProperty, value);
        }

        public static string GetMenuDynamicInsertEndID(FrameworkElement element)
        {
            return (string)element.GetValue(MenuDynamicInsertEndIDProperty);
        }

        /// <summary>
        /// Counts how many template insertions share one inserted item. No metadata is given, so
        /// the default is the int default, 0.
        /// </summary>
        private static readonly DependencyProperty MenuDynamicRefCountProperty =
            DependencyProperty.RegisterAttached(
                "MenuDynamicRefCount",
                typeof(int),
                typeof(CommandRegistry),
                null);

        private static void SetMenuDynamicRefCount(UIElement element, int value)
        {
            element.SetValue(MenuDynamicRefCountProperty, value);
        }

        private static int GetMenuDynamicRefCount(UIElement element)
        {
            return (int)element.GetValue(MenuDynamicRefCountProperty);
        }


        /// <summary>
        /// A template matches only if its SourceContext equals the listener's nearest context
        /// exactly; since that walk never returns null, a null SourceContext never matches.
        /// HostType must be the listener's exact runtime type, so subclasses do not match, and a
        /// null HostName or HostType accepts any.
        /// </summary>
        private static bool ListenerMatches(FrameworkElement listener, ViewCommandTemplate mt)
        {
            string Context = RippleContextUp(listener);


            // Must Match source context if present
            if (mt.SourceContext == Context)
            {

                //Must match host type if present
                if (mt.HostType == null || mt.HostType == listener.GetType())
                {

                    // Must match host name if present
                    if (mt.HostName == null || mt.HostName == listener.Name)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Offers every template of every active list to a newly loaded listener.
        /// </summary>
        private static void InitListener(FrameworkElement listener)
        {
            foreach (ViewCommandList vcl in ActiveCommands.Values)
            {
                foreach (ViewCommandTemplate vct in vcl.ViewCommandTemplates)
                {
                    if (ListenerMatches(listener, vct))
                    {
                        AddViewCommandTemplateToListener(vct, listener);
                    }
                }
            }
        }

        // in the cases that we are doing UsingContext, fill in the context
        private static void UpdateMenuTemplates(ViewCommandList vcl, UIElement source)
        {
            // Templates with no source context, or with the default one, take the nearest context
            // above the command's element. The template objects are changed in place, so the
            // filled context persists after later unloads.
            string Context = RippleContextUp(source);

            // get templates if any
            foreach (ViewCommandTemplate t in vcl.ViewCommandTemplates)
            {
                if (t.SourceContext == null || 
                    t.SourceContext == "" ||
                    t.SourceContext == CommandRegistry.DefaultContext)
                {
                    t.SourceContext = Context;
                }
            }
        }

        // insert the templates into the listeners they match
        private static bool AddMenuTemplates(ViewCommandList vcl)
        {
            // get templates if any
            bool rv = true;
            // Each template is inserted into every matching listener. HostFound records whether it
            // matched any listener at all.
            foreach (ViewCommandTemplate t in vcl.ViewCommandTemplates)
            {
                bool HostFound = false;
                foreach (FrameworkElement listener in ContextListeners)
                {
                    if (ListenerMatches(listener, t))
                    {
                        HostFound = true;
                        rv = AddViewCommandTemplateToListener(t, listener);
                    }
                }
                rv &= HostFound;
            }

            // get sub-templates is any
            foreach (ViewCommand cmd in vcl)
            {
                // Gesture templates are matched to listeners by gesture context alone, ignoring
                // host type and name, and their SourceContext is overwritten with that listener's
                // context.
                foreach (ContextGesture cg in cmd.ContextGestures)
                {
                    if (cg.Template != null)
                    {


                        bool HostFound = false;
                        foreach (FrameworkElement listener in ContextListeners)
                        {
                            String Context = RippleContextUp(listener);
                            if (cg.Context == Context)
                            {
                                HostFound = true;

                                cg.Template.SourceContext = Context;
                                rv = AddViewCommandTemplateToListener(cg.Template, listener);
                            }
                        }
                        rv &= HostFound;
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// Repeats the matching tests of AddMenuTemplates in reverse order, so each listener that
        /// received an item gets one decrement per template.
        /// </summary>
        private static bool RemoveViewCommandTemplates(ViewCommandList vcl)
        {
            bool rv = true;

            foreach (ViewCommand cmd in vcl)
            {
                foreach (ContextGesture cg in cmd.ContextGestures)
                {
                    if (cg.Template != null)
                    {
                        bool HostFound = false;
                        foreach (FrameworkElement listener in ContextListeners)
                        {
                            String Context = RippleContextUp(listener);
                            if (cg.Context == Context)
                            {
                                HostFound = true;
                                rv = RemoveViewCommandTemplateFromListener(cg.Template, listener);
                            }
                        }
                        rv &= HostFound;
                    }
                }
            }

            // get templates
            foreach (ViewCommandTemplate t in vcl.ViewCommandTemplates)
            {

                bool HostFound = false;
                foreach (FrameworkElement listener in ContextListeners)
                {
                    if (ListenerMatches(listener, t))
                    {
                        HostFound = true;
                        rv = RemoveViewCommandTemplateFromListener(t, listener);
                    }
                }
                rv &= HostFound;
            }

            return rv;
        }


        /// <summary>
        /// A fresh element is loaded from the template. The host is found by MenuID path, and false
        /// means it was not inserted, for example when there is no template, no host, an
        /// unsupported host, or no ID.
        /// </summary>
        private static bool AddViewCommandTemplateToListener(ViewCommandTemplate tui, FrameworkElement listener)
        {

            if (tui.Template == null)
                return false;

            FrameworkElement newElement = (FrameworkElement)tui.Template.LoadContent();

            if (newElement == null)
                return false;

            FrameworkElement host = FindTemplateHost(listener, GetMenuID(newElement));

            if (host == null)
                return false;

            IList hostItems = GetHostItems(host);
            if (hostItems == null)
                return false;

            // A tray's ToolBars collection holds only ToolBar objects, so any other element is
            // refused here.
            if (host is ToolBarTray && !(newElement is ToolBar))
                return false;

            string InsertStartID = GetMenuDynamicInsertStartID(host);
            string InsertEndID = GetMenuDynamicInsertEndID(host);
            string ID = GetMenuID(newElement);

            if (ID == null)
                return false;

            #region Instancing
            // If the host already holds an item with the same MenuID, only its reference count
            // rises and the freshly loaded element is discarded. Two command lists sharing a
            // template therefore leave one item with count 2.
            for (int i = 0; i < hostItems.Count; i++)
            {
                if (hostItems[i] is UIElement)
                {
                    String ItemID = GetMenuID((UIElement)hostItems[i]);
                    if (ItemID != null && ItemID == ID)
                    {
                        int count = GetMenuDynamicRefCount((UIElement)hostItems[i]);
                        ++count;
                        SetMenuDynamicRefCount((UIElement)hostItems[i], count);

                        return true;
                    }
                }
            }

            SetMenuDynamicRefCount(newElement, 1);
            #endregion

            #region Ordering
            // After the start marker, the new item goes before the first later item whose ID
            // compares lower, or before the end marker. Items without a MenuID are skipped. With
            // items [S, B, Z], start "S" and end "Z", new "C" gives [S, C, B, Z] and new "A" gives
            // [S, B, A, Z].
            if (InsertStartID != null)
            {
                for (int i = 0; i < hostItems.Count; i++)
                {
                    String InsertID = GetMenuID(hostItems[i] as UIElement);
                    if (InsertID != null && InsertID == InsertStartID)
                    {
                        for (int j = i + 1; j < hostItems.Count; j++)
                        {
                            InsertID = GetMenuID(hostItems[j] as UIElement);
                            if (InsertID != null)
                            {
                                if (InsertID.CompareTo(ID) < 0 || InsertID == InsertEndID)
                                {
                                    hostItems.Insert(j, newElement);
                                    return true;
                                }
                            }
                        }
                    }
                }

                // Reached when the start marker is absent or no later item qualifies: the item is
                // appended.
                hostItems.Add(newElement);
                return true;
            }
            else if (InsertEndID != null)
            {
                if (ID != null)
                {
                    // Scans backward for the end marker, then backward before it for the first
                    // item whose ID compares greater, and inserts at that item's index. Items
                    // ["D", End] with new "C" give [C, D, End].
                    for (int i = hostItems.Count - 1; i > -1; i--)
                    {
                        String InsertID = GetMenuID(hostItems[i] as UIElement);
                        if (InsertID != null && InsertID == InsertEndID)
                        {
                            for (int j = i - 1; j > -1; j--)
                            {
                                InsertID = GetMenuID(hostItems[j] as UIElement);

                                if (InsertID != null && InsertID.CompareTo(ID) > 0)
                                {
                                    hostItems.Insert(j, newElement);
                                    return true;
                                }
                            }
                        }
                    }

                    // No end marker or no greater ID: the item goes to the very front.
                    hostItems.Insert(0, newElement);
                    return true;
                }
            }
            #endregion

            // A host with neither marker appends in arrival order.
            hostItems.Add(newElement);
            return true;
        }

        /// <summary>
        /// The template is loaded again only to read its MenuID. A missing host counts as success.
        /// The count never drops below 0, and the item leaves the host when the count reaches 0.
        /// False means no item with that ID was found.
        /// </summary>
        private static bool RemoveViewCommandTemplateFromListener(ViewCommandTemplate tui, FrameworkElement listener)
        {
            if (tui.Template == null)
                return false;

            FrameworkElement loadedTemplate = (FrameworkElement)tui.Template.LoadContent();
            if (loadedTemplate == null)
                return false;

            FrameworkElement host = FindTemplateHost(listener, GetMenuID(loadedTemplate));

            if (host == null)
                return true;
            string ID = GetMenuID(loadedTemplate);
            if (ID == null)
                return false;

            IList hostItems = GetHostItems(host);
            if (hostItems == null)
                return false;

            #region Instancing
            for (int i = 0; i < hostItems.Count; i++)
            {
                if (hostItems[i] is UIElement)
                {
                    String ItemID = GetMenuID(hostItems[i] as UIElement);
                    if (ItemID != null && ItemID == ID)
                    {
                        int count = GetMenuDynamicRefCount((UIElement)hostItems[i]);

                        if (count > 0)
                            --count;
                        SetMenuDynamicRefCount((UIElement)hostItems[i], count);

                        if (count == 0)
                        {
                            hostItems.Remove(hostItems[i]);
                        }

                        return true;
                    }
                }
            }
            #endregion

            return false;
        }

        private static FrameworkElement FindTemplateHost(FrameworkElement listener, string MenuID)
        {

            if (MenuID == null || MenuID == "")
                return null;

            // Example: "File|Recent|Open" finds the listener item with MenuID "File", then inside
            // it the item "File|Recent", and returns that as host. A single segment returns the
            // listener itself.
            string[] IDChain = MenuID.Split(new char[] { '|' });
            int max = IDChain.Length - 1;

            if (max == 0)
                return listener;

            FrameworkElement current = listener;
            string ChainID = "";

            for (int i = 0; i < max && current != null; i++)
            {
                ChainID += IDChain[i];
                IList currentItems = GetHostItems(current);

                if (currentItems != null)
                {
                    // The first item whose MenuID equals the accumulated prefix is taken. When a
                    // level has no match, current stays put, and the next, longer prefix is
                    // searched in the same container.
                    for (int j = 0; j < currentItems.Count; j++)
                    {
                        if (currentItems[j] is FrameworkElement &&
                            GetMenuID(currentItems[j] as FrameworkElement) == ChainID)
                        {

                            if (i == max - 1)
                            {

                                return currentItems[j] as FrameworkElement;
                            }
                            else
                            {
                                current = currentItems[j] as FrameworkElement;
                                break;
                            }

                        }
                    }
                }

                // The separator is appended after each level so the next prefix is built from the
                // full path so far.
                ChainID += '|';
            }

            return null;
        }

        /// <summary>
        /// Yields the mutable child collection for the three supported host kinds and null for any
        /// other element, which callers treat as failure.
        /// </summary>
        private static IList GetHostItems(FrameworkElement host)
        {
            if (host is ItemsControl)
            {
                return (host as ItemsControl).Items;
            }
            else if (host is ToolBarTray)
            {
                return (host as ToolBarTray).ToolBars;
            }
            else if (host is Panel)
            {
                return (host as Panel).Children;
            }

            return null;
        }


        #endregion // Dynamic Menu/Template Insertion Management
    }
}
