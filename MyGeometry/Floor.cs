/*
 * Builds a floor polygon from a room's walls and keeps two copies of its corners: one in model
 * space and one transformed by a matrix. The floor is drawn as one coloured Plane over those
 * corners.
 */
using System.Collections.Generic;
using Tao.OpenGl;

namespace MyGeometry
{
    public class Floor
    {
        public Plane plane;
        public List<Vertex> vertices = new List<Vertex>();
        public List<Vertex> currVertices = new List<Vertex>();
        public float[] color = new float[4] { 0.8f, 0.5f, 0.3f, 0.8f };
        public Floor(Room room, Matrix4d mat)
        {
            int i;

            Vector3d coord;
            Cuboid cuboid;
            this.vertices = new List<Vertex>();
            this.currVertices = new List<Vertex>();
            // Takes the first cuboid vertex of each wall as a floor corner, so the corners follow
            // wall order.
            for (i = 0; i < room.walls.Count; i++)
            {
                cuboid = room.walls[i].cuboid;
                coord = cuboid.vertices[0].Coord;
                this.vertices.Add(new Vertex(coord));
            }
            for (i = 0; i < vertices.Count; i++)
            {
                // Treats each corner as a point (w = 1), so translation in mat applies.
                coord = (mat * (new Vector4d(vertices[i].Coord, 1))).ToVector3d();
                currVertices.Add(new Vertex(coord));
            }
            this.plane = new Plane(vertices, currVertices);
            this.plane.UpdateColor(color);

        }
        public void UpdateFloor(Room room, Matrix4d mat)
        {
            int i;

            Vector3d coord;
            Cuboid cuboid;
            // Assumes exactly four walls, and vertices and currVertices must already hold four
            // entries because they are updated in place.
            int nWalls = 4;
            for (i = 0; i < nWalls; i++)
            {
                cuboid = room.walls[i].cuboid;
                // Wraps to the previous wall; for i = 0 this is wall (0 - 1 + 4) % 4 = 3.
                double pThick = room.walls[(i - 1 + nWalls) % nWalls].cuboid.thickness;
                // Moves the wall's start point half its own thickness against its normal and half
                // the previous wall's thickness along its direction.
                coord = cuboid.endPoints[0].Coord - cuboid.normal * cuboid.thickness / 2 + cuboid.direction * pThick / 2;
                vertices[i].Coord = coord;
            }
            for (i = 0; i < vertices.Count; i++)
            {
                coord = (mat * (new Vector4d(vertices[i].Coord, 1))).ToVector3d();
                currVertices[i].Coord = coord;
            }
        }
        public void UpdateCurrVertices(Matrix4d mat)
        {
            Vector3d coord;
            // Allocates fresh Vertex objects instead of updating in place as UpdateFloor does.
            currVertices = new List<Vertex>();
            for (int i = 0; i < vertices.Count; i++)
            {
                coord = (mat * (new Vector4d(vertices[i].Coord, 1))).ToVector3d();
                currVertices.Add(new Vertex(coord));
            }
        }
    }
}
