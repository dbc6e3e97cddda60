/*
 * Exercises the add-in through the SldWorks host objects. Registration writes registry keys and
 * unregistration deletes them. Loading builds the command group and popup items and creates a
 * handler for each part, assembly and drawing already open. Later opens and closes update
 * OpenDocs, and unloading clears groups, handlers and icon files. The last tests check when the
 * assembly-only command is enabled, and when stored registry IDs make the group ignore its
 * previous version.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace RotatePart.Tests
{
    /// <summary>The add-in in the stand-in host: registration, loading, notices and unloading.</summary>
    public class AddinTests
    {
        private static CommandManager Commands(SldWorks sw) => (CommandManager)sw.GetCommandManager(1);

        /// <summary>
        /// Each call builds a fresh add-in and requires ConnectToSW to report success, so a failed
        /// connection stops the test here.
        /// </summary>
        private static SwAddin Load(SldWorks sw)
        {
            var addin = new SwAddin();
            Assert.True(addin.ConnectToSW(sw, 1));
            return addin;
        }

        [Fact]
        public void RegisterWritesTheAddinKeysAndUnregisterRemovesThem()
        {
            // Both registry keys are named by the class GUID wrapped in braces.
            string guid = "{" + typeof(SwAddin).GUID + "}";
            SwAddin.RegisterFunction(typeof(SwAddin));

            using (RegistryKey addinKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SolidWorks\Addins\" + guid))
            using (RegistryKey startupKey = Registry.CurrentUser.OpenSubKey(@"Software\SolidWorks\AddInsStartup\" + guid))
            {
                Assert.Equal(0, addinKey.GetValue(null));
                Assert.Equal("A simple component rotation tool for assemblies", addinKey.GetValue("Description"));
                Assert.Equal("Flip It!", addinKey.GetValue("Title"));
                Assert.Equal(1, startupKey.GetValue(null));
            }

            // Unregistering must delete both keys outright, not only their values, since
            // OpenSubKey is expected to return null afterwards.
            SwAddin.UnregisterFunction(typeof(SwAddin));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SolidWorks\Addins\" + guid));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\SolidWorks\AddInsStartup\" + guid));
        }

        [Fact]
        public void LoadingRegistersCommandsAndTracksOpenDocuments()
        {
            var sw = new SldWorks();
            var part = new PartDoc("bracket.SLDPRT");
            var assembly = new AssemblyDoc("frame.SLDASM");
            var drawing = new DrawingDoc("frame.SLDDRW");
            var other = new ModelDoc2(4, "notes.txt");
            // The fourth document has type 4, which the add-in does not track, as the last
            // assertion checks.
            foreach (var doc in new[] { part, assembly, drawing, other })
                sw.OpenDoc(doc);

            var addin = Load(sw);

            Assert.Same(addin, sw.AddinCallbacks);
            CommandGroup group = Commands(sw).Groups[SwAddin.mainCmdGroupID];
            // The items must appear in this order, each pairing its callback with its enable
            // method. Only the first depends on an active assembly.
            Assert.Equal(new[] { "OpenRotatePart/EnableAssy", "VisitDordaFen/EnableAlways", "VisitBuyMeACoffee/EnableAlways", "OpenAbout/EnableAlways" },
                group.Items.Select(item => item.Callback + "/" + item.Enable));
            Assert.True(group.Active && group.HasMenu && group.HasToolbar);
            // Every icon path must point at a file that already exists once the group is created.
            Assert.All((string[])group.IconList, icon => Assert.True(File.Exists(icon)));
            // Exactly four popup entries for OpenRotatePart with EnableAssy are expected on
            // document type 2, with selection types in this order.
            Assert.Equal(new[] { 20, 2, 1, 3 }, sw.Frame().PopupItems
                .Where(item => item.DocType == 2 && item.Callback == "OpenRotatePart" && item.Enable == "EnableAssy")
                .Select(item => item.SelectType));

            Assert.IsType<PartEventHandler>(addin.OpenDocs[part]);
            Assert.IsType<AssemblyEventHandler>(addin.OpenDocs[assembly]);
            Assert.IsType<DrawingEventHandler>(addin.OpenDocs[drawing]);
            Assert.False(addin.OpenDocs.Contains(other));
        }

        [Fact]
        public void DocumentsOpenedAfterLoadingAreTrackedUntilClosed()
        {
            var sw = new SldWorks();
            var addin = Load(sw);
            var part = new PartDoc("bracket.SLDPRT");
            var assembly = new AssemblyDoc("frame.SLDASM");

            sw.OpenDoc(part);
            Assert.IsType<PartEventHandler>(addin.OpenDocs[part]);
            // NewDoc covers the new-file path separately from OpenDoc, and it must produce the
            // same kind of handler.
            sw.NewDoc(assembly, "assembly template");
            Assert.IsType<AssemblyEventHandler>(addin.OpenDocs[assembly]);

            // Closing one document must remove only that document's handler.
            sw.CloseDoc(part);
            Assert.False(addin.OpenDocs.Contains(part));
            Assert.True(addin.OpenDocs.Contains(assembly));
        }

        [Fact]
        public void UnloadingRemovesTheGroupAndEveryHandler()
        {
            var sw = new SldWorks();
            sw.OpenDoc(new AssemblyDoc("frame.SLDASM"));
            var addin = Load(sw);
            var icons = (string[])Commands(sw).Groups[SwAddin.mainCmdGroupID].IconList;

            // Releasing the COM objects refuses the stand-in's plain objects; all before it is done.
            Record.Exception(() => addin.DisconnectFromSW());

            // Even though disconnecting throws, the group, every handler and the icon files must
            // already be gone by then.
            Assert.Empty(Commands(sw).Groups);
            Assert.Empty(addin.OpenDocs);
            Assert.All(icons, icon => Assert.False(File.Exists(icon)));
            // A document opened after unloading must not be tracked, which shows the application
            // events were detached.
            sw.OpenDoc(new PartDoc("bracket.SLDPRT"));
            Assert.Empty(addin.OpenDocs);
        }

        [Fact]
        public void EnableAssyOnlyForAnActiveAssembly()
        {
            var sw = new SldWorks();
            var addin = Load(sw);
            // With no document open EnableAssy returns 0, and a part also gives 0. Only an active
            // assembly gives 1, while EnableAlways returns 1.
            Assert.Equal(0, addin.EnableAssy());

            sw.OpenDoc(new PartDoc("bracket.SLDPRT"));
            Assert.Equal(0, addin.EnableAssy());

            sw.OpenDoc(new AssemblyDoc("frame.SLDASM"));
            Assert.Equal(1, addin.EnableAssy());
            Assert.Equal(1, addin.EnableAlways());
        }

        [Fact]
        public void DifferingRegistryIDsRebuildTheCommandGroup()
        {
            var sw = new SldWorks();
            // Stored IDs 3, 2, 1, 0 count as matching, so the group keeps its previous version.
            // The three IDs 0, 1, 2 differ, so the next load rebuilds the group with
            // IgnorePreviousVersion set.
            Commands(sw).RegistryIDs[SwAddin.mainCmdGroupID] = new[] { 3, 2, 1, 0 };
            Load(sw);
            Assert.False(Commands(sw).Groups[SwAddin.mainCmdGroupID].IgnorePreviousVersion);

            Commands(sw).RegistryIDs[SwAddin.mainCmdGroupID] = new[] { 0, 1, 2 };
            Load(sw);
            Assert.True(Commands(sw).Groups[SwAddin.mainCmdGroupID].IgnorePreviousVersion);
        }
    }
}
