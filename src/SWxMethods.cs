/*
 * Value type pairing a URL string with raw image bytes.
 */
using System;
using System.Linq;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using SolidWorksTools.File;

using Notifications.Wpf;

namespace RotatePart
{
    public static class SWxMethods
    {
        /// <summary>
        /// Gets the component's matrix.
        /// </summary>
        private static double[] GetCurrentTransform(ISldWorks swApp)
        {
            // With no selected component, these 16 zeros are returned unchanged.
            double[] xform = new double[16];
            Component2 swComp;
            MathTransform swXform;
            double[] xformData;

            swComp = GetSelectedComponent(swApp);

            if (swComp == null)
                return xform;

            swXform = (MathTransform)swComp.Transform2;
            xformData = (double[])swXform.ArrayData;

            xform = xformData;

            return xform;
        }

        public static void ApplyTransform(ISldWorks swApp, SwAddin swAddin, RotationDir_e rotation, double angle)
        {
            // The active document must be an assembly, or this cast throws.
            AssemblyDoc doc = (AssemblyDoc)swApp.ActiveDoc;
            Component2 component = GetSelectedComponent(swApp);

            if (component == null)
                return;

            if (component.IsFixed() || component.GetConstrainedStatus() == (int)swConstrainedStatus_e.swFullyConstrained || component.GetConstrainedStatus() == (int)swConstrainedStatus_e.swOverConstrained)
            {
                HelperMethods.ShowToast(swAddin.AppName, "Unable to rotate fully constrained components", NotificationType.Warning);
                return;
            }
            else if (component.IsSuppressed())
            {
                HelperMethods.ShowToast(swAddin.AppName, "Unable to rotate suppressed components", NotificationType.Warning);
                return;
            }

            double[] xform = GetCurrentTransform(swApp);
            // Elements 9 to 11 of the transform array hold the translation, the component's origin
            // in assembly space, so the axis passes through that point.
            double[] pt = { xform[9], xform[10], xform[11] };
            double[] vec = new double[3] { 0, 0, 0 };

            if (rotation == RotationDir_e.xCW)
                vec[0] = 1;
            else if (rotation == RotationDir_e.yCW)
                vec[1] = 1;
            else if (rotation == RotationDir_e.zCW)
                vec[2] = 1;

            MathUtility math = swApp.GetMathUtility();
            MathPoint center = math.CreatePoint(pt);
            MathVector axis = math.CreateVector(vec);
            // The angle is given in degrees, so 90 becomes 90 × π / 180 ≈ 1.5708 radians.
            MathTransform transform = math.CreateTransformRotateAxis(center, axis, angle * Math.PI / 180);

            DragOperator drag = doc.GetDragOperator();
            drag.AddComponent(component, false);

            // With collision and clearance checks off, contact with other parts does not stop the
            // move.
            drag.CollisionDetectionEnabled = false;
            drag.DynamicClearanceEnabled = false;

            drag.TransformType = 1;
            drag.DragMode = 2;
            drag.GraphicsRedrawEnabled = true;

            drag.BeginDrag();
            drag.Drag(transform);
            drag.EndDrag();

            // Selecting with append false leaves this component as the only selection, so a
            // following call finds it again.
            component.Select(false);
        }

        private static Component2 GetSelectedComponent(ISldWorks swApp)
        {
            ModelDoc2 doc = (ModelDoc2)swApp.ActiveDoc;
            AssemblyDoc swAssy = (AssemblyDoc)doc;
            SelectionMgr selMan = (SelectionMgr)doc.SelectionManager;

            Component2 component = null;
            try
            {
                // Index 1 with mark -1 takes the first selected item; a face or edge fails this
                // cast and falls through to the entity path.
                component = (Component2)selMan.GetSelectedObject6(1, -1);
            }
            catch (Exception)
            {
            }

            if (component != null)
                return component;

            try
            {
                // A selected entity resolves to its owning component; if this also fails, null is
                // returned.
                Entity selEnt = (Entity)selMan.GetSelectedObject6(1, -1);
                component = (Component2)selEnt.GetComponent();
            }
            catch (Exception)
            {

            }

            return component;
        }
    }
}
