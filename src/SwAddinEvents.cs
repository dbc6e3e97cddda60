/*
 * Subscribes the add-in's handlers to the application's active-document, load, new-file,
 * active-model, post-open and idle notifications. DetachSwEvents removes the same six handlers. A
 * handler added in one method must also be removed in the other for the two to stay balanced.
 */
namespace RotatePart
{
    public partial class SwAddin
    {
        public bool AttachSwEvents()
        {
            SwEventPtr.ActiveDocChangeNotify += OnDocChange;
            SwEventPtr.DocumentLoadNotify2 += OnDocLoad;
            SwEventPtr.FileNewNotify2 += OnFileNew;
            SwEventPtr.ActiveModelDocChangeNotify += OnModelChange;
            SwEventPtr.FileOpenPostNotify += FileOpenPostNotify;
            SwEventPtr.OnIdleNotify += SwIdleNotify;
            return true;
        }

        public bool DetachSwEvents()
        {
            SwEventPtr.ActiveDocChangeNotify -= OnDocChange;
            SwEventPtr.DocumentLoadNotify2 -= OnDocLoad;
            SwEventPtr.FileNewNotify2 -= OnFileNew;
            SwEventPtr.ActiveModelDocChangeNotify -= OnModelChange;
            SwEventPtr.FileOpenPostNotify -= FileOpenPostNotify;
            SwEventPtr.OnIdleNotify -= SwIdleNotify;
            return true;
        }
    }
}
