/*
 * Writes the layout out as files: OBJ-style meshes of the walls (with door openings cut into them)
 * and side-wall planes, OBJ meshes of wall casts, and PostScript drawings of wall outlines and
 * labelled rooms. Each export walks the per-floor collections held by MeshView (walls,
 * sideWallPlanes, recRooms, bounds). Three of the four exports write one file per floor when there
 * is more than one floor, inserting "_f" and the floor number before the extension. Mesh exports
 * gather vertices in a list and faces as lists of 1-based vertex indices, then scale coordinates
 * by 100 as they write. InverseOrder flips the winding of faces that must face the other way.
 * PostScript exports scale plan coordinates by 200 and shift them so the floor's bounds start a
 * few points from the page corner.
 */
namespace SmartLayout
{
    #region Namespace Directives
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using Tao.OpenGl;
    using Emgu.CV.Structure;
    using Emgu.CV;
    using System.Collections.Generic;
    using System.Globalization;
    using Emgu.CV.ML;
    using Color = System.Drawing.Color;
    using Size = System.Drawing.Size;
    using MyGeometry;

    using System.IO;

    using Tao.Platform.Windows;
    using System.Linq;


    #endregion

    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Builds one OBJ mesh per floor from its walls. For each wall it emits the footprint face
        /// from planeVertices, the opposite cap from the second half of cuboid.vertices, and two
        /// long side faces. Where the wall's first door lies on the ground, the opening is cut into
        /// the footprint and side faces; where it is raised, the side faces are split into pieces
        /// around it. The door's inner reveal faces are added as well. Side-wall planes are
        /// appended last, and then every vertex and face is written.
        /// </summary>
        public void Export_building(string layoutName)
        {
            StreamWriter output;

            // curIndex counts the vertices added so far and stays equal to all_vertex.Count, so
            // ++curIndex right after an Add is the 1-based OBJ index of that vertex. fCastNum is
            // the number of footprint indices that go into the first floor-level piece beside a
            // ground door.
            int floorCt, i, j, k, l, curIndex = 0, numVertex, fCastNum;
            // Holds the four OBJ indices of one side quad of a four-vertex wall: plane vertex,
            // matching upper vertex, another upper vertex, and its plane vertex.
            int[] bottom_vertex_indices = new int[4];
            // Indices of the four vertices added where the door's edges meet the wall's top and
            // base when the door is raised; both side passes reuse this array.
            int[] top_vertex_indices = new int[4];
            // Receives the footprint face indices, in order, of a wall whose door reaches the
            // ground, so that face can be rebuilt in two pieces around the opening.
            int[] target_vertex_indices = new int[4];
            List<int> vertex_indices = new List<int>();

            List<int> face_indices, clean_vertex_indices;
            List<List<int>> faceList = new List<List<int>>();
            List<Vector3d> all_vertex = new List<Vector3d>();

            for (floorCt = 0; floorCt < numFloor; floorCt++)
            {
                // With several floors each floor gets its own file, so the vertex list, face list
                // and index counter start over and every file numbers its vertices from 1.
                if (numFloor > 1)
                {
                    int last = layoutName.LastIndexOf('.');
                    // Relies on the name containing a dot: the suffix goes just before the last
                    // one, so plan.obj becomes plan_f0.obj, plan_f1.obj and so on.
                    string newName = layoutName.Substring(0, last) + "_f" + floorCt.ToString() + layoutName.Substring(last, layoutName.Length - last);
                    output = new StreamWriter(newName);

                    faceList = new List<List<int>>();
                    all_vertex = new List<Vector3d>();
                    curIndex = 0;
                }
                else
                    output = new StreamWriter(layoutName);


                // wallDoorNum is the faceList position of the footprint face to be replaced by the
                // ground-door split; -1 means none has been recorded on this floor yet.
                int wallDoorNum = -1;
                fCastNum = -1;
                for (i = 0; i < walls[floorCt].Count; i++)
                {

                    // numVertex is the corner count of the wall's footprint. The branches below
                    // handle 4 and 6 explicitly and treat any other count by searching for edges
                    // parallel to the wall.
                    numVertex = walls[floorCt][i].cuboid.planeVertices.Count;
                    // Points at the first footprint vertex about to be appended; curIndex still
                    // holds the previous wall's last index here.
                    bottom_vertex_indices[0] = curIndex + 1;
                    vertex_indices = new List<int>();

                    // Footprint vertices get consecutive indices. Footprint vertex j of this wall
                    // is therefore base + j + 1, where base is curIndex before the wall.
                    for (j = 0; j < numVertex; j++)
                    {
                        all_vertex.Add(new Vector3d(walls[floorCt][i].cuboid.planeVertices[j].Coord));
                        curIndex++;
                        vertex_indices.Add(curIndex);
                    }

                    // Unlike the upper face added below, the footprint face is added without
                    // InverseOrder, so the two caps wind in opposite directions.
                    faceList.Add(vertex_indices);// this may affect normal check

                    // Only the wall's first door is considered. Here it counts as on the ground
                    // when its elevation is below thresh.
                    if (walls[floorCt][i].doors.Count > 0 && walls[floorCt][i].doors[0].cuboid.elevation < thresh)
                    {
                        // if the door is not elevated
                        target_vertex_indices = new int[numVertex];
                        // Remembers where the footprint face sits in faceList so that later in
                        // this wall it can be removed and replaced by two pieces either side of
                        // the door.
                        wallDoorNum = faceList.Count - 1;
                        k = 0;
                        // Copies the footprint indices in their original order. Example: numVertex
                        // 4 and curIndex 4 after the first wall's footprint give 1, 2, 3, 4.
                        for (j = numVertex - 1; j >= 0; j--)
                            target_vertex_indices[k++] = curIndex - j;
                    }


                    // For a four-vertex wall these four indices form the side face on the edge
                    // closing the footprint, from vertex numVertex-1 back to vertex 0. Example:
                    // first wall, numVertex 4, so base 0, [0]=1, [1]=5 (upper vertex 0), [2]=8
                    // (upper vertex 3), [3]=4.
                    bottom_vertex_indices[1] = bottom_vertex_indices[0] + numVertex;
                    bottom_vertex_indices[2] = curIndex + numVertex;
                    bottom_vertex_indices[3] = curIndex;

                    // The upper face is taken as the second half of cuboid.vertices. A count other
                    // than twice the footprint prints a message and leaves the wall loop, but
                    // whatever was built for this floor is still written.
                    if (walls[floorCt][i].cuboid.vertices.Count != 2 * numVertex)
                    {
                        Console.Write("Vertex number error!");
                        break;
                    }

                    vertex_indices = new List<int>();
                    // Upper vertex j gets index base + numVertex + j + 1. After this loop,
                    // footprint vertex j is curIndex - 2*numVertex + j + 1 and upper vertex j is
                    // curIndex - numVertex + j + 1. The side-face formulas below rely on this.
                    for (j = numVertex; j < walls[floorCt][i].cuboid.vertices.Count; j++)
                    {
                        all_vertex.Add(new Vector3d(walls[floorCt][i].cuboid.vertices[j].Coord));
                        curIndex++;
                        vertex_indices.Add(curIndex);
                    }

                    // Reversed so the upper cap winds opposite to the footprint cap.
                    clean_vertex_indices = InverseOrder(vertex_indices);
                    faceList.Add(clean_vertex_indices);

                    // atidx and atdist are planeVertices positions whose x (or y) fixes the plane
                    // of the first and second long side. A raised door's split vertices are placed
                    // on those planes.
                    int atidx = -1, atdist = -1;
                    vertex_indices = new List<int>();

                    // A four-vertex wall uses the closing-edge quad prepared above as its first
                    // long side. Vertices 0 and 1 give the two side planes, and a ground door
                    // splits the footprint after two indices.
                    if (numVertex == 4)
                    {
                        for (j = 0; j < numVertex; j++)
                            vertex_indices.Add(bottom_vertex_indices[j]);
                        atidx = 0;
                        atdist = 1;
                        fCastNum = 2;

                    }
                    else if (numVertex == 6)
                    {
                        // A six-vertex footprint splits after three indices for a ground door.
                        fCastNum = 3;
                        if (walls[floorCt][i].doors.Count == 0)
                        {

                            // ep1 and ep2 are the wall's centre-line end points in plan. Edges
                            // parallel to ep1-ep2 are the long sides.
                            Vector2d ep1 = new Vector2d(walls[floorCt][i].endPoints[0].Coord.x, walls[floorCt][i].endPoints[0].Coord.y);
                            Vector2d ep2 = new Vector2d(walls[floorCt][i].endPoints[1].Coord.x, walls[floorCt][i].endPoints[1].Coord.y);
                            int isEp1 = -1, isEp2 = -1;
                            // When the two cuboid end points share an x within thresh, the wall
                            // runs along y and its long sides are separated in x.
                            if (Math.Abs(walls[floorCt][i].cuboid.endPoints[0].Coord.x - walls[floorCt][i].cuboid.endPoints[1].Coord.x) < thresh)
                            {
                                // Pairs every footprint vertex j with a later vertex k and looks
                                // for an edge parallel to the wall direction. The inner break
                                // keeps only the first such k for each j.
                                for (j = 0; j < numVertex - 1; j++)
                                {
                                    Vector2d var1 = new Vector2d(walls[floorCt][i].cuboid.vertices[j].Coord.x, walls[floorCt][i].cuboid.vertices[j].Coord.y);
                                    for (k = j + 1; k < numVertex; k++)
                                    {
                                        Vector2d var2 = new Vector2d(walls[floorCt][i].cuboid.vertices[k].Coord.x, walls[floorCt][i].cuboid.vertices[k].Coord.y);
                                        // The cross product near zero means the segment is
                                        // parallel to ep1-ep2. The second test skips segments
                                        // whose x is within thresh of ep1.x, so only edges off
                                        // that line are taken.
                                        if (Math.Abs((ep1 - ep2).Cross(var1 - var2)) < thresh &&
                                            Math.Abs(var1.x - ep1.x) > thresh)
                                        {

                                            isEp1 = j;
                                            isEp2 = k;
                                            break;
                                        }

                                    }

                                    if (isEp1 != -1 && isEp2 != -1)
                                    {
                                        // Builds the side quad on edge j-k as footprint j, upper
                                        // j, upper k, footprint k, using the same position for the
                                        // first half of cuboid.vertices and both caps. Example:
                                        // numVertex 6, base 0, so curIndex 12; j=1, k=4 give 2, 8,
                                        // 11, 5.
                                        vertex_indices.Add(curIndex - 2 * numVertex + isEp1 + 1);
                                        vertex_indices.Add(curIndex - numVertex + isEp1 + 1);
                                        vertex_indices.Add(curIndex - numVertex + isEp2 + 1);
                                        vertex_indices.Add(curIndex - 2 * numVertex + isEp2 + 1);
                                        isEp1 = -1;
                                        isEp2 = -1;
                                    }
                                }
                            }
                            else
                            {
                                // The wall runs along x, so the same search is done with the
                                // offset test on y instead.
                                for (j = 0; j < numVertex - 1; j++)
                                {
                                    Vector2d var1 = new Vector2d(walls[floorCt][i].cuboid.vertices[j].Coord.x, walls[floorCt][i].cuboid.vertices[j].Coord.y);
                                    for (k = j + 1; k < numVertex; k++)
                                    {
                                        Vector2d var2 = new Vector2d(walls[floorCt][i].cuboid.vertices[k].Coord.x, walls[floorCt][i].cuboid.vertices[k].Coord.y);
                                        // Same parallel test, with segments within thresh of ep1.y
                                        // in y skipped.
                                        if (Math.Abs((ep1 - ep2).Cross(var1 - var2)) < thresh &&
                                            Math.Abs(var1.y - ep1.y) > thresh)
                                        {
                                            isEp1 = j;
                                            isEp2 = k;
                                            break;
                                        }

                                    }

                                    if (isEp1 != -1 && isEp2 != -1)
                                    {
                                        vertex_indices.Add(curIndex - 2 * numVertex + isEp1 + 1);
                                        vertex_indices.Add(curIndex - numVertex + isEp1 + 1);
                                        vertex_indices.Add(curIndex - numVertex + isEp2 + 1);
                                        vertex_indices.Add(curIndex - 2 * numVertex + isEp2 + 1);
                                        isEp1 = -1;
                                        isEp2 = -1;
                                    }
                                }
                            }


                        }
                        else
                        {
                            // With a door the two long sides of a six-vertex wall are taken as the
                            // fixed edges 0-5 and 2-3, not searched. Example with base 0: quads 1,
                            // 7, 12, 6 and 3, 9, 10, 4.
                            atidx = 0;
                            k = 0;
                            l = 5;
                            vertex_indices.Add(curIndex - 2 * numVertex + k + 1);
                            vertex_indices.Add(curIndex - numVertex + k + 1);
                            vertex_indices.Add(curIndex - numVertex + l + 1);
                            vertex_indices.Add(curIndex - 2 * numVertex + l + 1);

                            atdist = 2;
                            k = 2;
                            l = 3;
                            vertex_indices.Add(curIndex - 2 * numVertex + k + 1);
                            vertex_indices.Add(curIndex - numVertex + k + 1);
                            vertex_indices.Add(curIndex - numVertex + l + 1);
                            vertex_indices.Add(curIndex - 2 * numVertex + l + 1);
                        }

                    }
                    else
                    {
                        // Any other corner count searches for all edges parallel to the wall with
                        // no offset test. Each hit contributes one side quad.
                        Vector2d ep1 = new Vector2d(walls[floorCt][i].endPoints[0].Coord.x, walls[floorCt][i].endPoints[0].Coord.y);
                        Vector2d ep2 = new Vector2d(walls[floorCt][i].endPoints[1].Coord.x, walls[floorCt][i].endPoints[1].Coord.y);
                        int isEp1 = -1, isEp2 = -1;
                        for (j = 0; j < numVertex - 1; j++)
                        {
                            Vector2d var1 = new Vector2d(walls[floorCt][i].cuboid.vertices[j].Coord.x, walls[floorCt][i].cuboid.vertices[j].Coord.y);
                            for (k = j + 1; k < numVertex; k++)
                            {
                                Vector2d var2 = new Vector2d(walls[floorCt][i].cuboid.vertices[k].Coord.x, walls[floorCt][i].cuboid.vertices[k].Coord.y);
                                if (Math.Abs((ep1 - ep2).Cross(var1 - var2)) < thresh)
                                {
                                    isEp1 = j;
                                    isEp2 = k;
                                    break;
                                }

                            }

                            if (isEp1 != -1 && isEp2 != -1)
                            {
                                vertex_indices.Add(curIndex - 2 * numVertex + isEp1 + 1);
                                vertex_indices.Add(curIndex - numVertex + isEp1 + 1);
                                vertex_indices.Add(curIndex - numVertex + isEp2 + 1);
                                vertex_indices.Add(curIndex - 2 * numVertex + isEp2 + 1);

                                // The first parallel edge found sets atidx. Each later one
                                // overwrites atdist and fCastNum, so the last edge found decides
                                // them.
                                if (atidx == -1)
                                    atidx = isEp1;
                                else
                                {
                                    atdist = isEp1;
                                    fCastNum = isEp2;
                                }

                                isEp1 = -1;
                                isEp2 = -1;
                            }

                        }
                    }

                    // atDoor holds the OBJ index of each of the door cuboid's eight corners, by
                    // corner number. The first side pass fills corners 0, 3, 4 and 7, the second
                    // fills 1, 2, 5 and 6.
                    int[] atDoor = new int[8];


                    // We can put this method to optimzation step to reduce some calculations
                    if (walls[floorCt][i].doors != null && walls[floorCt][i].doors.Count > 0)
                    {
                        // if door is elevated from ground plane, then set proper wall casting face.

                        if (walls[floorCt][i].doors[0].cuboid.elevation > thresh)
                        {
                            // For a raised door the first long side is split into four pieces
                            // around the opening. This first piece starts from the side quad's
                            // footprint and upper corners.
                            face_indices = new List<int>();
                            face_indices.Add(vertex_indices[0]);
                            face_indices.Add(vertex_indices[1]);

                            // Vertical wall: the new vertices keep the side plane's x from
                            // planeVertices[atidx] and take the door edge's y from door corner 0
                            // or 3, at the wall's top (elevation + height) or base (elevation)
                            // height.
                            if (Math.Abs(walls[floorCt][i].cuboid.endPoints[0].Coord.x - walls[floorCt][i].cuboid.endPoints[1].Coord.x) < thresh)
                            {
                                // if wall direction is vertical
                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].cuboid.planeVertices[atidx].Coord.x,
                                    walls[floorCt][i].doors[0].cuboid.vertices[0].Coord.y,
                                    walls[floorCt][i].cuboid.height + walls[floorCt][i].cuboid.elevation));
                                // Wall-top point at the door's corner-0 edge.
                                // top_vertex_indices[0] and [1] end up as top and base at that
                                // edge, and [2] and [3] as base and top at the corner-3 edge.
                                face_indices.Add(++curIndex);
                                top_vertex_indices[0] = curIndex;

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].cuboid.planeVertices[atidx].Coord.x,
                                    walls[floorCt][i].doors[0].cuboid.vertices[0].Coord.y,
                                    walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[1] = curIndex;

                                // Reversed: side-quad corners 0 and 1 plus the top and base points
                                // at door corner 0 form the strip before the door.
                                clean_vertex_indices = InverseOrder(face_indices);
                                faceList.Add(clean_vertex_indices);

                                face_indices = new List<int>();

                                // The base and top points at the door's corner-3 edge begin the
                                // strip after the door, which closes on side-quad corners 2 and 3.
                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].cuboid.planeVertices[atidx].Coord.x,
                                    walls[floorCt][i].doors[0].cuboid.vertices[3].Coord.y,
                                    walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[2] = curIndex;

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].cuboid.planeVertices[atidx].Coord.x,
                                    walls[floorCt][i].doors[0].cuboid.vertices[3].Coord.y,
                                    walls[floorCt][i].cuboid.height + walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[3] = curIndex;


                                face_indices.Add(vertex_indices[2]);
                                face_indices.Add(vertex_indices[3]);

                                clean_vertex_indices = InverseOrder(face_indices);
                                faceList.Add(clean_vertex_indices);

                            }
                            else
                            {
                                // if wall direction is horizontal
                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].doors[0].cuboid.vertices[0].Coord.x,
                                    walls[floorCt][i].cuboid.planeVertices[atidx].Coord.y,
                                    walls[floorCt][i].cuboid.height + walls[floorCt][i].cuboid.elevation));
                                // Horizontal wall: same four points, but with the side plane's y
                                // and the door edge's x.
                                face_indices.Add(++curIndex);
                                top_vertex_indices[0] = curIndex;

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].doors[0].cuboid.vertices[0].Coord.x,
                                    walls[floorCt][i].cuboid.planeVertices[atidx].Coord.y,
                                    walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[1] = curIndex;

                                clean_vertex_indices = InverseOrder(face_indices);
                                faceList.Add(clean_vertex_indices);

                                face_indices = new List<int>();

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].doors[0].cuboid.vertices[3].Coord.x,
                                    walls[floorCt][i].cuboid.planeVertices[atidx].Coord.y,

                                    walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);

                                top_vertex_indices[2] = curIndex;

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].doors[0].cuboid.vertices[3].Coord.x,
                                    walls[floorCt][i].cuboid.planeVertices[atidx].Coord.y,
                                    walls[floorCt][i].cuboid.elevation + walls[floorCt][i].cuboid.height));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[3] = curIndex;

                                face_indices.Add(vertex_indices[2]);
                                face_indices.Add(vertex_indices[3]);

                                clean_vertex_indices = InverseOrder(face_indices);
                                faceList.Add(clean_vertex_indices);

                            }

                            // The piece between door corners 4 and 7 and the two wall-top points
                            // at the door edges.
                            face_indices = new List<int>();

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[4].Coord);
                            // Each door corner is appended, counted and recorded in atDoor in the
                            // same step, so atDoor holds the corner's OBJ index.
                            vertex_indices.Add(++curIndex);
                            face_indices.Add(curIndex);
                            atDoor[4] = curIndex;

                            face_indices.Add(top_vertex_indices[0]);
                            face_indices.Add(top_vertex_indices[3]);

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[7].Coord);
                            vertex_indices.Add(++curIndex);
                            atDoor[7] = curIndex;
                            face_indices.Add(curIndex);

                            clean_vertex_indices = InverseOrder(face_indices);
                            faceList.Add(clean_vertex_indices);


                            // The piece from the wall-base points at the door edges up to door
                            // corners 0 and 3.
                            face_indices = new List<int>();
                            face_indices.Add(top_vertex_indices[1]);

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[0].Coord);
                            vertex_indices.Add(++curIndex);
                            face_indices.Add(curIndex);
                            atDoor[0] = curIndex;

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[3].Coord);
                            vertex_indices.Add(++curIndex);
                            face_indices.Add(curIndex);
                            atDoor[3] = curIndex;

                            face_indices.Add(top_vertex_indices[2]);

                            clean_vertex_indices = InverseOrder(face_indices);
                            faceList.Add(clean_vertex_indices);


                        }
                        else
                        {

                            // Ground door on a four-vertex wall: the side quad and door corners 3,
                            // 7, 4, 0 become one eight-index polygon, the side outline running
                            // into the opening. Example: 1, 5, 8, 4 followed by the four door
                            // indices, then reversed.
                            if (numVertex == 4)
                            {
                                all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[3].Coord);
                                vertex_indices.Add(++curIndex);
                                atDoor[3] = curIndex;

                                all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[7].Coord);
                                vertex_indices.Add(++curIndex);
                                atDoor[7] = curIndex;

                                all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[4].Coord);
                                vertex_indices.Add(++curIndex);
                                atDoor[4] = curIndex;

                                all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[0].Coord);
                                vertex_indices.Add(++curIndex);
                                atDoor[0] = curIndex;


                                clean_vertex_indices = InverseOrder(vertex_indices);
                                faceList.Add(clean_vertex_indices);
                            }
                            else
                            {

                                // Other wall shapes keep more than four entries in vertex_indices,
                                // so only the first side quad is copied and joined with the door
                                // corners.
                                List<int> var = new List<int>();
                                for (j = 0; j < 4; j++)
                                    var.Add(vertex_indices[j]);

                                all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[3].Coord);
                                var.Add(++curIndex);
                                atDoor[3] = curIndex;

                                all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[7].Coord);
                                var.Add(++curIndex);
                                atDoor[7] = curIndex;

                                all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[4].Coord);
                                var.Add(++curIndex);
                                atDoor[4] = curIndex;

                                all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[0].Coord);
                                var.Add(++curIndex);
                                atDoor[0] = curIndex;


                                clean_vertex_indices = InverseOrder(var);
                                faceList.Add(clean_vertex_indices);
                            }
                        }

                    }
                    else
                    {
                        // No door: the first side quad becomes a plain face, reversed like the
                        // other first-side faces.
                        if (numVertex != 4)
                        {
                            face_indices = new List<int>();
                            for (j = 0; j < 4; j++)
                                face_indices.Add(vertex_indices[j]);
                            clean_vertex_indices = InverseOrder(face_indices);
                            faceList.Add(clean_vertex_indices);
                        }
                        else
                        {
                            clean_vertex_indices = InverseOrder(vertex_indices);
                            faceList.Add(clean_vertex_indices);
                        }

                    }

                    // Moves the four-vertex quad to the opposite long side. vertexType of each end
                    // picks a step of one or two footprint vertices. Example with base 0 and both
                    // types 1 or 3: [0]=2, [3]=3, [1]=6, [2]=7, the side on edge 1-2.
                    if (numVertex == 4)
                    {
                        vertex_indices = new List<int>();
                        if (walls[floorCt][i].vertexType[0] == 1 || walls[floorCt][i].vertexType[0] == 3)
                            bottom_vertex_indices[0]++;
                        else
                            bottom_vertex_indices[0] += 2;
                        if (walls[floorCt][i].vertexType[1] == 1 || walls[floorCt][i].vertexType[1] == 3)
                            bottom_vertex_indices[3]--;
                        else
                            bottom_vertex_indices[3] -= 2;
                        bottom_vertex_indices[1] = bottom_vertex_indices[0] + numVertex;
                        bottom_vertex_indices[2] = bottom_vertex_indices[3] + numVertex;
                        for (j = 0; j < 4; j++)
                            vertex_indices.Add(bottom_vertex_indices[j]);
                    }
                    else
                    {
                        // Other shapes drop the first side quad, so the second side's indices now
                        // lead the list.
                        for (j = 0; j < 4; j++)
                            vertex_indices.RemoveAt(0);
                    }

                    // Second long side, mirroring the first pass with door corners 1, 2, 5 and 6
                    // and plane atdist. Its faces are added without InverseOrder, so they face the
                    // opposite way to the first side.
                    if (walls[floorCt][i].doors != null && walls[floorCt][i].doors.Count > 0)
                    {
                        if (walls[floorCt][i].doors[0].cuboid.elevation > thresh)
                        {
                            face_indices = new List<int>();
                            face_indices.Add(vertex_indices[0]);
                            face_indices.Add(vertex_indices[1]);

                            // Vertical wall: points on the second side plane at the y of door
                            // corners 1 and 2.
                            if (Math.Abs(walls[floorCt][i].cuboid.endPoints[0].Coord.x - walls[floorCt][i].cuboid.endPoints[1].Coord.x) < thresh)
                            {
                                // if wall direction is vertical
                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].cuboid.planeVertices[atdist].Coord.x,
                                    walls[floorCt][i].doors[0].cuboid.vertices[1].Coord.y,
                                    walls[floorCt][i].cuboid.height + walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[0] = curIndex;

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].cuboid.planeVertices[atdist].Coord.x,
                                    walls[floorCt][i].doors[0].cuboid.vertices[1].Coord.y,
                                    walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[1] = curIndex;

                                // Strip from the second side quad's first corners to the door's
                                // corner-1 edge.
                                faceList.Add(face_indices);

                                face_indices = new List<int>();

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].cuboid.planeVertices[atdist].Coord.x,
                                    walls[floorCt][i].doors[0].cuboid.vertices[2].Coord.y,
                                    walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[2] = curIndex;

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].cuboid.planeVertices[atdist].Coord.x,
                                    walls[floorCt][i].doors[0].cuboid.vertices[2].Coord.y,
                                    walls[floorCt][i].cuboid.height + walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[3] = curIndex;

                                face_indices.Add(vertex_indices[2]);
                                face_indices.Add(vertex_indices[3]);

                                // Strip from the door's corner-2 edge to the second side quad's
                                // last corners.
                                faceList.Add(face_indices);
                            }
                            else
                            {
                                // if wall direction is horizontal
                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].doors[0].cuboid.vertices[1].Coord.x,
                                    walls[floorCt][i].cuboid.planeVertices[atdist].Coord.y,
                                    walls[floorCt][i].cuboid.height + walls[floorCt][i].cuboid.elevation));
                                // Horizontal wall: points on the second side plane at the x of
                                // door corners 1 and 2.
                                face_indices.Add(++curIndex);
                                top_vertex_indices[0] = curIndex;

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].doors[0].cuboid.vertices[1].Coord.x,
                                    walls[floorCt][i].cuboid.planeVertices[atdist].Coord.y,
                                    walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[1] = curIndex;

                                faceList.Add(face_indices);

                                face_indices = new List<int>();

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].doors[0].cuboid.vertices[2].Coord.x,
                                    walls[floorCt][i].cuboid.planeVertices[atdist].Coord.y,
                                    walls[floorCt][i].cuboid.elevation));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[2] = curIndex;

                                all_vertex.Add(new Vector3d(
                                    walls[floorCt][i].doors[0].cuboid.vertices[2].Coord.x,
                                    walls[floorCt][i].cuboid.planeVertices[atdist].Coord.y,
                                    walls[floorCt][i].cuboid.elevation + walls[floorCt][i].cuboid.height));
                                face_indices.Add(++curIndex);
                                top_vertex_indices[3] = curIndex;

                                face_indices.Add(vertex_indices[2]);
                                face_indices.Add(vertex_indices[3]);

                                faceList.Add(face_indices);
                            }

                            // Piece between door corners 5 and 6 and the wall-top points.
                            face_indices = new List<int>();

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[5].Coord);
                            vertex_indices.Add(++curIndex);
                            face_indices.Add(curIndex);
                            atDoor[5] = curIndex;

                            face_indices.Add(top_vertex_indices[0]);
                            face_indices.Add(top_vertex_indices[3]);

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[6].Coord);
                            vertex_indices.Add(++curIndex);
                            face_indices.Add(curIndex);
                            atDoor[6] = curIndex;

                            faceList.Add(face_indices);

                            // Piece between the wall-base points and door corners 1 and 2.
                            face_indices = new List<int>();
                            face_indices.Add(top_vertex_indices[1]);

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[1].Coord);
                            vertex_indices.Add(++curIndex);
                            face_indices.Add(curIndex);
                            atDoor[1] = curIndex;

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[2].Coord);
                            vertex_indices.Add(++curIndex);
                            face_indices.Add(curIndex);
                            face_indices.Add(top_vertex_indices[2]);
                            atDoor[2] = curIndex;

                            faceList.Add(face_indices);
                        }
                        else
                        {
                            // Ground door on the second side: door corners 2, 6, 5, 1 are appended
                            // after the side quad and the whole list becomes one polygon.
                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[2].Coord);
                            vertex_indices.Add(++curIndex);
                            atDoor[2] = curIndex;

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[6].Coord);
                            vertex_indices.Add(++curIndex);
                            atDoor[6] = curIndex;

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[5].Coord);
                            vertex_indices.Add(++curIndex);
                            atDoor[5] = curIndex;

                            all_vertex.Add(walls[floorCt][i].doors[0].cuboid.vertices[1].Coord);
                            vertex_indices.Add(++curIndex);
                            atDoor[1] = curIndex;

                            faceList.Add(vertex_indices);
                        }
                    }
                    else
                        faceList.Add(vertex_indices);

                    // The opening's reveal faces join the door corners of the two sides. Every
                    // index in atDoor was filled by the two passes above.
                    if (walls[floorCt][i].doors.Count > 0)
                    {
                        vertex_indices = new List<int>();
                        // Face joining door corners 0, 1, 5, 4.
                        vertex_indices.Add(atDoor[0]);
                        vertex_indices.Add(atDoor[1]);
                        vertex_indices.Add(atDoor[5]);
                        vertex_indices.Add(atDoor[4]);
                        faceList.Add(vertex_indices);

                        vertex_indices = new List<int>();
                        // Face joining door corners 3, 7, 6, 2.
                        vertex_indices.Add(atDoor[3]);
                        vertex_indices.Add(atDoor[7]);
                        vertex_indices.Add(atDoor[6]);
                        vertex_indices.Add(atDoor[2]);
                        faceList.Add(vertex_indices);

                        vertex_indices = new List<int>();
                        // Face joining door corners 4, 5, 6, 7.
                        vertex_indices.Add(atDoor[4]);
                        vertex_indices.Add(atDoor[5]);
                        vertex_indices.Add(atDoor[6]);
                        vertex_indices.Add(atDoor[7]);
                        faceList.Add(vertex_indices);



                        // A raised door also needs the face through corners 0, 3, 2, 1 to close
                        // the bottom of the opening.
                        if (walls[floorCt][i].doors[0].cuboid.elevation > thresh)
                        {
                            vertex_indices = new List<int>();
                            vertex_indices.Add(atDoor[0]);

                            vertex_indices.Add(atDoor[3]);

                            vertex_indices.Add(atDoor[2]);
                            vertex_indices.Add(atDoor[1]);
                            faceList.Add(vertex_indices);
                        }
                        else
                        {
                            // A ground door cuts through the footprint, so the footprint face
                            // recorded earlier is removed and rebuilt as two pieces either side of
                            // the door.
                            if (!(wallDoorNum == -1))
                                faceList.RemoveAt(wallDoorNum);

                            vertex_indices = new List<int>();
                            // Example: a four-vertex wall with fCastNum 2 and footprint 1, 2, 3, 4
                            // gives 1, 2, door 1, door 0 and then door 3, door 2, 3, 4. A
                            // six-vertex wall splits after three indices instead.
                            for (j = 0; j < fCastNum; j++)
                                vertex_indices.Add(target_vertex_indices[j]);
                            vertex_indices.Add(atDoor[1]);
                            vertex_indices.Add(atDoor[0]);
                            faceList.Add(vertex_indices);

                            vertex_indices = new List<int>();
                            vertex_indices.Add(atDoor[3]);
                            vertex_indices.Add(atDoor[2]);
                            for (j = fCastNum; j < numVertex; j++)
                                vertex_indices.Add(target_vertex_indices[j]);
                            faceList.Add(vertex_indices);
                        }

                    }
                }
                // Side-wall planes always get fresh vertices and are added as single reversed
                // faces after all walls.
                if (sideWallPlanes[floorCt].Count > 0)
                    for (i = 0; i < sideWallPlanes[floorCt].Count; i++)
                    {
                        vertex_indices = new List<int>();
                        for (j = 0; j < sideWallPlanes[floorCt][i].vertices.Count; j++)
                        {
                            all_vertex.Add(sideWallPlanes[floorCt][i].vertices[j].Coord);
                            curIndex++;
                            vertex_indices.Add(curIndex);
                        }
                        clean_vertex_indices = InverseOrder(vertex_indices);
                        faceList.Add(clean_vertex_indices);
                    }


                // Coordinates are multiplied by 100 in place just before writing. They are
                // formatted with the invariant culture so the decimal separator is always a dot.
                for (i = 0; i < all_vertex.Count; i++)// this for set reasonal scale
                {
                    all_vertex[i] = all_vertex[i] * 100;

                    output.Write("v ");
                    output.Write(all_vertex[i].x.ToString(CultureInfo.InvariantCulture) + " ");
                    output.Write(all_vertex[i].y.ToString(CultureInfo.InvariantCulture) + " ");
                    output.Write(all_vertex[i].z.ToString(CultureInfo.InvariantCulture) + " ");
                    output.WriteLine();
                }

                // Each face line lists its 1-based vertex indices in stored order. That order sets
                // the face's winding in the file.
                for (i = 0; i < faceList.Count; i++) // this for write faces information
                {
                    output.Write("f ");
                    for (j = 0; j < faceList[i].Count; j++)
                    {
                        output.Write(faceList[i][j].ToString() + " ");
                    }
                    output.WriteLine();
                }


                output.Close();
            }
        }

        /// <summary>
        /// Returns the face's vertex indices in reverse order, which flips the face's winding and
        /// so the way its normal points.
        /// </summary>
        private List<int> InverseOrder(List<int> indices)
        {
            // Works on a copy, so the caller's list is unchanged. Example: 1, 5, 8, 4 becomes 4,
            // 8, 5, 1; an empty list gives an empty list.
            List<int> reversed = new List<int>(indices);
            reversed.Reverse();
            return reversed;
        }

        //Exports wall casts
        public void Export_Cast(string filename)
        {
            // Writes every cast quad of every wall as an OBJ face. Unlike Export_building it
            // reuses a vertex when an identical coordinate is already in the list, so casts that
            // meet share indices.
            StreamWriter output;

            int floorCt, i, j, k, index;
            int curIndex = 0;


            List<int> vertex_indices;
            List<int> clean_vertex_indices;
            List<List<int>> faceList = new List<List<int>>();
            List<Vector3d> all_vertex = new List<Vector3d>();

            // Same per-floor file naming and reset as Export_building: plan.obj becomes
            // plan_f0.obj, and each file numbers its vertices from 1.
            for (floorCt = 0; floorCt < numFloor; floorCt++)
            {
                if (numFloor > 1)
                {
                    int last = filename.LastIndexOf('.');
                    string newName = filename.Substring(0, last) + "_f" + floorCt.ToString() + filename.Substring(last, filename.Length - last);
                    output = new StreamWriter(newName);

                    faceList = new List<List<int>>();
                    all_vertex = new List<Vector3d>();
                    curIndex = 0;
                }
                else
                    output = new StreamWriter(filename);

                for (j = 0; j < walls[floorCt].Count; j++)
                {
                    for (k = 0; k < walls[floorCt][j].casts.Count; k++)
                    {
                        vertex_indices = new List<int>();
                        // Only the first four vertices of each cast are read, so every cast is
                        // written as a quad.
                        for (i = 0; i < 4; i++)
                        {
                            Vector3d var = walls[floorCt][j].casts[k].vertices[i].Coord;
                            // FindVertexIndex searches the unscaled vertices gathered so far. -1
                            // is taken as not found, and any other result is a 0-based position
                            // that becomes an OBJ index by adding 1.
                            index = FindVertexIndex(all_vertex, var);
                            if (index == -1)
                            {
                                all_vertex.Add(new Vector3d(var));
                                // curIndex still equals all_vertex.Count, so ++curIndex is the new
                                // vertex's 1-based index.
                                vertex_indices.Add(++curIndex);
                            }
                            else
                                vertex_indices.Add(index + 1);
                        }
                        // The first num_front_cast casts of a wall are reversed and the rest are
                        // kept as stored, giving the two groups opposite windings.
                        if (k < walls[floorCt][j].num_front_cast)
                        {
                            clean_vertex_indices = InverseOrder(vertex_indices);
                            faceList.Add(clean_vertex_indices);
                        }
                        else
                            faceList.Add(vertex_indices);
                    }
                }
                // Scaling happens only after all lookups, so the duplicate matching above compares
                // coordinates at their original scale.
                for (i = 0; i < all_vertex.Count; i++)
                {

                    all_vertex[i] = all_vertex[i] * 100;
                    output.Write("v ");
                    output.Write(all_vertex[i].x.ToString(CultureInfo.InvariantCulture) + " ");
                    output.Write(all_vertex[i].y.ToString(CultureInfo.InvariantCulture) + " ");
                    output.Write(all_vertex[i].z.ToString(CultureInfo.InvariantCulture) + " ");
                    output.WriteLine();
                }

                for (i = 0; i < faceList.Count; i++)
                {
                    output.Write("f ");
                    for (j = 0; j < faceList[i].Count; j++)
                    {
                        output.Write(faceList[i][j].ToString() + " ");
                    }
                    output.WriteLine();
                }
                output.Close();
            }
        }

        /// <summary>
        /// Draws every wall footprint of every floor as a stroked outline into a single PostScript
        /// file, after first rebuilding floor 0's cuboids through NewVertices and redrawing the
        /// view.
        /// </summary>
        public void Export_Walltype(string filename)
        {

            StreamWriter output = new StreamWriter(filename);
            int floorCt, i, j;

            Vector2d beforepoint = new Vector2d();
            // Only floor 0 is cleared and rebuilt here, with newed sized at two entries per wall
            // of that floor, although the drawing below covers all floors.
            cuboids[0] = new List<Cuboid>();
            newed = new int[walls[0].Count * 2];
            for (j = 0; j < walls[0].Count; j++)
                NewVertices(0, j);
            this.Refresh();

            for (floorCt = 0; floorCt < numFloor; floorCt++)
            {
                // Page size in points is the bounds extent times 200 plus a 10-point margin.
                // Example: corners 0 and 3 two units apart in x give a page 410 wide.
                int acWidth = (int)(Math.Abs(bounds[floorCt][0].x - bounds[floorCt][3].x) * 200) + 10;
                int acHeight = (int)(Math.Abs(bounds[floorCt][0].y - bounds[floorCt][1].y) * 200) + 10;

                Vector2d alignment = new Vector2d();
                // Shifts coordinates so bounds corner 3 lands about 5 points from the page origin.
                // Example: bounds[3].x of -1.2 gives alignment 245, and -1.2*200 + 245 = 5.
                alignment.x = -(int)(bounds[floorCt][3].x * 200 - 5);
                alignment.y = -(int)(bounds[floorCt][3].y * 200 - 5);

                // Each floor issues its own page-size request. The single showpage comes only
                // after all floors.
                output.WriteLine("<</PageSize[" + acWidth.ToString() + " " + acHeight.ToString() + "]>>setpagedevice");
                output.WriteLine("0 0 translate");

                for (i = 0; i < walls[floorCt].Count; i++)
                {

                    output.WriteLine("newpath");
                    // Each footprint corner is scaled by 200 and shifted by the alignment.
                    // Coordinates are written with the invariant culture so PostScript reads the
                    // decimals.
                    beforepoint = new Vector2d(walls[floorCt][i].cuboid.planeVertices[0].Coord.x, walls[floorCt][i].cuboid.planeVertices[0].Coord.y);

                    beforepoint *= 200;
                    beforepoint += alignment;
                    output.Write(beforepoint.x.ToString(CultureInfo.InvariantCulture) + " ");
                    output.Write(beforepoint.y.ToString(CultureInfo.InvariantCulture) + " ");

                    output.WriteLine("moveto ");

                    for (j = 1; j < walls[floorCt][i].cuboid.planeVertices.Count; j++)
                    {
                        beforepoint = new Vector2d(walls[floorCt][i].cuboid.planeVertices[j].Coord.x, walls[floorCt][i].cuboid.planeVertices[j].Coord.y);

                        beforepoint *= 200;
                        beforepoint += alignment;
                        output.Write(beforepoint.x.ToString(CultureInfo.InvariantCulture) + " ");
                        output.Write(beforepoint.y.ToString(CultureInfo.InvariantCulture) + " ");
                        output.WriteLine("lineto ");
                    }


                    output.WriteLine("closepath");
                    // Line cap 2 is the projecting square cap, extending each stroke end by half
                    // the line width.
                    output.WriteLine("2 setlinecap");
                    output.WriteLine("stroke");


                }
            }


            // One showpage closes the file after every floor has been drawn.
            output.WriteLine();
            output.WriteLine("showpage");
            output.Close();
        }

        /// <summary>
        /// Draws each floor's rooms from recRooms as stroked polygons with their name printed
        /// inside, one PostScript file per floor when there are several.
        /// </summary>
        public void Export_div(string filename)
        {
            StreamWriter output;

            int floorCt, i, j, pageWidth, pageHeight;
            double r, g, b;

            Vector2d beforepoint = new Vector2d();
            Vector2d point = new Vector2d();
            Vector2d alignment = new Vector2d();


            for (floorCt = 0; floorCt < numFloor; floorCt++)
            {
                // Same naming as the mesh exports: the floor suffix goes before the last dot of
                // the name.
                if (numFloor > 1)
                {
                    int last = filename.LastIndexOf('.');
                    string newName = filename.Substring(0, last) + "_f" + floorCt.ToString() + filename.Substring(last, filename.Length - last);
                    output = new StreamWriter(newName);
                }
                else
                    output = new StreamWriter(filename);


                // Margins are 20 points across and 100 points down, wider than Export_Walltype's,
                // to leave room for the translate and for labels.
                pageWidth = (int)(Math.Abs(bounds[floorCt][0].x - bounds[floorCt][3].x) * 200) + 20;
                pageHeight = (int)(Math.Abs(bounds[floorCt][0].y - bounds[floorCt][1].y) * 200) + 100;

                // Bounds corner 3 lands about 10 points from the left and 5 points from the bottom
                // before the 50-point shift below.
                alignment.x = -(int)(bounds[floorCt][3].x * 200 - 10);
                alignment.y = -(int)(bounds[floorCt][3].y * 200 - 5);


                output.WriteLine("<</PageSize[" + pageWidth.ToString() + " " + pageHeight.ToString() + "]>>setpagedevice");
                // Moves the whole drawing up 50 points inside the extra 100 points of page height.
                output.WriteLine("0 50 translate");

                for (i = 0; i < recRooms[floorCt].Count; i++)
                {

                    output.WriteLine("newpath");
                    // The room outline starts at its first vertex, scaled by 200 and aligned the
                    // same way as the page.
                    beforepoint = recRooms[floorCt][i].vertex[0];
                    beforepoint *= 200;
                    beforepoint += alignment;
                    point = recRooms[floorCt][i].vertex[1];
                    output.Write(beforepoint.x.ToString(CultureInfo.InvariantCulture) + " ");
                    output.Write(beforepoint.y.ToString(CultureInfo.InvariantCulture) + " ");
                    output.WriteLine("moveto ");

                    // Draws a line to each further vertex. closepath then joins the last vertex
                    // back to the first.
                    for (j = 1; j < recRooms[floorCt][i].vertex.Count; j++)
                    {
                        beforepoint = recRooms[floorCt][i].vertex[j];
                        beforepoint *= 200;
                        beforepoint += alignment;
                        point = recRooms[floorCt][i].vertex[(j + 1) % recRooms[floorCt][i].vertex.Count];
                        output.Write(beforepoint.x.ToString(CultureInfo.InvariantCulture) + " ");
                        output.Write(beforepoint.y.ToString(CultureInfo.InvariantCulture) + " ");
                        output.WriteLine("lineto ");
                    }

                    output.WriteLine("closepath");
                    // The graphics state is saved before the outline is stroked with a 1-point
                    // line.
                    output.WriteLine("gsave");
                    output.WriteLine("1 setlinewidth");
                    output.WriteLine("stroke");

                    // Labels are drawn in black.
                    r = 0.0;
                    g = 0.0;
                    b = 0.0;


                    int nn = recRooms[floorCt][i].vertex.Count - 1;
                    String buf = recRooms[floorCt][i].name;
                    // The label starts at the room's last vertex, offset by a quarter of the width
                    // and half of the length. Example: last vertex (1, 2), width 0.8 and length
                    // 1.0 give (1.2, 2.5) before scaling.
                    point = new Vector2d(recRooms[floorCt][i].vertex[nn].x + recRooms[floorCt][i].width / 4, recRooms[floorCt][i].vertex[nn].y + recRooms[floorCt][i].length / 2);
                    // "Hall_2" uses a twelfth of the width instead, so its label starts nearer the
                    // vertex.
                    if (buf == "Hall_2")
                    {
                        point = new Vector2d(recRooms[floorCt][i].vertex[nn].x + recRooms[floorCt][i].width / 12, recRooms[floorCt][i].vertex[nn].y + recRooms[floorCt][i].length / 2);

                    }
                    // The label point gets the same scale and alignment as the outline vertices.
                    point *= 200;
                    point += alignment;

                    output.WriteLine("{0} {1} {2} {3}", r, g, b, "setrgbcolor");
                    // Labels use the Courier-Bold font scaled to 6 points.
                    output.WriteLine("/Courier-Bold findfont");
                    output.WriteLine("6 scalefont");
                    output.WriteLine("setfont");
                    output.WriteLine("newpath");
                    output.Write(point.x.ToString() + " ");
                    output.Write(point.y.ToString() + " ");
                    output.WriteLine("moveto ");

                    // The name is wrapped in parentheses to form a PostScript string for show.
                    output.Write("(");
                    // Two room names are shortened to four letters before printing.
                    if (buf == "Utility")
                        buf = "UTIL";
                    if (buf == "Laundry")
                        buf = "LAUN";
                    output.WriteLine("{0}{1}", buf, ") show");

                    output.WriteLine("0.5 setlinewidth");
                    output.WriteLine("stroke");

                }
                // Each floor's file ends with its own showpage and is closed before the next floor
                // starts.
                output.WriteLine();
                output.WriteLine("showpage");
                output.Close();
            }
        }
    }
}
