/*
 * Two filter choices; AllModelsContent, being 0, is the enum's default value.
 */
namespace Rennetor.ComAddIn.AddIn.UserControls
{
    public enum ModelFilterContent { AllModelsContent, LiveLinkForSolidWorksOneWindow };
}
