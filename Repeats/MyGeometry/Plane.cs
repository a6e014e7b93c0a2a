/*
 * Holds one polygon face: its world vertices, their mapped counterparts, and values derived from
 * them, which are a normal and center for each set, a 4×n homogeneous vertex matrix, a local frame
 * and a screen depth. The constructor and `UpdateVertexRelatedInfo` recompute all of these.
 * `UpdateCurrVertices` fills the mapped points from a matrix of homogeneous columns. Vertices are
 * shared by reference with their owner.
 */
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>
    /// 平面
    /// </summary>
    public class Plane
    {
        /// <summary>
        /// Same Vertex objects as the caller's lists, so in-place coordinate edits elsewhere are
        /// visible here.
        /// </summary>
        public List<Vertex> vertices = new List<Vertex>();
        public List<Vertex> currVertices = new List<Vertex>();
        public Vector3d normal;
        public Vector3d currNormal;
        public Vector3d center;
        public Vector3d currCenter;
        /// <summary>
        /// Starts as a copy of the world coordinates until `SetScreenCoordinate` replaces it.
        /// </summary>
        public List<Vector3d> screenCoord = new List<Vector3d>();
        public double depth;
        /******************以上为必要信息，以下为辅助信息**************/
        public MatrixNd vertexMat;
        public Vector3d[] currCoord = new Vector3d[3];
        public int texture;
        public int slabtype;
        public float[] color = new float[4] { 0.2f, 0.2f, 0.2f, 1 };

        //对应的墙的Index值
        public int wallInd = -1;

        /// <summary>
        /// Expects currPnts to have at least as many entries as pnts.
        /// </summary>
        public Plane(List<Vertex> pnts,List<Vertex> currPnts)
        {
            for (int i = 0; i < pnts.Count; i++)
            {
                vertices.Add(pnts[i]);
                currVertices.Add(currPnts[i]);
            }
            ComputeNormal();
            
            for (int i = 0; i < vertices.Count; i++)
            {
                screenCoord.Add(new Vector3d(pnts[i].Coord.x, pnts[i].Coord.y, pnts[i].Coord.z));
            }

            // Four rows by one column per vertex, in vertex order.
            double[,] value = new double[4, vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                value[0, i] = vertices[i].Coord.x;
                value[1, i] = vertices[i].Coord.y;
                value[2, i] = vertices[i].Coord.z;
                value[3, i] = 1;
            }
            vertexMat = new MatrixNd(value, 4, vertices.Count);

            getCurrCoord();
        }

        /// <summary>
        /// The center is the midpoint of vertex 0 and vertex Count/2, which are opposite corners of
        /// a four-sided face. The normal is the unit cross product of the edge to vertex 1 and the
        /// edge to the last vertex, so its sign follows the vertex order.
        /// </summary>
        public void ComputeNormal()
        {
            int half = currVertices.Count / 2;
            center = (vertices[0].Coord + vertices[half].Coord) / 2;
            currCenter = (currVertices[0].Coord + currVertices[half].Coord) / 2;
            Vector3d v01 = vertices[1].Coord - vertices[0].Coord;
            Vector3d v02 = vertices[vertices.Count - 1].Coord - vertices[0].Coord;
            normal = v01.Cross(v02).Normalize();
            v01 = currVertices[1].Coord - currVertices[0].Coord;
            v02 = currVertices[vertices.Count - 1].Coord - currVertices[0].Coord;
            currNormal = v01.Cross(v02).Normalize();
        }
        /// <summary>
        /// 更新与Vertices相关信息
        /// </summary>
        public void UpdateVertexRelatedInfo()
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                vertexMat[0, i] = vertices[i].Coord.x;
                vertexMat[1, i] = vertices[i].Coord.y;
                vertexMat[2, i] = vertices[i].Coord.z;
                vertexMat[3, i] = 1;
            }
            ComputeNormal();
            getCurrCoord();
        }
        public void UpdateVertices(List<Vertex> pnts,List<Vertex> currPnts)
        {
            for (int i = 0; i < pnts.Count; i++)
            {
                vertices[i] = pnts[i];
                currVertices[i] = currPnts[i];
            }
            UpdateVertexRelatedInfo(); 
        }
        /// <summary>
        /// Divides each column by its row 3 entry; a zero there gives infinite or NaN coordinates.
        /// </summary>
        public void UpdateCurrVertices(MatrixNd newMat)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                currVertices[i].Coord.x = newMat[0, i] / newMat[3, i];
                currVertices[i].Coord.y = newMat[1, i] / newMat[3, i];
                currVertices[i].Coord.z = newMat[2, i] / newMat[3, i];
            }
            ComputeNormal();
            getCurrCoord();
        }
        /// <summary>
        /// Depth is the mean z of the first Count screen positions; z values 0.2, 0.4, 0.6 and 0.8
        /// give 0.5.
        /// </summary>
        public void SetScreenCoordinate(Vector3d[] screenPos) 
        {
            double count=0;
            for (int i = 0; i < vertices.Count;i++ )
            {
                screenCoord[i] = screenPos[i];
                count += screenPos[i].z;
            }
            depth = count / (double)vertices.Count; 
        }
        /// <summary>
        /// Builds a frame: axis 0 points from vertex 0 toward the center, axis 2 is the normal, and
        /// axis 1 is their cross product.
        /// </summary>
        public void getCurrCoord() 
        { 
            currCoord[0] = ( currCenter - currVertices[0].Coord).Normalize();
            currCoord[2] = currNormal;
            currCoord[1] = currCoord[0].Cross(currCoord[2]).Normalize();
        }
        /// <summary>
        /// Copies four components into the existing array, which keeps its identity; the argument
        /// needs at least four entries.
        /// </summary>
        public void UpdateColor(float[] color)
        {
            for (int i = 0; i < 4; i++)
            {
                this.color[i] = color[i]; 
            }
        }
    }
}
