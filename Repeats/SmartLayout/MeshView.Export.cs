/*
 * Writes the layout's walls and wall casts to text meshes in Wavefront OBJ style: "v x y z" vertex
 * lines scaled by 100, then "f" face lines of 1-based vertex indices. Export_building walks each
 * floor's walls and appends each wall's two cap polygons and its two long side faces. Around the
 * wall's first door it splits a side into pieces and adds the opening's reveal faces, and a
 * floor-level door also splits the first cap. Vertex numbers come from a running counter vn, so
 * faces refer to vertices by the order they were appended to verts. Export_Cast instead pools the
 * corners of every cast on every floor into one file, reusing a vertex that FindVertexIndex
 * reports as already listed.
 */
using System;
using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;
using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using System.IO;
using System.Globalization;
using Emgu.CV.Util;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Writes one file per floor. When numFloor &gt; 1, "_0" plus the floor number goes before
        /// the last '.' of layoutName and numbering restarts at 1 for each file. layoutName must
        /// then contain a '.', or Substring is given a length of -1 and throws. Each wall goes
        /// through the same steps: first cap, second cap, first side (cut around a door), second
        /// side, then the door reveal faces.
        /// </summary>
        public void Export_building(string layoutName)
        {
            StreamWriter mawriter;
            List<int> vert;
            // fs holds faces as lists of 1-based vertex indices, and verts holds the coordinates.
            // vn counts the vertices appended so far, so it is also the index of the last one.
            List<List<int>> fs = new List<List<int>>();
            List<Vector3d> verts = new List<Vector3d>();
            int vn = 0;
            // v holds the four corner indices of a four-sided wall's side quad. v2 keeps the first
            // cap's indices so a floor-level door can split that cap later. v3 holds the four
            // points added on the wall face at the two edges of a raised opening.
            int[] v = new int[4];
            int[] v2 = new int[4];
            int[] v3 = new int[4];
            for (int j = 0; j < numFloor; ++j)
            {
                if (numFloor > 1)
                {
                    int end = layoutName.LastIndexOf('.');
                    // For example, "plan.obj" on floor 1 becomes "plan_01.obj". Floor 12 would
                    // become "plan_012.obj", because the prefix is always "_0".
                    string filename = layoutName.Substring(0, end) + "_0" + j.ToString() + layoutName.Substring(end, layoutName.Length - end);
                    mawriter = new StreamWriter(filename);
                    fs = new List<List<int>>();
                    verts = new List<Vector3d>();
                    // The per-floor reset makes each file's face indices start again at 1.
                    vn = 0;
                }
                else
                    mawriter = new StreamWriter(layoutName);
                // index1 is the position in fs of the cap that a floor-level door will split.
                // index2 is how many cap vertices go into the first half of that split. Both are
                // shared by every wall on the floor.
                int index1 = -1;
                int index2 = -1;
                for (int i = 0; i < walls[j].Count; ++i)
                {
                    
                    // cn is the number of corners of the wall's footprint polygon.
                    int cn = walls[j][i].cuboid.planeVertices.Count;
                    // v[0] is the index that the first plane vertex is about to receive.
                    v[0] = vn + 1;
                    vert = new List<int>();

                    for (int k = 0; k < cn; ++k)
                    {
                        // Each vertex gets index vn after the increment, so plane vertex k of this
                        // wall is numbered v[0] + k.
                        verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[k].Coord));
                        vn++;
                        vert.Add(vn);
                    }
                    fs.Add(vert);
                    // A door whose elevation is below thresh stands on the floor. The cap just
                    // added is remembered so it can be replaced by two pieces with a gap for the
                    // door.
                    if (walls[j][i].doors.Count > 0 && walls[j][i].doors[0].cuboid.elevation < thresh)
                    {
                        v2 = new int[cn];
                        index1 = fs.Count - 1;
                        int count = 0;
                        // k runs from cn-1 down to 0, so v2 receives vn-cn+1 up to vn in append
                        // order. For example, with cn = 4 and vn = 4 it receives 1, 2, 3, 4.
                        for (int k = cn - 1; k >= 0; --k)
                            v2[count++] = vn - k;                     
                    }
                        

                    // Worked example for the first wall with cn = 4: v[0] = 1 and vn = 4, giving
                    // v[1] = 5, v[2] = 8 and v[3] = 4. These are plane vertex 0, its partner four
                    // places later, plane vertex 3's partner, and plane vertex 3.
                    v[1] = v[0] + cn;
                    v[2] = vn + cn;
                    v[3] = vn;
                    // The face arithmetic below needs vertices to hold exactly 2*cn entries, with
                    // entry cn+k pairing with plane vertex k. Otherwise break abandons this and
                    // every later wall on the floor, but the file is still written with what was
                    // gathered.
                    if (walls[j][i].cuboid.vertices.Count != 2 * cn)
                    {
                        Console.Write("Vertex number error!");
                        break;
                    }
                    vert = new List<int>();
                    // Only the second half of vertices is appended. That makes vn - 2*cn + i + 1
                    // name plane vertex i and vn - cn + i + 1 name its partner in this batch.
                    for (int k = cn; k < walls[j][i].cuboid.vertices.Count; ++k)
                    {
                        verts.Add(new Vector3d(walls[j][i].cuboid.vertices[k].Coord));
                        vn++;
                        vert.Add(vn);
                    }
                    fs.Add(vert);
                    
                    // index and index0 record which vertex positions begin the first and second
                    // side faces. The door code later reads the wall face's x or y from
                    // planeVertices at these positions.
                    int index = -1;
                    int index0 = -1;
                    vert = new List<int>();
                    // On a four-sided wall the first side is simply the quad in v: 1, 5, 8, 4 in
                    // the example above.
                    if (cn == 4)
                    {
                        for (int k = 0; k < cn; ++k)
                            vert.Add(v[k]);
                        index = 0;
                        index0 = 1;
                        index2 = 2;
                    }
                    else if (cn == 6)
                    {
                        // Six-sided walls split a floor-door cap after three vertices.
                        index2 = 3;
                        // Without a door, the side faces are found as pairs of vertices whose
                        // connecting edge runs parallel to the wall's endpoints.
                        if (walls[j][i].doors.Count == 0)
                        {


                            Vector2d v11 = new Vector2d(walls[j][i].endPoints[0].Coord.x,
                                walls[j][i].endPoints[0].Coord.y);
                            Vector2d v12 = new Vector2d(walls[j][i].endPoints[1].Coord.x,
                                walls[j][i].endPoints[1].Coord.y);
                            Vector2d v21, v22;

                            int i1 = -1;
                            int i2 = -1;

                            // If the cuboid's endpoints share x within thresh, the wall runs along
                            // y. Pairs whose first vertex has the same x as the wall's first
                            // endpoint are skipped, and the else branch does the same test on y.
                            if (Math.Abs(walls[j][i].cuboid.endPoints[0].Coord.x - walls[j][i].cuboid.endPoints[1].Coord.x) < thresh) //in x
                            {
                                for (int k = 0; k < cn - 1; ++k)
                                {
                                    v21 = new Vector2d(walls[j][i].cuboid.vertices[k].Coord.x,walls[j][i].cuboid.vertices[k].Coord.y);
                                    for (int p = k + 1; p < cn; ++p)
                                    {
                                        v22 = new Vector2d(walls[j][i].cuboid.vertices[p].Coord.x, walls[j][i].cuboid.vertices[p].Coord.y);
                                        // A 2D cross product near zero means the edge k to p is
                                        // parallel to the wall. break keeps only the first such p
                                        // for each k.
                                        if (Math.Abs((v11 - v12).Cross(v21 - v22)) < thresh &&
                                            Math.Abs(v21.x - v11.x) > thresh)
                                        {
                                            i1 = k;
                                            i2 = p;
                                            break;
                                        }
                                    }
                                    // Every k with a match appends one quad, so vert can hold
                                    // several quads back to back. Later code uses its first four
                                    // entries as the first side and the following entries as the
                                    // second side.
                                    if (i1 != -1 && i2 != -1)
                                    {
                                        // The quad runs plane vertex i1, its partner, i2's
                                        // partner, plane vertex i2. For example, with cn = 6, vn =
                                        // 12 and i1 = 2, the first two entries are 3 and 9.
                                        vert.Add(vn - 2 * cn + i1 + 1);
                                        vert.Add(vn - cn + i1 + 1);
                                        vert.Add(vn - cn + i2 + 1);
                                        vert.Add(vn - 2 * cn + i2 + 1);
                                        i1 = -1;
                                        i2 = -1;
                                    }
                                }
                            }
                            else
                            {
                                for (int k = 0; k < cn - 1; ++k)
                                {
                                    v21 = new Vector2d(walls[j][i].cuboid.vertices[k].Coord.x,walls[j][i].cuboid.vertices[k].Coord.y);
                                    for (int p = k + 1; p < cn; ++p)
                                    {
                                        v22 = new Vector2d(walls[j][i].cuboid.vertices[p].Coord.x, walls[j][i].cuboid.vertices[p].Coord.y);
                                        if (Math.Abs((v11 - v12).Cross(v21 - v22)) < thresh &&
                                            Math.Abs(v21.y - v11.y) > thresh)
                                        {
                                            i1 = k;
                                            i2 = p;
                                            break;
                                        }
                                    }
                                    if (i1 != -1 && i2 != -1)
                                    {
                                        vert.Add(vn - 2 * cn + i1 + 1);
                                        vert.Add(vn - cn + i1 + 1);
                                        vert.Add(vn - cn + i2 + 1);
                                        vert.Add(vn - 2 * cn + i2 + 1);
                                        i1 = -1;
                                        i2 = -1;
                                    }
                                }
                            }



                        }
                        else
                        {
                            // With a door on a six-sided wall, each side's ends are taken as the
                            // cuboid vertices nearest to the door's corners. index is the vertex
                            // closest to door corner 0.
                            double dis = double.MaxValue;
                            for (int k = 0; k < cn; ++k)
                            {
                                double len = (walls[j][i].cuboid.vertices[k].Coord -
                                    walls[j][i].doors[0].cuboid.vertices[0].Coord).Length();
                                if (len < dis)
                                {
                                    dis = len;
                                    index = k;
                                }
                            }
                            // index0 is the vertex closest to door corner 1, and it starts the
                            // second side.
                            dis = double.MaxValue;
                            for (int k = 0; k < cn; ++k)
                            {
                                double len = (walls[j][i].cuboid.vertices[k].Coord -
                                    walls[j][i].doors[0].cuboid.vertices[1].Coord).Length();
                                if (len < dis)
                                {
                                    dis = len;
                                    index0 = k;
                                }
                            }
                            int i5 = -1;
                            dis = double.MaxValue;
                            for (int k = 0; k < cn; ++k)
                            {
                                double len = (walls[j][i].cuboid.vertices[k].Coord -
                                    walls[j][i].doors[0].cuboid.vertices[3].Coord).Length();
                                if (len < dis)
                                {
                                    dis = len;
                                    i5 = k;
                                }
                            }
                            // The first side runs from the vertex nearest door corner 0 to the
                            // vertex nearest corner 3. The second side runs from the vertex
                            // nearest corner 1 to the vertex nearest corner 2. i5 is reused for
                            // both far ends.
                            int i1 = index;
                            vert.Add(vn - 2 * cn + i1 + 1);
                            vert.Add(vn - cn + i1 + 1);
                            vert.Add(vn - cn + i5 + 1);
                            vert.Add(vn - 2 * cn + i5 + 1);
                            dis = double.MaxValue;
                            for (int k = 0; k < cn; ++k)
                            {
                                double len = (walls[j][i].cuboid.vertices[k].Coord -
                                    walls[j][i].doors[0].cuboid.vertices[2].Coord).Length();
                                if (len < dis)
                                {
                                    dis = len;
                                    i5 = k;
                                }
                            }
                            i1 = index0;
                            vert.Add(vn - 2 * cn + i1 + 1);
                            vert.Add(vn - cn + i1 + 1);
                            vert.Add(vn - cn + i5 + 1);
                            vert.Add(vn - 2 * cn + i5 + 1);
                        }
                    }
                    else
                    {
                        // For any other corner count, every parallel pair is accepted without the
                        // offset test used above.
                        Vector2d v11 = new Vector2d(walls[j][i].endPoints[0].Coord.x,
                                walls[j][i].endPoints[0].Coord.y);
                        Vector2d v12 = new Vector2d(walls[j][i].endPoints[1].Coord.x,
                            walls[j][i].endPoints[1].Coord.y);
                        Vector2d v21, v22;

                        int i1 = -1;
                        int i2 = -1;
                        for (int k = 0; k < cn - 1; ++k)
                        {
                            v21 = new Vector2d(walls[j][i].cuboid.vertices[k].Coord.x, walls[j][i].cuboid.vertices[k].Coord.y);
                            for (int p = k + 1; p < cn; ++p)
                            {
                                v22 = new Vector2d(walls[j][i].cuboid.vertices[p].Coord.x, walls[j][i].cuboid.vertices[p].Coord.y);
                                if (Math.Abs((v11 - v12).Cross(v21 - v22)) < thresh)
                                {
                                    i1 = k;
                                    i2 = p;
                                    break;
                                }
                            }
                            if (i1 != -1 && i2 != -1)
                            {
                                vert.Add(vn - 2 * cn + i1 + 1);
                                vert.Add(vn - cn + i1 + 1);
                                vert.Add(vn - cn + i2 + 1);
                                vert.Add(vn - 2 * cn + i2 + 1);
                                // Because index is -1 until set in this branch, the first match
                                // becomes index. Each later match overwrites index0 and index2.
                                if (index != -1)
                                {
                                    index0 = i1;
                                    index2 = i2;
                                }
                                else
                                    index = i1;
                                i1 = -1;
                                i2 = -1;
                            }
                        }
                    }
                    // ia records the index given to each of the door cuboid's eight corners as it
                    // is appended, so the reveal faces can be built once both sides exist. Corners
                    // that are never appended leave a 0 in their slot.
                    int[] ia = new int[8];
                    if (walls[j][i].doors != null && walls[j][i].doors.Count > 0)
                    {
                        // For a raised opening, the side face becomes four quads: one from the
                        // side's start to the opening, one from the opening to the side's end, one
                        // above the opening and one below it.
                        if (walls[j][i].doors[0].cuboid.elevation > thresh)
                        {
                            List<int> block1 = new List<int>();
                            block1.Add(vert[0]);
                            block1.Add(vert[1]);

                            // The wall runs along y here. The new points keep the wall face's x
                            // taken from planeVertices[index] and the y of door corner 0, at
                            // heights cuboid.height + elevation and elevation.
                            if (Math.Abs(walls[j][i].cuboid.endPoints[0].Coord.x - walls[j][i].cuboid.endPoints[1].Coord.x) < thresh) //in x
                            {


                                verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[index].Coord.x,
                                    walls[j][i].doors[0].cuboid.vertices[0].Coord.y,
                                    walls[j][i].cuboid.height + walls[j][i].cuboid.elevation));
                                // The assignment expression both advances vn and yields the new
                                // index for the face.
                                block1.Add(vn = vn + 1);
                                v3[0] = vn;

                                verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[index].Coord.x,
                                    walls[j][i].doors[0].cuboid.vertices[0].Coord.y,
                                    walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[1] = vn;
                                // The first strip is vert[0], vert[1], then the top and bottom
                                // points at the opening's near edge.
                                fs.Add(block1);



                                block1 = new List<int>();

                                // The far-edge points use door corner 3's y and are listed bottom
                                // then top so that the strip closes with vert[2] and vert[3].
                                verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[index].Coord.x,
                                    walls[j][i].doors[0].cuboid.vertices[3].Coord.y,
                                    walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[2] = vn;
                                verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[index].Coord.x,
                                    walls[j][i].doors[0].cuboid.vertices[3].Coord.y,
                                    walls[j][i].cuboid.height + walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[3] = vn;

                                block1.Add(vert[2]);
                                block1.Add(vert[3]);
                                fs.Add(block1);
                            }
                            else
                            {
                                // The wall runs along x here, so the door corner supplies x and
                                // the wall face supplies y.
                                verts.Add(new Vector3d(walls[j][i].doors[0].cuboid.vertices[0].Coord.x,
                                    walls[j][i].cuboid.planeVertices[index].Coord.y,
                                    walls[j][i].cuboid.height + walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[0] = vn;


                                verts.Add(new Vector3d(walls[j][i].doors[0].cuboid.vertices[0].Coord.x,
                                    walls[j][i].cuboid.planeVertices[index].Coord.y,
                                    walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[1] = vn;
                                fs.Add(block1);

                                block1 = new List<int>();

                                verts.Add(new Vector3d(walls[j][i].doors[0].cuboid.vertices[3].Coord.x,
                                    walls[j][i].cuboid.planeVertices[index].Coord.y,
                                    walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[2] = vn;
                                verts.Add(new Vector3d(walls[j][i].doors[0].cuboid.vertices[3].Coord.x,
                                    walls[j][i].cuboid.planeVertices[index].Coord.y,
                                    walls[j][i].cuboid.elevation + walls[j][i].cuboid.height));
                                block1.Add(vn = vn + 1);
                                v3[3] = vn;

                                block1.Add(vert[2]);
                                block1.Add(vert[3]);
                                fs.Add(block1);

                            }




                            // The quad above the opening is door corner 4, the two top edge
                            // points, then door corner 7. Corners 4 and 7 are also appended to
                            // vert.
                            block1 = new List<int>();
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[4].Coord);
                            vert.Add(vn = vn + 1);
                            block1.Add(vn);
                            ia[4] = vn;
                            block1.Add(v3[0]);
                            block1.Add(v3[3]);
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[7].Coord);
                            vert.Add(vn = vn + 1);
                            ia[7] = vn;
                            block1.Add(vn);
                            fs.Add(block1);
                            // The quad below the opening is the bottom edge point, door corners 0
                            // and 3, then the other bottom edge point.
                            block1 = new List<int>();
                            block1.Add(v3[1]);
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[0].Coord);
                            vert.Add(vn = vn + 1);
                            block1.Add(vn);
                            ia[0] = vn;
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[3].Coord);
                            vert.Add(vn = vn + 1);
                            block1.Add(vn);
                            ia[3] = vn;
                            block1.Add(v3[2]);
                            fs.Add(block1);
                        }
                        else
                        {
                            // For a floor-level door on a four-sided wall, the side quad is
                            // extended with door corners 3, 7, 4 and 0 and written as one
                            // eight-vertex polygon outlining the opening.
                            if (cn == 4)
                            {
                                verts.Add(walls[j][i].doors[0].cuboid.vertices[3].Coord);
                                vert.Add(vn = vn + 1);
                                ia[3] = vn;

                                verts.Add(walls[j][i].doors[0].cuboid.vertices[7].Coord);
                                vert.Add(vn = vn + 1);
                                ia[7] = vn;

                                verts.Add(walls[j][i].doors[0].cuboid.vertices[4].Coord);
                                vert.Add(vn = vn + 1);
                                ia[4] = vn;

                                verts.Add(walls[j][i].doors[0].cuboid.vertices[0].Coord);
                                vert.Add(vn = vn + 1);
                                ia[0] = vn;
                                fs.Add(vert);
                            }
                            else
                            {
                                // For other corner counts, only the first four entries of vert
                                // form the side, followed by the same four door corners.
                                List<int> block1 = new List<int>();
                                for (int k = 0; k < 4; ++k)
                                    block1.Add(vert[k]);
                                verts.Add(walls[j][i].doors[0].cuboid.vertices[3].Coord);
                                block1.Add(vn = vn + 1);
                                ia[3] = vn;

                                verts.Add(walls[j][i].doors[0].cuboid.vertices[7].Coord);
                                block1.Add(vn = vn + 1);
                                ia[7] = vn;

                                verts.Add(walls[j][i].doors[0].cuboid.vertices[4].Coord);
                                block1.Add(vn = vn + 1);
                                ia[4] = vn;

                                verts.Add(walls[j][i].doors[0].cuboid.vertices[0].Coord);
                                block1.Add(vn = vn + 1);
                                ia[0] = vn;
                                fs.Add(block1);


                            }
                        }
                    }
                    else
                    {
                        // With no door, a non-four-sided wall writes only the first quad here,
                        // because vert may also hold the second side.
                        if (cn != 4)
                        {
                            List<int> block1 = new List<int>();
                            for (int k = 0; k < 4; ++k)
                                block1.Add(vert[k]);
                            fs.Add(block1);
                        }
                        else
                            fs.Add(vert);
                    }
                    // The opposite side of a four-sided wall is derived from v. vertexType picks
                    // which plane vertices bound it and in what order.
                    if (cn == 4)
                    {

                        vert = new List<int>();
                        // Worked example from v = 1, 5, 8, 4 with both types equal to 1: v[0] = 2
                        // and v[3] = 3, then v[1] = 6 and v[2] = 7, giving the quad 2, 6, 7, 3.
                        // With both types other than 1, the quad is 3, 7, 6, 2.
                        if (walls[j][i].vertexType[0] == 1)
                            v[0]++;
                        else
                            v[0] += 2;

                        if (walls[j][i].vertexType[1] == 1)
                            v[3]--;
                        else
                            v[3] -= 2;

                        v[1] = v[0] + cn;
                        v[2] = v[3] + cn;
                        for (int k = 0; k < 4; ++k)
                            vert.Add(v[k]);
                    }
                    else
                    {
                        // Removing the first four entries leaves vert starting at the second
                        // side's quad.
                        for (int k = 0; k < 4; ++k)
                            vert.RemoveAt(0);

                    }
                    // This repeats the first side's door handling for the second side. It uses
                    // index0 for the wall face and door corners 1 and 2, with 5 and 6 above.
                    if (walls[j][i].doors != null && walls[j][i].doors.Count > 0)
                    {
                        if (walls[j][i].doors[0].cuboid.elevation > thresh)
                        {


                            List<int> block1 = new List<int>();
                            block1.Add(vert[0]);
                            block1.Add(vert[1]);

                            if (Math.Abs(walls[j][i].cuboid.endPoints[0].Coord.x - walls[j][i].cuboid.endPoints[1].Coord.x) < thresh) //in x
                            {


                                verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[index0].Coord.x,
                                    walls[j][i].doors[0].cuboid.vertices[1].Coord.y,
                                    walls[j][i].cuboid.height + walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[0] = vn;

                                verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[index0].Coord.x,
                                    walls[j][i].doors[0].cuboid.vertices[1].Coord.y,
                                    walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[1] = vn;
                                fs.Add(block1);



                                block1 = new List<int>();

                                verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[index0].Coord.x,
                                    walls[j][i].doors[0].cuboid.vertices[2].Coord.y,
                                    walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[2] = vn;
                                verts.Add(new Vector3d(walls[j][i].cuboid.planeVertices[index0].Coord.x,
                                    walls[j][i].doors[0].cuboid.vertices[2].Coord.y,
                                    walls[j][i].cuboid.height + walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[3] = vn;

                                block1.Add(vert[2]);
                                block1.Add(vert[3]);
                                fs.Add(block1);
                            }
                            else
                            {
                                verts.Add(new Vector3d(walls[j][i].doors[0].cuboid.vertices[1].Coord.x,
                                    walls[j][i].cuboid.planeVertices[index0].Coord.y,
                                    walls[j][i].cuboid.height + walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[0] = vn;


                                verts.Add(new Vector3d(walls[j][i].doors[0].cuboid.vertices[1].Coord.x,
                                    walls[j][i].cuboid.planeVertices[index0].Coord.y,
                                    walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[1] = vn;
                                fs.Add(block1);

                                block1 = new List<int>();

                                verts.Add(new Vector3d(walls[j][i].doors[0].cuboid.vertices[2].Coord.x,
                                    walls[j][i].cuboid.planeVertices[index0].Coord.y,
                                    walls[j][i].cuboid.elevation));
                                block1.Add(vn = vn + 1);
                                v3[2] = vn;
                                verts.Add(new Vector3d(walls[j][i].doors[0].cuboid.vertices[2].Coord.x,
                                    walls[j][i].cuboid.planeVertices[index0].Coord.y,
                                    walls[j][i].cuboid.elevation + walls[j][i].cuboid.height));
                                block1.Add(vn = vn + 1);
                                v3[3] = vn;

                                block1.Add(vert[2]);
                                block1.Add(vert[3]);
                                fs.Add(block1);

                            }

                            block1 = new List<int>();
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[5].Coord);
                            vert.Add(vn = vn + 1);
                            block1.Add(vn);
                            ia[5] = vn;
                            block1.Add(v3[0]);
                            block1.Add(v3[3]);
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[6].Coord);
                            vert.Add(vn = vn + 1);
                            block1.Add(vn);
                            ia[6] = vn;
                            fs.Add(block1);
                            block1 = new List<int>();
                            block1.Add(v3[1]);
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[1].Coord);
                            vert.Add(vn = vn + 1);
                            block1.Add(vn);
                            ia[1] = vn;
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[2].Coord);
                            vert.Add(vn = vn + 1);
                            block1.Add(vn);
                            block1.Add(v3[2]);
                            ia[2] = vn;
                            fs.Add(block1);
                        }
                        else
                        {
                            // For a floor-level door, the second side is extended with door
                            // corners 2, 6, 5 and 1 in that order.
                            verts.Add(walls[j][i].doors[0].cuboid.vertices[2].Coord);
                            vert.Add(vn = vn + 1);
                            ia[2] = vn;

                            verts.Add(walls[j][i].doors[0].cuboid.vertices[6].Coord);
                            vert.Add(vn = vn + 1);
                            ia[6] = vn;

                            verts.Add(walls[j][i].doors[0].cuboid.vertices[5].Coord);
                            vert.Add(vn = vn + 1);
                            ia[5] = vn;

                            verts.Add(walls[j][i].doors[0].cuboid.vertices[1].Coord);
                            vert.Add(vn = vn + 1);
                            ia[1] = vn;
                            fs.Add(vert);

                        }
                    }
                    else
                    {
                        fs.Add(vert);
                    }
                    // The opening's reveal faces are its two jambs (corners 0, 1, 5, 4 and 3, 2,
                    // 6, 7) and its head (corners 4, 5, 6, 7).
                    if (walls[j][i].doors.Count > 0)
                    {

                        vert = new List<int>();
                        vert.Add(ia[0]);
                        vert.Add(ia[1]);
                        vert.Add(ia[5]);
                        vert.Add(ia[4]);

                        fs.Add(vert);
                        vert = new List<int>();
                        vert.Add(ia[3]);
                        vert.Add(ia[2]);
                        vert.Add(ia[6]);
                        vert.Add(ia[7]);
                        fs.Add(vert);
                        vert = new List<int>();
                        vert.Add(ia[4]);
                        vert.Add(ia[5]);
                        vert.Add(ia[6]);
                        vert.Add(ia[7]);
                        fs.Add(vert);

                        // A raised opening also gets a sill from door corners 0, 1, 2 and 3.
                        if (walls[j][i].doors[0].cuboid.elevation > thresh)
                        {
                            vert = new List<int>();
                            vert.Add(ia[0]);
                            vert.Add(ia[1]);
                            vert.Add(ia[2]);
                            vert.Add(ia[3]);
                            fs.Add(vert);
                        }
                        else
                        {
                            // For a floor-level door, the saved cap is removed and two pieces that
                            // leave the doorway open are appended. RemoveAt shifts every later
                            // face down by one position.
                            if (index1 != -1)
                                fs.RemoveAt(index1);
                            vert = new List<int>();
                            // For example, with cn = 4 and index2 = 2, the pieces are v2[0],
                            // v2[1], ia[1], ia[0] and ia[3], ia[2], v2[2], v2[3].
                            for (int k = 0; k < index2; ++k)
                                vert.Add(v2[k]);
                            vert.Add(ia[1]);
                            vert.Add(ia[0]);
                            fs.Add(vert);
                            vert = new List<int>();
                            vert.Add(ia[3]);
                            vert.Add(ia[2]);
                            for (int k = index2; k < cn; ++k)
                                vert.Add(v2[k]);
                            fs.Add(vert);
                        }



                    }
                }
                // Each coordinate is multiplied by 100 when written, and the scaled value replaces
                // the entry in verts.
                for (int i = 0; i < verts.Count; ++i)
                {
                    verts[i] *= 100;
                    mawriter.Write("v ");
                    // InvariantCulture keeps '.' as the decimal separator whatever the machine's
                    // locale.
                    mawriter.Write(verts[i].x.ToString(CultureInfo.InvariantCulture) + " ");
                    mawriter.Write(verts[i].y.ToString(CultureInfo.InvariantCulture) + " ");
                    mawriter.Write(verts[i].z.ToString(CultureInfo.InvariantCulture) + " ");
                    mawriter.WriteLine();
                }
                // Face lines list the 1-based indices gathered above, each followed by a space.
                for (int i = 0; i < fs.Count; ++i)
                {
                    mawriter.Write("f ");
                    for (int j1 = 0; j1 < fs[i].Count; ++j1)
                        mawriter.Write(fs[i][j1].ToString() + " ");
                    mawriter.WriteLine();
                }
                // Closing flushes the floor's file before the next floor opens a new writer.
                mawriter.Close();
            }
           
        }
        /// <summary>
        /// Writes every cast of every wall on every floor to one file, with one quad per cast taken
        /// from its first four vertices. Corners shared between casts are written once.
        /// </summary>
        public void Export_Cast(string filename)
        {
            StreamWriter mawriter = new StreamWriter(filename);

            List<List<int>> quads = new List<List<int>>();
            List<int> quad;
            List<Vector3d> vertet = new List<Vector3d>();

            // num always equals vertet.Count, so ++num is the 1-based index of the vertex just
            // added.
            int num = 0;
            int index;
            for (int k = 0; k < numFloor; ++k)
            {
                for (int i = 0; i < walls[k].Count; ++i)
                {
                    for (int j = 0; j < walls[k][i].casts.Count; ++j)
                    {
                        quad = new List<int>();
                        for (int t = 0; t < 4; ++t)
                        {
                            Vector3d ind = walls[k][i].casts[j].vertices[t].Coord;
                            // The code treats -1 as not found and otherwise adds 1 to turn the
                            // returned position into an OBJ index. Matching is done on unscaled
                            // coordinates, before the ×100 pass below.
                            index = FindVertexIndex(vertet, ind);
                            if (index == -1)
                            {
                                vertet.Add(new Vector3d(ind));
                                quad.Add(++num);
                            }
                            else
                                quad.Add(index + 1);
                        }
                        quads.Add(quad);
                    }
                }
            }
            for (int j = 0; j < vertet.Count; ++j)
            {
                // The ×100 scale matches Export_building, so both exports use the same units.
                vertet[j] *= 100;
                mawriter.Write("v ");
                mawriter.Write(vertet[j].x.ToString(CultureInfo.InvariantCulture) + " ");
                mawriter.Write(vertet[j].y.ToString(CultureInfo.InvariantCulture) + " ");
                mawriter.Write(vertet[j].z.ToString(CultureInfo.InvariantCulture) + " ");
                mawriter.WriteLine();
            }
            for (int j = 0; j < quads.Count; ++j)
            {
                mawriter.Write("f ");
                for (int p = 0; p < quads[j].Count; ++p)
                    mawriter.Write(quads[j][p].ToString() + " ");
                mawriter.WriteLine();
            }

            mawriter.Close();
        }
    }
}
