/*
 * Provides an attached Topic property for context help. Setting it on a UIElement adds an input
 * binding for the first gesture of ApplicationCommands.Help, carrying the topic as its parameter,
 * plus a command binding whose handler opens the help file through Windows Forms Help.ShowHelp.
 * The static constructor derives the default .chm path from the application domain name and fills
 * TopicMapper, which turns known tags into page names before display.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A helper class for supporting context sensitive help in a WPF app
    /// </summary>
    public class Help : DependencyObject
    {
        #region Construction ///////////////////////////////////////////////////////////////////////////////////////////////

        // TopicMapper maps a tag to a Topic file name.
        static Dictionary<String, String> TopicMapper = new Dictionary<string, string>();

        static Help()
        {
            // Set first so the path stays an empty string rather than null if the steps below
            // throw.
            _helpfile = "";

            // The default "not set" is not a change, so elements that never set Topic get no
            // bindings.
            TopicProperty = DependencyProperty.RegisterAttached(
                "Topic",
                typeof(string),
                typeof(Help),
                new FrameworkPropertyMetadata("not set", FrameworkPropertyMetadataOptions.None, OnTopicChanged));

            try
            {
                // For example, a friendly name "MyApp.vshost.exe" becomes "MyApp.vshost", then
                // "MyApp", giving BaseDirectory plus "MyApp.chm".
                String filename = System.IO.Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
                int idx = filename.IndexOf(".vshost");
                if( idx != -1 )
                {
                    filename = filename.Remove(idx);
                }
                _helpfile = AppDomain.CurrentDomain.BaseDirectory + filename + ".chm";

                InitTopicMapper();
            }
            catch (Exception e)
            {
                // Failures are only written to the console, and Help then uses whatever path was
                // set.
                Console.WriteLine("Help ctor: EXCEPTION " + e.Message);
            }
        }

        private static void InitTopicMapper()
        {
            TopicMapper.Add( "Browser"  , "024C_Ch03_Album.htm" );
        }
        #endregion

        #region Property DefaultHelpFile ///////////////////////////////////////////////////////////////////////////////////

        // helpfile is the path to the help file
        static String _helpfile;

        public static String DefaultHelpFile
        {
            get { return _helpfile; }
            set { _helpfile = value; }
        }
        #endregion

        #region Property Topic /////////////////////////////////////////////////////////////////////////////////////////////

        // identifies a help Topic, read via its get accessor
        public static readonly DependencyProperty TopicProperty;

        public static void SetTopic(DependencyObject element, string value)
        {
            // A null element or value is ignored, so Topic cannot be set to null through this
            // method.
            if (element == null || value == null)
                return;

            element.SetValue(TopicProperty, value);
        }

        public static string GetTopic(DependencyObject element)
        {
            if (element == null) 
                return null;

            return (string)element.GetValue(TopicProperty);
        }
        #endregion

        #region Event handling /////////////////////////////////////////////////////////////////////////////////////////////

        private static void OnTopicChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Non-UIElement targets and non-string values only store the value; no bindings are
            // added.
            if (obj is UIElement && args.NewValue is string)
                SetupBinding(obj as UIElement, args.NewValue as string);
        }

        private static void SetupBinding(UIElement obj, string topic)
        {
            // A later topic replaces the parameter of the binding added for the first one.
            foreach (InputBinding old in obj.InputBindings)
            {
                if (old.Command == ApplicationCommands.Help && old.CommandTarget == obj)
                {
                    old.CommandParameter = topic;
                    return;
                }
            }
            // InputGestures[0] is the Help command's first default gesture, which is F1 in WPF.
            InputBinding ib = new InputBinding(ApplicationCommands.Help, ApplicationCommands.Help.InputGestures[0]);
            ib.CommandParameter = topic;
            ib.CommandTarget = obj;
            obj.InputBindings.Add(ib);

            CommandBinding cb = new CommandBinding(ApplicationCommands.Help, new ExecutedRoutedEventHandler(HelpCmdExecuted));
            obj.CommandBindings.Add(cb);
        }

        private static void HelpCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // The field is read when the command runs, so a later change to DefaultHelpFile
            // applies to existing bindings.
            String helpfile = _helpfile;
            
            String displ = e.Parameter as String;
            if (displ != null && displ != "")
            {
                // Tags without a mapping are passed on unchanged as the topic name.
                if( TopicMapper.ContainsKey(displ) ) 
                {
                    // map the App topic to HTM page
                    displ = TopicMapper[displ];
                }

                System.Windows.Forms.Help.ShowHelp( null, 
                                                    helpfile, 
                                                    System.Windows.Forms.HelpNavigator.Topic, 
                                                    displ);
            }
            else
            {
                System.Windows.Forms.Help.ShowHelp(null, helpfile);
            }
        }
        #endregion
    }
}
