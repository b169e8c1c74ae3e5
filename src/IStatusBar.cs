namespace FollowerMonitor
{
    /// <summary>
    /// The phone's status bar; the platform implements it and registers it with DependencyService.
    /// </summary>
    public interface IStatusBar
    {
        void ShowStatusBar();
        void HideStatusBar();
    }
}
