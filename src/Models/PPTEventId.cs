/*
 * Numeric codes 0 to 10 for presentation and slide-show events; the explicit values keep each code
 * fixed if members are reordered.
 */
namespace TaldeVia.Models
{
    public enum PPTEventId
    {
        SlideShowToolbarRequest = 0,
        SlidShowStarted = 1,
        SlideShowExited = 2,
        SlideShowBegin = 3,
        SlideShowEnd = 4,
        PresetationClose = 5,
        SlideSelectionChanged = 6,
        SlideShowNextSlide = 7,
        SlideShowOnNext = 8,
        SlideShowOnPrevious = 9,
        PresetationOpen = 10
    }
}
