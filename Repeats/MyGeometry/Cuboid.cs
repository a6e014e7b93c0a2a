/*
 * Models a box-shaped wall or door piece: a base polygon, a top copy of it raised by the height,
 * and the face planes built over those vertices. Two constructors fill `vertices` in different
 * ways. One takes a ready base outline. The other builds an eight-corner box from two endpoints,
 * the thickness and the normal. After any change to the world-space vertices, the same steps
 * follow: rebuild the top corners, map everything through a 4×4 matrix into `currVertices`, then
 * refresh the planes. The planes hold the same Vertex objects, so editing a `Coord` in place
 * reaches them, while replacing a list needs `InitializePlanes` again.
 */
using System;
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>
    /// 长方体
    /// </summary>
    public class Cuboid
    {
        /// <summary>
        /// cuboid对应的点
        /// </summary>
        public List<Vertex> vertices = new List<Vertex>();
        /// <summary>
        /// World vertices mapped through the matrix passed in, index for index with `vertices`;
        /// `UpdateCurrVertices` overwrites these entries in place and relies on both lists having
        /// the same count.
        /// </summary>
        public List<Vertex> currVertices = new List<Vertex>();
        //用来生成墙体初始点
        public List<Vertex> planeVertices = new List<Vertex>();
        /// <summary>
        /// cuboid对应的面片
        /// </summary>
        public List<Plane> planes = new List<Plane>();
        /// <summary>
        ///  定义墙体方向轴上的两个端点
        /// </summary>
        public List<Vertex> endPoints = new List<Vertex>();
        /// <summary>
        /// 长方体方向向量
        /// </summary>
        public Vector3d direction;
        /// <summary>
        /// Horizontal side direction; `SetBaseVertices` offsets corners by half the thickness along
        /// it, and `UpdateDirection` recomputes its x and y.
        /// </summary>
        public Vector3d normal;
        /// <summary>
        /// 长方体的厚度，行走方向上的尺度
        /// </summary>
        public double thickness;
        /// <summary>
        /// 偏左厚度
        /// </summary>
        public double leftThick;
        /// <summary>
        /// 偏右厚度
        /// </summary>
        public double rightThick;
        /// <summary>
        /// 长方体的宽度，法线方向de尺度
        /// </summary>
        public double width;
        /// <summary>
        /// 长方体的高度
        /// </summary>
        public double height;
        /// <summary>
        /// Base height; `UpdateElevation` shifts by the difference to the new value, and
        /// `UpdateHeight` and `SetUpperVerticesDoor` put the top at elevation plus height.
        /// </summary>
        public double elevation;
        /// <summary>
        /// 与Cuboid相连的Wall的编号
        /// </summary>
        /// 
        //每一个Cuboid所属于的Wall
        public int wallIndex = -1;
        /// <summary>
        /// Set only by the first constructor when label is 2; the second constructor stores its
        /// index in `index` instead.
        /// </summary>
        public int doorIndex = -1;
        /// <summary>
        /// Selects how the top half is built: 1 raises each base corner by the height, 2 uses
        /// absolute z values from elevation, and any other value leaves the upper corners
        /// untouched.
        /// </summary>
        public int label;
        /// <summary>
        /// Assigned only by the second constructor.
        /// </summary>
        public int index;
        //墙是1,门是2
        public int kind;
        /// <summary>
        /// Cuboid构造函数；利用两个世界坐标系下的点，厚度，方向和Index这这些信息构造初始Cuboid
        /// </summary>

        public Cuboid()
        { }
        /// <summary>
        /// Stores the caller's Vertex objects themselves, not copies, so setting their z to the
        /// elevation also changes them in the caller's list. With n base vertices the result has 2n
        /// vertices and n + 2 planes.
        /// </summary>
        public Cuboid(int label, int index, Vertex pnt1, Vertex pnt2, List<Vertex> vertices, double thickness, double height,double elevation, Vector3d direction,Vector3d normal,Matrix4d mat)
        {
            this.endPoints.Add(pnt1);
            this.endPoints.Add(pnt2);
            this.thickness = thickness;
            this.leftThick = thickness;this.rightThick = thickness;
            this.height = height;
            this.elevation = elevation;
            this.label = label;
            width = (endPoints[1].Coord - endPoints[0].Coord).Length();
            if (label == 1)
            {
                this.wallIndex = index;
            }
            else if (label == 2)
            {
                this.doorIndex = index;
            }
            this.direction = direction;
            this.normal = normal;

            //初始化下底面
            for (int i = 0; i < vertices.Count; i++)
            {
                this.vertices.Add(vertices[i]);
                this.vertices[i].Coord.z = elevation;
                // Snapshot taken after the z change, so `UpdatePlaneVertices` can later rebuild
                // the outline at this elevation.
                planeVertices.Add(new Vertex(vertices[i]));
            }
            //初始化上底面
            SetUpperVertices();
            
            //初始化当前顶点坐标
            for (int i = 0; i < this.vertices.Count; i++)
            {
                // Each point is extended to (x, y, z, 1) so the matrix can apply translation as
                // well as rotation and scale.
                Vector3d currpos = (mat * (new Vector4d(this.vertices[i].Coord, 1))).ToVector3d();
                currVertices.Add(new Vertex(currpos));
            }
            InitializePlanes();
        }
        /// <summary>
        /// Throws away the current vertex list and rebuilds it from the saved base outline. Because
        /// the list objects are new, the planes must be recreated, which is why `InitializePlanes`
        /// runs last. `currVertices` here are plain copies of the world vertices, with no matrix
        /// applied.
        /// </summary>
        public void UpdatePlaneVertices() 
        {
            vertices = new List<Vertex>();
            for (int i = 0; i < planeVertices.Count; i++)
            {
                vertices.Add(new Vertex(planeVertices[i]));
            }
            SetUpperVertices();
            currVertices = new List<Vertex>();
            for (int i = 0; i < vertices.Count; i++)
            {
                currVertices.Add(new Vertex(vertices[i]));
            }
            InitializePlanes();
        }


        /// <summary>
        /// Builds a fixed eight-corner box: base corners 0–3 come from the endpoints, and corners
        /// 4–7 sit above them. The placeholders must exist before `SetBaseVertices`, because that
        /// method writes into existing entries and does not add any.
        /// </summary>
        public Cuboid(int kind,int label, int index, Vertex pnt1, Vertex pnt2, double thickness, double height,double elevation, Vector3d direction,Vector3d normal,Matrix4d mat)
        {
            this.endPoints.Add(pnt1);
            this.endPoints.Add(pnt2);
            this.thickness = thickness;
            this.leftThick = thickness;
            this.rightThick = thickness;
            this.height = height;
            this.elevation = elevation;
            this.index = index;
            this.kind = kind;
            this.label = label;
            width = (endPoints[1].Coord - endPoints[0].Coord).Length();
            // When no usable direction is given, it falls back to the unit vector from pnt1 to
            // pnt2.
            if (!direction.IsNull())
            {
                this.direction = direction.Normalize();
            }
            else
            {
                this.direction = (pnt2.Coord - pnt1.Coord).Normalize();
            }
            this.normal = normal.Normalize();
            // The eight corners start at the origin and are then overwritten in place.
            for (int i = 0; i < 8; i++)
            {
                vertices.Add(new Vertex(0, 0, 0));
            }
            //set the first half
            SetBaseVertices();
            //set the upper half
            if (label == 1)
            {
                // For walls, the base z stays at the endpoints' z, and the top is that z plus the
                // height.
                UpdateUpperVertices();
            }
            else if (label == 2)
            {
                // For doors, the base is forced to the elevation and the top to elevation plus
                // height.
                SetUpperVerticesDoor();
            }
            
            //set current half
            for (int i = 0; i < this.vertices.Count; i++)
            {
                Vector3d currpos = (mat * (new Vector4d(this.vertices[i].Coord, 1))).ToVector3d();
                currVertices.Add(new Vertex(currpos));
                
            }
            InitializePlanes();
            
        }
        /// <summary>
        /// Recomputes the base rectangle from the endpoints. Corners 0 and 1 are at end 0, on the
        /// −normal and +normal sides, pulled back by leftThick/2. Corners 2 and 3 are at end 1, on
        /// the +normal and −normal sides, pushed out by rightThick/2. Example: endpoints (0,0) and
        /// (4,0), direction (1,0), normal (0,1), all thicknesses 0.2 gives (−0.1,−0.1), (−0.1,0.1),
        /// (4.1,0.1) and (4.1,−0.1). The width becomes 4, while the footprint is 4.2 long.
        /// </summary>
        public void SetBaseVertices()
        {
            width = (endPoints[1].Coord - endPoints[0].Coord).Length();
            double halfThick = thickness / 2;
            double halfLeftThick = leftThick / 2;
            double halfRightThick = rightThick / 2;
            Vector3d v;
            v = endPoints[0].Coord - halfThick * normal;
            v = v - direction * halfLeftThick;
            vertices[0].Coord = v;

            v = endPoints[0].Coord +halfThick * normal;
            v = v - direction * halfLeftThick;
            vertices[1].Coord = v;

            v = endPoints[1].Coord + halfThick * normal;
            v = v + direction * halfRightThick;
            vertices[2].Coord = v;

            v = endPoints[1].Coord - halfThick * normal;
            v = v + direction*halfRightThick;
            vertices[3].Coord = v;
        }
        /// <summary>
        /// Appends a raised copy of every vertex present, so it must be called while the list holds
        /// only the base. A second call would double the list again.
        /// </summary>
        public void SetUpperVertices()
        {
            int half = vertices.Count;
            for (int i = 0; i < half; i++)
            {
                vertices.Add(new Vertex(vertices[i].Coord.x,vertices[i].Coord.y,vertices[i].Coord.z+height));
            }
        }
        /// <summary>
        /// Assumes exactly eight corners, with the base in 0–3 and the top in 4–7.
        /// </summary>
        public void SetUpperVerticesDoor() 
        {
            for (int i = 0; i < 4; i++)
            {
                vertices[i + 4].Coord = vertices[i].Coord;
                vertices[i].Coord.z = this.elevation;
                vertices[i + 4].Coord.z = height+elevation;
            }
        }
        /// <summary>
        /// Overwrites the top half in place from the bottom half, keeping the existing Vertex
        /// objects that the planes refer to. This works for any even vertex count.
        /// </summary>
        public void UpdateUpperVertices() 
        {
            int half = vertices.Count/2;
            for (int i = 0; i < half; i++)
            { 
                vertices[i+half].Coord.x=vertices[i].Coord.x;
                vertices[i + half].Coord.y = vertices[i].Coord.y;
                vertices[i+half].Coord.z = vertices[i].Coord.z + height;
            }
        }
        /// <summary>
        /// Rewrites two base corners at a single end, so one side is longer than the other by that
        /// end's full thickness and the end becomes slanted instead of square. If leftRight is 0 it
        /// changes corners 0 and 1 at end 0; any other value changes corners 2 and 3 at end 1. An
        /// upDown value other than 0 or 1 changes nothing. Top corners, `currVertices` and planes
        /// are not updated here.
        /// </summary>
        public void UpdateVertices(int leftRight,int upDown)
        {
            double halfThick = thickness /2;
            double halfLeftThick = leftThick / 2;
            double halfRightThick = rightThick / 2;

            // Corner 0 moves inward along the direction and corner 1 moves outward; with upDown 1
            // the two swap.
            if (leftRight == 0 && upDown == 0)
            {
                vertices[0].Coord = endPoints[0].Coord - halfThick*normal;
                vertices[0].Coord = vertices[0].Coord + direction * halfLeftThick;

                vertices[1].Coord = endPoints[0].Coord + halfThick*normal;
                vertices[1].Coord = vertices[1].Coord - direction * halfLeftThick;
            }
            if ((leftRight == 0) && (upDown==1))
            {
                vertices[0].Coord = endPoints[0].Coord - halfThick*normal;
                vertices[0].Coord = vertices[0].Coord - direction*halfLeftThick;

                vertices[1].Coord = endPoints[0].Coord + halfThick*normal;
                vertices[1].Coord = vertices[1].Coord + direction * halfLeftThick;
            }

            // Corner 2 moves outward and corner 3 moves inward; with upDown 1 the two swap.
            if ((leftRight != 0) && (upDown == 0))
            {
                vertices[2].Coord = endPoints[1].Coord + halfThick*normal;
                vertices[2].Coord = vertices[2].Coord + direction * halfRightThick;

                vertices[3].Coord = endPoints[1].Coord - halfThick*normal;
                vertices[3].Coord = vertices[3].Coord - direction * halfRightThick;
            }
            if ((leftRight != 0) && (upDown == 1))
            {
                vertices[2].Coord = endPoints[1].Coord + halfThick*normal;
                vertices[2].Coord = vertices[2].Coord - direction*halfRightThick;

                vertices[3].Coord = endPoints[1].Coord - halfThick*normal;
                vertices[3].Coord = vertices[3].Coord + direction*halfRightThick;
            }
        }
        /// <summary>
        /// Rebuilds the plane list: plane 0 is the base half, plane 1 is the top half, then one
        /// four-corner side face for each base edge. An eight-vertex box therefore gets six planes.
        /// </summary>
        public void InitializePlanes()
        {
            List<Vertex> tmpVertices = new List<Vertex>();
            List<Vertex> currtmpVertices = new List<Vertex>();
            int half = vertices.Count/2;
            planes = new List<Plane>();
            for (int i = 0; i < half; i++)
            {
                tmpVertices.Add(vertices[i]);
                currtmpVertices.Add(currVertices[i]);
            }
            planes.Add(new Plane(tmpVertices,currtmpVertices));

            tmpVertices = new List<Vertex>();
            currtmpVertices = new List<Vertex>();
            for (int i = 0; i < half; i++)
            {
                tmpVertices.Add(vertices[i + half]);
                currtmpVertices.Add(currVertices[i + half]);
            }
            planes.Add(new Plane(tmpVertices, currtmpVertices));
            for (int i = 0; i < half; i++)
            {
                // Wraps around the last edge; with half = 4 and i = 3 the face is {3, 0, 4, 7}.
                int[] verticesOrder = { i, (i + 1) % half, half + (i + 1) % half, half + i };
                tmpVertices = new List<Vertex>();
                currtmpVertices = new List<Vertex>();
                for (int j = 0; j < 4; j++)
                {
                    tmpVertices.Add(vertices[verticesOrder[j]]);
                    currtmpVertices.Add(currVertices[verticesOrder[j]]);
                }
                planes.Add(new Plane(tmpVertices, currtmpVertices));
            }
        }

        /// <summary>
        ///更新长方体的高度，需要通知Plane
        /// </summary>
        /// <param name="newHeight"></param>
        public void UpdateHeight(double newHeight,Matrix4d mat)
        {
            // Sets the top corners to an absolute z of newHeight + elevation rather than adding to
            // them.
            int half = vertices.Count/2;
            for (int i = half; i < vertices.Count; i++)
            {
                vertices[i].Coord.z = newHeight + this.elevation;
            }
            this.height = newHeight;
            UpdateCurrVertices(mat);
            UpdateDirection();
            // Starts at 1 and skips plane 0, the base, whose vertices this method does not move.
            for (int i = 1; i < planes.Count;i++ )
            {
                planes[i].UpdateVertexRelatedInfo();
            }
        }
        /// <summary>
        /// Resets the footprint to square ends using the new thicknesses. Any slant made by
        /// `UpdateVertices` is lost when `SetBaseVertices` runs.
        /// </summary>
        public void UpdateThickness(double newThickness,double leftThick, double rightThick, Matrix4d mat)
        {
            this.thickness = newThickness;
            // When kind is 0, the endpoints are kept as they are and only the corners are rebuilt.
            if (kind != 0)
            {
                // The new endpoint is the midpoint of base corners 0 and 1 (and of 2 and 3 for end
                // 1), less the extension past that end.
                this.endPoints[0].Coord = (this.planes[0].vertices[0].Coord - normal * (newThickness - thickness) / 2 + this.planes[0].vertices[1].Coord + normal * (newThickness - thickness) / 2) / 2 + direction * (this.leftThick / 2);
                this.endPoints[1].Coord = (this.planes[0].vertices[2].Coord + normal * (newThickness - thickness) / 2 + this.planes[0].vertices[3].Coord - normal * (newThickness - thickness) / 2) / 2 - direction * (this.rightThick / 2);
            }
            // These assignments must follow the endpoint step, because that step reads the old
            // leftThick and rightThick.
            this.leftThick = leftThick;
            this.rightThick = rightThick;
            this.SetBaseVertices();
            if (label == 1)
            {
                UpdateUpperVertices();
            }
            else if (label == 2)
            {
                SetUpperVerticesDoor();
            }
            UpdateCurrVertices(mat);
            for (int i = 0; i < planes.Count; i++)
            {
                planes[i].UpdateVertexRelatedInfo();
            }
        }
        public void UpdateWidth(double newWidth, Matrix4d mat)
        {
            // Half the change goes to each end, keeping the midpoint fixed. Example: width 4 to 5
            // moves end 0 back by 0.5 and end 1 forward by 0.5 along the direction.
            double dir=(newWidth-width)/2;
            width = newWidth;
            endPoints[0].Coord = endPoints[0].Coord - dir * direction;
            endPoints[1].Coord = endPoints[1].Coord + dir * direction;
            this.SetBaseVertices();
            if (label == 1)
            {
                UpdateUpperVertices();
            }
            else if (label == 2)
            {
                SetUpperVerticesDoor();
            }
            UpdateCurrVertices(mat);

            for (int i = 0; i < planes.Count; i++)
            {
                planes[i].UpdateVertexRelatedInfo();
            }
        }
        /// <summary>
        /// Shifts every vertex and both endpoints by the same vertical amount.
        /// </summary>
        public void UpdateElevation(double newElevation, Matrix4d mat)
        {

            // The difference is taken against the old elevation, so `elevation` may only be
            // overwritten after all the shifts.
            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i].Coord.z += (newElevation - elevation);
            }
            endPoints[0].Coord.z += (newElevation - elevation);
            endPoints[1].Coord.z += (newElevation - elevation);
            elevation = newElevation;
            UpdateCurrVertices(mat);
            UpdateDirection();
            for (int i = 0; i < planes.Count; i++)
            {
                planes[i].UpdateVertexRelatedInfo();
            }
        }
        /// <summary>
        /// Refreshes each plane's matrix, normals and frame after vertex coordinates have changed
        /// in place.
        /// </summary>
        public void UpdatePlane()
        {
            for (int i = 0; i < planes.Count;i++ )
            {
                planes[i].UpdateVertexRelatedInfo();
            }
        }
        /// <summary>
        /// Writes into the existing `currVertices` entries instead of replacing them, so the planes
        /// that share those objects see the new positions.
        /// </summary>
        public void UpdateCurrVertices(Matrix4d mat)
        {
            
            for (int i = 0; i < this.vertices.Count; i++)
            {
                Vector3d currpos = (mat * (new Vector4d(this.vertices[i].Coord, 1))).ToVector3d();
                currVertices[i].Coord = currpos;
                
            }
        }
        /// <summary>
        /// The normal is the direction turned 90° counterclockwise in the xy plane; direction
        /// (1,0,0) gives a normal x,y of (0,1). The z component of the normal is left as it was.
        /// </summary>
        public void UpdateDirection()
        {
            direction = (endPoints[1].Coord - endPoints[0].Coord).Normalize();
            normal.x = -1 * direction.y;
            normal.y = direction.x;
        }
    }
}
