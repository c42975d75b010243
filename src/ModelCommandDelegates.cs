namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Signature for a method that decides whether a model command can execute
    /// </summary>
    public delegate bool ModelCommandCanExecute(object Parameter);

    /// <summary>
    /// Signature for a method that executes a model command
    /// </summary>
    public delegate void ModelCommandExecute(object Parameter);
}
