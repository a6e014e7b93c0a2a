/*
 * Represents a straight wall between two endpoints, deriving a unit direction and an axis-aligned
 * normal from them. The full constructor builds the wall's Cuboid from that normal, so `GetNormal`
 * must run first. `UpdateWall` refreshes the cuboid after its base corners have been edited in
 * place. The short constructor leaves the cuboid without geometry.
 */
using System;
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>
    /// 墙
    /// </summary>
    public class Wall
    {
        /// <summary>
        ///构成Wall的长方体
        /// </summary>
        public Cuboid cuboid;

        //材质纹理参数以及标记参数
        public int texture;
        public int tag;

        /// <summary>
        /// Wall的宽度
        /// </summary>
        public double width;
        /// <summary>
        /// Wall的高度
        /// </summary>
        public double height;
        public double elevation;
        /// <summary>
        /// 构成墙的两个端点
        /// </summary>
        public List<Vertex> endPoints = new List<Vertex>();
        /// <summary>
        /// wall对应的点
        /// </summary>
        public List<Vertex> vertices = new List<Vertex>();
        public List<Vertex> currVertices = new List<Vertex>();
        
        //与墙体相连的门集合
        public List<Door> doors = new List<Door>();
        //与墙体相连的房间
        public List<int> roomIndices;
        /// <summary>
        /// 墙体类型
        /// </summary>
        public int type;
        /// <summary>
        /// 自身索引值
        /// </summary>
        public int index;
        public int label = 1;
        /// <summary>
        /// 自己对应的Cuboid索引
        /// </summary>
        public int cuboidIndex;
        //墙体在X,Y方向上的向量
        public Vector3d direction;
        public Vector3d normal;
        //内侧的
        public List<Plane> casts = new List<Plane>();
        public bool open;
        //某条边是否已经被访问过
        public int[] slabType = new int[3];
        public bool[] visit = new bool[2];
        public bool[] special = new bool[2];
        public int[] vertexType = new int[2];
        /// <summary>
        /// Sets type and normal only; the Cuboid made here has no vertices or planes.
        /// </summary>
        public Wall(Vertex pnt1, Vertex pnt2)
        {
            endPoints.Add(pnt1);
            endPoints.Add(pnt2);
            GetNormal();
            roomIndices = new List<int>();
            GetWallType();
            cuboid = new Cuboid();
        }

        /// <summary>
        /// The label 1 passed to the cuboid makes it wall-shaped regardless of the label argument.
        /// </summary>
        public Wall(Vertex pnt1, Vertex pnt2,int tag,int kind,int index, int label, double thickness, double height, double elevation,Vector3d direction, Matrix4d mat)
        {
            this.endPoints.Add(pnt1);
            this.endPoints.Add(pnt2);
            GetNormal();
            roomIndices = new List<int>();
            // Uses the normal just computed by `GetNormal`; this constructor does not call
            // `GetWallType`, so type stays 0.
            cuboid = new Cuboid(kind,1, index, pnt1, pnt2, thickness, height,elevation, direction,normal,mat);
            this.label = label;
            this.tag = tag;
            for (int i = 0; i < 3;i++ )
            {
                slabType[i] = 0; 
            }
        }
        /// <summary>
        /// 计算墙是竖直的还是水平的
        /// </summary>
        public void GetWallType()
        {
            //计算墙体的类型
            Vertex pnt1 = endPoints[0];
            Vertex pnt2 = endPoints[1];
            // Two coordinates closer than this count as equal. Type 0 runs toward +y, 1 toward +x,
            // 2 toward −y and 3 toward −x. A slanted wall or coincident endpoints leave type
            // unchanged.
            double delta = 0.000001;
            if (Math.Abs(pnt1.Coord.x-pnt2.Coord.x)<delta)
            {
                if (pnt1.Coord.y<pnt2.Coord.y)
                {
                    type = 0;
                }
                else if (pnt1.Coord.y>pnt2.Coord.y)
                {
                    type = 2;
                }
            }
            else if (Math.Abs(pnt1.Coord.y-pnt2.Coord.y)<delta)
            {
                if (pnt1.Coord.x<pnt2.Coord.x)
                {
                    type = 1;
                }
                else if (pnt1.Coord.x>pnt2.Coord.x)
                {
                    type = 3;
                }
            }
        }
        /// <summary>
        /// Sets a unit direction and picks the normal by turning it 90° counterclockwise for walls
        /// along an axis.
        /// </summary>
        public void GetNormal()
        {
            direction = endPoints[1].Coord - endPoints[0].Coord;
            direction = direction.Normalize();
            
            // Walls whose x barely changes get a ±x normal; +y gives (−1,0,0), and anything else,
            // including equal y, gives (1,0,0).
            if (Math.Abs(endPoints[1].Coord.x - endPoints[0].Coord.x) < 0.000001)
            {
                if (endPoints[1].Coord.y > endPoints[0].Coord.y)
                {
                    normal = new Vector3d(-1, 0, 0);
                }
                else
                {
                    normal = new Vector3d(1,0, 0);
                }
            }
            else
            {
                // Any other wall gets a ±y normal from the sign of the x change alone, so a
                // slanted wall gets an approximate normal.
                if (endPoints[1].Coord.x > endPoints[0].Coord.x)
                {
                    normal = new Vector3d(0, 1, 0);
                }
                else
                {
                    normal = new Vector3d(0, -1, 0);
                }
            }
        }
        /// <summary>
        /// 更新墙
        /// </summary>
        public void UpdateWall(Matrix4d mat)
        {
            // Order matters: the top corners follow the base, then the mapped points follow the
            // world points, and the planes come last.
            cuboid.UpdateUpperVertices();
            cuboid.UpdateCurrVertices(mat);
            cuboid.UpdatePlane();
        }
    }
}
