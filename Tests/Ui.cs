using System.Reflection;
using System.Windows.Forms;

namespace SmartLayout.Tests
{
    // Drives FormMain as a user does: through its toolbar buttons' own click handlers.
    static class Ui
    {
        public static FormMain NewForm()
        {
            FormMain form = new FormMain();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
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
    }
}
