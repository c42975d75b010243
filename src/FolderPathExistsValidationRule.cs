using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Valid when the path names an existing folder. It runs on the converted value, so it judges the
    /// real path, not the display text of FilePathDisplayNameConverter.
    /// </summary>
    public class FolderPathExistsValidationRule : ValidationRule
    {
        public FolderPathExistsValidationRule(bool validatesOnTargetUpdated)
            : base(ValidationStep.ConvertedProposedValue, validatesOnTargetUpdated)
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return Directory.Exists(value as string) ? ValidationResult.ValidResult : new ValidationResult(false, "The folder does not exist.");
        }
    }
}
