using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SmartLayout.Tests
{
    // The rules the jobs rest on, from the laid-out preset.
    public class RuleTests : IDisposable
    {
        readonly FormMain form = Ui.NewForm();
        readonly MeshView view;

        public RuleTests()
        {
            view = form.GetMeshView();
            Ui.Click(form, "input_graph");
            Ui.Click(form, "consroom");
        }

        public void Dispose()
        {
            form.Dispose();
        }

        [Fact]
        public void GlobalOptimLoosensConstraintsThatCannotBeMetUntilTheSolverConverges()
        {
            view.GetNeighborsOnAFloor(0);
            List<int>[] neigbs = (List<int>[])Ui.Field(view, "neigbs");
            // rooms 0 and 1 each on the left of the other: with sides of at least 0.05 this holds
            // only once the tolerance has grown past 0.05
            neigbs[0].Add(1);
            neigbs[4].Add(0);
            typeof(MeshView).GetField("minLenOfWall", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, 0.05);

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                view.GlobalOptim(0, false);
            }
            finally
            {
                Console.SetOut(console);
            }

            // GlobalOptim prints the solver's termination type after each pass
            List<int> passes = output.ToString().Split('\n').Select(l => l.Trim())
                .Where(l => l.Length > 0 && l.All(c => char.IsDigit(c) || c == '-')).Select(int.Parse).ToList();
            Assert.True(passes.Count > 1);
            Assert.All(passes.Take(passes.Count - 1), t => Assert.True(t < 0));
            Assert.True(passes.Last() >= 0);
        }
    
        [Fact]
        public void APresetOfTwoFloorsGetsOneOutlineAFloorSideBySide()
        {
            view.numFloor = 2;
            view.Input(2, 2);
            List<List<MyGeometry.Vector2d>> bounds = (List<List<MyGeometry.Vector2d>>)Ui.Field(view, "bounds");
            List<List<MyGeometry.Room>> rooms = (List<List<MyGeometry.Room>>)Ui.Field(view, "recRooms");
            Assert.Equal(2, bounds.Count);
            Assert.Equal(2, rooms.Count);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(bounds[0][i].x + 1.2, bounds[1][i].x, 9);
                Assert.Equal(bounds[0][i].y, bounds[1][i].y, 9);
            }
            Assert.Equal(bounds[1][0].x - bounds[1][2].x, ((double[,])Ui.Field(view, "blimits"))[1, 2] - ((double[,])Ui.Field(view, "blimits"))[1, 0], 9);
            // every room of the upper floor starts at that floor's centre
            Assert.All(rooms[1], r => Assert.Equal(1.2, r.center.x, 9));
        }

        [Fact]
        public void SnappingMovesARoomOntoTheStairAndNeverTheStair()
        {
            view.numFloor = 2;
            view.Input(2, 2);
            view.RoomLayout();
            List<MyGeometry.Room> rooms = ((List<List<MyGeometry.Room>>)Ui.Field(view, "recRooms"))[0];
            MyGeometry.Room stair = rooms.First(r => r.name == "Stair");
            MyGeometry.Room dining = rooms.First(r => r.name == "Dining");
            List<MyGeometry.Vector2d> before = stair.vertex.ToList();
            // Dining's right side, on the stair's left side, pushed 0.02 into the stair
            Assert.Equal(stair.vertex[2].x, dining.vertex[1].x, 9);
            for (int k = 0; k < 2; k++)
                dining.vertex[k] = new MyGeometry.Vector2d(dining.vertex[k].x + 0.02, dining.vertex[k].y);

            view.SnapRoomWall(0, 0.05);

            Assert.Equal(before, stair.vertex);
            Assert.Equal(stair.vertex[2].x, dining.vertex[1].x, 9);
        }

        [Fact]
        public void RoomsSharingPartOfAnEdgeAreConnectedEitherWay()
        {
            List<MyGeometry.Room> rooms = ((List<List<MyGeometry.Room>>)Ui.Field(view, "recRooms"))[0];
            // corners in the rooms' order: bottom-right, top-right, top-left, bottom-left; room 1
            // stands on the middle of room 0's top edge
            rooms[0].vertex = new List<MyGeometry.Vector2d> { new MyGeometry.Vector2d(2, 0), new MyGeometry.Vector2d(2, 1), new MyGeometry.Vector2d(0, 1), new MyGeometry.Vector2d(0, 0) };
            rooms[1].vertex = new List<MyGeometry.Vector2d> { new MyGeometry.Vector2d(1, 1), new MyGeometry.Vector2d(1, 1.5), new MyGeometry.Vector2d(0.5, 1.5), new MyGeometry.Vector2d(0.5, 1) };
            Assert.True(view.Connected(0, 0, 1));
            Assert.True(view.Connected(0, 1, 0));
        }

        [Fact]
        public void MovingOneEndOfAWallStretchesItsFootprintAtThatEndOnly()
        {
            List<MyGeometry.Wall> walls = ((List<List<MyGeometry.Wall>>)Ui.Field(view, "walls"))[0];
            int j = walls.FindIndex(w => Math.Abs(w.direction.y) < 1e-6);
            MyGeometry.Wall wall = walls[j];
            // a drag of an inner wall begins: MoveWall makes floor 0 active and sets up the lists
            // that UpdateRelatedWall fills
            Ui.Click(form, "moveWall");
            MyGeometry.Wall inner = walls.First(w => Math.Abs(w.direction.x) < 1e-6 && !view.OnBoundary(0,
                new MyGeometry.Vector2d(w.endPoints[0].Coord.x, w.endPoints[0].Coord.y), new MyGeometry.Vector2d(w.endPoints[1].Coord.x, w.endPoints[1].Coord.y)));
            System.Drawing.Point at = Ui.ScreenOf(view, (inner.endPoints[0].Coord + inner.endPoints[1].Coord) / 2);
            Ui.Mouse(view, "OnMouseMove", System.Windows.Forms.MouseButtons.None, at);
            Ui.Mouse(view, "OnMouseDown", System.Windows.Forms.MouseButtons.Left, at);
            Ui.Mouse(view, "OnMouseMove", System.Windows.Forms.MouseButtons.Left, at);
            int p = wall.endPoints[1].Coord.x < wall.endPoints[0].Coord.x ? 1 : 0;
            double end = wall.endPoints[p].Coord.x, far = wall.endPoints[1 - p].Coord.x;
            List<double> xs = wall.cuboid.planeVertices.Select(v => v.Coord.x).ToList();

            // the left end of a wall along x moves 0.03 further left, as a drag to the left does
            view.UpdateRelatedWall(j, p, new MyGeometry.Vector3d(-1, 0, 0), end - 0.03);

            for (int i = 0; i < xs.Count; i++)
            {
                bool atEnd = Math.Abs(xs[i] - end) < Math.Abs(xs[i] - far);
                Assert.Equal(atEnd ? xs[i] - 0.03 : xs[i], wall.cuboid.planeVertices[i].Coord.x, 9);
            }
        }
}
}
