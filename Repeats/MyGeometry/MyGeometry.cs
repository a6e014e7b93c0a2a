/*
 * Models an extrudable polygonal solid. A Shapes starts as one polygon face, and ReShapes lifts a
 * copy of its vertices along that face's normal, adding a top face and one quad side face per
 * edge. Each Face keeps two parallel vertex sets, vertices and currVertices, each with its own
 * normal and center. It also keeps a local frame built from the curr set, plus a 4×n homogeneous
 * coordinate matrix. Faces hold references to Vertex3 objects, so neighbouring faces share
 * vertices, and after coordinates change updateVertices or updateVertices2 refreshes center,
 * normals, matrix and frame in that order.
 */
using System;
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>
    /// One polygon with two vertex lists of equal length, vertices and currVertices, each with
    /// matching derived data (normal/currNormal, center/currCenter).
    /// </summary>
    public class Face
    {
        public Vector3d normal;
        public Vector3d currNormal;
        public int index;
        public int verticesNum;
        public List<Vertex3> vertices = new List<Vertex3>();
        public List<Vertex3> currVertices = new List<Vertex3>();
        public Vector3d center;
        public Vector3d currCenter;
        /// <summary>
        /// Local orthonormal frame from the curr data: x points from the first vertex toward
        /// currCenter, z is currNormal, and y is their cross product.
        /// </summary>
        public Vector3d[] currCoord = new Vector3d[3];
        public Matrix3d H = new Matrix3d();
        public List<Vertex3> screenCoord = new List<Vertex3>();
        /// <summary>
        /// A 4 × verticesNum matrix with one column (x, y, z, 1) per vertex.
        /// </summary>
        public MatrixNd mat;
        /// <summary>
        /// Mean screen z of the vertices, set by setScreen.
        /// </summary>
        public double depth;
        /// <summary>
        /// Stays zero unless the four-argument constructor supplies the shape centroid.
        /// </summary>
        public Vector3d centroid = new Vector3d(0.0, 0.0, 0.0);

        /// <summary>
        /// Needs at least two vertices, and currPnts at least as long as pnts. Only the Vertex3
        /// references are copied, so later Add calls on the caller's list don't reach this face,
        /// but edits to the shared vertex objects do.
        /// </summary>
        public Face(List<Vertex3> pnts, List<Vertex3> currPnts, int indFace)
        {
            for (int k = 0; k < pnts.Count; k++)
            {
                vertices.Add(pnts[k]);
                currVertices.Add(currPnts[k]);
            }
            index = indFace;
            // Midpoint of vertex 0 and vertex Count/2, which for a quad is the diagonal 0–2, e.g.
            // (0,0,0) and (2,2,0) give (1,1,0).
            int a = pnts.Count / 2; 
            center = (pnts[0].vertexCoord + pnts[a].vertexCoord) / 2.0;
            currCenter = (currPnts[0].vertexCoord + currPnts[a].vertexCoord) / 2.0;

            verticesNum = vertices.Count;
            // Normals come first because getCurrCoord reads currNormal.
            ComputeFaceNormal();
            getCurrCoord(); 
            int j;
            for (j = 0; j < verticesNum; j++)
            {
                // Screen positions start as separate Vertex3 objects at the model coordinates, and
                // setScreen overwrites them later.
                screenCoord.Add(new Vertex3(pnts[j].vertexCoord));
            }

            double[,] ma = new double[4, verticesNum];

            for (int i = 0; i < verticesNum; i++)
            {
                ma[0, i] = vertices[i].vertexCoord.x;
                ma[1, i] = vertices[i].vertexCoord.y;
                ma[2, i] = vertices[i].vertexCoord.z;
                ma[3, i] = 1;
            }
            mat = new MatrixNd(ma, 4, verticesNum);
        }

        /// <summary>
        /// Same construction as the three-argument form, except centroid takes shapeCentroid.
        /// </summary>
        public Face(List<Vertex3> pnts, List<Vertex3> currPnts, int indFace, Vector3d shapeCentroid)
        {
            for (int k = 0; k < pnts.Count; k++)
            {
                vertices.Add(pnts[k]);
                currVertices.Add(currPnts[k]);
            }
            index = indFace;
            int a = pnts.Count / 2;
            center = (pnts[0].vertexCoord + pnts[a].vertexCoord) / 2.0;
            currCenter = (currPnts[0].vertexCoord + currPnts[a].vertexCoord) / 2.0;
            verticesNum = vertices.Count;
            centroid = shapeCentroid; 
            ComputeFaceNormal();
            getCurrCoord();
            int j;

            for (j = 0; j < verticesNum; j++)
            {
                screenCoord.Add(new Vertex3(pnts[j].vertexCoord));
            }

            double[,] ma = new double[4, verticesNum];

            for (int i = 0; i < verticesNum; i++)
            {
                ma[0, i] = vertices[i].vertexCoord.x;
                ma[1, i] = vertices[i].vertexCoord.y;
                ma[2, i] = vertices[i].vertexCoord.z;
                ma[3, i] = 1;
            }
            mat = new MatrixNd(ma, 4, verticesNum);
        }

        /// <summary>
        /// Each normal is the normalized cross product of edge 0→1 and edge 0→last; for
        /// (0,0,0),(1,0,0),(1,1,0),(0,1,0) that is (1,0,0)×(0,1,0) = (0,0,1).
        /// </summary>
        public void ComputeFaceNormal()
        {
            verticesNum = vertices.Count; 
            Vector3d a = vertices[1].vertexCoord - vertices[0].vertexCoord;
            Vector3d b = vertices[verticesNum - 1].vertexCoord - vertices[0].vertexCoord;
            Vector3d c = a.Cross(b).Normalize();
            normal = new Vector3d(c.x, c.y, c.z);  

            Vector3d x = currVertices[1].vertexCoord - currVertices[0].vertexCoord;
            Vector3d y = currVertices[verticesNum - 1].vertexCoord - currVertices[0].vertexCoord;
            Vector3d z = x.Cross(y).Normalize();
            currNormal = new Vector3d(z.x, z.y, z.z);  
        }

        /// <summary>
        /// Rewrites the matrix in place from vertices only; currVertices is not read.
        /// </summary>
        public void updateMatrix()
        {
            for (int i = 0; i < verticesNum; i++)
            {
                mat[0, i] = vertices[i].vertexCoord.x;
                mat[1, i] = vertices[i].vertexCoord.y;
                mat[2, i] = vertices[i].vertexCoord.z;
                mat[3, i] = 1;
            }
        }

        /// <summary>
        /// Copies coordinates component by component into the existing Vertex3 objects, so faces
        /// sharing those objects see the new values. pnts must not be longer than this face's
        /// lists.
        /// </summary>
        public void updateVertices(List<Vertex3> pnts, List<Vertex3> currPnts)
        {
            int j;
            for (j = 0; j < pnts.Count; j++)
            { 
                vertices[j].vertexCoord.x = pnts[j].vertexCoord.x;
                vertices[j].vertexCoord.y = pnts[j].vertexCoord.y;
                vertices[j].vertexCoord.z = pnts[j].vertexCoord.z;
                
                currVertices[j].vertexCoord.x = currPnts[j].vertexCoord.x;
                currVertices[j].vertexCoord.y = currPnts[j].vertexCoord.y;
                currVertices[j].vertexCoord.z = currPnts[j].vertexCoord.z;
            }
            int a = pnts.Count / 2;
            center = (pnts[0].vertexCoord + pnts[a].vertexCoord) / 2.0;
            currCenter= (currPnts[0].vertexCoord + currPnts[a].vertexCoord) / 2.0;
            ComputeFaceNormal();
            verticesNum = vertices.Count;
            updateMatrix();
            getCurrCoord();
        }

        /// <summary>
        /// Recomputes derived data from the vertex objects as they now stand, with no input;
        /// moveShapes relies on it after moving shared vertices directly.
        /// </summary>
        public void updateVertices2()
        {
            int a = verticesNum / 2;
            center = (vertices[0].vertexCoord + vertices[a].vertexCoord) / 2.0;
            currCenter = (currVertices[0].vertexCoord + currVertices[a].vertexCoord) / 2.0;
            ComputeFaceNormal();
            updateMatrix();
            getCurrCoord();
        }

        /// <summary>
        /// Reads newMat as homogeneous columns: each curr vertex becomes (x/w, y/w, z/w) with w
        /// from row 3, so column (2,4,6,2) gives (1,2,3). Only curr data changes, and vertices,
        /// normal, center and mat keep their values.
        /// </summary>
        public void updateLocalInfo(MatrixNd newMat)
        {
            int j;
            for (j = 0; j < verticesNum; j++)
            { 
                currVertices[j].vertexCoord.x = newMat[0, j] / newMat[3, j];
                currVertices[j].vertexCoord.y = newMat[1, j] / newMat[3, j];
                currVertices[j].vertexCoord.z = newMat[2, j] / newMat[3, j];
            }
            Vector3d a1 = currVertices[1].vertexCoord - currVertices[0].vertexCoord;
            Vector3d b1 = currVertices[currVertices.Count - 1].vertexCoord - currVertices[0].vertexCoord;
            currNormal = a1.Cross(b1).Normalize(); 
            int a = currVertices.Count / 2;
            currCenter = (currVertices[0].vertexCoord + currVertices[a].vertexCoord) / 2.0;
            getCurrCoord();
        }

        /// <summary>
        /// Reads currCenter and currNormal, so those are set first.
        /// </summary>
        public void getCurrCoord()
        {
            currCoord[0] = (currCenter - currVertices[0].vertexCoord).Normalize(); 
            currCoord[2] = currNormal;
            // y = x × z, so x=(1,0,0) and z=(0,0,1) give y=(0,-1,0).
            currCoord[1] = currCoord[0].Cross(currCoord[2]).Normalize();   
        }

        /// <summary>
        /// screenPos needs at least verticesNum entries; depth is the mean of their z values, e.g.
        /// 1, 2, 3 and 6 give 3.
        /// </summary>
        public void setScreen(Vector3d[] screenPos)
        { 
            double a = 0.0;
            for (int i = 0; i < verticesNum; i++)
            {
                screenCoord[i].vertexCoord.x = screenPos[i].x;
                screenCoord[i].vertexCoord.y = screenPos[i].y;
                screenCoord[i].vertexCoord.z = screenPos[i].z;
                a += screenPos[i].z;
            }
            depth = a / verticesNum;
        }
    }

    /// <summary>
    /// Solid built from one base polygon; its vertex lists hold the bottom ring first and, after
    /// ReShapes, the top ring after it.
    /// </summary>
    public class Shapes
    {
        public int faceNum;
        public int vertexNum; 
        public int index;

        public List<Face> faces = new List<Face>(); 
        public List<Vertex3> vertices = new List<Vertex3>();
        public List<Vertex3> currVertices = new List<Vertex3>();
        public Vector3d centroid = new Vector3d(0.0, 0.0, 0.0);
        public List<int> components = new List<int>();

        /// <summary>
        /// Starts with only the base face, index 0, and vertexNum equal to the base vertex count.
        /// </summary>
        public Shapes(List<Vertex3> pnts, List<Vertex3> currPnts, int indBuild)
        {
            for (int j = 0; j < pnts.Count; j++)
            {
                vertices.Add(pnts[j]);
                currVertices.Add(currPnts[j]);
            }
            vertexNum = pnts.Count;
            faces.Add(new Face(vertices, currVertices, 0));
            faceNum = 1;
            index = indBuild;
        }

        /// <summary>
        /// Extrudes the base by liftDist along faces[0].normal, and the curr set along currNormal.
        /// Top vertex i is stored at index a+i. Face indices are 0 for the base, 1 for the top and
        /// 2..a+1 for the sides.
        /// </summary>
        public void ReShapes(double liftDist)
        {
            int a = vertexNum;
            vertexNum = vertexNum * 2;
            List<Vertex3> upVertices = new List<Vertex3>();
            List<Vertex3> upCurrVertices = new List<Vertex3>();
            int i;

            for (i = 0; i < a; i++)
            {
                Vector3d newVertexCoord = vertices[i].vertexCoord + liftDist * faces[0].normal;
                Vertex3 v = new Vertex3(newVertexCoord);
                vertices.Add(v); 
                upVertices.Add(v);

                Vector3d localVertexCoord = currVertices[i].vertexCoord + liftDist * faces[0].currNormal;
                Vertex3 cV = new Vertex3(localVertexCoord);
                currVertices.Add(cV); 
                upCurrVertices.Add(cV);
            }

            // vertexNum is already 2a here, so the centroid covers both rings.
            computeCentroid();
            faces.Add(new Face(upVertices, upCurrVertices, 1));
            for (i = 0; i < a; i++)
            {
                // Reduces to {i, (i+1)%a, a+(i+1)%a, a+i}, a bottom edge followed by the matching
                // top edge reversed; for a=4 and i=3 this is {3,0,4,7}, wrapping the last side
                // back to vertex 0.
                int[] ind = { i, (i + 1) % a, a + ((i + 1) + a) % a, a + (i + a) % a };
                List<Vertex3> w = new List<Vertex3>();
                int j;
                for (j = 0; j < 4; j++)
                { 
                    w.Add(vertices[ind[j]]);
                }
                List<Vertex3> cW = new List<Vertex3>();
                for (j = 0; j < 4; j++)
                {
                    cW.Add(currVertices[ind[j]]);
                }
                faces.Add(new Face(w, cW, i + 2));
            }
            // A square base gives 6 faces.
            faceNum = a + 2; 
        }

        /// <summary>
        /// Moves one face's vertices by liftDist, along direction in the model set and along
        /// localDirection in the curr set.
        /// </summary>
        public void moveShapes(double liftDist, int indexFace, Vector3d direction, Vector3d localDirection)
        {
            double e = 0.00001;
            // A direction whose components are all under 1e-5 in magnitude counts as zero and is
            // replaced by the face's own normals, so the face moves along them.
            if (Math.Abs(direction.x) < e && Math.Abs(direction.y) < e && Math.Abs(direction.z) < e)
            {
                direction = faces[indexFace].normal;
                localDirection = faces[indexFace].currNormal;
            }
            for (int s = 0; s < faces[indexFace].verticesNum; s++)
            {
                // Only this face's vertices move, but Vertex3 objects shared with neighbouring
                // faces move too, so every face's derived data is refreshed.
                faces[indexFace].vertices[s].vertexCoord +=liftDist * direction;
                faces[indexFace].currVertices[s].vertexCoord +=liftDist * localDirection;   
            }
            for (int f = 0; f < faces.Count; f++)
                faces[f].updateVertices2();
        }

        /// <summary>
        /// Adds the first vertexNum vertex positions onto centroid, then divides by vertexNum.
        /// </summary>
        public void computeCentroid()
        {
            for (int i = 0; i < vertexNum; i++)
            {
                centroid += vertices[i].vertexCoord;
            }
            centroid /= vertexNum;
        }
    }
}
