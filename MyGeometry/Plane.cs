/*
 * Polygonal planes are kept in two states: vertices hold model-space points, also packed by
 * MatrixNd as a 4×n homogeneous column matrix, and currVertices hold transformed positions.
 * UpdateCurrVertices takes any 4×n homogeneous matrix with one column per vertex, divides out w
 * and refreshes the current normal, center and local frame. Whenever vertices change,
 * UpdateVertexRelatedInfo repacks vertexMat and recomputes the derived data. ComputeNormal must
 * run before getCurrCoord because the frame reads currCenter and currNormal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Emgu.CV.UI;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System.Windows.Forms;

namespace MyGeometry
{
    public class MatrixNd
    {
        //column-major layout will make the matrix product faster
        const int row_size = 4;//it is constant as we are dealing with 3D computer graphics in homegenous
        int m, n;
        /// <summary>
        /// Entry (row, column) sits at column*4+row, so element (2,1) is e[6]; the stride is
        /// row_size, not m.
        /// </summary>
        double[] e;//[column*4+row]
        public MatrixNd()
        { }

        /// <summary>
        /// Fills e twice, first through the indexer and then column by column in index order; with
        /// m equal to 4 both passes give the same layout.
        /// </summary>
        public MatrixNd(double[,] arr, int m, int n)
        {
            this.m = m;
            this.n = n;
            this.e = new double[m * n];
            int ind = 0;
            for (int j = 0; j < m; j++)
                for (int k = 0; k < n; k++)
                    this[j, k] = arr[j, k];
            // ind walks e in order, writing each column's m rows one after another.
            for (int j = 0; j < n; j++)
                for (int k = 0; k < m; k++)
                {
                    e[ind] = arr[k, j];
                    ind++;
                }
        }

        public double this[int row, int column]
        {
            get
            {
                return this.e[column * row_size + row];
            }
            set
            {
                this.e[column * row_size + row] = value;
            }
        }

        public int RowSize { get { return m; } }
        public int ColumnSize { get { return n; } }
    }

    public class Vertex
    {
        public Vector3d Coord;
        public Vertex(Vector3d pnt)
        {
            Coord = pnt; 
        }
        /// <summary>
        /// Reads only the first three entries; a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public Vertex(double[] pnt)
        {
            Coord.x = pnt[0];
            Coord.y = pnt[1];
            Coord.z = pnt[2];
        }
        public Vertex(Vertex pnt)
        {
            Coord = pnt.Coord;
        }
        public Vertex(double v1, double v2, double v3)
        {
            Coord.x = v1;
            Coord.y = v2;
            Coord.z = v3;
        }
    }

    public class Plane
    {
        public List<Vertex> vertices=new List<Vertex>();// assume vertices are arranged in order and are planar 
        public List<Vertex> currVertices=new List<Vertex>();
        public Vector3d normal;
        public Vector3d currNormal;
        public Vector3d center;
        public Vector3d currCenter;
        public List<Vector3d> screenCoord = new List<Vector3d>();
        public int wallInd = -1;
        public bool castVisit = false;
        public Vector3d[] currCoord=new Vector3d[3];
        public float[] color = { 0.2f,0.2f,0.2f,1.0f };
        public double depth;
        public MatrixNd vertexMat;
        public int texture;
        public int slabtype;
        public Plane(Plane plane)
        {

            // Copies references, so the copy shares its Vertex objects with the source plane, and
            // in-place edits made through UpdateCurrVertices show up in both.
            for (int i = 0; i < plane.vertices.Count; i++)
            {
                vertices.Add(plane.vertices[i]);
                currVertices.Add(plane.currVertices[i]);
            }
            ComputeNormal();
            for (int i = 0; i < plane.screenCoord.Count; i++)
            {
                screenCoord.Add(new Vector3d(plane.screenCoord[i]));
            }
            // Row 3 is the homogeneous w, set to 1 for every vertex.
            double[,] temp = new double[4, vertices.Count];
            for (int i = 0; i < plane.vertices.Count; i++)
            {
                temp[0, i] = plane.vertices[i].Coord.x;
                temp[1, i] = plane.vertices[i].Coord.y;
                temp[2, i] = plane.vertices[i].Coord.z;
                temp[3, i] = 1.0f;
            }
            vertexMat = new MatrixNd(temp, 4, plane.vertices.Count);
            getCurrCoord();
        }
        public Plane(List<Vertex> pnts,List<Vertex> currPnts)
        {
          
            for (int i = 0; i < pnts.Count; i++)
            {
                vertices.Add(pnts[i]);
                // currVertices get fresh Vertex copies, while vertices keep the caller's
                // references.
                currVertices.Add(new Vertex(currPnts[i]));
            }
            ComputeNormal();
            // screenCoord starts as the world coordinates and keeps them until SetScreenCoordinate
            // overwrites them.
            for (int i = 0; i < vertices.Count; i++)
            {
                screenCoord.Add(new Vector3d(pnts[i].Coord.x, pnts[i].Coord.y, pnts[i].Coord.z));
            }
            double[,] temp = new double[4,vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {   temp[0, i] = vertices[i].Coord.x;
                temp[1, i] = vertices[i].Coord.y;
                temp[2, i] = vertices[i].Coord.z;
                temp[3, i] = 1.0f;
            }
            vertexMat = new MatrixNd(temp,4,vertices.Count);
            getCurrCoord();
        }


        public void ComputeNormal()
        {
            // For four vertices half is 2, so center is the midpoint of the 0–2 diagonal, which is
            // the centroid of a parallelogram.
            int half = currVertices.Count / 2;//avoid the case if the plane is curved surface
            center = (vertices[0].Coord + vertices[half].Coord) / 2.0;
            currCenter = (currVertices[0].Coord + currVertices[half].Coord) / 2.0;
            // The normal comes from the edges leaving vertex 0 toward vertex 1 and toward the last
            // vertex, so it needs at least three non-collinear vertices, and its sign follows the
            // winding order.
            Vector3d v1 = vertices[1].Coord - vertices[0].Coord;
            Vector3d v2 = vertices[vertices.Count - 1].Coord - vertices[0].Coord;
            normal = v1.Cross(v2).Normalize();
            v1 = currVertices[1].Coord - currVertices[0].Coord;
            // Indexes currVertices with vertices.Count, so both lists must have the same length.
            v2 = currVertices[vertices.Count - 1].Coord - currVertices[0].Coord;
            currNormal = v1.Cross(v2).Normalize();
        }
        public void UpdateVertexRelatedInfo()
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                vertexMat[0, i] = vertices[i].Coord.x;
                vertexMat[1, i] = vertices[i].Coord.y;
                vertexMat[2, i] = vertices[i].Coord.z;
                vertexMat[3, i] = 1.0f;//homegenous coords
            }
            // Runs after the matrix refresh, and getCurrCoord runs after ComputeNormal because the
            // frame reads currCenter and currNormal.
            ComputeNormal();
            getCurrCoord();
        }
        public void UpdateVertices(List<Vertex> pnts, List<Vertex> currPnts)
        {
            // Only the first pnts.Count entries are replaced; a pnts list longer than vertices
            // throws.
            for (int i = 0; i < pnts.Count; i++)
            { 
                vertices[i]=pnts[i];
                currVertices[i] = new Vertex(currPnts[i]);
            }
            UpdateVertexRelatedInfo();
        }


        public void UpdateCurrVertices(MatrixNd newMat)
        {
        
            for (int j = 0; j < this.vertices.Count; j++)
            {
                // Divides each column by its w, so a column (2,4,6,2) gives (1,2,3); a zero w
                // yields infinities or NaN.
                currVertices[j].Coord.x = newMat[0, j]/newMat[3,j];
                currVertices[j].Coord.y = newMat[1, j]/newMat[3,j];
                currVertices[j].Coord.z = newMat[2, j] / newMat[3,j];
            }

            ComputeNormal();
            getCurrCoord();
        }

        public void SetScreenCoordinate(Vector3d[] screenPos)
        {
            double sum = 0;
            for (int i = 0; i < this.vertices.Count; i++)
            {
                this.screenCoord[i] = screenPos[i];
                sum += screenPos[i].z;
            }
            // depth is the mean screen z, so z values 1, 2, 3 and 6 give 3; with zero vertices the
            // result is NaN.
            this.depth = sum / this.vertices.Count;
        }
        public void getCurrCoord()
        {
            // Axis 0 points from the first vertex toward the center, axis 2 is the normal, and
            // axis 1 is their cross product. For planar vertices axis 0 lies in the plane, so axis
            // 1 is perpendicular to both.
            this.currCoord[0] = (this.currCenter-this.currVertices[0].Coord).Normalize();
            this.currCoord[2] = this.currNormal;
            this.currCoord[1] = (this.currCoord[0].Cross(this.currCoord[2])).Normalize();
        }
        /// <summary>
        /// Copies four components into the existing array, keeping the same array instance; the
        /// input needs at least four entries.
        /// </summary>
        public void UpdateColor(float[] color)
        {
            for (int i = 0; i < 4; i++)
                this.color[i] = color[i];
        }

        


    }
}
