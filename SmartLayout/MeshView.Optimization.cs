/*
 * Builds each floor's wall segments and cuboid meshes from room outlines, and runs the sequence of
 * layout repair steps that follows a wall drag or a room swap. BuildWallOnAFloor snaps nearly
 * aligned corners and splits room edges at the points FindIncludedPoint finds on them. It reuses
 * walls already in walls[floor] at an edge's ends and records on each wall the rooms sharing it,
 * so FindRoomWalls can link rooms back to walls. OnMoveWall and SwitchRooms change room geometry
 * and then call Optimization, which runs GlobalOptim and a fixed series of gap, rounding, overlap
 * and snapping passes, repainting between them. On multi-floor plans, Optimization moves the first
 * room named "Stair" on every other floor to line up with this floor's stair, and AdjustStair
 * stretches or shrinks that stair's neighbors to meet it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Tao.Platform.Windows;
using Tao.OpenGl;


using MyGeometry;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Runs three passes over every edge of every room on the floor; each edge goes from vertex
        /// j to vertex (j + 1) mod count, so the last edge closes the outline back to vertex 0. New
        /// walls are appended to walls[floor] and their cuboids to cuboids[floor]. Each wall keeps
        /// cuboidIndex into cuboids[floor], and each of its cuboids gets the wall's index, so the
        /// two lists stay cross-referenced.
        /// </summary>
        public void BuildWallOnAFloor(int floor)
        {
            // With no current transformation the identity is used; the same T is handed to every
            // Cuboid built below.
            Matrix4d T = currTransformation == null ? Matrix4d.IdentityMatrix() : currTransformation;

            int i, j, k, m, numedge, n, count = 0;
            Vertex v0, v1;

            Vertex vBeg = new Vertex(0, 0, 0);
            Vertex vFin = new Vertex(0, 0, 0);
            Vertex NearPoint = new Vertex(0, 0, 0);

            Vector3d normal, direct;
            List<Vector3d> NewPoints;

            List<int> lInd, cInd;

            // r is half the wall thickness and is passed to NewWall with each segment; wallTOL is
            // the distance under which two corner coordinates are treated as the same line.
            double r = wallThickness / 2, limit, t;
            double wallTOL = 0.001;

            //wall-building mainloop
            List<Wall> u = new List<Wall>();

            //add some small adjustment for assert connection
            for (i = 0; i < recRooms[floor].Count - 1; i++)
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                    for (k = i + 1; k < recRooms[floor].Count; k++)
                        for (m = 0; m < recRooms[floor][k].vertex.Count; m++)
                        {
                            // Only later rooms are moved, onto earlier rooms' coordinates: with
                            // room i vertex (2.0, 3) and room k vertex (2.0004, 5), room k's
                            // vertex becomes (2.0, 5). If x already matches, y is not checked for
                            // that pair.
                            if (Math.Abs(recRooms[floor][k].vertex[m].x - recRooms[floor][i].vertex[j].x) < wallTOL)
                                recRooms[floor][k].vertex[m] = new Vector2d(recRooms[floor][i].vertex[j].x, recRooms[floor][k].vertex[m].y);
                            else if (Math.Abs(recRooms[floor][k].vertex[m].y - recRooms[floor][i].vertex[j].y) < wallTOL)
                                recRooms[floor][k].vertex[m] = new Vector2d(recRooms[floor][k].vertex[m].x, recRooms[floor][i].vertex[j].y);
                        }

            for (i = 0; i < recRooms[floor].Count; i++)
            {
                numedge = recRooms[floor][i].vertex.Count;
                for (j = 0; j < numedge; j++)
                {
                    v0 = new Vertex(recRooms[floor][i].vertex[j].x, recRooms[floor][i].vertex[j].y, 0);
                    v1 = new Vertex(recRooms[floor][i].vertex[(j + 1) % numedge].x, recRooms[floor][i].vertex[(j + 1) % numedge].y, 0);
                    // When points are found on the edge, v1 is appended so the chain ends at the
                    // edge's far corner. For edge (0,0)-(10,0) with a found point (4,0) this gives
                    // segments (0,0)-(4,0) and (4,0)-(10,0).
                    NewPoints = FindIncludedPoint(floor, v0.Coord, v1.Coord);
                    if (NewPoints.Count == 0)
                        u.Add(new Wall(v0, v1));
                    else
                    {
                        NewPoints.Add(v1.Coord);
                        Distinct(NewPoints);
                        for (n = 0; n < NewPoints.Count; n++)
                        {
                            Vertex vv = new Vertex(NewPoints[n]);
                            u.Add(new Wall(v0, vv));
                            v0 = vv;
                        }
                    }
                }
            }

            for (i = 0; i < recRooms[floor].Count; i++)
            {
                numedge = recRooms[floor][i].vertex.Count;
                for (j = 0; j < numedge; j++)
                {
                    List<Vertex> list = new List<Vertex>();

                    v0 = new Vertex(recRooms[floor][i].vertex[j].x, recRooms[floor][i].vertex[j].y, 0);
                    v1 = new Vertex(recRooms[floor][i].vertex[(j + 1) % numedge].x, recRooms[floor][i].vertex[(j + 1) % numedge].y, 0);
                    // direct is the unit vector from v0 to v1; it and the normal are computed from
                    // the original corners, before v0 or v1 may be replaced below.
                    direct = v1.Coord - v0.Coord;
                    direct = direct.Normalize();

                    //calculate the normal directions for each wall
                    normal = CalNormal(v0, v1);

                    //the type of the wall: 0: horizotal, in the direction of increasing x; 1: horizontal, in the direction of decreasing x; 2: vertical, in the direction of increasing y; 3: vertical, in the direction of decreasing y
                    int type = WallType(v0, v1);

                    //search formed walls
                    formed0 = false; formed1 = false;

                    // The start corner is searched with flag 0 and the end corner with flag 1.
                    // Both searches report through formed0 and formed1, which is why those fields
                    // are cleared just above.
                    lInd = SearchFormedWallVertices(v0, type, v1, 0);
                    cInd = SearchFormedWallVertices(v1, type, v0, 1);

                    // Room i is added to every wall found at either end, even if new walls are
                    // built for this edge later; a wall found at both ends gets i twice, and those
                    // repeats are removed after the passes.
                    for (k = 0; k < lInd.Count; k++)
                        walls[floor][lInd[k]].roomIndices.Add(i);

                    for (k = 0; k < cInd.Count; k++)
                        walls[floor][cInd[k]].roomIndices.Add(i);

                    // Existing walls at both ends mean the edge is taken as already built, so no
                    // wall or cuboid is made for it.
                    if (formed0 && formed1) continue;

                    // Only the start is covered, so v0 is moved to one endpoint of the found walls
                    // and the rest of the edge is built from there.
                    if (formed0)
                    {
                        if (type == 0 || type == 1)
                        {
                            // Types 0 and 1 keep the endpoint with the largest value (y for type
                            // 0, x for type 1). For example, endpoint y values 3, 5 and 7 on a
                            // type 0 edge move v0 to the endpoint with y = 7. Ties keep the first
                            // one seen because the test is strict.
                            limit = double.MinValue;
                            for (k = 0; k < lInd.Count; k++)
                                for (m = 0; m < 2; m++)
                                {
                                    t = type == 0 ? walls[floor][lInd[k]].endPoints[m].Coord.y : walls[floor][lInd[k]].endPoints[m].Coord.x;
                                    if (t > limit)
                                    {
                                        limit = t;
                                        NearPoint = walls[floor][lInd[k]].endPoints[m];
                                    }
                                }
                        }
                        else
                        {
                            // Types 2 and 3 keep the smallest value instead (y for type 2, x for
                            // type 3).
                            limit = double.MaxValue;
                            for (k = 0; k < lInd.Count; k++)
                                for (m = 0; m < 2; m++)
                                {
                                    t = type == 2 ? walls[floor][lInd[k]].endPoints[m].Coord.y : walls[floor][lInd[k]].endPoints[m].Coord.x;
                                    if (t < limit)
                                    {
                                        limit = t;
                                        NearPoint = walls[floor][lInd[k]].endPoints[m];
                                    }
                                }
                        }
                        v0 = new Vertex(NearPoint);
                    }
                    else if (formed1)
                    {
                        // Only the end is covered, so v1 is pulled back to an endpoint of the
                        // found walls. Types 0 and 1 take the smallest value, and types 2 and 3
                        // the largest, which is the reverse of the start-corner case.
                        if (type == 0 || type == 1)
                        {
                            limit = double.MaxValue;
                            for (k = 0; k < cInd.Count; k++)
                            {
                                t = type == 0 ? walls[floor][cInd[k]].endPoints[0].Coord.y : walls[floor][cInd[k]].endPoints[0].Coord.x;
                                if (t < limit)
                                {
                                    limit = t;
                                    NearPoint = walls[floor][cInd[k]].endPoints[0];
                                }
                                t = type == 0 ? walls[floor][cInd[k]].endPoints[1].Coord.y : walls[floor][cInd[k]].endPoints[1].Coord.x;
                                if (t < limit)
                                {
                                    limit = t;
                                    NearPoint = walls[floor][cInd[k]].endPoints[1];
                                }
                            }
                        }
                        else
                        {
                            limit = double.MinValue;
                            for (k = 0; k < cInd.Count; k++)
                            {
                                t = type == 2 ? walls[floor][cInd[k]].endPoints[0].Coord.y : walls[floor][cInd[k]].endPoints[0].Coord.x;
                                if (t > limit)
                                {
                                    limit = t;
                                    NearPoint = walls[floor][cInd[k]].endPoints[0];
                                }
                                t = type == 2 ? walls[floor][cInd[k]].endPoints[1].Coord.y : walls[floor][cInd[k]].endPoints[1].Coord.x;
                                if (t > limit)
                                {
                                    limit = t;
                                    NearPoint = walls[floor][cInd[k]].endPoints[1];
                                }
                            }
                        }
                        v1 = new Vertex(NearPoint);
                    }

                    //find the included points on the boundaries of the room with vertical and horizonal range
                    NewPoints = FindIncludedPoint(floor, v0.Coord, v1.Coord);
                    // Points are searched again on the possibly shortened segment v0-v1 and then
                    // deduplicated.
                    Distinct(NewPoints);
                    // No inner points, so the whole remaining segment becomes one wall; count is
                    // its index, the last slot of walls[floor].
                    if (NewPoints.Count == 0)
                    {
                        walls[floor].Add(new Wall(v0, v1));
                        count = walls[floor].Count - 1;

                        walls[floor][count].roomIndices.Add(i);
                        walls[floor][count].direction = direct;
                        walls[floor][count].normal = normal;

                        // NewWall's returned vertex list becomes the cuboid's footprint, built
                        // with the half thickness r.
                        list = NewWall(floor, v0, v1, r, count);

                        // The shared vertexType array is copied element by element, so the wall
                        // keeps its own values rather than a reference to that array.
                        walls[floor][count].vertexType[0] = vertexType[0];
                        walls[floor][count].vertexType[1] = vertexType[1];

                        walls[floor][count].type = type;

                        walls[floor][count].cuboid = new Cuboid(1, count, v0, v1, list, wallThickness, wallHeight, wallElevation, walls[floor][count].direction, walls[floor][count].normal, T);
                        walls[floor][count].cuboid.wallIndex = count;

                        cuboids[floor].Add(walls[floor][count].cuboid);
                        // cuboidIndex records where the cuboid landed in cuboids[floor], so the
                        // wall can find its mesh again.
                        walls[floor][count].cuboidIndex = cuboids[floor].Count - 1;
                    }
                    else
                    {
                        // The far corner is appended so the last segment of the chain ends at v1.
                        NewPoints.Add(v1.Coord);

                        // 어쨌든 그 room의 최우측, 최좌측 벽은 제 방향에서 만든 벽을 최대한 활용
                        // 그 사이가 아직 만들어 지지 않았다면 그 때부터 새로 만듬
                        List<int> commonInds = Intersect(lInd, cInd);

                        // Each segment v0-nv either matches a wall found at both ends or becomes a
                        // new wall, and v0 then advances to nv. For example, from v0 (0,0) with
                        // points (4,0) and (10,0), a common wall (0,0)-(4,0) is reused and only
                        // (4,0)-(10,0) is built.
                        for (k = 0; k < NewPoints.Count; k++)
                        {
                            Vertex nv = new Vertex(NewPoints[k]);
                            bool fnd = false;

                            for (m = 0; m < commonInds.Count; m++)
                            {
                                // A stored wall may have its endpoints in either order, so both
                                // pairings are tested within thresh.
                                if ((v0.Coord - walls[floor][commonInds[m]].endPoints[0].Coord).Length() < thresh && (nv.Coord - walls[floor][commonInds[m]].endPoints[1].Coord).Length() < thresh)
                                {
                                    fnd = true;
                                    v0 = new Vertex(nv);
                                    walls[floor][commonInds[m]].roomIndices.Add(i);
                                    // A matched wall is dropped from the candidates so it cannot
                                    // match a second segment. Removing it inside the loop is fine
                                    // because the loop breaks right away.
                                    commonInds.RemoveAt(m);
                                    break;
                                }
                                else if ((v0.Coord - walls[floor][commonInds[m]].endPoints[1].Coord).Length() < thresh && (nv.Coord - walls[floor][commonInds[m]].endPoints[0].Coord).Length() < thresh)
                                {
                                    fnd = true;
                                    v0 = new Vertex(nv);
                                    walls[floor][commonInds[m]].roomIndices.Add(i);
                                    commonInds.RemoveAt(m);
                                    break;
                                }
                            }
                            if (fnd) continue;

                            // The wall gets its own copy of v0, because v0 is reassigned once the
                            // segment is done.
                            walls[floor].Add(new Wall(new Vertex(v0), nv));
                            count = walls[floor].Count - 1;

                            walls[floor][count].roomIndices.Add(i);

                            list = NewWall(floor, v0, nv, r, count);

                            walls[floor][count].vertexType[0] = vertexType[0];
                            walls[floor][count].vertexType[1] = vertexType[1];

                            walls[floor][count].type = type;

                            walls[floor][count].direction = direct;
                            walls[floor][count].normal = normal;
                            walls[floor][count].cuboid = new Cuboid(1, count, v0, nv, list, wallThickness, wallHeight, wallElevation, walls[floor][count].direction, walls[floor][count].normal, T);

                            cuboids[floor].Add(walls[floor][count].cuboid);

                            walls[floor][count].cuboidIndex = cuboids[floor].Count - 1;

                            v0 = new Vertex(nv);
                        }
                    }
                }
            }
            // Every room's wallIndices is cleared and every wall's roomIndices is deduplicated
            // before FindRoomWalls rebuilds the room-to-wall links from the walls.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                recRooms[floor][i].wallIndices = new List<int>();
            }

            for (i = 0; i < walls[floor].Count; i++)
            {
                Distinct(walls[floor][i].roomIndices);
            }

            FindRoomWalls(floor);
        }

        /// <summary>
        /// Returns the index of the first room on the floor whose name is exactly "Stair", or -1
        /// when there is none.
        /// </summary>
        public int LocateStair(int floor)
        {
            int sInd = -1;

            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                if (recRooms[floor][i].name == "Stair")
                {
                    sInd = i;

                    break;
                }
            }
            return sInd;
        }

        public bool OnMoveWall(int floor)
        {
            bool onMove = false;
            bool res = false;
            Vector2d p0, p1;
            int[] tStr = new int[numFloor];
            Room[] gStr = new Room[numFloor];

            // Nothing is moved unless a floor is active and a wall is selected; in that case the
            // result is false without running Optimization.
            if (activeFloor == -1 || moveWall[1] == -1) return false;
            p0 = new Vector2d(orv0.Coord.x, orv0.Coord.y);
            p1 = new Vector2d(orv1.Coord.x, orv1.Coord.y);

            // MoveWall(1) applies the drag, and Refresh repaints the moved wall before
            // optimization starts.
            MoveWall(1);

            this.Refresh();

            // Rooms bordering the moved wall are collected into activeRooms. This must happen
            // before moveWall is reset two steps later, because the reset clears the index being
            // searched for.
            activeRooms = new List<int>();
            for (int rId = 0; rId < recRooms[floor].Count; rId++)
            {
                if (recRooms[floor][rId].wallIndices.IndexOf(moveWall[1]) != -1)
                    activeRooms.Add(rId);
            }

            // Resetting both slots to -1 ends the drag, so a repeated call returns false until a
            // new wall is chosen.
            moveCuboid[0] = -1; moveCuboid[1] = -1;
            moveWall[0] = -1; moveWall[1] = -1;

            res = Optimization(floor);
            return res;
        }

        /// <summary>
        /// Main Optimization 
        /// </summary>
        public bool Optimization(int floor)
        {
            // GlobalOptim's result is the method's result. When it is false, only a repaint
            // happens and none of the repair passes run.
            int i, k = -1;
            bool res = GlobalOptim(floor, false);

            this.Refresh();

            if (!res) return res;

            // Each pass is followed by Refresh and a 200 ms Thread.Sleep, which blocks the calling
            // thread so every step can be seen in turn.
            int timeInterval = 200;

            // Solve floor independent problem
            Thread.Sleep(timeInterval);
            FindGapOnBound(floor);
            this.Refresh();
            Thread.Sleep(timeInterval);
            FixRounding(floor);
            this.Refresh();
            Thread.Sleep(timeInterval);
            FindInsideGaps(floor);
            this.Refresh();
            Thread.Sleep(timeInterval);
            FindOverlaps(floor, 1);
            this.Refresh();
            Thread.Sleep(timeInterval);
          
            bool snapX = true;
            bool snapY = true;

            SnapWall(floor);
            this.Refresh();
            
            // Solve Floor dependent problem by aligning the stair with the elevator
            if (numFloor > 1)
            {
                // search stair room of the floor
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    // k is the first stair on the edited floor. If none exists, k stays -1 and
                    // every other floor is skipped below.
                    if (recRooms[floor][i].name == "Stair")
                    {
                        k = i;

                        break;
                    }
                }

                for (i = 0; i < numFloor; i++)
                {
                    if (i == floor || k == -1) continue;

                    // search stair room of the floor
                    for (int j = 0; j < recRooms[i].Count; j++)
                    {
                        if (recRooms[i][j].name == "Stair")
                        {
                            // Only the first stair of each other floor is aligned. Walls are then
                            // rebuilt, and that floor's room vertices and neighbor lists are
                            // refreshed before GlobalOptim runs with true. The repair passes
                            // follow, with 800 ms pauses.
                            AdjustStair(i, j, floor, k);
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
                            Thread.Sleep(800);
                            FindOverlaps(i, 1);
                            this.Refresh();
                            Thread.Sleep(800);
                            SnapWall(i);
                            this.Refresh();
                            break;
                        }
                    }
                }
            }

            //BuildWalls generates cuboid mesh
            BuildWalls();

            // After the final BuildWalls, room vertices are refreshed and ApproxRect runs for
            // every room on every floor, not only the edited one; k is reused here as the room
            // counter.
            for (i = 0; i < recRooms.Count; i++)
            {
                FindRoomVertices(i);
                for (k = 0; k < recRooms[i].Count; k++)
                {
                    ApproxRect(i, k);
                }
            }
            this.Refresh();
            return res;
        }

        /// <summary>
        /// toswitch holds the floor in [0,0] and the two room indices in [0,1] and [1,1]. Only
        /// center, length and width are exchanged, so the rooms' names and other fields stay in
        /// place.
        /// </summary>
        public void SwitchRooms()
        {
            int floor = toswitch[0, 0];
            int ind0 = toswitch[0, 1];
            int ind1 = toswitch[1, 1];

            //trivial switch : swap the geometry data
            Vector2d c = recRooms[floor][ind0].center;
            double len = recRooms[floor][ind0].length;
            double wid = recRooms[floor][ind0].width;

            recRooms[floor][ind0].center = recRooms[floor][ind1].center;
            recRooms[floor][ind0].length = recRooms[floor][ind1].length;
            recRooms[floor][ind0].width = recRooms[floor][ind1].width;

            recRooms[floor][ind1].center = c;
            recRooms[floor][ind1].length = len;
            recRooms[floor][ind1].width = wid;

            //change the wall index
            List<int> l0 = recRooms[floor][ind0].wallIndices;
            // The two wallIndices lists are held here and later handed to the other room by
            // reference, after the walls' roomIndices entries have been relabeled.
            List<int> l1 = recRooms[floor][ind1].wallIndices;

            int i, j;

            // In each wall bordering room ind0, the entry for ind0 becomes ind1; the next loop
            // does the reverse for walls of ind1.
            for (i = 0; i < recRooms[floor][ind0].wallIndices.Count; i++)
            {
                //change roomIndices of Wall data
                j = recRooms[floor][ind0].wallIndices[i];

                int tInd = walls[floor][j].roomIndices.IndexOf(ind0);
                walls[floor][j].roomIndices[tInd] = ind1;
            }
            for (i = 0; i < recRooms[floor][ind1].wallIndices.Count; i++)
            {
                j = recRooms[floor][ind1].wallIndices[i];

                int tInd = walls[floor][j].roomIndices.IndexOf(ind1);
                walls[floor][j].roomIndices[tInd] = ind0;
            }

            recRooms[floor][ind0].wallIndices = l1;
            recRooms[floor][ind1].wallIndices = l0;

            // The else-if makes each boundary entry swap only once. An entry equal to ind0 becomes
            // ind1 and is not then turned back by the ind1 test.
            for (i = 0; i < bdInds.Count(); i++)
            {
                for (j = 0; j < bdInds[i].Count; j++)
                {
                    if (bdInds[i][j] == ind0)
                        bdInds[i][j] = ind1;
                    else if (bdInds[i][j] == ind1)
                        bdInds[i][j] = ind0;
                }
            }

            //switch the vertices position between the rooms
            UpdateVertex(floor, ind0);
            // Once both rooms have new vertices, room vertices and neighbor lists are recomputed
            // for the floor. toswitch is reset to -1 so no swap is pending, and the layout is
            // re-optimized only when isOpt is set.
            UpdateVertex(floor, ind1);
            
            FindRoomVertices(floor);

            GetNeighborsOnAFloor(floor);
            Thread.Sleep(100);
            toswitch = new int[2, 2] { { -1, -1 }, { -1, -1 } };

            if (isOpt)
                Optimization(floor);
        }

        //find the neighbors on four direction including bound and meaningless neighbor
        public void GetNeighborsOnAFloor(int floor)
        {
            // neigbs is a flat array with four slots per room, at index room * 4 + direction; for
            // example, room 2 in direction 3 is neigbs[11]. Each slot gets a fresh copy of the
            // list from NeighborInFourDir. FindBoundRoom runs after all slots are filled.
            neigbs = new List<int>[recRooms[floor].Count * 4];

            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                List<int>[] temp = new List<int>[4];
                neigbs[i * 4] = new List<int>();
                temp = NeighborInFourDir(floor, i, false);
                
                for (int j = 0; j < temp[0].Count; j++)
                {
                    neigbs[i * 4].Add(temp[0][j]);
                }
                neigbs[i * 4 + 1] = new List<int>();
                for (int j = 0; j < temp[1].Count; j++)
                {
                    neigbs[i * 4 + 1].Add(temp[1][j]);
                }   
                neigbs[i * 4 + 2] = new List<int>();
                for (int j = 0; j < temp[2].Count; j++)
                {
                    neigbs[i * 4 + 2].Add(temp[2][j]);
                }
                neigbs[i * 4 + 3] = new List<int>();
                for (int j = 0; j < temp[3].Count; j++)
                {
                    neigbs[i * 4 + 3].Add(temp[3][j]);
                }
            }
            FindBoundRoom(floor);
        }

        /// <summary>
        /// Moves stair ind on floor onto stair s of floor fl, shifted in x by space * (floor - fl);
        /// with space 50, floor 2 and fl 0 the shift is +100. It then drags each neighbor's facing
        /// edge to the stair's new sides.
        /// </summary>
        public void AdjustStair(int floor, int ind, int fl, int s)//fl is starting floor number, s is starting stair number
        {
            int i, j, k, m;

            int bInd = -1, loBound = -1, hiBound = -1;
            List<int>[] nInd = new List<int>[4];

            bool res = false;
            double len = 0;

            Vector2d wid = new Vector2d(1, 0), lenV = new Vector2d(0, 1), aV;
            List<Vector2d> direc = new List<Vector2d>();

            // repeat is true, so the unfiltered neighbor lists are used and a room can appear in
            // more than one direction.
            nInd = NeighborInFourDir(floor, ind, true);

            // direc keeps the stair's corners from before ResetVertex. Neighbor edges are matched
            // against these old positions and then moved to the new ones.
            for (j = 0; j < recRooms[floor][ind].vertex.Count; j++)
                direc.Add(new Vector2d(recRooms[floor][ind].vertex[j]));

            for (j = 0; j < recRooms[floor][ind].vertex.Count; j++)
            {
                for (k = 0; k < bounds[floor].Count; k++)
                {
                    res = OnBoundaryInd(floor, k, recRooms[floor][ind].vertex[j], recRooms[floor][ind].vertex[(j + 1) % recRooms[floor][ind].vertex.Count]);
                    if (res)
                    {
                        bInd = k;
                        loBound = j;
                        break;
                    }
                }
                if (res) break;
            }
            aV = new Vector2d(0, 0);

            for (j = 0; j < recRooms[fl][s].vertex.Count; j++)
                aV = aV + recRooms[fl][s].vertex[j];

            // The center is the vertex sum divided by 4, so the source stair is expected to have
            // four vertices. Width is taken from vertex 0 to 3 and length from vertex 0 to 1.
            recRooms[fl][s].center = aV / 4;
            recRooms[fl][s].width = (recRooms[fl][s].vertex[0] - recRooms[fl][s].vertex[3]).Length();
            recRooms[fl][s].length = (recRooms[fl][s].vertex[0] - recRooms[fl][s].vertex[1]).Length();

            recRooms[floor][ind].center.x = recRooms[fl][s].center.x + space * (floor - fl);
            recRooms[floor][ind].center.y = recRooms[fl][s].center.y;
            recRooms[floor][ind].length = recRooms[fl][s].length;
            recRooms[floor][ind].width = recRooms[fl][s].width;

            ResetVertex(floor, ind);

            int v0 = -1, v1 = -1;

            // For each direction-1 neighbor, the vertical edge (consecutive vertices with equal x)
            // lying on the old stair x direc[2].x is moved to the new vertex[2].x. For example, an
            // edge at x = 10 with a new x of 12 gives len = 2, width += 2 and center.x += 1.
            for (j = 0; j < nInd[1].Count; j++)
            {
                k = nInd[1][j];
                for (m = 0; m < recRooms[floor][k].vertex.Count; m++)
                {
                    if (Math.Abs(recRooms[floor][k].vertex[m].x - recRooms[floor][k].vertex[(m + 1) % recRooms[floor][k].vertex.Count].x) < thresh)
                    {
                        if (Math.Abs(recRooms[floor][k].vertex[m].x - direc[2].x) < thresh)
                        {
                            v0 = m; v1 = (m + 1) % recRooms[floor][k].vertex.Count;
                        }
                    }
                }
                len = recRooms[floor][ind].vertex[2].x - recRooms[floor][k].vertex[v0].x;

                recRooms[floor][k].vertex[v0] = new Vector2d(recRooms[floor][ind].vertex[2].x, recRooms[floor][k].vertex[v0].y);
                recRooms[floor][k].vertex[v1] = new Vector2d(recRooms[floor][ind].vertex[2].x, recRooms[floor][k].vertex[v1].y);

                recRooms[floor][k].width += len;
                recRooms[floor][k].center = recRooms[floor][k].center + len / 2 * wid;
            }

            // Direction-0 neighbors do the same against direc[0].x and the new vertex[0].x, but
            // subtract len from width.
            for (j = 0; j < nInd[0].Count; j++)
            {
                k = nInd[0][j];
                for (m = 0; m < recRooms[floor][k].vertex.Count; m++)
                {
                    if (Math.Abs(recRooms[floor][k].vertex[m].x - recRooms[floor][k].vertex[(m + 1) % recRooms[floor][k].vertex.Count].x) < thresh)
                    {
                        if (Math.Abs(recRooms[floor][k].vertex[m].x - direc[0].x) < thresh)
                        {
                            v0 = m; v1 = (m + 1) % recRooms[floor][k].vertex.Count;
                        }
                    }
                }
                len = recRooms[floor][ind].vertex[0].x - recRooms[floor][k].vertex[v0].x;

                recRooms[floor][k].vertex[v0] = new Vector2d(recRooms[floor][ind].vertex[0].x, recRooms[floor][k].vertex[v0].y);
                recRooms[floor][k].vertex[v1] = new Vector2d(recRooms[floor][ind].vertex[0].x, recRooms[floor][k].vertex[v1].y);

                recRooms[floor][k].width -= len;
                recRooms[floor][k].center = recRooms[floor][k].center + len / 2 * wid;
            }

            // Direction-2 neighbors use a horizontal edge on the old direc[1].y, move it to the
            // new vertex[1].y, and change length and center.y by len and len/2.
            for (j = 0; j < nInd[2].Count; j++)
            {
                k = nInd[2][j];
                for (m = 0; m < recRooms[floor][k].vertex.Count; m++)
                {
                    if (Math.Abs(recRooms[floor][k].vertex[m].y - recRooms[floor][k].vertex[(m + 1) % recRooms[floor][k].vertex.Count].y) < thresh)
                    {
                        if (Math.Abs(recRooms[floor][k].vertex[m].y - direc[1].y) < thresh)
                        {
                            v0 = m; v1 = (m + 1) % recRooms[floor][k].vertex.Count;
                        }
                    }
                }
                len = recRooms[floor][ind].vertex[1].y - recRooms[floor][k].vertex[v0].y;

                recRooms[floor][k].vertex[v0] = new Vector2d(recRooms[floor][k].vertex[v0].x, recRooms[floor][ind].vertex[1].y);
                recRooms[floor][k].vertex[v1] = new Vector2d(recRooms[floor][k].vertex[v1].x, recRooms[floor][ind].vertex[1].y);

                recRooms[floor][k].length -= len;
                recRooms[floor][k].center = recRooms[floor][k].center + len / 2 * lenV;
            }

            // For direction 3, the edge search runs, but the update writes the neighbor's vertices
            // 1 and 2 directly to the stair's new vertex[0].y. len is measured from the neighbor's
            // vertex 1.
            for (j = 0; j < nInd[3].Count; j++)
            {
                k = nInd[3][j];
                for (m = 0; m < recRooms[floor][k].vertex.Count; m++)
                {
                    if (Math.Abs(recRooms[floor][k].vertex[m].y - recRooms[floor][k].vertex[(m + 1) % recRooms[floor][k].vertex.Count].y) < thresh)
                    {
                        if (Math.Abs(recRooms[floor][k].vertex[m].y - direc[0].y) < thresh)
                        {
                            v0 = m; v1 = (m + 1) % recRooms[floor][k].vertex.Count;
                        }
                    }
                }
                len = recRooms[floor][ind].vertex[0].y - recRooms[floor][k].vertex[1].y;

                recRooms[floor][k].vertex[1] = new Vector2d(recRooms[floor][k].vertex[1].x, recRooms[floor][ind].vertex[0].y);
                recRooms[floor][k].vertex[2] = new Vector2d(recRooms[floor][k].vertex[2].x, recRooms[floor][ind].vertex[0].y);

                recRooms[floor][k].length += len;
                recRooms[floor][k].center = recRooms[floor][k].center + len / 2 * lenV;
            }

            // Overlaps left by the stretched or shrunk neighbors are handled by FindOverlaps on
            // this floor.
            FindOverlaps(floor, 1);
        }

        /// <summary>
        /// Gets neighbor lists for directions 0 to 3. Unless repeat is set, a room found in two
        /// directions is kept in only one of them. When the horizontal center offset dominates, it
        /// is dropped from list b if b is 2 or 3, otherwise from a. When the vertical offset
        /// dominates, it is dropped from b if b is 0 or 1, otherwise from a.
        /// </summary>
        public List<int>[] NeighborInFourDir(int floor, int ind, bool repeat)
        {
            List<int>[] nInd = new List<int>[4];

            nInd[0] = Neighbors(floor, ind, 0);
            nInd[1] = Neighbors(floor, ind, 1);
            nInd[2] = Neighbors(floor, ind, 2);
            nInd[3] = Neighbors(floor, ind, 3);

            if (!repeat)
            {
                List<int> tInd;

                for (int a = 0; a < 3; a++)
                    for (int b = a + 1; b < 4; b++)
                    {
                        tInd = Intersect(nInd[a], nInd[b]);
                        if (tInd.Count > 0)
                        {
                            for (int k = 0; k < tInd.Count; k++)
                            {
                                // Example: a = 0, b = 2 and a neighbor offset of dx = 5, dy = 1
                                // removes it from nInd[2], so it stays in direction 0. This pairs
                                // x-dominant offsets with directions 0 and 1, and y-dominant
                                // offsets with 2 and 3.
                                if (Math.Abs(recRooms[floor][ind].center.x - recRooms[floor][tInd[k]].center.x) > Math.Abs(recRooms[floor][ind].center.y - recRooms[floor][tInd[k]].center.y))
                                {
                                    if (b == 2 || b == 3)
                                        nInd[b].Remove(tInd[k]);
                                    else
                                        nInd[a].Remove(tInd[k]);
                                }
                                else
                                {
                                    if (b == 0 || b == 1)
                                        nInd[b].Remove(tInd[k]);
                                    else
                                        nInd[a].Remove(tInd[k]);
                                }
                            }
                        }
                    }
            }
            return nInd;
        }
    }
}
