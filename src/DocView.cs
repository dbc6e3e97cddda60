/*
 * Wraps one SolidWorks model view for the add-in, keeping the add-in, its SwApp, the view cast to
 * ModelView and the owning document handler. Its destroy and repaint handlers do nothing and
 * return 0.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace RotatePart
{
    public class DocView
    {
        // SolidWorks application object
        private ISldWorks iSwApp;
        private SwAddin userAddin;

        // SolidWorks model view object
        private ModelView mView;
        private DocumentEventHandler parent;

        /// <summary>
        /// Construction of this model view object
        /// </summary>
        public DocView(SwAddin addin, IModelView mv, DocumentEventHandler doc)
        {
            this.userAddin = addin;
            // The interface is cast to the ModelView class and kept in that form.
            this.mView = (ModelView)mv;
            this.iSwApp = this.userAddin.SwApp;
            this.parent = doc;
        }

        /// <summary>
        /// Returns 0 without releasing anything or notifying the parent handler.
        /// </summary>
        public int OnDestroy(int destroyType)
        {
            return 0;
        }

        public int OnRepaint(int repaintType)
        {
            return 0;
        }
    }
}
