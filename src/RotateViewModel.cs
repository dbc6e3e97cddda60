/*
 * Rotates components in the active SolidWorks assembly from a small WPF window, and manages the
 * add-in's registration, menus, document event handlers and promotional content. SolidWorks
 * creates SwAddin and calls ConnectToSW, which builds the command group and popup menus, attaches
 * event handlers and starts a background fetch of ad content; DisconnectFromSW undoes this. The
 * Open menu item calls OpenRotatePart, which binds a new RotateViewModel to a RotatePartView
 * window. The view model's rotate commands call SWxMethods.ApplyTransform and increment the
 * add-in's shared flipCount, which enforces the flip limit across every window. Ad content reaches
 * the window through DisplayAdContent, which runs SetAdImage on the window's dispatcher, and a
 * persisted usage counter decides which promotional elements each window shows.
 */
using Notifications.Wpf;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RotatePart
{
    /// <summary>
    /// View model for one rotation window; it is built once per OpenRotatePart call and decides its
    /// promotional visibility in the constructor, before the view binds to it.
    /// </summary>
    public class RotateViewModel : ViewModelBase
    {
        private ISldWorks _swApp;
        private ModelDoc2 _swAssy;
        private SwAddin _swAddin;
        /// <summary>
        /// Fixed in the constructor; SetAdImage still loads the image and link when this is false
        /// but leaves ShowMainAd unset.
        /// </summary>
        private bool _enableMainAd;
        private int _mainAdInitDelay;
        private int _mainAdFrequency;
        private int _linkButtonInitDelay;
        /// <summary>
        /// A value of -1 turns the flip-limit check off in all three rotate commands.
        /// </summary>
        private int _flipLimit;
        private bool _showLinkButton;
        private int _selectedRotationIndex;
        private BitmapImage _mainAdImage;
        private bool _showMainAd;
        private string _adLinkUrl;
        /// <summary>
        /// Hidden by default; the constructor shows it on even usage counts.
        /// </summary>
        private Visibility _versaNoteVis = Visibility.Hidden;
        /// <summary>
        /// The text must match the strings in ExecuteToggleAngle, and the rotate commands strip the
        /// degree sign before parsing it.
        /// </summary>
        private string _selectedRotationAngle = "90°";
        private int _windowHeight = 60;

        /// <summary>
        /// Raised by ExecuteCloseDialog; OpenRotatePart subscribes a handler that closes the
        /// window.
        /// </summary>
        public event EventHandler OnRequestClose;

        // The thread that opens the window owns the ad image and the bound properties.
        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Reads the active document at construction, so it expects an open document; the Open
        /// command is enabled only for an active assembly. adContentSettings is dereferenced here
        /// and must not be null.
        /// </summary>
        public RotateViewModel(ISldWorks swApp, SwAddin swAddin, string lastFilePath,
            AdContentSettings adContentSettings)
        {
            _swApp = swApp;
            // Captured once; later rotations and ClearSelection act on this document even if
            // another becomes active.
            _swAssy = swApp.ActiveDoc;
            _swAddin = swAddin;
            _mainAdInitDelay = adContentSettings.mainAdInitDelay;
            _mainAdFrequency = adContentSettings.mainAdFrequency;
            _linkButtonInitDelay = adContentSettings.linkButtonInitDelay;
            _flipLimit = adContentSettings.flipLimit;

            ClickDonate = new ViewModelCommand(ExecuteClickDonate);
            ClickMainAd = new ViewModelCommand(ExecuteClickMainAd);
            ClickVersaNote = new ViewModelCommand(ExecuteClickVersaNote);
            CloseDialog = new ViewModelCommand(ExecuteCloseDialog);
            RotateXcommand = new ViewModelCommand(ExecuteRotateX);
            RotateYcommand = new ViewModelCommand(ExecuteRotateY);
            RotateZcommand = new ViewModelCommand(ExecuteRotateZ);
            ToggleAngleCommand = new ViewModelCommand(ExecuteToggleAngle);

            //Determine ad and link button visibility
            if (Properties.Settings.Default.UsageCount > _linkButtonInitDelay)
            {
                ShowLinkButton = true;
            }

            // The even/odd test alternates VersaNoteVis between openings as the count advances.
            if (Properties.Settings.Default.UsageCount % 2 == 0)
            {
                VersaNoteVis = Visibility.Visible;
            }

            // Example: with mainAdInitDelay 3 and mainAdFrequency 4, a count of 8 enables the main
            // ad, while 6 (not a multiple) and 4 (not over the delay) do not. A frequency of zero
            // makes the modulo throw DivideByZeroException.
            if (Properties.Settings.Default.UsageCount > _mainAdInitDelay &&
                Properties.Settings.Default.UsageCount % _mainAdFrequency == 0)
            {
                _enableMainAd = true;
            }
            else
            {
                _enableMainAd = false;
            }

            // lastFilePath still holds the previous opening's path here, because OpenRotatePart
            // updates it only after this constructor. Reopening on the same file while the main ad
            // is enabled returns before the increment, so the count stays, say, at 8 and the next
            // opening shows the main ad again.
            if (_enableMainAd && _swAssy.GetPathName() == lastFilePath)
            {
                VersaNoteVis = Visibility.Hidden;
                return;
            }

            // Save persists the incremented count in user settings, so the ad schedule carries
            // over between sessions.
            Properties.Settings.Default.UsageCount++;
            Properties.Settings.Default.Save();
        }

        public ICommand ClickDonate { get; set; }
        public ICommand ClickMainAd { get; set; }
        public ICommand ClickVersaNote { get; set; }
        public ICommand CloseDialog { get; set; }
        public ICommand RotateXcommand { get; set; }
        public ICommand RotateYcommand { get; set; }
        public ICommand RotateZcommand { get; set; }
        public ICommand ToggleAngleCommand { get; set; }

        /// <summary>
        /// The setter raises no change notification, so only the value set in the constructor,
        /// before the view binds, reaches the window.
        /// </summary>
        public bool ShowLinkButton
        {
            get { return _showLinkButton; }
            set { _showLinkButton = value; }
        }

        /// <summary>
        /// No change notification either; the visibility chosen in the constructor is what the
        /// window shows.
        /// </summary>
        public Visibility VersaNoteVis
        {
            get { return _versaNoteVis; }
            set { _versaNoteVis = value; }
        }

        /// <summary>
        /// Notifies the view so the angle label updates when ExecuteToggleAngle switches between
        /// the two values.
        /// </summary>
        public string SelectedRotationAngle
        {
            get { return _selectedRotationAngle; }
            set
            {
                _selectedRotationAngle = value;
                OnPropertyChanged(nameof(SelectedRotationAngle));
            }
        }

        public int SelectedRotationIndex
        {
            get { return _selectedRotationIndex; }
            set { _selectedRotationIndex = value; }
        }
        //Advertising
        public BitmapImage MainAdImage
        {
            get { return _mainAdImage; }
            set
            {
                _mainAdImage = value;
                // The notification is needed because SetAdImage sets this after the window is
                // already showing.
                OnPropertyChanged(nameof(MainAdImage));
            }
        }

        public bool ShowMainAd
        {
            get { return _showMainAd; }
            set
            {
                // Set true only by SetAdImage, and only when _enableMainAd is true.
                _showMainAd = value;
                OnPropertyChanged(nameof(ShowMainAd));
            }
        }

        public string AdLinkUrl
        {
            get { return _adLinkUrl; }
            set
            {
                // ExecuteClickMainAd reads this and opens it only if it is an absolute http or
                // https address.
                _adLinkUrl = value;
                OnPropertyChanged(nameof(AdLinkUrl));
            }
        }

        public int WindowHeight
        {
            get { return _windowHeight; }
            set
            {
                // Notifies the view of height changes; the initial value is 60.
                _windowHeight = value;
                OnPropertyChanged(nameof(WindowHeight));
            }
        }

        private void ExecuteClickDonate(object obj)
        {
            // Process.Start with an address opens it in the default browser.
            Process.Start("https://buymeacoffee.com/dordafen");
        }

        /// <summary>
        /// Does nothing when AdLinkUrl is null (no ad loaded yet), relative, or uses a scheme other
        /// than http or https, such as file, so only a web address is handed to the shell.
        /// </summary>
        private void ExecuteClickMainAd(object obj)
        {
            Uri adUri;
            if (Uri.TryCreate(AdLinkUrl, UriKind.Absolute, out adUri) &&
                (adUri.Scheme == Uri.UriSchemeHttp || adUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(AdLinkUrl);
            }
        }

        private void ExecuteClickVersaNote(object obj)
        {
            Process.Start("https://dordafen.ca/");
        }

        private void ExecuteCloseDialog(object obj)
        {
            // Clears selections left in the captured document before the window closes.
            _swAssy.ClearSelection();
            // OpenRotatePart subscribes a handler that closes the window.
            OnRequestClose(this, new EventArgs());
        }

        /// <summary>
        /// Example: with flipLimit 10 and flipCount 10, a toast offers the purchase page and no
        /// rotation happens; with flipLimit -1 the check always passes. flipCount lives on SwAddin,
        /// so every window opened from the add-in shares one count.
        /// </summary>
        private void ExecuteRotateX(object obj)
        {
            if (_swAddin.flipCount >= _flipLimit && _flipLimit != -1)
            {
                Action toastButtonAction = () => { Process.Start("https://dordafen.ca/"); };
                HelperMethods.ShowToast("Flip Limit", StandardMessages.FlipLimitMessage, NotificationType.Warning, toastButtonAction);
                return;
            }

            SWxMethods.ApplyTransform(_swApp, _swAddin, RotationDir_e.xCW,
                Convert.ToDouble(SelectedRotationAngle.Replace("°", "")));
            // The count rises only after ApplyTransform returns, so a transform that throws does
            // not use up a flip.
            _swAddin.flipCount += 1;
        }

        /// <summary>
        /// Same limit check, parsing and counting as ExecuteRotateX, rotating about the Y axis.
        /// </summary>
        private void ExecuteRotateY(object obj)
        {
            if (_swAddin.flipCount >= _flipLimit && _flipLimit != -1)
            {
                Action toastButtonAction = () => { Process.Start("https://dordafen.ca/"); };
                HelperMethods.ShowToast("Flip Limit", StandardMessages.FlipLimitMessage, NotificationType.Warning, toastButtonAction);
                return;
            }

            SWxMethods.ApplyTransform(_swApp, _swAddin, RotationDir_e.yCW,
                Convert.ToDouble(SelectedRotationAngle.Replace("°", "")));
            _swAddin.flipCount += 1;
        }

        /// <summary>
        /// Same limit check, parsing and counting as ExecuteRotateX, rotating about the Z axis.
        /// </summary>
        private void ExecuteRotateZ(object obj)
        {
            if (_swAddin.flipCount >= _flipLimit && _flipLimit != -1)
            {
                Action toastButtonAction = () => { Process.Start("https://dordafen.ca/"); };
                HelperMethods.ShowToast("Flip Limit", StandardMessages.FlipLimitMessage, NotificationType.Warning, toastButtonAction);
                return;
            }

            SWxMethods.ApplyTransform(_swApp, _swAddin, RotationDir_e.zCW,
                Convert.ToDouble(SelectedRotationAngle.Replace("°", "")));
            _swAddin.flipCount += 1;
        }

        /// <summary>
        /// Switches 90° to 45° and back; any other value is left unchanged.
        /// </summary>
        private void ExecuteToggleAngle(object obj)
        {
            if (SelectedRotationAngle == "90°")
            {
                SelectedRotationAngle = "45°";
                // Without this return the second test would match the new "45°" and switch it
                // straight back to 90°.
                return;
            }

            if (SelectedRotationAngle == "45°")
            {
                SelectedRotationAngle = "90°";
            }
        }

        /// <summary>
        /// Must run on the window's thread, since the BitmapImage created here belongs to that
        /// thread; DisplayAdContent ensures this by invoking it through Dispatcher. An empty list
        /// leaves the window unchanged.
        /// </summary>
        public void SetAdImage(List<AdContent> adContent)
        {
            if (adContent.Count > 0)
            {
                Random rnd = new Random();
                // The upper bound is exclusive: with three items the index is 0, 1 or 2.
                int randomAdIndex = rnd.Next(0, adContent.Count);
                // The stream is not closed, so the image can still read it after EndInit.
                MemoryStream ms = new MemoryStream(adContent[randomAdIndex].imageBytes);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                MainAdImage = bitmapImage;
                // The link comes from the same randomly chosen item as the image, keeping the
                // click target matched to the picture.
                AdLinkUrl = adContent[randomAdIndex].url;

                if (_enableMainAd)
                {
                    ShowMainAd = true;
                }
            }
        }
    }

    /// <summary>
    /// Holds fixed user-facing texts for the toast and the About window.
    /// </summary>
    public static class StandardMessages
    {
        public const string FlipLimitMessage = "You have reached the flip limit. Click to visit dordafen.ca to purchase and unlock unlimited usage.";

        private const string AboutInfo = " would not be possible without amazing work from the following developers who shared their work for everyone's benefit:\r\n\r\nMahApps Metro by Jan Karger, Dennis Daume, Brendan Forster, Paul Jenkins, Jake Ginnivan & Alex Mitchell\r\n\r\nNewtonsoft JSON by James Newton-King\r\n\r\nNotifications.Wpf by Adrian Gaś";

        /// <summary>
        /// The stored text begins with a space, so "Flip It!" yields "Flip It! would not be
        /// possible...".
        /// </summary>
        public static string GetAboutInfo(string appName)
        {
            return appName + AboutInfo;
        }
    }

    [Guid("F6BC268C-0440-4823-B5F3-DB1A51638C70"), ComVisible(true)]
    [SwAddinAttribute(
        Description = "A simple component rotation tool for assemblies",
        Title = "Flip It!", LoadAtStartup = true)]
    public partial class SwAddin : SolidWorks.Interop.swpublished.ISwAddin
    {
        /// <summary>
        /// Runs during COM registration of the assembly. It writes the add-in's entry under HKLM
        /// with the Description and Title from SwAddinAttribute, and its startup flag under HKCU.
        /// Exceptions are only written to the console, so registration does not fail when a key
        /// cannot be written.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            // Get custom attributes on the class
            SwAddinAttribute SWattr = null;
            // Looks for the SwAddinAttribute on the class; if none is found SWattr stays null and
            // the first use inside the try raises the NullReferenceException handled below.
            foreach (System.Attribute attr in typeof(SwAddin).GetCustomAttributes(false))
            {
                if (attr is SwAddinAttribute)
                {
                    SWattr = attr as SwAddinAttribute;
                    break;
                }
            }

            try
            {
                Microsoft.Win32.RegistryKey hklm =
                    Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey hkcu =
                    Microsoft.Win32.Registry.CurrentUser;

                // The class GUID is wrapped in braces to form the key name SolidWorks looks up.
                string keyname = "SOFTWARE\\SolidWorks\\Addins\\{" +
                    t.GUID.ToString() + "}";

                Microsoft.Win32.RegistryKey addinkey = hklm.CreateSubKey(keyname);
                // Sets the key's default value to 0.
                addinkey.SetValue(null, 0);

                addinkey.SetValue("Description", SWattr.Description);
                addinkey.SetValue("Title", SWattr.Title);

                keyname = "Software\\SolidWorks\\AddInsStartup\\{" +
                        t.GUID.ToString() + "}";
                addinkey = hkcu.CreateSubKey(keyname);
                // Convert.ToInt32 turns LoadAtStartup true into 1 and false into 0, stored as a
                // DWORD.
                addinkey.SetValue(null, Convert.ToInt32(SWattr.LoadAtStartup),
                        Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch (NullReferenceException nl)
            {
                Console.WriteLine("There was a problem registering this dll: SWattr is null. \n\"" +
                    nl.Message + "\"");
            }

            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Deletes both keys written by RegisterFunction. If the first key is absent, DeleteSubKey
        /// throws and the second deletion is skipped, with only a console message.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            try
            {
                Microsoft.Win32.RegistryKey hklm =
                    Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey hkcu =
                    Microsoft.Win32.Registry.CurrentUser;

                string keyname = "SOFTWARE\\SolidWorks\\Addins\\{" +
                    t.GUID.ToString() + "}";
                hklm.DeleteSubKey(keyname);

                keyname = "Software\\SolidWorks\\AddInsStartup\\{" +
                        t.GUID.ToString() + "}";
                hkcu.DeleteSubKey(keyname);
            }
            catch (NullReferenceException nl)
            {
                Console.WriteLine("There was a problem unregistering this dll: " + nl.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("There was a problem unregistering this dll: " + e.Message);
            }
        }

        #region Local Variables

        /// <summary>
        /// Set by ConnectToSW and released and cleared by DisconnectFromSW.
        /// </summary>
        SolidWorks.Interop.sldworks.ISldWorks iSwApp = null;
        SolidWorks.Interop.sldworks.ICommandManager iCmdMgr = null;
        /// <summary>
        /// The cookie SolidWorks passes to ConnectToSW; it links the popup menu items to this
        /// add-in.
        /// </summary>
        int addinID = 0;

        /// <summary>
        /// Created on the first AddCommandMgr call and disposed in RemoveCommandMgr.
        /// </summary>
        SolidWorksTools.File.BitmapHandler iBmp;
        public string AppName = "Flip It!";
        /// <summary>
        /// RunVersionCheck treats the empty string as "no version found" and skips the
        /// notification.
        /// </summary>
        public string latestVersion = "";

        // Public Properties
        public SolidWorks.Interop.sldworks.ISldWorks SwApp
        {
            get
            { return iSwApp; }
        }

        public SolidWorks.Interop.sldworks.ICommandManager CmdMgr
        {
            get { return iCmdMgr; }
        }

        /// <summary>
        /// Maps each ModelDoc2 to the DocumentEventHandler attached to it.
        /// </summary>
        public Hashtable OpenDocs
        {
            get { return openDocs; }
        }

        public AdContentSettings adContentSettings;
        /// <summary>
        /// OpenRotatePart and DisplayAdContent treat null as "no content yet".
        /// </summary>
        public List<AdContent> adContent;
        /// <summary>
        /// Shared by every RotateViewModel, so the flip limit counts rotations across windows.
        /// </summary>
        public int flipCount = 0;
        /// <summary>
        /// Path of the active document at the previous window opening; the next RotateViewModel
        /// compares against it before it is updated.
        /// </summary>
        public string lastFilePath;
        /// <summary>
        /// Only the most recently opened window's view model receives ad content.
        /// </summary>
        private RotateViewModel rotateViewModel;
        /// <summary>
        /// Set in ConnectToSW and cleared on the first idle notification, so the version check runs
        /// once per load.
        /// </summary>
        private bool _addinLoading;
        #endregion

        #region "Event Handler Variables"
        /// <summary>
        /// Keyed by the ModelDoc2 COM object; membership prevents attaching handlers twice to one
        /// document.
        /// </summary>
        Hashtable openDocs = new Hashtable();
        SolidWorks.Interop.sldworks.SldWorks SwEventPtr = null;
        #endregion

        #region "Addin Definition"
        /// <summary>
        /// Identifies the command group in the registry cache, in CreateCommandGroup2 and in
        /// RemoveCommandGroup.
        /// </summary>
        public const int mainCmdGroupID = 5;
        /// <summary>
        /// The four item IDs are compared with the registry cache by CompareIDs; changing them
        /// makes AddCommandMgr rebuild the cached group.
        /// </summary>
        public const int mainItemID1 = 0;
        public const int mainItemID2 = 1;
        public const int mainItemID3 = 2;
        public const int mainItemID4 = 3;
        /// <summary>
        /// Removed in RemoveCommandMgr.
        /// </summary>
        public const int flyoutGroupID = 91;
        #endregion

        // Public Methods
        public bool ConnectToSW(object ThisSW, int cookie)
        {
            // Marks the load so the first SwIdleNotify can start the version check.
            _addinLoading = true;

            iSwApp = (SolidWorks.Interop.sldworks.ISldWorks)ThisSW;
            addinID = cookie;


            //Setup callbacks
            iSwApp.SetAddinCallbackInfo(0, this, addinID);

            // The command manager must exist before AddCommandMgr, which uses it and addinID.
            iCmdMgr = iSwApp.GetCommandManager(cookie);
            AddCommandMgr();

            // The same application object, cast to the SldWorks class type.
            SwEventPtr = (SolidWorks.Interop.sldworks.SldWorks)iSwApp;

            // Starts from an empty map so AttachEventHandlers attaches to every open document.
            openDocs = new Hashtable();


            // Attaches application events and then handlers for documents already open.
            AttachEventHandlers();

            //asynchronous call to get ad content
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol
                | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // The continuation runs whether retrieval succeeds or faults, and it runs on a
            // thread-pool thread. DisplayAdContent hands the ad to the window's thread, and does
            // nothing if no window has been opened yet or no content has been fetched.
            Task.Run(() => ContentDelivery.RetrieveContent(this).ContinueWith(task =>
              {
                  DisplayAdContent();
              }));


            // Returning true reports a successful connection to SolidWorks.
            return true;
        }

        /// <summary>
        /// Runs teardown in reverse order: menus and handlers are removed before the COM references
        /// they use are released.
        /// </summary>
        public bool DisconnectFromSW()
        {
            RemoveCommandMgr();
            DetachEventHandlers();

            // Releases the runtime's COM reference now instead of waiting for finalization.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(iCmdMgr);
            iCmdMgr = null;
            System.Runtime.InteropServices.Marshal.ReleaseComObject(iSwApp);
            iSwApp = null;

            //The addin _must_ call GC.Collect() here in order to retrieve all managed code pointers 
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The second pass collects objects whose finalizers ran during the first pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return true;
        }

        public SwAddin()
        {
        }

        #region "Event Methods"
        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool AttachEventHandlers()
        {
            AttachSwEvents();
            //Attach event handlers for the currently open documents
            AttachEventsToAllDocuments();
            return true;
        }

        /// <summary>
        /// Walks SolidWorks' document list through GetFirstDocument and GetNext. Documents already
        /// in openDocs are skipped, so calling it again after a file open or new document attaches
        /// only to newcomers.
        /// </summary>
        public void AttachEventsToAllDocuments()
        {
            SolidWorks.Interop.sldworks.ModelDoc2 modDoc = (SolidWorks.Interop.sldworks.ModelDoc2)iSwApp.GetFirstDocument();
            while (modDoc != null)
            {
                if (!openDocs.Contains(modDoc))
                {
                    AttachModelDocEventHandler(modDoc);
                }

                modDoc = (SolidWorks.Interop.sldworks.ModelDoc2)modDoc.GetNext();
            }
        }

        #region ModelEvents

        /// <summary>
        /// Returns false for a null document or an unsupported type, which is then not added to
        /// openDocs; a document already present returns true without attaching again.
        /// </summary>
        public bool AttachModelDocEventHandler(SolidWorks.Interop.sldworks.ModelDoc2 modDoc)
        {
            if (modDoc == null)
                return false;

            DocumentEventHandler docHandler = null;

            if (!openDocs.Contains(modDoc))
            {
                // ModelDoc2.GetType returns the SolidWorks document type as an int, not the .NET
                // runtime type.
                switch (modDoc.GetType())
                {
                    case (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART:
                        {
                            docHandler = new PartEventHandler(modDoc, this);
                            break;
                        }
                    case (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY:
                        {
                            docHandler = new AssemblyEventHandler(modDoc, this);
                            break;
                        }
                    case (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocDRAWING:
                        {
                            docHandler = new DrawingEventHandler(modDoc, this);
                            break;
                        }
                    default:
                        return false; //Unsupported document type
                }
                // Attaching happens before the map entry is added, so a handler that throws while
                // attaching leaves no entry.
                docHandler.AttachEventHandlers();
                openDocs.Add(modDoc, docHandler);
            }
            return true;
        }

        /// <summary>
        /// Removes the document's entry; Hashtable.Remove does nothing if the key is absent, and
        /// the method still returns true.
        /// </summary>
        public bool DetachModelEventHandler(SolidWorks.Interop.sldworks.ModelDoc2 modDoc)
        {
            DocumentEventHandler docHandler;
            docHandler = (DocumentEventHandler)openDocs[modDoc];
            openDocs.Remove(modDoc);
            modDoc = null;
            return true;
        }
        
        #endregion

        /// <summary>
        /// Detaches application events first, then each document's handlers.
        /// </summary>
        public bool DetachEventHandlers()
        {
            DetachSwEvents();

            //Close events for all documents
            object[] docArray = new Object[openDocs.Count];
            // Iterating a copy of the keys keeps the loop valid if openDocs changes while handlers
            // detach.
            openDocs.Keys.CopyTo(docArray, 0);

            foreach (SolidWorks.Interop.sldworks.ModelDoc2 doc in docArray)
            {
                DocumentEventHandler docHandler = (DocumentEventHandler)openDocs[doc];
                docHandler.DetachEventHandlers();
            }

            return true;
        }

        public int OnDocChange()
        {
            return 0;
        }

        public int OnDocLoad(string docTitle, string docPath)
        {
            return 0;
        }

        /// <summary>
        /// Rescans all documents so a newly opened file gets its handler.
        /// </summary>
        int FileOpenPostNotify(string FileName)
        {
            AttachEventsToAllDocuments();
            return 0;
        }
        #region SolidWorks Document Events

        /// <summary>
        /// Rescans all documents so the new document gets its handler.
        /// </summary>
        public int OnFileNew(object newDoc, int docType, string templateName)
        {
            AttachEventsToAllDocuments();
            return 0;
        }

        public int OnModelChange()
        {
            return 0;
        }

        /// <summary>
        /// Defers the network version check until SolidWorks first reports idle after loading, and
        /// runs it only that once.
        /// </summary>
        int SwIdleNotify()
        {
            if (_addinLoading)
            {
                _addinLoading = false;
                RunVersionCheck();
            }
            return 0;
        }

        #endregion

        #region SolidWorks Command Manager

        public void AddCommandMgr()
        {
            // The handler is created once and reused if the command group is built again.
            if (iBmp == null)
            {
                iBmp = new SolidWorksTools.File.BitmapHandler();
            }
            
            System.Reflection.Assembly thisAssembly;

            string addinDescription = "A simple component rotation tool for assemblies";

            thisAssembly = System.Reflection.Assembly.GetAssembly(this.GetType());

            int cmdGroupErr = 0;
            bool ignorePreviousVersion = false;
            object registryIDs;
            // Reads the item IDs cached for this group from an earlier session; getDataResult is
            // false when nothing is cached.
            bool getDataResult = iCmdMgr.GetGroupDataFromRegistry(mainCmdGroupID, out registryIDs);

            int[] cmdIndex = new int[] { mainItemID1, mainItemID2, mainItemID3, mainItemID4};

            
            if (getDataResult)
            {
                // Example: a cache holding {0,1,2} against the current {0,1,2,3} differs in count,
                // so the cached group is discarded and rebuilt.
                if (!CompareIDs((int[])registryIDs, cmdIndex)) //if the IDs don't match, reset the commandGroup
                {
                    ignorePreviousVersion = true;
                }
            }

            //Menu Icons
            string[] iconList = new string[6];
            // Both lists get the same six icon sizes, from 20 to 128 pixels, in ascending order.
            string[] mainIconList = new string[6];

            iconList[0] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_20.png", thisAssembly);
            mainIconList[0] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_20.png", thisAssembly);
            iconList[1] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_32.png", thisAssembly);
            mainIconList[1] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_32.png", thisAssembly);
            iconList[2] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_40.png", thisAssembly);
            mainIconList[2] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_40.png", thisAssembly);
            iconList[3] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_64.png", thisAssembly);
            mainIconList[3] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_64.png", thisAssembly);
            iconList[4] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_96.png", thisAssembly);
            mainIconList[4] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_96.png", thisAssembly);
            iconList[5] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_128.png", thisAssembly);
            mainIconList[5] = iBmp.CreateFileFromResourceBitmap("RotatePart.Images.RotateIcon_128.png", thisAssembly);

            // cmdGroupErr receives the error code from group creation.
            SolidWorks.Interop.sldworks.CommandGroup cmdGroup = iCmdMgr.CreateCommandGroup2(
                mainCmdGroupID, 
                AppName, 
                addinDescription, "", -1,
                ignorePreviousVersion, ref cmdGroupErr);


            cmdGroup.IconList = iconList;
            cmdGroup.MainIconList = mainIconList;

            // Combining the two flags puts each item on both the menu and the toolbar.
            int menuToolbarOption = (int)(swCommandItemType_e.swMenuItem | swCommandItemType_e.swToolbarItem);

            // Callback and enable names are strings that are resolved against this object's public
            // methods. Renaming OpenRotatePart, EnableAssy, EnableAlways, VisitDordaFen,
            // VisitBuyMeACoffee or OpenAbout would disconnect their menu items.
            cmdGroup.AddCommandItem2("Open " +AppName , -1, "Open " +AppName, "Open "+ AppName, 0, "OpenRotatePart", "EnableAssy", mainItemID1, menuToolbarOption);
            // Spacers group the Open item apart from the link items and the About item.
            cmdGroup.AddSpacer(-1);
            cmdGroup.AddCommandItem2("Visit dordafen.ca", -1, "Visit dordafen.ca", "Visit dordafen.ca", -1, "VisitDordaFen", "EnableAlways", mainItemID2, menuToolbarOption);
            cmdGroup.AddCommandItem2("Donate at buymeacoffe.com", -1, "Donate", "Donate", -1, "VisitBuyMeACoffee", "EnableAlways", mainItemID3, menuToolbarOption);
            cmdGroup.AddSpacer(-1);
            cmdGroup.AddCommandItem2("About " + AppName, -1, "About", "About", -1, "OpenAbout", "EnableAlways", mainItemID4, menuToolbarOption);

            //Popup Menus
            SolidWorks.Interop.sldworks.Frame frame = SwApp.Frame();

            // The same Open command is added four times to assembly popup menus, differing only in
            // the second argument and, for two entries, a double space in the label.
            frame.AddMenuPopupIcon3((int)swDocumentTypes_e.swDocASSEMBLY, 20, "Open " + AppName, addinID, "OpenRotatePart", "EnableAssy", "", iconList);
            frame.AddMenuPopupIcon3((int)swDocumentTypes_e.swDocASSEMBLY, 2, "Open  " + AppName, addinID, "OpenRotatePart", "EnableAssy", "", iconList);
            frame.AddMenuPopupIcon3((int)swDocumentTypes_e.swDocASSEMBLY, 1, "Open " + AppName, addinID, "OpenRotatePart", "EnableAssy", "", iconList);
            frame.AddMenuPopupIcon3((int)swDocumentTypes_e.swDocASSEMBLY, 3, "Open  " + AppName, addinID, "OpenRotatePart", "EnableAssy", "", iconList);

            //Command Tabs
            cmdGroup.HasToolbar = true;
            cmdGroup.HasMenu = true;
            // Activate comes after HasToolbar and HasMenu so the group is shown with both.
            cmdGroup.Activate();
        }

        /// <summary>
        /// Undoes AddCommandMgr: disposes the bitmap handler and removes the command and flyout
        /// groups by ID.
        /// </summary>
        public void RemoveCommandMgr()
        {
            iBmp.Dispose();
            iCmdMgr.RemoveCommandGroup(mainCmdGroupID);
            iCmdMgr.RemoveFlyoutGroup(flyoutGroupID);
        }

        /// <summary>
        /// Compares the two sets of IDs regardless of order. Example: stored {3,1,0,2} and current
        /// {0,1,2,3} sort to the same list and match; duplicates count, so {0,0} does not match
        /// {0,1}.
        /// </summary>
        public bool CompareIDs(int[] storedIDs, int[] addinIDs)
        {
            //See if the registry IDs match the current command IDs.  If anything has changed, the IDs won't match and the cache stored in
            //the registry has to be updated.  CommandTab menus should call this function and set ignorePreviousVersion if this returns false
            List<int> storedList = new List<int>(storedIDs);
            List<int> addinList = new List<int>(addinIDs);

            addinList.Sort();
            storedList.Sort();

            if (addinList.Count != storedList.Count)
            {
                return false;
            }

            for (int i = 0; i < addinList.Count; i++)
            {
                if (addinList[i] != storedList[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens a new non-modal rotation window on the active assembly. Any exception is shown as
        /// an error toast instead of reaching SolidWorks.
        /// </summary>
        public void OpenRotatePart()
        {
            try
            {
                //asynchronous call to check for new ad content
                Task<AdContentSettings> task = Task.Run(() => ContentDelivery.RetrieveContent(this));

                RotatePartView rotateControl = new RotatePartView();
                // The view model is built before lastFilePath is updated below, so its constructor
                // sees the previous opening's path.
                rotateViewModel = new RotateViewModel(SwApp, this, lastFilePath, adContentSettings);
                // Connects the view model's close request to this window.
                rotateViewModel.OnRequestClose += (s, e) => rotateControl.Close();
                rotateControl.DataContext = rotateViewModel;
                // Show keeps the window non-modal, so SolidWorks stays usable while it is open.
                rotateControl.Show();

                ModelDoc2 swAssembly = SwApp.ActiveDoc;
                // Recorded for comparison at the next opening.
                lastFilePath = swAssembly.GetPathName();

                if (adContent != null)
                {
                    // Content already fetched is applied right away; content that arrives later
                    // from ConnectToSW's fetch reaches the window through the continuation there.
                    DisplayAdContent();
                }
            }
            catch (Exception ex)
            {
                // Appends the inner exception's message so the toast shows the underlying cause.
                string message = ex.Message;

                if (ex.InnerException != null)
                {
                    message += Environment.NewLine + ex.InnerException.Message;
                }
                HelperMethods.ShowToast(AppName + " Error", message, NotificationType.Error, null);
            }
        }

        /// <summary>
        /// Can be called from a thread-pool continuation or the UI thread. Invoke runs SetAdImage
        /// synchronously on the window's thread and does nothing if no window has opened yet or no
        /// content is loaded.
        /// </summary>
        public void DisplayAdContent()
        {
            if (rotateViewModel != null && adContent != null)
            {
                rotateViewModel.Dispatcher.Invoke(() => rotateViewModel.SetAdImage(adContent));
            }
        }

        /// <summary>
        /// ShowDialog makes the About window modal until it closes.
        /// </summary>
        public void OpenAbout()
        {
            // The assembly version is shown in the About window.
            Version v = typeof(SwAddin).Assembly.GetName().Version;

            AboutViewModel aboutViewModel = new AboutViewModel(AppName, v.ToString());
            AboutView aboutView = new AboutView();

            aboutViewModel.OnRequestClose += (s, e) => aboutView.Close();
            aboutView.DataContext = aboutViewModel;

            aboutView.ShowDialog();
        }

        //This method initiates the check for any new versions
        public async void RunVersionCheck()
        {
            // Every exception, including network failures, is swallowed, so a failed check is
            // silent.
            try
            {
                await CheckVersion.GetLatestVersion(this);

                // An empty string means no latest version was found.
                if (latestVersion != "")
                {
                    CheckVersion.NotifyIfNewVersion(AppName, latestVersion);
                }
            }
            catch (Exception)
            {
            }
        }

        public void VisitDordaFen()
        {
            // Opens the address in the default browser.
            System.Diagnostics.Process.Start("https://dordafen.ca");
        }

        public void VisitBuyMeACoffee()
        {
            // Opens the address in the default browser.
            System.Diagnostics.Process.Start("https://buymeacoffee.com/dordafen");
        }

        /// <summary>
        /// Determines if and if so how the button should enable
        /// </summary>
        /// <returns>0: disabled, 1: enabled</returns>
        public int EnableAssy()
        {
            ModelDoc2 swModelDoc;
            int state;


            state = 1;

            // SolidWorks calls this by name to enable the Open command: it returns 1 only when the
            // active document is an assembly, and 0 with no document or with a part or drawing.
            swModelDoc = (ModelDoc2)SwApp.ActiveDoc;

            if (swModelDoc == null)
            {
                state = 0;
            }
            else if (swModelDoc.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                state = 0;
            }
            else
            {
                state = 1;
            }

            return state;
        }

        /// <summary>
        /// Determines if and if so how the button should enable
        /// </summary>
        /// <returns>0: disabled, 1: enabled</returns>
        public int EnableAlways()
        {
            int state;

            // The items using this callback are enabled in every state.
            state = 1;


            return state;
        }

        #endregion

        #endregion
    }
}
