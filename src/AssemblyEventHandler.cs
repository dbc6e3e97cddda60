/*
 * Hooks an assembly document's destroy and selection notifications on top of the base class's view
 * tracking. When the assembly is destroyed, it detaches everything, and that detach also removes
 * the document from the add-in's open documents.
 */
using SolidWorks.Interop.sldworks;

namespace RotatePart
{
    public class AssemblyEventHandler : DocumentEventHandler
    {
        // SolidWorks assembly doc
        private AssemblyDoc doc;

        public AssemblyEventHandler(ModelDoc2 modDoc, SwAddin addin)
            : base(modDoc, addin)
        {
            // The cast assumes the document passed in is an assembly, and it relies on the base
            // constructor having already stored it in document.
            this.doc = (AssemblyDoc)this.document;
        }

        public override bool AttachEventHandlers()
        {
            doc.DestroyNotify += OnDestroy;
            doc.NewSelectionNotify += OnNewSelection;
            return base.AttachEventHandlers();
        }

        public override bool DetachEventHandlers()
        {
            doc.DestroyNotify -= OnDestroy;
            doc.NewSelectionNotify -= OnNewSelection;
            return base.DetachEventHandlers();
        }

        /// <summary>
        /// Removes this handler's event hooks when the assembly is destroyed.
        /// </summary>
        public int OnDestroy()
        {
            this.DetachEventHandlers();
            return 0;
        }

        public int OnNewSelection()
        {
            return 0;
        }
    }
}
