using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MyGeometry;

// Windows Forms and the GL contexts belong to one thread: the tests take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SmartLayout.Tests
{
    // Drives FormMain as a user does: through its toolbar buttons' click handlers and the view's
    // mouse handlers. Program.Main keeps the form for Program's helpers; so does NewForm.
    static class Ui
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        public static FormMain NewForm()
        {
            FormMain form = new FormMain();
            typeof(FormMain).Assembly.GetType("SmartLayout.Program").GetField("formMain", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, form);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, Any).GetValue(owner);
        }

        public static void Click(FormMain form, string button)
        {
            object b = Field(form, button);
            if (b is ToolStripButton)
                ((ToolStripButton)b).PerformClick();
            else
                ((Button)b).PerformClick();
            Application.DoEvents();
        }

        // Where a model point shows in the view, in mouse coordinates.
        public static Point ScreenOf(MeshView view, Vector3d p)
        {
            view.ObtainGLProjector();
            Vector3d s = ((OpenGLProjector)Field(view, "glProjector")).Project(p);
            return new Point((int)System.Math.Round(s.x), view.Height - (int)System.Math.Round(s.y));
        }

        // handler: "OnMouseDown", "OnMouseMove" or "OnMouseUp"
        public static void Mouse(MeshView view, string handler, MouseButtons button, Point at)
        {
            typeof(Control).GetMethod(handler, Any).Invoke(view, new object[] { new MouseEventArgs(button, 1, at.X, at.Y, 0) });
        }

        public static void Drag(MeshView view, MouseButtons button, Point from, Point to)
        {
            Mouse(view, "OnMouseDown", button, from);
            Mouse(view, "OnMouseMove", button, new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2));
            Mouse(view, "OnMouseMove", button, to);
            Mouse(view, "OnMouseUp", button, to);
        }
    }
}
