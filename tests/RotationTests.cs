/*
 * Checks that ApplyTransform drags the selected component, or the component owning a selected
 * face, about that component's origin by the given angle around the given axis. It also checks
 * that nothing is dragged when nothing is selected. Finally, it checks that the About view model
 * prefixes its version and raises its close request.
 */
using System;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace RotatePart.Tests
{
    /// <summary>The rotation through the host, and the About window's view model.</summary>
    public class RotationTests
    {
        /// <summary>
        /// xUnit builds the class once per test, so each test gets a new host with one assembly
        /// open.
        /// </summary>
        private readonly SldWorks sw = new SldWorks();
        private readonly AssemblyDoc assembly = new AssemblyDoc("frame.SLDASM");
        private readonly Component2 component;

        public RotationTests()
        {
            sw.OpenDoc(assembly);
            // The first nine values form an identity rotation and the next three place the origin
            // at (0.1, 0.2, 0.3), the point the rotation center must match below.
            component = new Component2(assembly, new[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0.1, 0.2, 0.3, 1, 0, 0, 0.0 });
            // A second, unselected component at (5, 5, 5) checks that only the selected component
            // is dragged.
            new Component2(assembly, new[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 5, 5, 5, 1, 0, 0, 0.0 });
        }

        [Fact]
        public void SelectedComponentIsDraggedAboutItsOrigin()
        {
            component.Select(false);

            // yCW with 90 degrees must give axis (0, 1, 0) and an angle of pi/2 radians, about
            // 1.5708, compared to 10 decimal places.
            SWxMethods.ApplyTransform(sw, new SwAddin(), RotationDir_e.yCW, 90);

            DragOperator drag = Assert.Single(assembly.Drags);
            Assert.Same(component, Assert.Single(drag.Components));
            MathTransform rotation = Assert.Single(drag.Transforms);
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, (double[])rotation.Center.ArrayData);
            Assert.Equal(new double[] { 0, 1, 0 }, (double[])rotation.Axis.ArrayData);
            Assert.Equal(Math.PI / 2, rotation.Angle, 10);
            Assert.True(drag.Ended);
        }

        [Fact]
        public void SelectedFaceRotatesItsComponentWhichIsSelectedAgain()
        {
            // Only an entity is selected, not the component, so ApplyTransform has to find the
            // owning component from it.
            assembly.SelectionManager.Selected.Add(new Entity(component));

            SWxMethods.ApplyTransform(sw, new SwAddin(), RotationDir_e.xCW, 45);

            DragOperator drag = Assert.Single(assembly.Drags);
            Assert.Same(component, Assert.Single(drag.Components));
            Assert.Equal(new double[] { 1, 0, 0 }, (double[])drag.Transforms[0].Axis.ArrayData);
            Assert.Equal(Math.PI / 4, drag.Transforms[0].Angle, 10);
            // After the drag, the selection holds the component itself instead of the face.
            Assert.Same(component, Assert.Single(assembly.SelectionManager.Selected));
        }

        [Fact]
        public void NothingSelectedDragsNothing()
        {
            SWxMethods.ApplyTransform(sw, new SwAddin(), RotationDir_e.zCW, 90);

            Assert.Empty(assembly.Drags);
        }

        [Fact]
        public void AboutShowsTheVersionWithItsV()
        {
            // The version text gains a leading v, so "2.1.0" becomes "v2.1.0".
            Assert.Equal("v2.1.0", new AboutViewModel("Flip It!", "2.1.0").VersionNumber);
        }

        [Fact]
        public void CloseAboutAsksTheViewToClose()
        {
            var about = new AboutViewModel("Flip It!", "2.1.0");
            bool closeRequested = false;
            about.OnRequestClose += (s, e) => closeRequested = true;

            // Executing the command with a null parameter must be enough to raise OnRequestClose.
            about.CloseAbout.Execute(null);

            Assert.True(closeRequested);
        }
    }
}
