/*
 * Defines a library model and a book model, each holding only a title, plus the factory and the
 * views that show them. The factory picks the view by model type, and each view binds a TextBlock
 * to "Title". That binding has no explicit source, so it resolves against the view's DataContext.
 * The library view lists its nested views below its own title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Example
{
    public class LibraryModel : Model
    {
        public LibraryModel(string title) { Title = title; }
        public string Title { get; private set; }
    }

    public class BookModel : Model
    {
        public BookModel(string title) { Title = title; }
        public string Title { get; private set; }
    }

    /// <summary>
    /// Creates the views of the example's models; ModelViewManager asks it for each model of the tree.
    /// </summary>
    public class LibraryViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            if (model is LibraryModel)
                return new LibraryView();
            if (model is BookModel)
                return new BookView();
            // Any other model gets no view here.
            return null;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Must agree with Create: a model ranked PerfectMatch here has to get a non-null view
            // there, and a model that gets null there is ranked MisMatch here.
            return (model is LibraryModel || model is BookModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// The library's title above the views of its books (its nested views).
    /// </summary>
    public class LibraryView : UserControlView
    {
        public LibraryView()
        {
            TextBlock title = new TextBlock { FontSize = 16, Margin = new Thickness(4) };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title"));
            ItemsControl books = new ItemsControl();
            // The books list takes NestedViews as its items only when the view is loaded, not at
            // construction; each nested view becomes one item of the ItemsControl.
            Loaded += (s, e) => books.ItemsSource = NestedViews;

            StackPanel panel = new StackPanel();
            panel.Children.Add(title);
            panel.Children.Add(books);
            Content = panel;
        }

        public override string ViewName { get { return "LibraryView"; } }
    }

    public class BookView : UserControlView
    {
        public BookView()
        {
            // A left margin of 16 against the library title's 4 indents each book title by 12
            // units under it.
            TextBlock title = new TextBlock { Margin = new Thickness(16, 2, 4, 2) };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title"));
            Content = title;
        }

        public override string ViewName { get { return "BookView"; } }
    }
}
