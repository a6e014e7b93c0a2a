/*
 * Rebuilds and re-optimizes the floor plan after an edit, working on the MeshView fields recRooms,
 * walls, cuboids, bounds and neigbs that are shared across floors. Walls and their cuboids for a
 * floor are built from room outlines, reusing walls that earlier rooms already formed on the same
 * edge. Wall drags and room swaps feed a fixed chain of layout passes: global optimization,
 * boundary gaps, rounding, inside gaps and overlaps, then snapping. Stair rooms on other floors
 * are then aligned to the edited floor's stair and put through the same passes. Finally walls are
 * rebuilt and every room's vertices are re-approximated.
 */
using Tao.OpenGl;

using System;
using System.Collections.Generic;
using System.Threading;
using MyGeometry;

namespace SmartLayout
{
    public partial class MeshView
    {
        /// <summary>
        /// Creates walls[floor] entries and their cuboids for every edge of every room on the
        /// floor, then rebuilds each room's wall list through FindRoomWalls. It appends to
        /// walls[floor] and cuboids[floor] rather than clearing them, so a fresh build needs those
        /// lists reset first, as OnMoveWall_apartment does.
        /// </summary>
        public void BuildWallOnAFloor(int floor)
        {
            // A null currTransformation falls back to identity, and this same matrix is passed to
            // every cuboid built here.
            Matrix4d trans = (currTransformation == null) ? Matrix4d.IdentityMatrix() : currTransformation;
            int i, j, k, cnt2, ik = 0, pIndex;
            int type, _vcount;
            List<Vertex> forward_v;
            Vertex u, v;
            Vertex nu = new Vertex(0, 0, 0);
            Vertex nux = new Vertex(0, 0, 0);
            Vertex fpoint = new Vertex(0, 0, 0);
            Vector3d nor, dir;
            List<Vector3d> tst;
            List<int> forw, back;
            // Half the wall thickness, passed to NewWall for every wall created below.
            double shift = wallThickness / 2;
            double xx, yy, v1;
            // Tolerance for the vertex snapping in the first pass; the wall-matching test further
            // down uses the thresh field instead.
            double thr = 0.001;
            List<MyGeometry.Vertex> vv;

            List<MyGeometry.Wall> nwall = new List<MyGeometry.Wall>();

            // Snaps vertices of each later room k onto room i's coordinates when they differ by
            // less than thr, so shared edges compare equal later. Only one axis is snapped per
            // vertex pair, because an x match skips the y test. Example: room i vertex (3.0, 4.0)
            // and room k vertex (3.0004, 7.0) give room k the vertex (3.0, 7.0). Earlier rooms are
            // never changed by a later one.
            for (i = 0; i < recRooms[floor].Count - 1; i++)
            {
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                {
                    for (k = i + 1; k < recRooms[floor].Count; k++)
                    {
                        for (cnt2 = 0; cnt2 < recRooms[floor][k].vertex.Count; cnt2++)
                        {
                            if (Math.Abs(recRooms[floor][k].vertex[cnt2].x - recRooms[floor][i].vertex[j].x) < thr)
                                recRooms[floor][k].vertex[cnt2] = new Vector2d(recRooms[floor][i].vertex[j].x, recRooms[floor][k].vertex[cnt2].y);
                            else if (Math.Abs(recRooms[floor][k].vertex[cnt2].y - recRooms[floor][i].vertex[j].y) < thr)
                                recRooms[floor][k].vertex[cnt2] = new Vector2d(recRooms[floor][k].vertex[cnt2].x, recRooms[floor][i].vertex[j].y);
                        }
                    }
                }
            }


            for (i = 0; i < recRooms[floor].Count; i++)
            {
                _vcount = recRooms[floor][i].vertex.Count;
                for (j = 0; j < _vcount; j++)
                {
                    u = new Vertex(recRooms[floor][i].vertex[j].x, recRooms[floor][i].vertex[j].y, 0);
                    v = new Vertex(recRooms[floor][i].vertex[(j + 1) % _vcount].x, recRooms[floor][i].vertex[(j + 1) % _vcount].y, 0);

                    tst = FindIncludedPoint(floor, u.Coord, v.Coord);

                    if (tst.Count == 0)
                        nwall.Add(new MyGeometry.Wall(u, v));
                    else
                    {
                        tst.Add(v.Coord);
                        Distinct<Vector3d>(tst);
                        for (ik = 0; ik < tst.Count; ik++)
                        {
                            Vertex nnv = new Vertex(tst[ik]);
                            nwall.Add(new MyGeometry.Wall(u, nnv));

                            u = nnv;
                        }
                    }

                }
            }

            // Walks every edge of every room and either reuses walls already created for that edge
            // by earlier rooms or creates new walls with cuboids. j advances only at the bottom of
            // the loop, so each edge is visited once.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                _vcount = recRooms[floor][i].vertex.Count;
                j = 0;
                while (j < _vcount)
                {
                    forward_v = new List<Vertex>();
                    u = new Vertex(recRooms[floor][i].vertex[j].x, recRooms[floor][i].vertex[j].y, 0);
                    v = new Vertex(recRooms[floor][i].vertex[(j + 1) % _vcount].x, recRooms[floor][i].vertex[(j + 1) % _vcount].y, 0);
                    // dir is the unit vector from u to v; it and the normal are stored on every
                    // wall created from this edge, split pieces included.
                    dir = v.Coord - u.Coord;
                    dir = dir.Normalize();
                    nor = CalNormal(u, v);
                    type = WallType(u, v);
                    // formed0 and formed1 are reset before the two searches, and the code below
                    // reads them afterward to decide whether existing walls were found at the u
                    // end and at the v end.
                    formed0 = false;
                    formed1 = false;

                    // forw holds indices of existing walls found from u toward v, back those found
                    // from v toward u. Room i is added to each of them, so a wall can collect the
                    // same room index more than once until the deduplication at the end.
                    forw = SearchFormedWallVertices(u, type, v, 0);
                    back = SearchFormedWallVertices(v, type, u, 1);

                    for (k = 0; k < forw.Count; k++)
                        walls[floor][forw[k]].roomIndices.Add(i);
                    for (k = 0; k < back.Count; k++)
                        walls[floor][back[k]].roomIndices.Add(i);


                    // When both ends are covered by existing walls, no new wall is created for
                    // this edge.
                    if (formed0 && formed1) { }
                    else
                    {
                        // Only the u end is covered: u moves to the farthest endpoint of the forw
                        // walls along the edge axis, taking the maximum coordinate for types 0 and
                        // 1 and the minimum for other types. The new wall therefore starts where
                        // the existing walls stop. Example with type 0: forw endpoints with y
                        // values 2, 5, 5 and 8 make u the endpoint at y = 8.
                        if (formed0)
                        {
                            if (type == 0 || type == 1)
                            {
                                xx = double.MinValue;
                                for (k = 0; k < forw.Count; k++)
                                {
                                    for (cnt2 = 0; cnt2 < 2; cnt2++)
                                    {
                                        if (type == 0)
                                            yy = walls[floor][forw[k]].endPoints[cnt2].Coord.y;
                                        else
                                            yy = walls[floor][forw[k]].endPoints[cnt2].Coord.x;

                                        if (yy > xx)
                                        {
                                            xx = yy;
                                            fpoint = walls[floor][forw[k]].endPoints[cnt2];
                                        }
                                    }

                                }
                            }
                            else
                            {
                                xx = double.MaxValue;
                                for (k = 0; k < forw.Count; k++)
                                {
                                    for (cnt2 = 0; cnt2 < 2; cnt2++)
                                    {
                                        if (type == 2)
                                            yy = walls[floor][forw[k]].endPoints[cnt2].Coord.y;
                                        else
                                            yy = walls[floor][forw[k]].endPoints[cnt2].Coord.x;

                                        if (yy < xx)
                                        {
                                            xx = yy;
                                            fpoint = walls[floor][forw[k]].endPoints[cnt2];
                                        }
                                    }

                                }
                            }
                            u = new Vertex(fpoint);

                        }
                        else if (formed1)
                        {
                            // Only the v end is covered: v moves to the endpoint of the back walls
                            // chosen the opposite way from the forw case, the minimum for types 0
                            // and 1 and the maximum otherwise. This trims the edge so it ends
                            // where the existing walls begin; both endpoints of each back wall are
                            // tested in turn.
                            if (type == 0 || type == 1)
                            {
                                xx = double.MaxValue;
                                for (k = 0; k < back.Count; k++)
                                {
                                    if (type == 0)
                                        yy = walls[floor][back[k]].endPoints[0].Coord.y;
                                    else
                                        yy = walls[floor][back[k]].endPoints[0].Coord.x;


                                    if (yy < xx)
                                    {
                                        xx = yy;
                                        fpoint = walls[floor][back[k]].endPoints[0];
                                    }

                                    if (type == 0)
                                        yy = walls[floor][back[k]].endPoints[1].Coord.y;
                                    else
                                        yy = walls[floor][back[k]].endPoints[1].Coord.x;

                                    if (yy < xx)
                                    {
                                        xx = yy;
                                        fpoint = walls[floor][back[k]].endPoints[1];
                                    }


                                }
                            }
                            else
                            {
                                xx = double.MinValue;
                                for (k = 0; k < back.Count; k++)
                                {
                                    if (type == 2)
                                        yy = walls[floor][back[k]].endPoints[0].Coord.y;
                                    else
                                        yy = walls[floor][back[k]].endPoints[0].Coord.x;

                                    if (yy > xx)
                                    {
                                        xx = yy;
                                        fpoint = walls[floor][back[k]].endPoints[0];
                                    }

                                    if (type == 2)
                                        yy = walls[floor][back[k]].endPoints[1].Coord.y;
                                    else
                                        yy = walls[floor][back[k]].endPoints[1].Coord.x;

                                    if (yy > xx)
                                    {
                                        xx = yy;
                                        fpoint = walls[floor][back[k]].endPoints[1];
                                    }


                                }
                            }
                            v = new Vertex(fpoint);

                        }


                        // The possibly trimmed segment is checked again for included points. With
                        // none, a single wall from u to v is created; otherwise the segment is
                        // split at each point.
                        tst = FindIncludedPoint(floor, u.Coord, v.Coord);
                        Distinct<Vector3d>(tst);
                        if (tst.Count == 0)
                        {
                            walls[floor].Add(new MyGeometry.Wall(u, v));
                            // pIndex is the index of the wall just appended; every field below is
                            // set through it, and it is stored in the cuboid as well.
                            pIndex = walls[floor].Count - 1;
                            walls[floor][pIndex].roomIndices.Add(i);
                            walls[floor][pIndex].direction = dir;
                            walls[floor][pIndex].normal = nor;


                            // NewWall receives the new wall's index and the half-thickness. Its
                            // result vv goes into the cuboid, and the vertexType field, as it
                            // stands after this call, is copied into the wall on the next lines.
                            vv = NewWall(floor, u, v, shift, pIndex);


                            walls[floor][pIndex].vertexType[0] = vertexType[0];
                            walls[floor][pIndex].vertexType[1] = vertexType[1];
                            walls[floor][pIndex].type = type;

                            walls[floor][pIndex].cuboid = new MyGeometry.Cuboid(1, pIndex, u, v, vv, wallThickness, wallHeight,
                                wallElevation, walls[floor][pIndex].direction, walls[floor][pIndex].normal, trans);

                            walls[floor][pIndex].cuboid.wallIndex = pIndex;

                            // cuboidIndex records the cuboid's position in cuboids[floor].
                            // Together with the cuboid's wallIndex, this links the wall and its
                            // cuboid in both directions.
                            cuboids[floor].Add(walls[floor][pIndex].cuboid);
                            walls[floor][pIndex].cuboidIndex = cuboids[floor].Count - 1;

                        }
                        else
                        {
                            // v is appended so the last piece ends at the edge's end point. intss
                            // holds the walls found from both u and v, which are the candidates
                            // for pieces that already exist.
                            tst.Add(v.Coord);
                            List<int> intss = Intersect(forw, back);
                            // Pieces are formed in list order: each runs from the current u to the
                            // next point nnv, and u then advances to nnv, so consecutive pieces
                            // chain along the list.
                            for (ik = 0; ik < tst.Count; ik++)
                            {
                                Vertex nnv = new Vertex(tst[ik]);

                                bool destroyed = false;
                                for (k = 0; k < intss.Count; k++)
                                {
                                    // A wall in intss whose endpoints match u and nnv within
                                    // thresh, in either orientation, already covers this piece.
                                    // Room i is added to that wall, and the wall is removed from
                                    // intss so it cannot match a second piece. No new wall is made
                                    // for the piece.
                                    if ((((u.Coord - walls[floor][intss[k]].endPoints[0].Coord).Length() < thresh) && ((nnv.Coord - walls[floor][intss[k]].endPoints[1].Coord).Length() < thresh)) ||
        ((((u.Coord - walls[floor][intss[k]].endPoints[1].Coord).Length() < thresh)) && ((nnv.Coord - walls[floor][intss[k]].endPoints[0].Coord).Length() < thresh)))
                                    {
                                        destroyed = true;
                                        u = new Vertex(nnv);
                                        walls[floor][intss[k]].roomIndices.Add(i);
                                        intss.RemoveAt(k);
                                        break;
                                    }
                                }

                                if (destroyed)
                                {
                                    continue;
                                }
                                Vertex temp_u = new Vertex(u);
                                walls[floor].Add(new MyGeometry.Wall(temp_u, nnv));
                                pIndex = walls[floor].Count - 1;
                                walls[floor][pIndex].roomIndices.Add(i);


                                // A new piece is set up like the single-wall case, with the same
                                // type, direction and normal taken from the whole edge.
                                vv = NewWall(floor, u, nnv, shift, pIndex);

                                walls[floor][pIndex].vertexType[0] = vertexType[0];
                                walls[floor][pIndex].vertexType[1] = vertexType[1];
                                walls[floor][pIndex].type = type;

                                walls[floor][pIndex].direction = dir;
                                walls[floor][pIndex].normal = nor;
                                walls[floor][pIndex].cuboid = new MyGeometry.Cuboid(1, pIndex, u, nnv, vv, wallThickness, wallHeight,
                                wallElevation, walls[floor][pIndex].direction, walls[floor][pIndex].normal, trans);
                                cuboids[floor].Add(walls[floor][pIndex].cuboid);
                                walls[floor][pIndex].cuboidIndex = cuboids[floor].Count - 1;
                                // Advances u so the next piece starts where this one ended.
                                u = new Vertex(nnv);

                            }
                        }

                    }
                    j++;
                }
            }


            // Room wall lists are emptied here and refilled by FindRoomWalls once each wall's room
            // indices are deduplicated.
            for (i = 0; i < recRooms[floor].Count; i++)
                recRooms[floor][i].wallIndices = new List<int>();


            // Deduplication is needed because room i can be added to one wall several times,
            // through forw, back and the piece matching.
            for (i = 0; i < walls[floor].Count; i++)
                Distinct<int>(walls[floor][i].roomIndices);




            FindRoomWalls(floor);
        }
        #region
        /// <summary>
        /// Returns the index of the first room on the floor whose name is exactly "Stair", or -1
        /// when there is none; the comparison is case-sensitive.
        /// </summary>
        public int LocateStair(int floor)
        {
            int ind = -1;
            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                if (recRooms[floor][i].name == "Stair")
                {
                    ind = i;
                    break;
                }
            }

            return ind;
        }
        #endregion 

        /// <summary>
        /// Applies a pending wall drag and re-optimizes the layout. It does nothing when no floor
        /// is active or moveWall[1] is -1. A wall whose original endpoints orv0 and orv1 lie on the
        /// floor boundary is not moved.
        /// </summary>
        public void OnMoveWall(int floor)
        {
            bool onBound = false;

            int[] old_vertex_n = new int[numFloor];
            MyGeometry.Room[] old_nr = new MyGeometry.Room[numFloor];

            if (activeFloor == -1 || moveWall[1] == -1)
                return;

            Vector2d o0 = new Vector2d(orv0.Coord.x, orv0.Coord.y);
            Vector2d o1 = new Vector2d(orv1.Coord.x, orv1.Coord.y);
            // The boundary test uses activeFloor, while the optimization at the end runs on the
            // floor argument.
            onBound = OnBoundary(activeFloor, o0, o1);

            if (onBound)
                return;

            MoveWall(1);



            this.Refresh();
            // The move state is cleared to -1 before optimizing, so a repeated call returns at the
            // guard until moveWall[1] is set again.
            moveCuboid[0] = -1;
            moveCuboid[1] = -1;
            moveWall[0] = -1;
            moveWall[1] = -1;
            Optimization(floor);
        }

        /// <summary>
        /// Runs the layout passes on one floor, then aligns the stair on every other floor and
        /// repeats the passes there. The order is global optimization, boundary gaps, rounding,
        /// inside gaps and overlaps, then a loop until gaps and overlaps are both resolved, with
        /// snapping last.
        /// </summary>
        public void Optimization(int floor)
        {
            int i, stair = -1;

            GlobalOptim(floor, false);
            this.Refresh();
            // Each Refresh followed by an 800 ms sleep displays the intermediate layout; the sleep
            // blocks the calling thread.
            Thread.Sleep(800);

            FindGapOnBound(floor);
            this.Refresh();
            Thread.Sleep(800);



            FixRounding(floor);
            this.Refresh();
            Thread.Sleep(800);

            FindInsideGaps(floor);
            this.Refresh();
            Thread.Sleep(800);

            FindOverlaps(floor);
            this.Refresh();
            Thread.Sleep(800);

            bool gapf = true;
            bool overf = true;
            // Repeats until a single pass of FindInsideGaps and FindOverlaps both return false,
            // since fixing one can create the other. There is no iteration limit.
            while (gapf || overf)
            {
                gapf = FindInsideGaps(floor);
                overf = FindOverlaps(floor);

            }

            SnapWall(floor);
            this.Refresh();

            // stair is the first room named Stair on the edited floor; if it stays -1, no other
            // floor is touched.
            for (i = 0; i < recRooms[floor].Count; i++)
                if (recRooms[floor][i].name == "Stair")
                {
                    stair = i;
                    break;
                }

            // On each other floor, the first Stair room is aligned to the edited floor's stair by
            // AdjustStair. Walls and neighbors are then rebuilt before GlobalOptim runs with true
            // on that floor, and the inner break stops after that floor's first stair.
            for (i = 0; i < numFloor; i++)
            {
                if (i == floor || stair == -1)
                    continue;

                for (int j = 0; j < recRooms[i].Count; j++)
                {

                    if (recRooms[i][j].name == "Stair")
                    {
                        AdjustStair(i, j, floor, stair);
                        this.Refresh();
                        BuildWalls();
                        this.Refresh();
                        FindRoomVertices(i);
                        GetNeighborsOnAFloor(i);
                        GlobalOptim(i, true);
                        this.Refresh();
                        Thread.Sleep(800);

                        FindGapOnBound(i);
                        FixRounding(i);
                        this.Refresh();
                        Thread.Sleep(800);

                        FindInsideGaps(i);
                        this.Refresh();
                        FindOverlaps(i);
                        this.Refresh();
                        Thread.Sleep(800);

                        gapf = true;
                        overf = true;
                        while (gapf || overf)
                        {
                            gapf = FindInsideGaps(i);
                            overf = FindOverlaps(i);

                        }
                        SnapWall(i);
                        this.Refresh();
                        break;
                    }
                }




            }




            // In the final rebuild, walls are rebuilt for all floors, then vertices are found and
            // ApproxRect runs for every room. This loop counts floors with recRooms.Count rather
            // than numFloor.
            BuildWalls();

            for (i = 0; i < recRooms.Count; i++)
            {
                FindRoomVertices(i);
                for (int j = 0; j < recRooms[i].Count; j++)
                    ApproxRect(i, j);
            }

            this.Refresh();
        }

        /// <summary>
        /// Apartment variant of OnMoveWall: it guards on the floor argument and runs each pass
        /// once, without the repeat loop or delays. It then rebuilds that floor's walls, cuboids
        /// and doors from scratch with the stair room added.
        /// </summary>
        public void OnMoveWall_apartment(int floor)
        {
            bool onBound = false;

            if (floor == -1 || moveWall[1] == -1)
                return;

            Vector2d o0 = new Vector2d(orv0.Coord.x, orv0.Coord.y);
            Vector2d o1 = new Vector2d(orv1.Coord.x, orv1.Coord.y);
            onBound = OnBoundary(floor, o0, o1);

            if (onBound)
                return;


            MoveWall(1);
            moveCuboid[0] = -1;
            moveCuboid[1] = -1;
            moveWall[0] = -1;
            moveWall[1] = -1;

            


            GlobalOptim(floor, false);


            FindGapOnBound(floor);




            FixRounding(floor);



            FindInsideGaps(floor);

            FindOverlaps(floor);

            SnapWall(floor);



            // StairRoom is appended only after the passes, so they run without it. bounds[floor]
            // entries 1 and 2 are then set to its vertices 1 and 2.
            recRooms[floor].Add(StairRoom);
            bounds[floor][1] = recRooms[floor][recRooms[floor].Count - 1].vertex[1];
            bounds[floor][2] = recRooms[floor][recRooms[floor].Count - 1].vertex[2];

            // Walls, cuboids and doors for the floor are replaced by empty lists because
            // BuildWallOnAFloor appends to walls[floor] and cuboids[floor].
            walls[floor] = new List<MyGeometry.Wall>();
            cuboids[floor] = new List<MyGeometry.Cuboid>();
            doors[floor] = new List<MyGeometry.Door>();
            currFloor = floor;
            BuildWallOnAFloor(floor);
            FindBoundRoom(floor);
            AddConnection(floor, true);
            FindRoomVertices(floor);
            for (int t = 0; t < recRooms[floor].Count; t++)
                ApproxRect(floor, t);


            this.Refresh();



        }

        /// <summary>
        /// Swaps the placement of the two rooms chosen in toswitch, which holds the floor at [0,0],
        /// the first room at [0,1] and the second at [1,1]. The rooms keep their other fields and
        /// exchange center, size, wall lists and their entries in bdInds.
        /// </summary>
        public void SwitchRooms()
        {
            int floor = toswitch[0, 0];
            int first = toswitch[0, 1];
            int second = toswitch[1, 1];

            Vector2d center = recRooms[floor][first].center;
            double length = recRooms[floor][first].length;
            double width = recRooms[floor][first].width;

            recRooms[floor][first].center = recRooms[floor][second].center;
            recRooms[floor][first].length = recRooms[floor][second].length;
            recRooms[floor][first].width = recRooms[floor][second].width;

            recRooms[floor][second].center = center;
            recRooms[floor][second].length = length;
            recRooms[floor][second].width = width;

            // Both list references are taken before the rooms' wall lists are exchanged below.
            List<int> firstWalls = recRooms[floor][first].wallIndices;
            List<int> secondWalls = recRooms[floor][second].wallIndices;
            int wIndex, pos;
            int k;

            // Each wall of first now names second, and each wall of second names first. A wall
            // shared by both still ends with both indices: [first, second] becomes [second,
            // second] after this loop, then IndexOf(second) finds index 0, which gives [first,
            // second].
            for (k = 0; k < recRooms[floor][first].wallIndices.Count; k++)
            {
                wIndex = recRooms[floor][first].wallIndices[k];
                pos = walls[floor][wIndex].roomIndices.IndexOf(first);
                walls[floor][wIndex].roomIndices[pos] = second;
            }

            for (k = 0; k < recRooms[floor][second].wallIndices.Count; k++)
            {
                wIndex = recRooms[floor][second].wallIndices[k];
                pos = walls[floor][wIndex].roomIndices.IndexOf(second);
                walls[floor][wIndex].roomIndices[pos] = first;
            }

            recRooms[floor][first].wallIndices = secondWalls;
            recRooms[floor][second].wallIndices = firstWalls;

            // Entries in bdInds naming either room are swapped in place; the else-if keeps a value
            // just written from being swapped back.
            for (k = 0; k < bdInds.Length; k++)
            {
                for (int n = 0; n < bdInds[k].Count; n++)
                {
                    if (bdInds[k][n] == first)
                        bdInds[k][n] = second;
                    else if (bdInds[k][n] == second)
                        bdInds[k][n] = first;
                }
            }

            // UpdateVertex runs on both rooms after their centers and sizes have changed, then
            // room vertices and neighbors are recomputed for the floor.
            UpdateVertex(floor, first);
            UpdateVertex(floor, second);
            FindRoomVertices(floor);
            GetNeighborsOnAFloor(floor);
            Thread.Sleep(100);

            // toswitch is reset to all -1 so no selection remains; optimization runs only when
            // isOpt is set.
            toswitch = new int[,] { { -1, -1 }, { -1, -1 } };

            if (isOpt)
                Optimization(floor);
        }

        /// <summary>
        /// Fills neigbs with four lists per room, stored flat, so that room i in direction d sits
        /// at index i*4 + d. Example: room 2 in direction 3 is neigbs[11]. The filtered
        /// NeighborInFourDir result is used, so a room appears in at most one direction list of
        /// another room. FindBoundRoom is called at the end.
        /// </summary>
        public void GetNeighborsOnAFloor(int floor)
        {
            neigbs = new List<int>[recRooms[floor].Count * 4];

            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                List<int>[] dirs;

                neigbs[i * 4] = new List<int>();
                dirs = NeighborInFourDir(floor, i, false);

                for (int d = 0; d < 4; d++)
                {
                    if (d > 0)
                        neigbs[i * 4 + d] = new List<int>();

                    for (int k = 0; k < dirs[d].Count; k++)
                        neigbs[i * 4 + d].Add(dirs[d][k]);
                }
            }

            FindBoundRoom(floor);
        }

        /// <summary>
        /// Moves stair room ind on floor to match stair s on floor fl. It then stretches the
        /// neighbors recorded before the move so that their touching edges follow the stair's new
        /// edges.
        /// </summary>
        public void AdjustStair(int floor, int ind, int fl, int s)
        {
            int i, j, k, edge;
            int bound = -1;
            int first = -1;
            int second = -1;
            List<int>[] nbs = new List<int>[4];
            bool onB = false;
            double delta = 0;
            Vector2d xdir = new Vector2d(1, 0);
            Vector2d ydir = new Vector2d(0, 1);
            Vector2d sum;
            List<Vector2d> oldV = new List<Vector2d>();

            // Neighbors are taken unfiltered (repeat true), and oldV saves the stair's vertices;
            // both describe the layout before the stair is repositioned and are matched against it
            // below.
            nbs = NeighborInFourDir(floor, ind, true);

            for (i = 0; i < recRooms[floor][ind].vertex.Count; i++)
                oldV.Add(new Vector2d(recRooms[floor][ind].vertex[i]));

            for (i = 0; i < recRooms[floor][ind].vertex.Count; i++)
            {
                for (j = 0; j < bounds[floor].Count; j++)
                {
                    onB = OnBoundaryInd(floor, j, recRooms[floor][ind].vertex[i], recRooms[floor][ind].vertex[(i + 1) % recRooms[floor][ind].vertex.Count]);
                    if (onB)
                    {
                        bound = j;
                        edge = i;
                        break;
                    }
                }

                if (onB)
                    break;
            }

            // The reference stair's center is the vertex sum divided by 4, which matches a
            // four-vertex rectangle. Its width is the distance from vertex 0 to vertex 3, and its
            // length the distance from vertex 0 to vertex 1.
            sum = new Vector2d();
            for (i = 0; i < recRooms[fl][s].vertex.Count; i++)
                sum += recRooms[fl][s].vertex[i];

            recRooms[fl][s].center = sum / 4;
            recRooms[fl][s].width = (recRooms[fl][s].vertex[0] - recRooms[fl][s].vertex[3]).Length();
            recRooms[fl][s].length = (recRooms[fl][s].vertex[0] - recRooms[fl][s].vertex[1]).Length();

            // Floors are offset in x by space per floor index. Example: with space 100, floor 2
            // and fl 0, the stair's center x is the reference x plus 200, with y unchanged.
            recRooms[floor][ind].center.x = recRooms[fl][s].center.x + space * (floor - fl);
            recRooms[floor][ind].center.y = recRooms[fl][s].center.y;
            recRooms[floor][ind].length = recRooms[fl][s].length;
            recRooms[floor][ind].width = recRooms[fl][s].width;

            ResetVertex(floor, ind);

            // For each neighbor in list 1, finds a vertical edge (consecutive vertices with equal
            // x) at the stair's old vertex 2 x and moves both its vertices to the new vertex 2 x.
            // Width grows by delta and the center shifts by delta/2, which keeps the opposite side
            // fixed when the moved edge is the neighbor's larger-x side. Example: an edge at x =
            // 10 and a new x of 12 give delta 2, width +2 and center x +1.
            for (i = 0; i < nbs[1].Count; i++)
            {
                j = nbs[1][i];
                for (k = 0; k < recRooms[floor][j].vertex.Count; k++)
                {
                    if (Math.Abs(recRooms[floor][j].vertex[k].x - recRooms[floor][j].vertex[(k + 1) % recRooms[floor][j].vertex.Count].x) < thresh)
                    {
                        if (Math.Abs(recRooms[floor][j].vertex[k].x - oldV[2].x) < thresh)
                        {
                            first = k;
                            second = (k + 1) % recRooms[floor][j].vertex.Count;
                        }
                    }
                }

                delta = recRooms[floor][ind].vertex[2].x - recRooms[floor][j].vertex[first].x;
                recRooms[floor][j].vertex[first] = new Vector2d(recRooms[floor][ind].vertex[2].x, recRooms[floor][j].vertex[first].y);
                recRooms[floor][j].vertex[second] = new Vector2d(recRooms[floor][ind].vertex[2].x, recRooms[floor][j].vertex[second].y);
                recRooms[floor][j].width += delta;
                recRooms[floor][j].center += delta / 2 * xdir;
            }

            // List 0 does the same against the old vertex 0 x. Here width shrinks by delta while
            // the center still shifts by delta/2, which keeps the opposite side fixed when the
            // moved edge is the smaller-x side.
            for (i = 0; i < nbs[0].Count; i++)
            {
                j = nbs[0][i];
                for (k = 0; k < recRooms[floor][j].vertex.Count; k++)
                {
                    if (Math.Abs(recRooms[floor][j].vertex[k].x - recRooms[floor][j].vertex[(k + 1) % recRooms[floor][j].vertex.Count].x) < thresh)
                    {
                        if (Math.Abs(recRooms[floor][j].vertex[k].x - oldV[0].x) < thresh)
                        {
                            first = k;
                            second = (k + 1) % recRooms[floor][j].vertex.Count;
                        }
                    }
                }

                delta = recRooms[floor][ind].vertex[0].x - recRooms[floor][j].vertex[first].x;
                recRooms[floor][j].vertex[first] = new Vector2d(recRooms[floor][ind].vertex[0].x, recRooms[floor][j].vertex[first].y);
                recRooms[floor][j].vertex[second] = new Vector2d(recRooms[floor][ind].vertex[0].x, recRooms[floor][j].vertex[second].y);
                recRooms[floor][j].width -= delta;
                recRooms[floor][j].center += delta / 2 * xdir;
            }

            // List 2 matches horizontal edges at the old vertex 1 y and moves them to the new
            // vertex 1 y. Length drops by delta and the center shifts delta/2 in y.
            for (i = 0; i < nbs[2].Count; i++)
            {
                j = nbs[2][i];
                for (k = 0; k < recRooms[floor][j].vertex.Count; k++)
                {
                    if (Math.Abs(recRooms[floor][j].vertex[k].y - recRooms[floor][j].vertex[(k + 1) % recRooms[floor][j].vertex.Count].y) < thresh)
                    {
                        if (Math.Abs(recRooms[floor][j].vertex[k].y - oldV[1].y) < thresh)
                        {
                            first = k;
                            second = (k + 1) % recRooms[floor][j].vertex.Count;
                        }
                    }
                }

                delta = recRooms[floor][ind].vertex[1].y - recRooms[floor][j].vertex[first].y;
                recRooms[floor][j].vertex[first] = new Vector2d(recRooms[floor][j].vertex[first].x, recRooms[floor][ind].vertex[1].y);
                recRooms[floor][j].vertex[second] = new Vector2d(recRooms[floor][j].vertex[second].x, recRooms[floor][ind].vertex[1].y);
                recRooms[floor][j].length -= delta;
                recRooms[floor][j].center += delta / 2 * ydir;
            }

            // List 3 looks for a horizontal edge at the old vertex 0 y, then sets the neighbor's
            // vertices 1 and 2 to the new vertex 0 y. The change is added to length, and the
            // center moves by half of it.
            for (i = 0; i < nbs[3].Count; i++)
            {
                j = nbs[3][i];
                for (k = 0; k < recRooms[floor][j].vertex.Count; k++)
                {
                    if (Math.Abs(recRooms[floor][j].vertex[k].y - recRooms[floor][j].vertex[(k + 1) % recRooms[floor][j].vertex.Count].y) < thresh)
                    {
                        if (Math.Abs(recRooms[floor][j].vertex[k].y - oldV[0].y) < thresh)
                        {
                            first = k;
                            second = (k + 1) % recRooms[floor][j].vertex.Count;
                        }
                    }
                }

                delta = recRooms[floor][ind].vertex[0].y - recRooms[floor][j].vertex[1].y;
                recRooms[floor][j].vertex[1] = new Vector2d(recRooms[floor][j].vertex[1].x, recRooms[floor][ind].vertex[0].y);
                recRooms[floor][j].vertex[2] = new Vector2d(recRooms[floor][j].vertex[2].x, recRooms[floor][ind].vertex[0].y);
                recRooms[floor][j].length += delta;
                recRooms[floor][j].center += delta / 2 * ydir;
            }

            // Resolves overlaps left by the moved stair and the stretched neighbors.
            FindOverlaps(floor);
        }

        /// <summary>
        /// Returns the rooms that Neighbors reports in each of the four directions. With repeat
        /// false, a room listed in two directions is kept in only one of them. The x lists 0 and 1
        /// win when the center offset is larger in x, and the y lists 2 and 3 win otherwise, ties
        /// included.
        /// </summary>
        public List<int>[] NeighborInFourDir(int floor, int ind, bool repeat)
        {
            List<int>[] nbs = new List<int>[4];
            nbs[0] = Neighbors(floor, ind, 0);
            nbs[1] = Neighbors(floor, ind, 1);
            nbs[2] = Neighbors(floor, ind, 2);
            nbs[3] = Neighbors(floor, ind, 3);

            if (repeat)
                return nbs;

            List<int> common;
            for (int i = 0; i < 3; i++)
            {
                for (int j = i + 1; j < 4; j++)
                {
                    common = Intersect(nbs[i], nbs[j]);
                    if (common.Count > 0)
                    {
                        for (int k = 0; k < common.Count; k++)
                        {
                            double dx = Math.Abs(recRooms[floor][ind].center.x - recRooms[floor][common[k]].center.x);
                            double dy = Math.Abs(recRooms[floor][ind].center.y - recRooms[floor][common[k]].center.y);

                            // Example: an offset of (5, 1) with the room in lists 1 and 2 removes
                            // it from list 2. Within one axis, the pair (0,1) keeps list 1 when dx
                            // > dy and list 0 otherwise. The pair (2,3) keeps list 2 when dx > dy
                            // and list 3 otherwise.
                            if (dx > dy)
                            {
                                if (j == 2 || j == 3)
                                    nbs[j].Remove(common[k]);
                                else
                                    nbs[i].Remove(common[k]);
                            }
                            else
                            {
                                if (j == 0 || j == 1)
                                    nbs[j].Remove(common[k]);
                                else
                                    nbs[i].Remove(common[k]);
                            }
                        }
                    }
                }
            }

            return nbs;
        }
    }
}
