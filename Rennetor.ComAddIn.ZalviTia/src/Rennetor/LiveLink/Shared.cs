namespace Rennetor.LiveLink.SOLIDWORKS.Shared
{
    /// <summary>
    /// The add-in side that the One-Window companion add-in drives (implemented by zalvitia.BidirectionalInterface).
    /// </summary>
    public interface IBidirectionalInterface
    {
    }

    /// <summary>
    /// The add-in's resources (icons, image lists) as the One-Window companion add-in sees them.
    /// </summary>
    public interface IResourceHandler
    {
    }

    /// <summary>
    /// Automation interface of the One-Window companion add-in, which runs the simulation
    /// desktop inside SolidWorks.
    /// </summary>
    public interface IOneWindowAutomation
    {
        bool IsSelectionChanged { get; set; }
        void Initialize(IBidirectionalInterface bidirectionalInterface, IResourceHandler resourceHandler);
        void SwitchToSolidWorksDoc();
        void OpenOneWindowFile(object mphFile);
        void SaveModel(object mphFile);
        void NewRennetorModel();
        void OpenRennetorModel();
        void OpenAppLib();
        void OpenModLib();
        void HideAll(bool hide);
        void ShowLogTab();
        void ShowProgressTab();
        void CreateCadTestRunner();
        void RunAction(string actionTag);
    }
}
