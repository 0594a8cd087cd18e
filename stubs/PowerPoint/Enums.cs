// Stand-in for the PowerPoint enums that the add-in uses (Microsoft.Office.Interop.PowerPoint).
namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpWindowState
    {
        ppWindowNormal = 1,
        ppWindowMinimized = 2,
        ppWindowMaximized = 3,
    }

    public enum PpSlideShowState
    {
        ppSlideShowRunning = 1,
        ppSlideShowDone = 5,
    }

    public enum PpSlideShowRangeType
    {
        ppShowAll = 1,
    }
}
