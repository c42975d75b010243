/*
 * Chooses between two data templates by a boolean. When the boolean changes after a template was
 * picked, it makes the hosting ContentControl pick again by clearing and restoring its Content.
 * SelectTemplate records the last container it was given, so the refresh only happens after a
 * first selection, and it expects that container to be a ContentPresenter inside a
 * ContentControl's template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{ 
    public class BoolDataTemplateSelector : DataTemplateSelector
    {
        // the value that switches us between templates
        public bool SwitchValue
        { 
          get { return switchValue;  }
          set
          {
              switchValue = value;
              if (templateContainer != null)
              {
                  // refresh content to get the switch to work
                  ContentPresenter cp = templateContainer as ContentPresenter;
                  ContentControl cc = cp.TemplatedParent as ContentControl;
                  object content = cc.Content;
                  // Clearing and restoring Content makes the presenter run template selection
                  // again with the new switch value.
                  cc.Content = null;
                  cc.Content = content;
              }
          }
        }
        public DataTemplate FalseTemplate { set { falseTemplate = value; } }
        public DataTemplate TrueTemplate { set { trueTemplate = value; } }

        public BoolDataTemplateSelector()
            : base()
        {
            // Starts true, so TrueTemplate is used until the switch is turned off.
            switchValue = true;
            templateContainer = null;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // remember the container so we can refresh 
            templateContainer = container;
            // A null item gets no template, whatever the switch says.
            if (item == null) return null;

            return switchValue ? trueTemplate : falseTemplate;
        }

        private bool switchValue;
        private DataTemplate falseTemplate;
        private DataTemplate trueTemplate;
        private DependencyObject templateContainer;
    }
}
