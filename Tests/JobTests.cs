using System.Collections.Generic;
using MyGeometry;
using Xunit;

namespace SmartLayout.Tests
{
    public class JobTests
    {
        [Fact]
        public void LoadGraphThenLayout()
        {
            FormMain form = Ui.NewForm();
            MeshView view = form.GetMeshView();
            Ui.Click(form, "input_graph");
            Ui.Click(form, "consroom");
            form.Close();
        }
    }
}
