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
}
}
