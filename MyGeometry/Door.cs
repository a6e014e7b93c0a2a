/*
 * Models a door as a box set into a wall. Each positioning constructor places the door's two base
 * end points along the wall, measured from the wall's first end point. It then builds a Cuboid
 * from those points using the wall's thickness and the door's height and elevation, and paints
 * every face one colour. UpdateDoor later rebuilds that cuboid and re-projects it under a new
 * transform.
 */
using System.Collections.Generic;
using Tao.OpenGl;

namespace MyGeometry
{
    public class Door
    {
        /// <summary>
        /// Taken from the host wall's cuboid, so the door box is exactly as deep as the wall.
        /// </summary>
        private double thickness;

        public Vector3d location;
        public int belong;
        public int index;
        public Cuboid cuboid;
        public int texture;
        public double width = 0.06;
        public double height = 0.24;
        public double elevation = 0;

        public List<Vertex> vertices = new List<Vertex>();
        public List<Vertex> currVertices = new List<Vertex>();
        /// <summary>
        /// Always filled with two base points by the constructors, and the copy constructor reads
        /// both.
        /// </summary>
        public List<Vertex> endPoints = new List<Vertex>();
        public int kind = 0;

        public Door()
        {
        }
        /// <summary>
        /// Deep copy of the geometry only; door.currVertices must hold at least as many entries as
        /// door.vertices, and door.endPoints at least two.
        /// </summary>
        public Door(Door door)
        {
            this.thickness = door.thickness;
            this.index = door.index;
            this.belong = door.belong;
            this.cuboid = new Cuboid(door.cuboid);
            for (int i = 0; i < door.vertices.Count; i++)
            {
                currVertices.Add(new Vertex(door.currVertices[i]));
                vertices.Add(new Vertex(door.vertices[i]));
            }
            endPoints.Add(new Vertex(door.endPoints[0]));
            endPoints.Add(new Vertex(door.endPoints[1]));
        }
        public Door(Vector3d locate, Wall wall, int belong, int index, Matrix4d mat)
        {
            Vector3d dir = wall.cuboid.direction;
            this.index = index;
            this.belong = belong;
            this.thickness = wall.cuboid.thickness;

            // Projects locate onto the wall's direction, so a point off the wall still lands on
            // its centre line at the matching distance.
            double dist = (locate - wall.endPoints[0].Coord).Dot(dir);
            this.endPoints.Add(new Vertex(wall.endPoints[0].Coord + dist * dir));
            // The far end sits width minus thickness along the wall; with the defaults and a 0.02
            // thick wall that is 0.06 - 0.02 = 0.04.
            this.endPoints.Add(new Vertex(this.endPoints[0].Coord + (width - this.thickness) * dir));

            // Zero vectors are passed for direction and normal here, while the distance-based
            // constructors pass the wall's own.
            this.cuboid = new Cuboid(0, 2, this.index, this.endPoints[0], this.endPoints[1],
                this.thickness, this.height, elevation, new Vector3d(0, 0, 0), new Vector3d(0, 0, 0), mat);
            float[] color = new float[4] {0.8f, 1.0f, 1.0f, 1.0f};
            for (int i = 0; i < this.cuboid.planes.Count; i++)
            {
                Plane plane = this.cuboid.planes[i];
                plane.UpdateColor(color);
            }
        }
        public Door(double dist, Wall wall, int belong, int index, Matrix4d mat, double wid)
        {
            Vector3d dir = wall.direction;
            this.index = index;
            this.belong = belong;
            this.thickness = wall.cuboid.thickness;
            this.endPoints.Add(new Vertex(wall.endPoints[0].Coord + dist * dir));
            // A width of zero or less keeps the default 0.06.
            if (wid>0)
                this.width = wid;
            this.endPoints.Add(new Vertex(this.endPoints[0].Coord + (width - this.thickness) * dir));

            this.cuboid = new Cuboid(0, 2, this.index, this.endPoints[0], this.endPoints[1],
                this.thickness, this.height, elevation, wall.direction, wall.normal, mat);
            float[] color = new float[4] { 0.8f, 1.0f, 1.0f, 1.0f };
            for (int i = 0; i < this.cuboid.planes.Count; i++)
            {
                Plane plane = this.cuboid.planes[i];
                plane.UpdateColor(color);
            }
        }
        public Door(double dist, Wall wall, int belong, int index, Matrix4d mat, double wid, int ends)
        {
            Vector3d dir = wall.direction;
            this.index = index;
            this.belong = belong;
            this.thickness = wall.cuboid.thickness;
            this.endPoints.Add(new Vertex(wall.endPoints[0].Coord + dist * dir));
            if (wid > 0)
                this.width = wid;
            this.endPoints.Add(new Vertex(this.endPoints[0].Coord + (width - this.thickness) * dir));

            this.cuboid = new Cuboid(0, 2, this.index, this.endPoints[0], this.endPoints[1],
                this.thickness, this.height, elevation, wall.direction, wall.normal, mat);
            float[] color = new float[4] { 0.8f, 1.0f, 1.0f, 1.0f };
            for (int i = 0; i < this.cuboid.planes.Count; i++)
            {
                Plane plane = this.cuboid.planes[i];
                plane.UpdateColor(color);
            }
        }
        /// <summary>
        /// The width parameter hides the field, so the far end point uses the argument before the
        /// field is assigned.
        /// </summary>
        public Door(double dist, Wall wall, int belong, int index, Matrix4d mat, double width, double height, double elevation)
        {
            Vector3d dir = wall.direction;
            this.index = index;
            this.belong = belong;
            this.thickness = wall.cuboid.thickness;
            this.endPoints.Add(new Vertex(wall.endPoints[0].Coord + dist * dir));
            this.endPoints.Add(new Vertex(this.endPoints[0].Coord + (width - this.thickness) * dir));
            // Both base points are moved to the requested elevation height before the cuboid is
            // built from them.
            this.endPoints[0].Coord.z = elevation;
            this.endPoints[1].Coord.z = elevation;
            this.width = width;
            this.height = height;
            this.elevation = elevation;
            this.cuboid = new Cuboid(0, 2, this.index, this.endPoints[0], this.endPoints[1],
                this.thickness, this.height, elevation, wall.direction, wall.normal, mat);
            float[] color = new float[4] { 0.8f, 1.0f, 1.0f, 1.0f };
            for (int i = 0; i < this.cuboid.planes.Count; i++)
            {
                Plane plane = this.cuboid.planes[i];
                plane.UpdateColor(color);
            }
        }
        /// <summary>
        /// Rebuilds the base corners, then the upper corners, then their copies transformed by mat,
        /// and refreshes the planes last.
        /// </summary>
        public void UpdateDoor(Matrix4d mat)
        {
            cuboid.SetBaseVertices();
            cuboid.SetUpperVerticesDoor();
            cuboid.UpdateCurrVertices(mat);
            cuboid.UpdatePlane();
        }
    }
}
