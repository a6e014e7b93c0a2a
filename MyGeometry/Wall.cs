using System;
using System.Collections.Generic;

namespace MyGeometry
{
    //! Kinds of node a Wall's tag names: a plain wall, or the wall piece that holds a door
    public enum NodeType
    {
        Wall = 0,
        Door = 1
    }

    //! This is a Wall node object
    /*! We represent each wall as Wall node and represent each wall by two endpoints, thickness, height and elevation.
     * We use the WALLTYPE enumeration for different kinds of walls. Each wall is denoted by its index in the walls vector.*/
    public class Wall
    {
        public List<Vertex> endPoints = new List<Vertex>();

        public List<Vertex> vertices = new List<Vertex>();
        public List<Vertex> currVertices = new List<Vertex>();
        public Cuboid cuboid;
        public int texture;//node index
        public List<Door> doors=new List<Door>();//children doors
        public int tag;//tag of texture
        public double width;
        public double height;
        public double elevation;
        public int[] slabType;
        
        public int num_front_cast = 0;
        public List<Plane> casts = new List<Plane>();
        public List<int> castType = new List<int>();
        public List<Vector3d> castVerts = new List<Vector3d>();
        public List<List<Plane>> castPlanes = new List<List<Plane>>();
        public List<int> roomIndices;
        public int type;
        public int label = 1;
        public int index;
        public int cuboidIndex;
        public bool[] visit_h= new bool[2];
        public bool[] visit_v= new bool[2];
        public bool[] special = new bool[2];
        public bool open = false;

        public Vector3d direction;
        public Vector3d normal;

        public int[] vertexType = new int[2];

        //! Kinds of walls relative to their neighbours
        public enum WALLTYPE
        {
            /// <summary>
            /// These values are stored in Cuboid.kind and compared in Room when walls around doors
            /// are reclassified. There is no member with value 4.
            /// </summary>
            Counter = 1,
            Parallell = 2,
            Gap = 3,
            Parallell_C = 5
        }
        
        /*! General constructor, which takes one wall as parameter
        */
        public Wall(Wall wall)
        {
            // Endpoints, cuboid and doors are deep-copied, and room indices are copied value by
            // value. direction, normal, type and vertexType are not copied.
            endPoints.Add(new Vertex(wall.endPoints[0]));
            endPoints.Add(new Vertex(wall.endPoints[1]));
            
            cuboid = new Cuboid(wall.cuboid);
            tag = wall.tag;
            width = wall.width;
            height = wall.height;
            elevation = wall.elevation;
            index = wall.index;
            open = wall.open;
            cuboidIndex = wall.cuboidIndex;
            for (int i = 0; i < wall.doors.Count; i++)
                doors.Add(new Door(wall.doors[i]));
            roomIndices = new List<int>();
            for (int i = 0; i < wall.roomIndices.Count; i++)
                roomIndices.Add(wall.roomIndices[i]);
        }
        /*! Constructor with two endpoints terminal */
        public Wall(Vertex pnt1, Vertex pnt2)
        {
            endPoints.Add(pnt1);
            endPoints.Add(pnt2);
            GetNormal();
            
            
            roomIndices = new List<int>();
            GetWallType();
            cuboid = new Cuboid();
        }
        //! Constructor of pnt1, pnt2, tag, kind, index, label, thickness, height, elevation, direction, matrix
        public Wall(Vertex pnt1, Vertex pnt2, int tag, int kind, int index, int label, double thickness, double height, double elevation, Vector3d direction, Matrix4d mat)
        {
            endPoints.Add(pnt1);
            endPoints.Add(pnt2);
            GetNormal();
            roomIndices = new List<int>();
            // The cuboid's label is always 1 (wall) here, whatever label is stored on the Wall
            // itself.
            cuboid = new Cuboid(kind, 1, index, pnt1, pnt2, thickness, height, elevation, direction,normal, mat);
            this.label = label;
            this.tag = tag;
            slabType = new int[3];
            for (int i = 0; i < 3; i++)
                slabType[i] = 0;
        }


        /*! Decide the wall's type, ie which plane it is parallel to.
        If endpoint0's x value is same as endpoint1's x value, then
        if endpoint0's y value is smaller than endpoint1's y value, then the type is NegativeY
        else the other way so PositiveY.
        else if their y values are same as each other, and then if the endpoints0's x value is smaller than endpoint1's x value then PositiveX else NegativeX
        */
        public void GetWallType()
        {
            Vertex pnt1 = endPoints[0], pnt2 = endPoints[1];
            double eps = 0.000001;
            // type stays unchanged when the endpoints share neither x nor y within eps, or when
            // they coincide.
            if (Math.Abs(pnt1.Coord.x - pnt2.Coord.x) < eps)
            {
                if (pnt1.Coord.y < pnt2.Coord.y)
                    type = 0;//NegativeY
                    
                else if (pnt1.Coord.y > pnt2.Coord.y)
                    type = 2;//PositiveY
            }
            else if (Math.Abs(pnt1.Coord.y - pnt2.Coord.y) < eps)
            {
                if (pnt1.Coord.x < pnt2.Coord.x)
                    type = 1;
                else if (pnt1.Coord.x > pnt2.Coord.x)
                    type = 3;
            }
        }
        //! Set the normal vector for a wall
        public void GetNormal()
        {
            direction = endPoints[1].Coord - endPoints[0].Coord;
            direction = direction.Normalize();
            // Walls are treated as axis-aligned: any wall whose x values differ is handled as
            // horizontal. For example, (0,0)->(0,5) gives normal (-1,0,0), and (0,0)->(5,0) gives
            // (0,1,0).
            if (Math.Abs(endPoints[1].Coord.x - endPoints[0].Coord.x) < 0.000001)//same x
            {
                if (endPoints[1].Coord.y > endPoints[0].Coord.y)
                    normal=new Vector3d(-1, 0, 0);
                else
                    normal=new Vector3d(1, 0, 0);
            }
            else
            {
                if (endPoints[1].Coord.x > endPoints[0].Coord.x)
                    normal = new Vector3d(0, 1, 0);
                else
                    normal = new Vector3d(0, -1, 0);
            }
        }
        //! Main method for updateing walls for layoutopt
        public void UpdateWall(Matrix4d mat)
        {
            // The order matters: the upper ring is rebuilt from the base, then transformed, and
            // only then are the planes refreshed from both.
            cuboid.UpdateUpperVertices();
            cuboid.UpdateCurrVertices(mat);
            
            cuboid.UpdatePlane();
        }
    }
}
