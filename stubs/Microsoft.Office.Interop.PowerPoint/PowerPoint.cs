// Stand-in for Microsoft.Office.Interop.PowerPoint: plain interfaces for the members the PPT controller calls.
// No PowerPoint stands behind them: a running PowerPoint's COM object doesn't cast to them, so the controller
// takes its key-press fallbacks.
namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// The interop Application interface has far more members, among them Presentations and Quit;
    /// only those listed here are declared.
    /// </summary>
    public interface Application
    {
        string Version { get; }
        Presentation ActivePresentation { get; }
        DocumentWindow ActiveWindow { get; }
        SlideShowWindows SlideShowWindows { get; }
    }

    public interface Presentation
    {
        string FullName { get; }
        Slides Slides { get; }
        SlideShowWindow SlideShowWindow { get; }
    }

    public interface DocumentWindow
    {
        Presentation Presentation { get; }
        Selection Selection { get; }
    }

    public interface Selection
    {
        SlideRange SlideRange { get; }
    }

    public interface SlideRange
    {
        int SlideNumber { get; }
    }

    public interface Slides
    {
        int Count { get; }
        Slide this[object index] { get; }
    }

    public interface Slide
    {
        int SlideIndex { get; }
    }

    public interface SlideShowWindows
    {
        int Count { get; }
        SlideShowWindow this[int index] { get; }
    }

    public interface SlideShowWindow
    {
        SlideShowView View { get; }
        void Activate();
    }

    public interface SlideShowView
    {
        PpSlideShowPointerType PointerType { get; set; }
        Slide Slide { get; }
        void Next();
        void Previous();
        void Exit();
    }

    public enum PpSlideShowPointerType
    {
        ppSlideShowPointerNone = 0,
        ppSlideShowPointerArrow = 1,
        ppSlideShowPointerPen = 2,
        ppSlideShowPointerAlwaysHidden = 3,
        ppSlideShowPointerAutoArrow = 4,
        ppSlideShowPointerEraser = 5
    }
}
