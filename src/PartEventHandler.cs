/*
 * Specializes DocumentEventHandler for part documents. It casts the base document to PartDoc and
 * subscribes that document's destroy and new-selection events on top of what the base class
 * attaches. When the part is destroyed it detaches both its own and the base handlers; selection
 * changes are answered with 0.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace RotatePart
{
    public class PartEventHandler : DocumentEventHandler
    {
        // SolidWorks part doc
        private PartDoc doc;

        // Blind constructor to hide default constructor
        public PartEventHandler(ModelDoc2 modDoc, SwAddin addin)
            : base(modDoc, addin)
        {
            // A document that is not a part makes this cast throw, so the handler must only be
            // built for parts.
            this.doc = (PartDoc)this.document;
        }

        public override bool AttachEventHandlers()
        {
            doc.DestroyNotify += OnDestroy;
            doc.NewSelectionNotify += OnNewSelection;
            // The result reported is the base class's attach result.
            return base.AttachEventHandlers();
        }

        public override bool DetachEventHandlers()
        {
            doc.DestroyNotify -= OnDestroy;
            doc.NewSelectionNotify -= OnNewSelection;
            return base.DetachEventHandlers();
        }

        public int OnDestroy()
        {
            // Unsubscribing here lets the closed part stop calling into this handler.
            this.DetachEventHandlers();
            return 0;
        }

        public int OnNewSelection()
        {
            return 0;
        }
    }
}
