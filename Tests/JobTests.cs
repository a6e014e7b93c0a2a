using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MyGeometry;
using Xunit;

namespace SmartLayout.Tests
{
    // One test a job, each started from the form's own buttons, keys and mouse handlers.
    public class JobTests : IDisposable
    {
        readonly FormMain form = Ui.NewForm();
        readonly MeshView view;

        public JobTests()
        {
            view = form.GetMeshView();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        List<List<Room>> Rooms { get { return (List<List<Room>>)Ui.Field(view, "recRooms"); } }
        List<List<Wall>> Walls { get { return (List<List<Wall>>)Ui.Field(view, "walls"); } }
        List<List<Door>> Doors { get { return (List<List<Door>>)Ui.Field(view, "doors"); } }
        List<Vector2d> Bound { get { return ((List<List<Vector2d>>)Ui.Field(view, "bounds"))[0]; } }

        void LaidOut()
        {
            Ui.Click(form, "input_graph");
            Ui.Click(form, "consroom");
        }

        [Fact]
        public void ToolbarActsOnTheFormsView()
        {
            view.CurrentMode = MeshView.EnumOperationMode.Picking;
            Ui.Click(form, "view");
            Assert.Equal(MeshView.EnumOperationMode.Viewing, view.CurrentMode);

            view.currTransformation = new Matrix4d();
            Ui.Click(form, "ThreeD");
            Assert.Equal(MeshView.DisplayMode.ThreeD, view.CurrentDisplay);
            Ui.Click(form, "TwoD");
            Assert.Equal(MeshView.DisplayMode.TwoD, view.CurrentDisplay);
            Assert.Equal(1.0, view.currTransformation[0, 0]);
        }

        [Fact]
        public void LoadGraphGivesTenRoomsInsideTheBoundary()
        {
            Ui.Click(form, "input_graph");
            Assert.Single(Rooms);
            Assert.Equal(new[] { "Entry", "Book", "Bath", "Hall", "Bed_1", "Dining", "Living", "Bed_2", "Kitchen", "Balcony" },
                Rooms[0].Select(r => r.name));
            Assert.Equal(new List<int> { 0, 2, 4, 6 }, Rooms[0][3].conns);
            Assert.Equal(1.2, view.PolygonArea(Bound), 6);
            foreach (Room r in Rooms[0])
                Assert.True(Inside(r.center));
            // each room's box in the graph diagram, and one arrow a connection
            Assert.Equal(10, ((System.Collections.IList)((System.Collections.IList)Ui.Field(view, "graph"))[0]).Count);
            Assert.Equal(2 * 9, ((List<List<Vector2d>>)Ui.Field(view, "arrows"))[0].Count);
        }

        bool Inside(Vector2d p)
        {
            return p.x >= Bound[2].x - 1e-6 && p.x <= Bound[0].x + 1e-6 && p.y >= Bound[0].y - 1e-6 && p.y <= Bound[1].y + 1e-6;
        }

        [Fact]
        public void LayoutTilesTheBoundaryAndDoorsJoinConnectedRooms()
        {
            LaidOut();
            double sum = 0;
            foreach (Room r in Rooms[0])
            {
                sum += view.PolygonArea(r.vertex);
                Assert.All(r.vertex, v => Assert.True(Inside(v)));
                Assert.NotEmpty(r.wallIndices);
            }
            Assert.Equal(view.PolygonArea(Bound), sum, 3);

            // a door on a wall that the two rooms of each type-1 connection share
            for (int i = 0; i < Rooms[0].Count; i++)
            {
                for (int k = 0; k < Rooms[0][i].conns.Count; k++)
                {
                    int j = Rooms[0][i].conns[k];
                    List<int> shared = Rooms[0][i].wallIndices.Intersect(Rooms[0][j].wallIndices).ToList();
                    if (j < i || Rooms[0][i].types[k] != 1 || shared.Count == 0)
                        continue;
                    Assert.Contains(Doors[0], d => shared.Contains(d.belong));
                }
            }
        }
    }
}
