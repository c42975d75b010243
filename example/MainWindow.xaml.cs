/*
 * Sets up the main window: it makes the window the element of the "Main" context carrying the
 * greet command, builds a library model with two book models, and puts the UI element of the view
 * that ModelViewManager returns for it into ViewHost.
 */
using Braveren.AppFramework.WPF;

namespace Example
{
    public partial class MainWindow : BraverenWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            // the window is the element of the "Main" context and carries the greet command
            CommandRegistry.SetContext(this, App.MainContext);
            CommandRegistry.SetViewCommands(this, new ViewCommandList { new ViewCommand(App.GreetCommand, "Greets the reader", "reader") });

            LibraryModel library = new LibraryModel("My library");
            library.AddNestedModel(new BookModel("The Hobbit"));
            library.AddNestedModel(new BookModel("Dune"));
            // The hint carries the Normal expert level and a null second value; LibraryViewFactory
            // chooses by model type alone and reads neither.
            IView view = ModelViewManager.GetView(library, new MvViewHint(MvExpertLevel.Normal, null));
            ViewHost.Content = view.UIElement;
        }
    }
}
