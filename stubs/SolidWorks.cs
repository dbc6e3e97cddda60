// Stand-in for the SolidWorks interop (SolidWorks.Interop.sldworks, swconst and swpublished),
// which can't be had here. SolidWorks is a CAD system and is not rebuilt: these objects hold what
// they are given and what the add-in asks of them, with no geometry engine. Besides the members
// the add-in calls, SldWorks has only the host actions that raise its notices: OpenDoc, NewDoc,
// CloseDoc and Idle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e
    {
        swDocPART = 1,
        swDocASSEMBLY = 2,
        swDocDRAWING = 3
    }

    public enum swConstrainedStatus_e
    {
        swFullyConstrained = 1,
        swOverConstrained = 2
    }

    [Flags]
    public enum swCommandItemType_e
    {
        swMenuItem = 1,
        swToolbarItem = 2
    }
}

namespace SolidWorks.Interop.swpublished
{
    public interface ISwAddin
    {
        bool ConnectToSW(object ThisSW, int Cookie);
        bool DisconnectFromSW();
    }
}

namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks
    {
        ModelDoc2 ActiveDoc { get; }
        bool SetAddinCallbackInfo(int moduleHandle, object addinCallbacks, int cookie);
        ICommandManager GetCommandManager(int cookie);
        Frame Frame();
        ModelDoc2 GetFirstDocument();
        MathUtility GetMathUtility();
    }

    /// <summary>
    /// The host: its open documents in opening order, the active one, and the object an add-in
    /// hands in for its callbacks.
    /// </summary>
    public class SldWorks : ISldWorks
    {
        private readonly List<ModelDoc2> documents = new List<ModelDoc2>();
        private readonly CommandManager commandManager = new CommandManager();
        private readonly Frame frame = new Frame();
        private readonly MathUtility mathUtility = new MathUtility();

        public event Func<int> ActiveDocChangeNotify;
        public event Func<string, string, int> DocumentLoadNotify2;
        public event Func<object, int, string, int> FileNewNotify2;
        public event Func<int> ActiveModelDocChangeNotify;
        public event Func<string, int> FileOpenPostNotify;
        public event Func<int> OnIdleNotify;

        public ModelDoc2 ActiveDoc { get; private set; }
        public object AddinCallbacks { get; private set; }

        /// <summary>
        /// Only the callbacks object is kept here: the module handle and cookie are ignored, and a
        /// later call replaces the earlier object. SolidWorks instead ties the callbacks to the
        /// add-in that the cookie identifies.
        /// </summary>
        public bool SetAddinCallbackInfo(int moduleHandle, object addinCallbacks, int cookie)
        {
            AddinCallbacks = addinCallbacks;
            return true;
        }

        /// <summary>
        /// Every cookie gets the same command manager here, whereas SolidWorks gives each add-in
        /// its own for its cookie.
        /// </summary>
        public ICommandManager GetCommandManager(int cookie) => commandManager;
        public Frame Frame() => frame;
        public ModelDoc2 GetFirstDocument() => documents.FirstOrDefault();
        public MathUtility GetMathUtility() => mathUtility;

        internal ModelDoc2 GetNextDocument(ModelDoc2 doc)
        {
            int next = documents.IndexOf(doc) + 1;
            return next > 0 && next < documents.Count ? documents[next] : null;
        }

        /// <summary>Opens a saved document, which becomes the active one.</summary>
        public void OpenDoc(ModelDoc2 doc)
        {
            Add(doc);
            DocumentLoadNotify2?.Invoke(Path.GetFileName(doc.GetPathName()), doc.GetPathName());
            FileOpenPostNotify?.Invoke(doc.GetPathName());
        }

        /// <summary>Creates a new document from a template, which becomes the active one.</summary>
        public void NewDoc(ModelDoc2 doc, string templateName)
        {
            Add(doc);
            FileNewNotify2?.Invoke(doc, doc.GetType(), templateName);
        }

        /// <summary>Closes a document; the last one opened before it becomes active.</summary>
        public void CloseDoc(ModelDoc2 doc)
        {
            documents.Remove(doc);
            doc.Destroy();
            Activate(documents.LastOrDefault());
        }

        public void Idle() => OnIdleNotify?.Invoke();

        private void Add(ModelDoc2 doc)
        {
            doc.host = this;
            documents.Add(doc);
            Activate(doc);
        }

        private void Activate(ModelDoc2 doc)
        {
            ActiveDoc = doc;
            ActiveDocChangeNotify?.Invoke();
            ActiveModelDocChangeNotify?.Invoke();
        }
    }

    /// <summary>
    /// A document of any type, with one model view. Parts, assemblies and drawings are the
    /// subclasses; the destroy and selection notices that SolidWorks raises on each of them are
    /// declared here once.
    /// </summary>
    public class ModelDoc2
    {
        internal SldWorks host;
        private readonly int type;
        private readonly string pathName;
        private readonly List<ModelView> views = new List<ModelView>();

        public event Func<int> DestroyNotify;
        public event Func<int> NewSelectionNotify;

        public ModelDoc2(int type, string pathName)
        {
            this.type = type;
            this.pathName = pathName;
            views.Add(new ModelView(views));
        }

        public SelectionMgr SelectionManager { get; } = new SelectionMgr();

        public new int GetType() => type;
        public string GetPathName() => pathName;
        public ModelDoc2 GetNext() => host?.GetNextDocument(this);
        public ModelView GetFirstModelView() => views.FirstOrDefault();
        public void ClearSelection() => SelectionManager.Selected.Clear();

        internal void Select(object item, bool append)
        {
            if (!append)
                SelectionManager.Selected.Clear();
            SelectionManager.Selected.Add(item);
            NewSelectionNotify?.Invoke();
        }

        internal void Destroy()
        {
            foreach (ModelView view in views.ToArray())
                view.Destroy();
            DestroyNotify?.Invoke();
        }
    }

    public class PartDoc : ModelDoc2
    {
        public PartDoc(string pathName) : base((int)swDocumentTypes_e.swDocPART, pathName) { }
    }

    public class DrawingDoc : ModelDoc2
    {
        public DrawingDoc(string pathName) : base((int)swDocumentTypes_e.swDocDRAWING, pathName) { }
    }

    public class AssemblyDoc : ModelDoc2
    {
        public AssemblyDoc(string pathName) : base((int)swDocumentTypes_e.swDocASSEMBLY, pathName) { }

        /// <summary>Every drag operator handed out, the newest last.</summary>
        public List<DragOperator> Drags { get; } = new List<DragOperator>();

        public DragOperator GetDragOperator()
        {
            DragOperator drag = new DragOperator();
            Drags.Add(drag);
            return drag;
        }
    }

    public interface IModelView
    {
    }

    public class ModelView : IModelView
    {
        private readonly List<ModelView> views;

        internal ModelView(List<ModelView> views)
        {
            this.views = views;
        }

        public event Func<int, int> DestroyNotify2;
#pragma warning disable CS0067 // The stand-in draws nothing, so it never repaints.
        public event Func<int, int> RepaintNotify;
#pragma warning restore CS0067

        public ModelView GetNext()
        {
            int next = views.IndexOf(this) + 1;
            return next > 0 && next < views.Count ? views[next] : null;
        }

        internal void Destroy() => DestroyNotify2?.Invoke(0);
    }

    /// <summary>The selected objects in order: components, and faces (Entity).</summary>
    public class SelectionMgr
    {
        public List<object> Selected { get; } = new List<object>();

        /// <summary>
        /// The mark is ignored here, so every selection is counted whatever its mark; in
        /// SolidWorks, only a mark of -1 means selections regardless of mark.
        /// </summary>
        public object GetSelectedObject6(int index, int mark) =>
            index >= 1 && index <= Selected.Count ? Selected[index - 1] : null;
    }

    /// <summary>A component of an assembly, with its transform and its state as given.</summary>
    public class Component2
    {
        private readonly AssemblyDoc assembly;

        public Component2(AssemblyDoc assembly, double[] transform)
        {
            this.assembly = assembly;
            Transform2 = new MathTransform { ArrayData = transform };
        }

        public MathTransform Transform2 { get; set; }
        public bool Fixed { get; set; }
        public bool Suppressed { get; set; }
        public int ConstrainedStatus { get; set; }

        public bool IsFixed() => Fixed;
        public bool IsSuppressed() => Suppressed;
        public int GetConstrainedStatus() => ConstrainedStatus;

        public bool Select(bool append)
        {
            assembly.Select(this, append);
            return true;
        }
    }

    /// <summary>A face or edge, which knows the component that owns it.</summary>
    public class Entity
    {
        private readonly Component2 component;

        public Entity(Component2 component)
        {
            this.component = component;
        }

        public object GetComponent() => component;
    }

    /// <summary>Holds the components and the transforms of one drag, and whether it ended.</summary>
    public class DragOperator
    {
        private bool dragging;

        public List<Component2> Components { get; } = new List<Component2>();
        public List<MathTransform> Transforms { get; } = new List<MathTransform>();
        public bool Ended { get; private set; }
        public bool CollisionDetectionEnabled { get; set; }
        public bool DynamicClearanceEnabled { get; set; }
        public int TransformType { get; set; }
        public int DragMode { get; set; }
        public bool GraphicsRedrawEnabled { get; set; }

        public bool AddComponent(Component2 component, bool moveChildren)
        {
            Components.Add(component);
            return true;
        }

        public bool BeginDrag()
        {
            dragging = true;
            return dragging;
        }

        /// <summary>
        /// Only records the transform. Unlike SolidWorks, no component moves, so each Component2's
        /// Transform2 keeps the values it was built with.
        /// </summary>
        public bool Drag(MathTransform transform)
        {
            if (dragging)
                Transforms.Add(transform);
            return dragging;
        }

        public bool EndDrag()
        {
            Ended = dragging;
            dragging = false;
            return Ended;
        }
    }

    public class MathUtility
    {
        public MathPoint CreatePoint(object arrayData) => new MathPoint { ArrayData = arrayData };
        public MathVector CreateVector(object arrayData) => new MathVector { ArrayData = arrayData };

        /// <summary>
        /// Stores the centre, axis and angle without building a matrix, so ArrayData stays null;
        /// SolidWorks returns a transform whose ArrayData holds the computed rotation.
        /// </summary>
        public MathTransform CreateTransformRotateAxis(MathPoint center, MathVector axis, double angle) =>
            new MathTransform { Center = center, Axis = axis, Angle = angle };
    }

    public class MathPoint
    {
        public object ArrayData { get; set; }
    }

    public class MathVector
    {
        public object ArrayData { get; set; }
    }

    /// <summary>
    /// A component's 16 transform values as given, or the centre, axis and angle (radians) of a
    /// rotation; nothing is computed from them.
    /// </summary>
    public class MathTransform
    {
        public object ArrayData { get; set; }
        public MathPoint Center { get; set; }
        public MathVector Axis { get; set; }
        public double Angle { get; set; }
    }

    public interface ICommandManager
    {
        bool GetGroupDataFromRegistry(int userID, out object idObject);
        CommandGroup CreateCommandGroup2(int userID, string title, string toolTip, string hint,
            int position, bool ignorePreviousVersion, ref int errors);
        bool RemoveCommandGroup(int userID);
        bool RemoveFlyoutGroup(int userID);
    }

    public class CommandManager : ICommandManager
    {
        /// <summary>The item IDs of each group, as kept in the registry since it was activated.</summary>
        public Dictionary<int, int[]> RegistryIDs { get; } = new Dictionary<int, int[]>();
        public Dictionary<int, CommandGroup> Groups { get; } = new Dictionary<int, CommandGroup>();

        public bool GetGroupDataFromRegistry(int userID, out object idObject)
        {
            int[] ids;
            bool found = RegistryIDs.TryGetValue(userID, out ids);
            idObject = ids;
            return found;
        }

        public CommandGroup CreateCommandGroup2(int userID, string title, string toolTip, string hint,
            int position, bool ignorePreviousVersion, ref int errors)
        {
            // Never fails here: errors is always set to 0 and a group is returned. SolidWorks can
            // return null and report the cause in errors.
            CommandGroup group = new CommandGroup(this, userID, title, ignorePreviousVersion);
            Groups[userID] = group;
            errors = 0;
            return group;
        }

        public bool RemoveCommandGroup(int userID) => Groups.Remove(userID);

        // No flyout group is ever created here, so there is none to remove.
        public bool RemoveFlyoutGroup(int userID) => false;
    }

    public class CommandGroup
    {
        private readonly CommandManager manager;

        internal CommandGroup(CommandManager manager, int userID, string title, bool ignorePreviousVersion)
        {
            this.manager = manager;
            UserID = userID;
            Title = title;
            IgnorePreviousVersion = ignorePreviousVersion;
        }

        public int UserID { get; }
        public string Title { get; }
        public bool IgnorePreviousVersion { get; }
        public List<CommandItem> Items { get; } = new List<CommandItem>();
        public object IconList { get; set; }
        public object MainIconList { get; set; }
        public bool HasToolbar { get; set; }
        public bool HasMenu { get; set; }
        public bool Active { get; private set; }

        /// <summary>
        /// Position, hint, tooltip, image index and menu/toolbar option are ignored here;
        /// SolidWorks uses them to place, label and draw the item.
        /// </summary>
        public int AddCommandItem2(string name, int position, string hintString, string toolTip,
            int imageListIndex, string callbackFunction, string enableMethod, int userID, int menuTBOption)
        {
            Items.Add(new CommandItem { Name = name, Callback = callbackFunction, Enable = enableMethod, UserID = userID });
            return Items.Count - 1;
        }

        // A spacer only separates items on screen.
        public bool AddSpacer(int position) => true;

        public bool Activate()
        {
            manager.RegistryIDs[UserID] = Items.Select(item => item.UserID).ToArray();
            Active = true;
            return true;
        }
    }

    public class CommandItem
    {
        public string Name { get; set; }
        public string Callback { get; set; }
        public string Enable { get; set; }
        public int UserID { get; set; }
    }

    /// <summary>The main window, which holds the right-click items added to it.</summary>
    public class Frame
    {
        public List<PopupItem> PopupItems { get; } = new List<PopupItem>();

        /// <summary>
        /// The identifier, custom names and image list are ignored here, unlike in SolidWorks,
        /// which shows the item in the right-click menu with its icon from the image list.
        /// </summary>
        public bool AddMenuPopupIcon3(int docType, int selectType, string hintString, int identifier,
            string callbackFunction, string enableMethod, string customNames, object imageList)
        {
            PopupItems.Add(new PopupItem
            {
                DocType = docType,
                SelectType = selectType,
                Name = hintString,
                Callback = callbackFunction,
                Enable = enableMethod
            });
            return true;
        }
    }

    public class PopupItem
    {
        public int DocType { get; set; }
        public int SelectType { get; set; }
        public string Name { get; set; }
        public string Callback { get; set; }
        public string Enable { get; set; }
    }
}
