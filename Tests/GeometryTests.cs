/*
 * Checks MyGeometry's Cuboid, Wall and Room against values worked out by hand. Each test builds
 * one object from fixed points and sizes, then asserts on its public fields, comparing doubles to
 * six decimal places.
 */
using System.Collections.Generic;
using MyGeometry;
using Xunit;

namespace SmartLayout.Tests
{
    // MyGeometry's own rules: walls, their cuboids and rooms built from known points.
    public class GeometryTests
    {
        [Fact]
        public void DoorCuboidHasTheCornersAndFacesItsCommentsGive()
        {
            // label 2: a door block, its top ring raised from the base ring by the height
            Cuboid c = new Cuboid(0, 2, 0, new Vertex(0, 0, 0), new Vertex(4, 0, 0), 0.2, 1.0, 0.1,
                new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), Matrix4d.IdentityMatrix());

            Assert.Equal(8, c.vertices.Count);
            // The base ring reaches 0.1 past the endpoints (0,0) and (4,0) on every side, so x
            // runs from -0.1 to 4.1 and y from -0.1 to 0.1.
            double[,] expected = { { -0.1, -0.1 }, { -0.1, 0.1 }, { 4.1, 0.1 }, { 4.1, -0.1 } };
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(expected[i, 0], c.vertices[i].Coord.x, 6);
                Assert.Equal(expected[i, 1], c.vertices[i].Coord.y, 6);
                Assert.Equal(0.1, c.vertices[i].Coord.z, 6);
                // Top corner i + 4 sits over base corner i, 1.0 higher (z 0.1 to 1.1).
                Assert.Equal(1.1, c.vertices[i + 4].Coord.z, 6);
            }
            // base, top and four sides; side 3 closes the ring as {3, 0, 4, 7}
            Assert.Equal(6, c.planes.Count);
            // Assert.Same requires the face to hold the cuboid's own vertex objects, not equal
            // copies.
            Assert.Same(c.vertices[3], c.planes[5].vertices[0]);
            Assert.Same(c.vertices[0], c.planes[5].vertices[1]);
            Assert.Same(c.vertices[7], c.planes[5].vertices[3]);
            // Width is the endpoint distance 4, not the 4.2 span of the corners.
            Assert.Equal(4.0, c.width, 6);
        }

        [Fact]
        public void WallTypeAndNormalFollowTheEndpoints()
        {
            Wall up = new Wall(new Vertex(0, 0, 0), new Vertex(0, 5, 0));
            Assert.Equal(0, up.type);
            Assert.Equal(-1, up.normal.x, 6);
            Wall left = new Wall(new Vertex(5, 0, 0), new Vertex(0, 0, 0));
            Assert.Equal(3, left.type);
            Assert.Equal(-1, left.normal.y, 6);
            Assert.Equal(-1, left.direction.x, 6);
        }

        [Fact]
        public void RoomCornersRunCounterClockwiseAroundItsCentre()
        {
            // Area 0.08 is 0.4 * 0.2 and asratio 2.0 is 0.4 / 0.2. Corner 0 is the centre plus
            // (0.1, -0.2), and corner 2 is the centre minus it.
            Room room = new Room("Bath", new Vector2d(1, 2), 0.4, 0.2, new List<int> { 3 }, new List<int> { 1 });
            Assert.Equal(0.08, room.area, 6);
            Assert.Equal(2.0, room.asratio, 6);
            Assert.Equal(1.1, room.vertex[0].x, 6);
            Assert.Equal(1.8, room.vertex[0].y, 6);
            Assert.Equal(0.9, room.vertex[2].x, 6);
            Assert.Equal(2.2, room.vertex[2].y, 6);
        }
    }
}
