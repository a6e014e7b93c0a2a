/*
 * Runs each job as a user would, through FormMain's buttons and MeshView's mouse handlers, then
 * reads the view's private lists by reflection to check what the job left behind. xUnit builds a
 * new instance for each test, so every test gets its own shown form, and Dispose closes it. Most
 * tests first call LaidOut, which loads the preset graph and then lays out the rooms, in that
 * order. The properties below fetch their field again on each access, so they see a list that a
 * job has replaced.
 */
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

        /// <summary>
        /// Each outer list is indexed by floor; these tests only use floor 0.
        /// </summary>
        List<List<Room>> Rooms { get { return (List<List<Room>>)Ui.Field(view, "recRooms"); } }
        List<List<Wall>> Walls { get { return (List<List<Wall>>)Ui.Field(view, "walls"); } }
        List<List<Door>> Doors { get { return (List<List<Door>>)Ui.Field(view, "doors"); } }
        /// <summary>
        /// Inside reads this polygon as a box: corner 0 gives the largest x and the smallest y,
        /// corner 1 the largest y, and corner 2 the smallest x.
        /// </summary>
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

            // The matrix is replaced before the switch back to 2D, so the check on [0, 0] reads
            // whatever the TwoD handler leaves in the transformation.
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
            // Room 3 is Hall, so Hall connects to Entry (0), Bath (2), Bed_1 (4) and Living (6).
            Assert.Equal(new List<int> { 0, 2, 4, 6 }, Rooms[0][3].conns);
            // The preset boundary's area is 1.2, checked to 6 decimals.
            Assert.Equal(1.2, view.PolygonArea(Bound), 6);
            foreach (Room r in Rooms[0])
                Assert.True(Inside(r.center));
            // each room's box in the graph diagram, and one arrow a connection
            Assert.Equal(10, ((System.Collections.IList)((System.Collections.IList)Ui.Field(view, "graph"))[0]).Count);
            // 18 entries, two for each of nine arrows.
            Assert.Equal(2 * 9, ((List<List<Vector2d>>)Ui.Field(view, "arrows"))[0].Count);
        }

        bool Inside(Vector2d p)
        {
            // The 1e-6 slack lets points lying on the boundary count as inside.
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
            // The room areas must add up to the boundary's area to 3 decimals, while every room
            // vertex stays inside the boundary.
            Assert.Equal(view.PolygonArea(Bound), sum, 3);

            // a door on a wall that the two rooms of each type-1 connection share
            for (int i = 0; i < Rooms[0].Count; i++)
            {
                for (int k = 0; k < Rooms[0][i].conns.Count; k++)
                {
                    int j = Rooms[0][i].conns[k];
                    List<int> shared = Rooms[0][i].wallIndices.Intersect(Rooms[0][j].wallIndices).ToList();
                    // Skips pairs already seen from the lower index (j < i), connections whose
                    // type is not 1, and rooms that share no wall.
                    if (j < i || Rooms[0][i].types[k] != 1 || shared.Count == 0)
                        continue;
                    // A door's belong must be one of the walls the two rooms share.
                    Assert.Contains(Doors[0], d => shared.Contains(d.belong));
                }
            }
        }
    
        Vector3d Middle(Wall w)
        {
            // The wall's midpoint in model coordinates; the drag grabs the wall here on screen.
            return (w.endPoints[0].Coord + w.endPoints[1].Coord) / 2;
        }

        [Fact]
        public void DraggingAnInnerWallMovesItsRoomsAndLeavesNoGapOrOverlap()
        {
            LaidOut();
            Ui.Click(form, "moveWall");
            Assert.Equal(MeshView.EnumOperationMode.MoveWall, view.CurrentMode);

            // Picks the first wall whose direction has no x part and whose ends are not on floor
            // 0's boundary, that is, an inner wall. If there is none, FindIndex gives -1 and the
            // indexing below throws.
            int j = Walls[0].FindIndex(w => Math.Abs(w.direction.x) < 1e-6 && !view.OnBoundary(0,
                new Vector2d(w.endPoints[0].Coord.x, w.endPoints[0].Coord.y), new Vector2d(w.endPoints[1].Coord.x, w.endPoints[1].Coord.y)));
            List<string> beside = Rooms[0].Where(r => r.wallIndices.Contains(j)).Select(r => r.name).ToList();
            Dictionary<string, double> before = Rooms[0].ToDictionary(r => r.name, r => r.center.x);
            System.Drawing.Point at = Ui.ScreenOf(view, Middle(Walls[0][j]));

            // The hover without a button comes first so the view can record the wall under the
            // mouse; the next line checks that it stored j in moveCuboid[1].
            Ui.Mouse(view, "OnMouseMove", MouseButtons.None, at);
            Assert.Equal(j, ((int[])Ui.Field(view, "moveCuboid"))[1]);
            // Ui.Drag presses, moves to the midpoint, moves to the end and releases, so this is a
            // 30-pixel drag to the left.
            Ui.Drag(view, MouseButtons.Left, at, new System.Drawing.Point(at.X - 30, at.Y));

            Assert.Equal(2, beside.Count);
            // Each of the two rooms beside the wall must have its centre x changed, compared at 3
            // decimals.
            Assert.All(beside, name => Assert.NotEqual(before[name], Rooms[0].First(r => r.name == name).center.x, 3));
            Assert.NotEmpty(Walls[0]);
            Assert.False(view.FindInsideGaps(0));
            Assert.False(view.FindOverlaps(0, 1));
        }

        [Fact]
        public void TwoClicksSwitchTwoRoomsOfAFloor()
        {
            LaidOut();
            view.isOpt = false;
            Ui.Click(form, "switchrooms");
            // The checks below read these same Room objects, so they pass only if the switch
            // changes the fields of these objects.
            Room bath = Rooms[0].First(r => r.name == "Bath"), bed = Rooms[0].First(r => r.name == "Bed_1");
            int bathIndex = Rooms[0].IndexOf(bath), bedIndex = Rooms[0].IndexOf(bed);
            Vector2d bathCentre = bath.center, bedCentre = bed.center;
            // Sizes are captured too: the switch must swap lengths and widths along with the
            // centres.
            double bathLength = bath.length, bedWidth = bed.width;
            List<int> bathWalls = new List<int>(bath.wallIndices);

            // A press and release at Bath's centre, then the same at Bed_1's centre.
            foreach (Room r in new[] { bath, bed })
            {
                System.Drawing.Point at = Ui.ScreenOf(view, new Vector3d(r.center.x, r.center.y, 0));
                Ui.Mouse(view, "OnMouseDown", MouseButtons.Left, at);
                Ui.Mouse(view, "OnMouseUp", MouseButtons.Left, at);
            }

            Assert.Equal(bedCentre.x, bath.center.x, 9);
            Assert.Equal(bedCentre.y, bath.center.y, 9);
            Assert.Equal(bathCentre.x, bed.center.x, 9);
            Assert.Equal(bathLength, bed.length, 9);
            Assert.Equal(bedWidth, bath.width, 9);
            // Every wall that bounded Bath before the switch must now list Bed_1's index.
            Assert.All(bathWalls, w => Assert.Contains(bedIndex, Walls[0][w].roomIndices));
        }

        [Fact]
        public void ViewToolRotatesThe3DViewOnRelease()
        {
            Ui.Click(form, "ThreeD");
            Ui.Click(form, "view");
            System.Drawing.Point centre = new System.Drawing.Point(view.Width / 2, view.Height / 2);
            // An 80-pixel drag to the right from the middle of the view.
            Ui.Drag(view, MouseButtons.Left, centre, new System.Drawing.Point(centre.X + 80, centre.Y));

            Matrix4d m = view.currTransformation;
            // a rotation: orthonormal rows, determinant 1, no translation, and not the identity
            for (int r = 0; r < 3; r++)
            {
                Vector3d row = new Vector3d(m[r, 0], m[r, 1], m[r, 2]);
                // Each of the first three rows has unit length and a zero in the fourth column.
                Assert.Equal(1.0, row.Length(), 6);
                Assert.Equal(0.0, m[r, 3], 9);
            }
            Vector3d x = new Vector3d(m[0, 0], m[0, 1], m[0, 2]), y = new Vector3d(m[1, 0], m[1, 1], m[1, 2]);
            Assert.Equal(0.0, x.Dot(y), 6);
            // x cross y dotted with the third row equals 1 only for a right-handed orthonormal
            // frame, which means determinant 1.
            Assert.Equal(1.0, x.Cross(y).Dot(new Vector3d(m[2, 0], m[2, 1], m[2, 2])), 6);
            // An [0, 0] entry below 0.999 shows the drag turned the view away from the identity.
            Assert.True(m[0, 0] < 0.999);
        }

        /// <summary>
        /// The OFF text declares 4 vertices and 2 triangles. The OBJ text has 5 vertices, a quad
        /// and a triangle; 3 faces are expected, so the quad counts as two triangles, and FaceIndex
        /// holds 9 entries.
        /// </summary>
        [Theory]
        [InlineData("off", "OFF\n4 2 0\n0 0 0\n1 0 0\n1 1 0\n0 1 0\n3 0 1 2\n3 0 2 3\n", 4, 2)]
        [InlineData("obj", "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nf 1 2 3 4\nf 1 2 5\n", 5, 3)]
        public void MeshFileLoadsIntoARecordAndIsDrawn(string suffix, string text, int vertices, int faces)
        {
            // the steps of FormMain.LoadMesh after its file dialog
            Mesh mesh = new Mesh(new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(text))), suffix);
            MeshRecord rec = new MeshRecord(mesh);
            view.meshes.Add(rec);
            view.MeshRecord = rec;
            form.AddTabObject(rec);
            view.Refresh();

            Assert.Equal(vertices, view.MeshRecord.Mesh.VertexCount);
            Assert.Equal(faces, view.MeshRecord.Mesh.FaceCount);
            // Three vertex indices for each triangle.
            Assert.Equal(faces * 3, mesh.FaceIndex.Length);
        }

        [Fact]
        public void SavedCameraLoadsBackTheSameTransformation()
        {
            // An off-diagonal entry and a translation entry are set, so the round trip checks more
            // than the identity.
            Matrix4d m = Matrix4d.IdentityMatrix();
            m[0, 1] = 0.25;
            m[2, 3] = -1.5;
            view.currTransformation = m;
            MemoryStream file = new MemoryStream();
            StreamWriter w = new StreamWriter(file);
            view.SaveTransformationMatrix(w);
            // The writer is flushed before the stream is read, and the view is reset to the
            // identity so that only the load can restore m.
            w.Flush();
            view.currTransformation = Matrix4d.IdentityMatrix();
            file.Position = 0;
            view.LoadTransformationMatrix(new StreamReader(file));
            // The comparison is exact, with no precision given, so the saved text must keep every
            // digit; 0.25 and -1.5 are exact in binary.
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    Assert.Equal(m[r, c], view.currTransformation[r, c]);
        }

        [Fact]
        public void CastingConcretesSplitsTheWallsAndReportsThePieces()
        {
            LaidOut();
            Ui.Click(form, "slabs");
            // Casting the slabs also switches the view to 3D, and Dismatch must return -1.
            Assert.Equal(MeshView.DisplayMode.ThreeD, view.CurrentDisplay);
            Assert.Equal(-1, view.Dismatch());
            int pieces = 0;
            foreach (Wall w in Walls[0])
            {
                Assert.NotEmpty(w.casts);
                // every piece is counted once, under the block size it was cut from
                Assert.Equal(w.casts.Count, w.slabType.Sum());
                pieces += w.casts.Count;
            }
            string report = ((TextBox)Ui.Field(form, "textBoxOutputText")).Lines.First(l => l.StartsWith("Precast pieces per block type: "));
            // The report line reads "Precast pieces per block type: " followed by comma-separated
            // counts. It must hold twice as many counts as there are block types, and the first
            // blocks.Length counts must add up to all the pieces on the walls.
            int[] counts = report.Substring(report.IndexOf(':') + 1).Split(',').Select(int.Parse).ToArray();
            Assert.Equal(2 * view.blocks.Length, counts.Length);
            Assert.Equal(pieces, counts.Take(view.blocks.Length).Sum());

            // "move a wall" in 3D is Selection: a click picks the piece under the mouse
            Ui.Click(form, "moveWall");
            Assert.Equal(MeshView.EnumOperationMode.Selection, view.CurrentMode);
            // a click beside the building picks nothing
            Ui.Mouse(view, "OnMouseDown", MouseButtons.Left, new System.Drawing.Point(2, 2));
            Ui.Mouse(view, "OnMouseUp", MouseButtons.Left, new System.Drawing.Point(2, 2));
            Assert.Empty((List<int[]>)Ui.Field(view, "pickCasts"));
            // the piece nearest the eye with its middle in view: nothing lies in front of it
            view.ObtainGLProjector();
            OpenGLProjector projector = (OpenGLProjector)Ui.Field(view, "glProjector");
            int k = -1, c = -1;
            double nearest = double.MaxValue;
            System.Drawing.Point at = System.Drawing.Point.Empty;
            for (int i = 0; i < Walls[0].Count; i++)
                for (int j = 0; j < Walls[0][i].casts.Count; j++)
                {
                    Plane cast = Walls[0][i].casts[j];
                    Vector3d middle = new Vector3d();
                    foreach (Vertex v in cast.vertices)
                        middle += v.Coord / cast.vertices.Count;
                    System.Drawing.Point p = Ui.ScreenOf(view, middle);
                    // Depth is the mean projected z of the piece's vertices; the smallest depth is
                    // taken as the nearest to the eye.
                    double depth = cast.vertices.Average(v => projector.Project(v.Coord).z);
                    // Only pieces whose middle falls inside the view's client area are candidates.
                    if (view.ClientRectangle.Contains(p) && depth < nearest)
                    {
                        nearest = depth;
                        k = i;
                        c = j;
                        at = p;
                    }
                }
            Ui.Mouse(view, "OnMouseDown", MouseButtons.Left, at);
            Ui.Mouse(view, "OnMouseUp", MouseButtons.Left, at);
            int[] picked = ((List<int[]>)Ui.Field(view, "pickCasts")).Single();
            // A pick is stored as {floor, wall index, piece index}.
            Assert.Equal(new[] { 0, k, c }, picked);
        }
}
}
