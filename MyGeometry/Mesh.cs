using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MyGeometry
{
    /// <summary>
    /// Triangle mesh read from a Wavefront .obj or an .off file. Every array is flat: VertexPos,
    /// VertexNormal hold x, y, z per vertex (vertex i at offset i * 3), FaceIndex three vertex
    /// indices per triangle and FaceNormal, DualVertexPos x, y, z per triangle (face i at offset
    /// i * 3). Polygons with more than three corners are split into a fan of triangles around
    /// their first corner.
    /// </summary>
    public class Mesh
    {
        private int vertexCount;
        private int faceCount;
        private double[] vertexPos;
        private int[] faceIndex;
        private double[] vertexNormal;
        private double[] faceNormal;
        private double[] dualVertexPos;
        private byte[] flag;
        private int[][] adjFF;

        /// <summary>
        /// suffix is the file extension without the dot: "off" (any case) reads the OFF format,
        /// anything else is read as .obj. The mesh is then moved so that the centre of its
        /// bounding box is at the origin and scaled so that the box diagonal is 1, which puts it
        /// inside the view MeshView sets up (eye at z = 1, 60 degree field of view).
        /// </summary>
        public Mesh(StreamReader sr, string suffix)
        {
            List<double> positions = new List<double>();
            List<int> triangles = new List<int>();
            if (suffix != null && suffix.ToLowerInvariant() == "off")
                ReadOff(sr, positions, triangles);
            else
                ReadObj(sr, positions, triangles);

            vertexPos = positions.ToArray();
            faceIndex = triangles.ToArray();
            vertexCount = vertexPos.Length / 3;
            faceCount = faceIndex.Length / 3;
            for (int i = 0; i < faceIndex.Length; i++)
            {
                if (faceIndex[i] < 0 || faceIndex[i] >= vertexCount)
                    throw new FormatException("face refers to vertex " + faceIndex[i] + " of " + vertexCount);
            }
            flag = new byte[vertexCount];

            FitToUnitBox();
            ComputeNormals();
            ComputeDualPositions();
            ComputeAdjacency();
        }

        #region properties
        public int VertexCount
        {
            get { return vertexCount; }
        }

        public int FaceCount
        {
            get { return faceCount; }
        }

        public double[] VertexPos
        {
            get { return vertexPos; }
        }

        public int[] FaceIndex
        {
            get { return faceIndex; }
        }

        /// <summary>
        /// Unit normal per vertex: the area-weighted mean of the normals of the faces around it.
        /// </summary>
        public double[] VertexNormal
        {
            get { return vertexNormal; }
        }

        /// <summary>
        /// Unit normal per face, from the corner order (counter-clockwise seen from the front).
        /// A degenerate face has a zero normal.
        /// </summary>
        public double[] FaceNormal
        {
            get { return faceNormal; }
        }

        /// <summary>
        /// Centroid of each face, the vertex of the dual mesh.
        /// </summary>
        public double[] DualVertexPos
        {
            get { return dualVertexPos; }
        }

        /// <summary>
        /// One selection flag per vertex, 0 for unselected.
        /// </summary>
        public byte[] Flag
        {
            get { return flag; }
        }

        /// <summary>
        /// For each face, the other faces that share one of its edges, each listed once. An
        /// interior face of a closed manifold mesh has three.
        /// </summary>
        public int[][] AdjFF
        {
            get { return adjFF; }
        }
        #endregion

        #region face measures
        public double ComputeFaceArea(int f)
        {
            double nx, ny, nz;
            FaceCross(f, out nx, out ny, out nz);
            return 0.5 * Math.Sqrt(nx * nx + ny * ny + nz * nz);
        }

        /// <summary>
        /// Centroid of face f from the current vertex positions.
        /// </summary>
        public Vector3d ComputeDualPosition(int f)
        {
            int a = faceIndex[f * 3] * 3, b = faceIndex[f * 3 + 1] * 3, c = faceIndex[f * 3 + 2] * 3;
            return new Vector3d(
                (vertexPos[a] + vertexPos[b] + vertexPos[c]) / 3.0,
                (vertexPos[a + 1] + vertexPos[b + 1] + vertexPos[c + 1]) / 3.0,
                (vertexPos[a + 2] + vertexPos[b + 2] + vertexPos[c + 2]) / 3.0);
        }

        /// <summary>
        /// (p1 - p0) x (p2 - p0) of face f: twice the area times the unit normal.
        /// </summary>
        private void FaceCross(int f, out double nx, out double ny, out double nz)
        {
            int a = faceIndex[f * 3] * 3, b = faceIndex[f * 3 + 1] * 3, c = faceIndex[f * 3 + 2] * 3;
            double ux = vertexPos[b] - vertexPos[a], uy = vertexPos[b + 1] - vertexPos[a + 1], uz = vertexPos[b + 2] - vertexPos[a + 2];
            double vx = vertexPos[c] - vertexPos[a], vy = vertexPos[c + 1] - vertexPos[a + 1], vz = vertexPos[c + 2] - vertexPos[a + 2];
            nx = uy * vz - uz * vy;
            ny = uz * vx - ux * vz;
            nz = ux * vy - uy * vx;
        }
        #endregion

        #region reading
        private static double ParseDouble(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds a polygon given by its corner indices as a fan of triangles.
        /// </summary>
        private static void AddPolygon(List<int> corners, List<int> triangles)
        {
            for (int i = 1; i + 1 < corners.Count; i++)
            {
                triangles.Add(corners[0]);
                triangles.Add(corners[i]);
                triangles.Add(corners[i + 1]);
            }
        }

        /// <summary>
        /// Reads "v x y z" and "f a b c ..." lines; a face corner may be written a/t/n and may be
        /// negative (counted back from the last vertex read). Other lines are skipped.
        /// </summary>
        private static void ReadObj(StreamReader sr, List<double> positions, List<int> triangles)
        {
            char[] separators = new char[] { ' ', '\t' };
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                string[] tokens = line.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0) continue;
                if (tokens[0] == "v" && tokens.Length >= 4)
                {
                    positions.Add(ParseDouble(tokens[1]));
                    positions.Add(ParseDouble(tokens[2]));
                    positions.Add(ParseDouble(tokens[3]));
                }
                else if (tokens[0] == "f")
                {
                    List<int> corners = new List<int>();
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        string s = tokens[i];
                        int slash = s.IndexOf('/');
                        if (slash >= 0) s = s.Substring(0, slash);
                        int index = int.Parse(s, CultureInfo.InvariantCulture);
                        corners.Add(index > 0 ? index - 1 : positions.Count / 3 + index);
                    }
                    AddPolygon(corners, triangles);
                }
            }
        }

        /// <summary>
        /// Reads the OFF header (the word OFF, then vertex, face and edge counts), the vertex
        /// lines and the face lines "k i1 ... ik", ignoring anything after the k indices (face
        /// colours) and text after '#'.
        /// </summary>
        private static void ReadOff(StreamReader sr, List<double> positions, List<int> triangles)
        {
            char[] separators = new char[] { ' ', '\t' };
            List<string[]> lines = new List<string[]>();
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                string[] tokens = line.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length > 0) lines.Add(tokens);
            }

            int row = 0;
            int first = 0;
            if (lines.Count > 0 && lines[0][0].EndsWith("OFF", StringComparison.OrdinalIgnoreCase))
            {
                first = 1;
                if (lines[0].Length == 1)
                {
                    row = 1;
                    first = 0;
                }
            }
            if (row >= lines.Count || lines[row].Length < first + 2)
                throw new FormatException("OFF file without vertex and face counts");
            int nv = int.Parse(lines[row][first], CultureInfo.InvariantCulture);
            int nf = int.Parse(lines[row][first + 1], CultureInfo.InvariantCulture);
            row++;

            for (int i = 0; i < nv; i++, row++)
            {
                string[] t = lines[row];
                positions.Add(ParseDouble(t[0]));
                positions.Add(ParseDouble(t[1]));
                positions.Add(ParseDouble(t[2]));
            }
            for (int i = 0; i < nf; i++, row++)
            {
                string[] t = lines[row];
                int k = int.Parse(t[0], CultureInfo.InvariantCulture);
                List<int> corners = new List<int>(k);
                for (int j = 1; j <= k; j++)
                    corners.Add(int.Parse(t[j], CultureInfo.InvariantCulture));
                AddPolygon(corners, triangles);
            }
        }
        #endregion

        #region derived data
        private void FitToUnitBox()
        {
            if (vertexCount == 0) return;
            double[] min = new double[] { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] max = new double[] { double.MinValue, double.MinValue, double.MinValue };
            for (int i = 0; i < vertexPos.Length; i++)
            {
                int k = i % 3;
                if (vertexPos[i] < min[k]) min[k] = vertexPos[i];
                if (vertexPos[i] > max[k]) max[k] = vertexPos[i];
            }
            double dx = max[0] - min[0], dy = max[1] - min[1], dz = max[2] - min[2];
            double diagonal = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            // A single point (or all points equal) is only moved to the origin.
            double scale = diagonal > 0 ? 1.0 / diagonal : 1.0;
            for (int i = 0; i < vertexPos.Length; i++)
            {
                int k = i % 3;
                vertexPos[i] = (vertexPos[i] - (min[k] + max[k]) / 2) * scale;
            }
        }

        private void ComputeNormals()
        {
            faceNormal = new double[faceCount * 3];
            vertexNormal = new double[vertexCount * 3];
            for (int f = 0; f < faceCount; f++)
            {
                double nx, ny, nz;
                FaceCross(f, out nx, out ny, out nz);
                // The cross product's length is twice the face area, so adding it unnormalised
                // weights each face's share of the vertex normal by its area.
                for (int k = 0; k < 3; k++)
                {
                    int v = faceIndex[f * 3 + k] * 3;
                    vertexNormal[v] += nx;
                    vertexNormal[v + 1] += ny;
                    vertexNormal[v + 2] += nz;
                }
                double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                if (len > 0)
                {
                    faceNormal[f * 3] = nx / len;
                    faceNormal[f * 3 + 1] = ny / len;
                    faceNormal[f * 3 + 2] = nz / len;
                }
            }
            for (int v = 0; v < vertexNormal.Length; v += 3)
            {
                double len = Math.Sqrt(vertexNormal[v] * vertexNormal[v] + vertexNormal[v + 1] * vertexNormal[v + 1]
                    + vertexNormal[v + 2] * vertexNormal[v + 2]);
                if (len > 0)
                {
                    vertexNormal[v] /= len;
                    vertexNormal[v + 1] /= len;
                    vertexNormal[v + 2] /= len;
                }
            }
        }

        private void ComputeDualPositions()
        {
            dualVertexPos = new double[faceCount * 3];
            for (int f = 0; f < faceCount; f++)
            {
                Vector3d c = ComputeDualPosition(f);
                dualVertexPos[f * 3] = c.x;
                dualVertexPos[f * 3 + 1] = c.y;
                dualVertexPos[f * 3 + 2] = c.z;
            }
        }

        /// <summary>
        /// Faces are adjacent when they share an edge (two vertex indices, in either order).
        /// </summary>
        private void ComputeAdjacency()
        {
            Dictionary<long, List<int>> edgeFaces = new Dictionary<long, List<int>>();
            for (int f = 0; f < faceCount; f++)
            {
                for (int k = 0; k < 3; k++)
                {
                    long key = EdgeKey(faceIndex[f * 3 + k], faceIndex[f * 3 + (k + 1) % 3]);
                    List<int> list;
                    if (!edgeFaces.TryGetValue(key, out list))
                    {
                        list = new List<int>();
                        edgeFaces.Add(key, list);
                    }
                    list.Add(f);
                }
            }

            adjFF = new int[faceCount][];
            for (int f = 0; f < faceCount; f++)
            {
                List<int> adj = new List<int>();
                for (int k = 0; k < 3; k++)
                {
                    long key = EdgeKey(faceIndex[f * 3 + k], faceIndex[f * 3 + (k + 1) % 3]);
                    foreach (int g in edgeFaces[key])
                    {
                        if (g != f && !adj.Contains(g))
                            adj.Add(g);
                    }
                }
                adjFF[f] = adj.ToArray();
            }
        }

        private long EdgeKey(int a, int b)
        {
            if (a > b)
            {
                int t = a;
                a = b;
                b = t;
            }
            return (long)a * vertexCount + b;
        }
        #endregion
    }
}
