/*
 * Tracks a document's model views. Attaching walks the view list and gives each new view a DocView
 * wired to that view's destroy and repaint notifications. Detaching unhooks all of them and asks
 * the add-in to drop the document. Subclasses hook their own document events, then call into the
 * base.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace RotatePart
{
    /// <summary>
    /// Base of the document handlers. It keeps one DocView for each model view of its document,
    /// and on detach it removes the document from the add-in's open documents.
    /// </summary>
    public class DocumentEventHandler
    {
        protected ModelDoc2 document;
        protected SwAddin userAddin;
        private Dictionary<ModelView, DocView> openModelViews = new Dictionary<ModelView, DocView>();

        public DocumentEventHandler(ModelDoc2 modDoc, SwAddin addin)
        {
            document = modDoc;
            userAddin = addin;
        }

        public virtual bool AttachEventHandlers()
        {
            ModelView mView = (ModelView)document.GetFirstModelView();
            while (mView != null)
            {
                // The key check lets AttachEventHandlers run again without hooking an already
                // tracked view a second time, so only views added since the last call get a new
                // DocView.
                if (!openModelViews.ContainsKey(mView))
                {
                    DocView dView = new DocView(userAddin, mView, this);
                    mView.DestroyNotify2 += dView.OnDestroy;
                    mView.RepaintNotify += dView.OnRepaint;
                    openModelViews.Add(mView, dView);
                }
                mView = (ModelView)mView.GetNext();
            }
            return true;
        }

        public virtual bool DetachEventHandlers()
        {
            foreach (KeyValuePair<ModelView, DocView> view in openModelViews)
            {
                view.Key.DestroyNotify2 -= view.Value.OnDestroy;
                view.Key.RepaintNotify -= view.Value.OnRepaint;
            }
            // Clearing only after unhooking means a later attach starts from an empty map and
            // rebuilds every DocView.
            openModelViews.Clear();

            userAddin.DetachModelEventHandler(document);
            return true;
        }
    }
}
