/*
 * Builds the doors and open walls that join the rooms of one floor, rebuilds wall cuboids, and
 * moves a wall end while editing. FindRoomWalls fills each room's wallIndices from each wall's
 * roomIndices, and AddConnection then uses those lists, each room's conns and types, and the floor
 * boundary to place doors and open walls. DeleteOpenWalls removes walls flagged open, renumbers
 * the rooms' wall indices, rebuilds every wall cuboid through NewVertices and then calls
 * AddConnection again without its first-call steps. NewVertices relies on SearchNeighbors to
 * describe the walls meeting each end. UpdateRelatedWall moves one wall end on the active floor
 * and keeps relatedVerts and deleteVertex as parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Tao.Platform.Windows;
using Tao.OpenGl;

using MyGeometry;
using MyMathLib;
using MyDrawing;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Rebuilds all doors of a floor from scratch. Each room's conns and types are parallel
        /// lists: entry k names a room and whether that pair gets a door (1) or an open wall (2).
        /// When isFirstcall is true it also adds links, opens walls and gives isolated rooms a way
        /// in. When it is false it only recreates the type-1 doors, which is how DeleteOpenWalls
        /// uses it. Last, it adds at most one door per room on the outer boundary. Every room name
        /// it compares against "Hall" must be at least four characters long, because Substring(0,
        /// 4) throws on shorter names.
        /// </summary>
        public void AddConnection(int floor, bool isFirstcall)

        {
            // A null currTransformation stands for the identity, so doors and cuboids built before
            // any transform is set still get their current vertices.
            Matrix4d currTransformation1 = (currTransformation == null) ? Matrix4d.IdentityMatrix() : currTransformation;

            int i, j, k, rInd1, rInd2, wInd;
            List<int> indices;
            List<int> formed = new List<int>();

            // The floor's door list and every wall's door list are cleared first, so calling this
            // method again does not stack a second set of doors.
            doors[floor] = new List<Door>();
            for (i = 0; i < walls[floor].Count; i++)
            {
                walls[floor][i].doors = new List<Door>();
            }

            if (isFirstcall)
            {
                // Only the first room named Living is linked: the break after its inner loop ends
                // the search. It gets an open link to every Dining and Stair room, added on both
                // sides unless the pair is already listed.
                for (j = 0; j < recRooms[floor].Count; j++)
                {
                    if (String.Compare(recRooms[floor][j].name, "Living") == 0)
                    {
                        for (i = 0; i < recRooms[floor].Count; i++)
                        {
                            if (String.Compare(recRooms[floor][i].name, "Dining") == 0 ||String.Compare(recRooms[floor][i].name, "Stair") == 0)
                            {
                                if (recRooms[floor][j].conns.IndexOf(i) == -1)
                                {
                                    recRooms[floor][j].conns.Add(i);
                                    recRooms[floor][j].types.Add(2);
                                    recRooms[floor][i].conns.Add(j);
                                    recRooms[floor][i].types.Add(2);
                                }
                            }
                        }
                        break;
                    }
                }
            }

            // Each listed connection is turned into geometry on a wall the two rooms share.
            for (j = 0; j < recRooms[floor].Count; j++)
            {
                for (k = 0; k < recRooms[floor][j].conns.Count; k++)
                {
                    rInd2 = recRooms[floor][j].conns[k];
                    // rInd2 >= j handles each pair once from its lower-indexed room, because links
                    // are usually stored on both sides.
                    if (rInd2 >= j)
                    {
                        // An empty result means the two rooms share no wall, and the link then
                        // gets no geometry.
                        indices = Intersect(recRooms[floor][j].wallIndices, recRooms[floor][rInd2].wallIndices);
                        if (indices.Count != 0)
                        {
                            wInd = -1;
                            // Picks the first shared wall longer than 0.12. If none is that long,
                            // wInd is left at the last shared wall.
                            for (int i1 = 0; i1 < indices.Count; i1++)
                            {
                                wInd = indices[i1];
                                Vector3d vec1 = walls[floor][wInd].endPoints[1].Coord - walls[floor][wInd].endPoints[0].Coord;
                                if (vec1.Length() > 0.12)
                                {
                                    break;
                                }
                            }
                            if (recRooms[floor][j].types[k] == 1)
                            {
                                                       Vector3d vec = walls[floor][wInd].endPoints[1].Coord - walls[floor][wInd].endPoints[0].Coord;

                                // The door takes half the wall's length less 0.025. For a 2.0-long
                                // wall: 2.0 / 2 - 0.025 = 0.975.
                                double width = vec.Length() / 2 - 0.025;
                                Door door = new Door(width, walls[floor][wInd], wInd, doors.Count, currTransformation1);
                                
                                door.cuboid.wallIndex = wInd;
                                door.texture = LoadImage(2);
                                doors[floor].Add(door);
                                cuboids[floor].Add(door.cuboid);
                                // The cuboid just added is tagged with its door's position in
                                // doors[floor], which links the cuboid list back to the door list.
                                cuboids[floor][cuboids[floor].Count - 1].index = doors[floor].Count - 1;
                                walls[floor][wInd].doors.Add(door);
                            }
                            else if (recRooms[floor][j].types[k] == 2)
                            {
                                // Open links only mark every shared wall open on the first call.
                                // On later calls those walls have already been removed by
                                // DeleteOpenWalls.
                                if (isFirstcall)
                                {
                                    for (int i1 = 0; i1 < indices.Count; i1++)
                                    {
                                        walls[floor][indices[i1]].open = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (isFirstcall)
            {
                for (j = 0; j < recRooms[floor].Count; j++)
                {
                    // Every outer wall of an Entry or Porch room is opened. A wall with a single
                    // room index belongs to no second room.
                    if (String.Compare(recRooms[floor][j].name, "Entry") == 0 ||String.Compare(recRooms[floor][j].name, "Porch") == 0)
                    {
                        for (k = 0; k < recRooms[floor][j].wallIndices.Count; k++)
                        {
                            rInd2 = recRooms[floor][j].wallIndices[k];
                            if (walls[floor][rInd2].roomIndices.Count == 1)
                            {
                                walls[floor][rInd2].open = true;
                            }
                        }
                    }
                }

                // A room with no open wall and no door on any of its walls gets one connection
                // here, so no room is left closed.
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    bool hasDoor = false;
                    List<int> mayAdd = new List<int>();
                
                    for (j = 0; j < recRooms[floor][i].wallIndices.Count; j++)
                    {
                        k = recRooms[floor][i].wallIndices[j];
                        // As soon as one wall of the room is open or has a door, the room counts
                        // as reachable and the scan of its walls stops.
                        if (walls[floor][k].open || walls[floor][k].doors.Count > 0)
                        {
                            hasDoor = true;
                            break;
                        }
                        for (int i1 = 0; i1 < walls[floor][k].roomIndices.Count; i1++)
                        {
                            int r2 = walls[floor][k].roomIndices[i1];
                            if (r2 != i)
                            {
                                // Neighbours whose name starts with Hall, or is Living, are the
                                // preferred targets. mayAdd stores flat pairs: the neighbour room
                                // index, then the shared wall index.
                                if (recRooms[floor][r2].name.Substring(0, 4) == "Hall" || String.Compare(recRooms[floor][r2].name, "Living") == 0)
                                {
                                    mayAdd.Add(r2);
                                    mayAdd.Add(k);
                                }
                            }
                        }
                    }
                    if (!hasDoor)
                    {
                        rInd1 = -1;
                        rInd2 = -1;
                        // The first preferred pair wins. Without one, the fallback takes any other
                        // room that shares a wall with this one.
                        if (mayAdd.Count > 0)
                        {
                            rInd1 = mayAdd[0];
                            rInd2 = mayAdd[1];
                        }
                        else
                        {
                            // The loop does not stop at a match, so the last shared wall with
                            // another room is the one used.
                            for (j = 0; j < recRooms[floor][i].wallIndices.Count; j++)
                            {
                                k = recRooms[floor][i].wallIndices[j];
                                if (walls[floor][k].roomIndices.Count > 1)
                                {
                                    wInd = -1;
                                    wInd = 0;
                                    for (; wInd < walls[floor][k].roomIndices.Count; wInd++)
                                    {
                                        if (walls[floor][k].roomIndices[wInd] != i)
                                        {
                                            break;
                                        }
                                    }
                                    if (wInd < walls[floor][k].roomIndices.Count)
                                    {
                                        rInd1 = walls[floor][k].roomIndices[wInd];
                                        rInd2 = k;
                                    }
                                }
                            }
                        }

                        // rInd1 stays -1 only when the room shares no wall with another room, and
                        // such a room is skipped.
                        if (rInd1 == -1)
                        {
                            continue;
                        }

                        // Foyer, Hall and Stair rooms get an open wall and a type-2 link on both
                        // sides. Any other room gets a door and a type-1 link.
                        if (recRooms[floor][i].name == "Foyer" ||
                            recRooms[floor][i].name.Substring(0, 4) == "Hall" || recRooms[floor][i].name == "Stair")
                        {
                            walls[floor][rInd2].open = true;
                            recRooms[floor][i].conns.Add(rInd1);
                            recRooms[floor][i].types.Add(2);
                            recRooms[floor][rInd1].conns.Add(i);
                            recRooms[floor][rInd1].types.Add(2);
                        }
                        else
                        { 
                                                       // The door is sized as above, for example 0.975 on a
                                                       // 2.0-long wall, and registered in the same way as
                                                       // the type-1 doors.
                                                       Vector3d vec = walls[floor][rInd2].endPoints[1].Coord - walls[floor][rInd2].endPoints[0].Coord;

                            double width = vec.Length() / 2 - 0.025;
                            Door door = new Door(width, walls[floor][rInd2], rInd2, doors.Count, currTransformation1);
                            door.cuboid.wallIndex = rInd2;
                            door.texture = LoadImage(2);
                            doors[floor].Add(door);
                            cuboids[floor].Add(door.cuboid);
                            cuboids[floor][cuboids[floor].Count - 1].index = doors[floor].Count - 1;
                            walls[floor][rInd2].doors.Add(door);
                            recRooms[floor][i].conns.Add(rInd1);
                            recRooms[floor][i].types.Add(1);
                            recRooms[floor][rInd1].conns.Add(i);
                            recRooms[floor][rInd1].types.Add(1);
                            
                        }
                    }
                }

                // Only the first Foyer is handled, because of the break at the end. Each of its
                // inner walls that has no door is opened toward a Living, Dining or Hall
                // neighbour.
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    if (recRooms[floor][i].name == "Foyer")
                    {
                        for (j = 0; j < recRooms[floor][i].wallIndices.Count; j++)
                        {
                            k = recRooms[floor][i].wallIndices[j];
                            if (walls[floor][k].doors.Count <= 0 && walls[floor][k].roomIndices.Count != 1)
                            {
                                for (int i1 = 0; i1 < walls[floor][k].roomIndices.Count; i1++)
                                {
                                    rInd2 = walls[floor][k].roomIndices[i1];
                                    if (rInd2 != i)
                                    {
                                        if (recRooms[floor][rInd2].name == "Living" || recRooms[floor][rInd2].name == "Dining" || recRooms[floor][rInd2].name.Substring(0, 4) == "Hall")
                                        {
                                            walls[floor][k].open = true;
                                            // This link is recorded on the Foyer side only, and at
                                            // most one link is added per wall, because of the
                                            // break that follows.
                                            recRooms[floor][i].conns.Add(rInd2);
                                            recRooms[floor][i].types.Add(2);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }

            // bdInds[i] is read here as the rooms lying along boundary edge i, which runs from
            // bounds[floor][i] to the next corner and wraps from the last corner to the first.
            FindBoundRoom(floor); 
            for (i = 0; i < bdInds.Length; i++)
            {
                for (j = 0; j < bdInds[i].Count; j++)
                {
                    wInd = bdInds[i][j];
                    // Hall and Stair rooms get no outer door. formed holds the rooms already given
                    // one, so each room gets at most one.
                    if (recRooms[floor][wInd].name.Substring(0, 4) != "Hall" && recRooms[floor][wInd].name != "Stair")
                    {
                        if (formed.IndexOf(wInd) == -1)
                        {
                            for (int i1 = 0; i1 < recRooms[floor][wInd].wallIndices.Count; i1++)
                            {
                                k = recRooms[floor][wInd].wallIndices[i1];
                                // Only a closed wall without doors qualifies. The null check
                                // allows for a wall whose door list was never created.
                                if (!walls[floor][k].open)
                                {
                                    if (walls[floor][k].doors == null || walls[floor][k].doors.Count <= 0)
                                    {
                                        Vector2d p = new Vector2d(walls[floor][k].endPoints[0].Coord.x, walls[floor][k].endPoints[0].Coord.y);
                                        Vector2d q = new Vector2d(walls[floor][k].endPoints[1].Coord.x, walls[floor][k].endPoints[1].Coord.y);

                                        // Both wall ends must lie on boundary edge i, meaning the
                                        // whole wall runs along that edge of the outline.
                                        if (Point_On_Line(bounds[floor][i], bounds[floor][(i + 1) % bounds[floor].Count], p) &&
                                             Point_On_Line(bounds[floor][i], bounds[floor][(i + 1) % bounds[floor].Count], q)) 
                                        {
                                                                                       Vector3d vec = walls[floor][k].endPoints[1].Coord - walls[floor][k].endPoints[0].Coord;
                                                                                       double width = vec.Length() / 2 - 0.025;
                                        // This constructor also takes Math.Min(0.1, 0.4 × wall
                                        // length) and slabHeight twice. On a 2.0-long wall that
                                        // value is 0.1 and the width is 0.975.
                                        Door door = new Door(width, walls[floor][k], k, doors.Count, currTransformation1, Math.Min(0.1, vec.Length() * 0.4), slabHeight, slabHeight);
                                        door.cuboid.wallIndex = k;
                                        door.texture = LoadImage(2);
                                        doors[floor].Add(door);
                                        cuboids[floor].Add(door.cuboid);
                                        cuboids[floor][cuboids[floor].Count - 1].index = doors[floor].Count - 1;
                                        walls[floor][k].doors.Add(door);
                                        // The room is marked as done, and the break stops at its
                                        // first qualifying wall.
                                        formed.Add(wInd);
                                        break;
                                        }
                                        
                                    }
                                }
                            }
                        }
                        
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the room-to-wall index from the wall-to-room lists. Indices are appended to the
        /// existing wallIndices lists, and Distinct is applied afterwards to each list.
        /// </summary>
        public void FindRoomWalls(int floor)
        {
            for (int i = 0; i < walls[floor].Count; i++)
            {
                // Each wall's roomIndices goes through Distinct first, so a room listed twice on
                // one wall does not add that wall to it twice.
                Distinct(walls[floor][i].roomIndices);
            }

            for (int i = 0; i < walls[floor].Count; i++)
            {
                for (int j = 0; j < walls[floor][i].roomIndices.Count; j++)
                {
                    recRooms[floor][walls[floor][i].roomIndices[j]].wallIndices.Add(i);
                }
            }

            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                Distinct(recRooms[floor][i].wallIndices);
            }
        }

        /// <summary>
        /// Returns true when v1 and v2 both pass Point_On_Line for the same boundary edge k. The
        /// closing edge wraps from the last corner to the first. A floor with no boundary corners
        /// gives false.
        /// </summary>
        public bool OnBoundary(int indF, Vector2d v1, Vector2d v2)
        {
            bool res = false;
            for (int k = 0; k < bounds[indF].Count; k++)
            { 
                if (Point_On_Line(bounds[indF][k], bounds[indF][(k + 1) % bounds[indF].Count], v1) &&
                     Point_On_Line(bounds[indF][k], bounds[indF][(k + 1) % bounds[indF].Count], v2))
                {
                    res = true;
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Makes the same test as OnBoundary, but for the single edge from corner ind to the next
        /// corner. ind must be a valid corner index.
        /// </summary>
        public bool OnBoundaryInd(int indF, int ind, Vector2d v1, Vector2d v2)
        {
            bool res = false;
            int i = ind;
            int j = (ind + 1) % bounds[indF].Count;
            if (Point_On_Line(bounds[indF][i], bounds[indF][j % bounds[indF].Count], v1) &&
                Point_On_Line(bounds[indF][i], bounds[indF][j % bounds[indF].Count], v2))
            {
                res = true;
            }
          
            return res;
        }

        /// <summary>
        /// Moves end p of wall ind on the active floor to newv along x or y, then shifts the
        /// matching side of the wall cuboid's footprint by the same amount. direction must be close
        /// to one axis. Any other direction returns at once and nothing changes.
        /// </summary>
        public void UpdateRelatedWall(int ind, int p, Vector3d direction, double newv)
        {
            Matrix4d currTransformation1 = (currTransformation == null) ? Matrix4d.IdentityMatrix() : currTransformation;

            int flag = -1;
            // newCoord starts as the absolute axis and is scaled by the move below, so its sign
            // comes only from the move.
            Vector3d newCoord = new Vector3d(Math.Abs(direction.x), Math.Abs(direction.y), 0);
            // flag 0 means the move is along x (direction's y is within thresh of zero). flag 1
            // means it is along y.
            if (Math.Abs(direction.y) < thresh)
            {
                flag = 0;
            }
            else if (Math.Abs(direction.x) < thresh)
            {
                flag = 1;
            }

            if (flag == -1)
            {
                return;
            }
            // This test uses the coordinates from before this move. A wall whose end-to-end vector
            // no longer points along its direction by at least thresh has its far vertex recorded.
            if ((walls[activeFloor][ind].endPoints[1].Coord - walls[activeFloor][ind].endPoints[0].Coord).Dot(walls[activeFloor][ind].direction) < thresh)
            {
                if (deleteVertex.IndexOf(ind) == -1)
                {
                    // relatedVerts and deleteVertex grow together, so position n in one matches
                    // position n in the other. Each wall is recorded at most once.
                    relatedVerts.Add(walls[activeFloor][ind].endPoints[1 - p]);
                    deleteVertex.Add(ind);
                }
            }else
            {
                if (deleteVertex.IndexOf(ind) != -1)
                {
                    // The matching entry is removed from both lists at the same index, which keeps
                    // them aligned.
                    relatedVerts.RemoveAt(deleteVertex.IndexOf(ind));
                    deleteVertex.Remove(ind);
                }
            }

            if (flag == 0)
            {
                // The shift is the axis scaled by the move. Moving x from 2.0 to 2.5 along
                // (1,0,0) or (-1,0,0) shifts by (0.5,0,0).
                newCoord *= (newv - walls[activeFloor][ind].endPoints[p].Coord.x);
                walls[activeFloor][ind].endPoints[p].Coord.x = newv;
            }
            else
            {
                newCoord *= (newv - walls[activeFloor][ind].endPoints[p].Coord.y);
                walls[activeFloor][ind].endPoints[p].Coord.y = newv;
            }

            // Only the footprint vertices nearer end p than the other end shift; those at the
            // other end stay with it.
            Vector3d far = walls[activeFloor][ind].endPoints[1 - p].Coord;
            // Assuming a unit-length direction, span runs from the far end to where end p was
            // before the move. Example: far at (0,0) and old p at (2,0) give span (2,0), so
            // span·span / 2 = 2. A vertex at (2.1, 0.1) scores 4.2 and moves; one at (-0.1, 0.1)
            // scores -0.2 and stays.
            Vector3d span = walls[activeFloor][ind].endPoints[p].Coord - newCoord - far;
            int pInd;
            for (pInd = 0; pInd < walls[activeFloor][ind].cuboid.planeVertices.Count; pInd++)
            {
                if ((walls[activeFloor][ind].cuboid.planeVertices[pInd].Coord - far).Dot(span) > span.Dot(span) / 2)
                    walls[activeFloor][ind].cuboid.planeVertices[pInd].Coord += newCoord;
            }
            // Only the footprint vertices were changed, so the cuboid's other vertex sets and its
            // plane are updated after the loop.
            walls[activeFloor][ind].cuboid.UpdateUpperVertices();
            walls[activeFloor][ind].cuboid.UpdateCurrVertices(currTransformation1);
            walls[activeFloor][ind].cuboid.UpdatePlane();
        }

        /// <summary>
        /// Returns the index of the first vertex lying within thresh of v. It returns -1 when none
        /// does, including for an empty list.
        /// </summary>
        public int FindVertexIndex(List<Vector3d> vertices, Vector3d v)
        {
            int ind = -1;
            for (int i = 0; i < vertices.Count; i++)
            {
                if ((v - vertices[i]).Length() < thresh)
                {
                    ind = i;
                    break;
                }
            }

            return ind;
        }

        /// <summary>
        /// Rebuilds the wall cuboids of every floor. Walls go in index order into a fresh cuboid
        /// list, so a wall's position in cuboids[i] matches its wall index.
        /// </summary>
        public void BuildWallWithoutOverlap()
        {
            int i, j;
            for (i = 0; i < numFloor; i++)
            {
                cuboids[i] = new List<Cuboid>();
                // newed has two slots per wall, one per end. It is one shared field reallocated
                // for each floor, so after the loop it holds only the last floor's flags.
                newed = new int[walls[i].Count * 2];

                for (j = 0; j < walls[i].Count; j++)                    
                {
                    NewVertices(i, j);
                }
            }
        }

        /// <summary>
        /// Removes every wall marked open from each floor, then rebuilds that floor's cuboids and
        /// its doors.
        /// </summary>
        public void DeleteOpenWalls()
        { 
            int i, j, k;
            for (i = 0; i < numFloor; i++)
            {
                for (j = 0; j < walls[i].Count; j++)
                {
                    if (walls[i][j].open)
                    {
                        for (k = 0; k < recRooms[i].Count; k++)
                        {
                            // List.Remove drops only the first copy of j. FindRoomWalls applies
                            // Distinct to these lists beforehand.
                            recRooms[i][k].wallIndices.Remove(j);
                            for (int i1 = 0; i1 < recRooms[i][k].wallIndices.Count; i1++)
                            {
                                // Indices above j are lowered by one to follow the walls that
                                // RemoveAt shifts down. Example: removing wall 3 turns [1, 3, 5]
                                // into [1, 4].
                                if (recRooms[i][k].wallIndices[i1] > j)
                                {
                                    recRooms[i][k].wallIndices[i1]--;
                                }
                            }
                        }
                        walls[i].RemoveAt(j);
                        // Stepping back re-checks position j, which now holds the wall that came
                        // after the removed one.
                        j--;
                    }
                }

                // The cuboid list and the newed flags are rebuilt for the shortened wall list
                // before the walls get new geometry.
                cuboids[i] = new List<Cuboid>();
                newed = new int[walls[i].Count * 2];
                for (j = 0; j < walls[i].Count; j++)
                {
                    NewVertices(i, j);
                }

                // isFirstcall is false here, so the existing links only recreate their type-1
                // doors and nothing is reopened.
                AddConnection(i, false);
            }
        }

        /// <summary>
        /// Builds the cuboid of wall i from both of its ends and the walls that meet them. It adds
        /// the cuboid to cuboids[floor], so callers must reset that list and newed before the first
        /// wall.
        /// </summary>
        public void NewVertices(int floor, int i)
        {
            Matrix4d currTransformation1 = (currTransformation == null) ? Matrix4d.IdentityMatrix() : currTransformation;

            Vertex v1, v2;
            // r is half the wall thickness and is passed to RenewWall together with the neighbour
            // data of both ends.
            double r = wallThickness / 2;
            v1 = walls[floor][i].endPoints[0];
            v2 = walls[floor][i].endPoints[1];

            // Each end is searched with the opposite end as v0, so the wall itself is excluded
            // from its own neighbours.
            int[] conns1 = SearchNeighbors(floor, v1, walls[floor][i].type, walls[floor][i].normal, v2);
            int[] conns2 = SearchNeighbors(floor, v2, walls[floor][i].type, walls[floor][i].normal, v1);

            List<Vertex> coords = RenewWall(floor, walls[floor][i].type, conns1, v1, conns2, v2, r, i);
            // Both ends of wall i are flagged in newed at slots 2i and 2i + 1.
            newed[i * 2] = 1;
            newed[i * 2 + 1] = 1;

            walls[floor][i].cuboid = new Cuboid(1, i, v1, v2, coords, wallThickness, wallHeight, wallElevation, walls[floor][i].direction, walls[floor][i].normal, currTransformation1);
            walls[floor][i].cuboid.wallIndex = i;
            cuboids[floor].Add(walls[floor][i].cuboid);
            walls[floor][i].cuboid.UpdateCurrVertices(currTransformation1);
        }

        /// <summary>
        /// Describes the walls meeting end v of a wall whose other end is v0. The 9-slot result
        /// holds three groups of found flag, wall index and which end of that wall (0 or 1) touches
        /// v. Slots 0/3/6 and 1/4/7 hold walls perpendicular to this one, one group for each side
        /// of v. Slots 2/5/8 hold a touching wall that is not perpendicular. Later matches
        /// overwrite earlier ones, and unused slots stay 0.
        /// </summary>
        public int[] SearchNeighbors(int floor, Vertex v, int type, Vector3d normal, Vertex v0)
        {
            int[] relation = new int[9];

            for (int i = 0; i < walls[floor].Count; i++)
            {
                Vector3d vec = walls[floor][i].endPoints[0].Coord - walls[floor][i].endPoints[1].Coord;
                // Walls shorter than thresh are ignored.
                if (vec.Length() < thresh) continue;

                Vector3d vec2 = walls[floor][i].endPoints[0].Coord - v.Coord;
                // A wall running from v to v0, or from v0 to v, is this wall or a copy of it, and
                // is skipped.
                if (vec2.Length() < thresh)
                {
                    Vector3d vecx2 = walls[floor][i].endPoints[1].Coord - v0.Coord;
                    if (vecx2.Length() < thresh)
                    {
                        continue;
                    }
                }
                Vector3d vec5 = walls[floor][i].endPoints[0].Coord - v0.Coord;
                if (vec5.Length() < thresh)
                {
                    Vector3d vec22 = walls[floor][i].endPoints[1].Coord - v.Coord;
                    if (vec22.Length() < thresh)
                    {
                        continue;
                    }
                }
                // A near-zero cross product means wall i's direction is parallel to this wall's
                // normal, so wall i is perpendicular to this wall.
                Vector3d vec6 = walls[floor][i].direction.Cross(normal);
                if (vec6.Length() < thresh)
                {
                    Vector3d vec3 = walls[floor][i].endPoints[0].Coord - v.Coord;
                    if (vec3.Length() < thresh)
                    {
                        // type decides the axis and the side. Types 0 and 2 compare x, types 1 and
                        // 3 compare y. Example: with type 0, v at (2,0) and wall i running
                        // (2,0)→(5,0), endpoint 1 has x 5 > 2, so slots 0/3/6 get 1, i, 0.
                        if (type == 0 && walls[floor][i].endPoints[1].Coord.x > v.Coord.x ||
                             (type == 2 && walls[floor][i].endPoints[1].Coord.x < v.Coord.x) ||
                             (type == 1 && walls[floor][i].endPoints[1].Coord.y < v.Coord.y ||
                             (type == 3 && walls[floor][i].endPoints[1].Coord.y > v.Coord.y)))
                        {
                            relation[0] = 1;//use precedant vertice

                            relation[3] = i;//use precedant index
                            relation[6] = 0;
                            // continue skips this wall's remaining tests once it has been placed
                            // in a group.
                            continue;
                        }
                    }
                    Vector3d vec31 = walls[floor][i].endPoints[1].Coord - v.Coord;
                    if (vec31.Length() < thresh)
                    {
                        if ((type == 0 && walls[floor][i].endPoints[0].Coord.x > v.Coord.x) ||
                             (type == 2 && walls[floor][i].endPoints[0].Coord.x < v.Coord.x) ||
                             (type == 1 && walls[floor][i].endPoints[0].Coord.y < v.Coord.y ||
                             (type == 3 && walls[floor][i].endPoints[0].Coord.y > v.Coord.y)))
                        {
                            relation[0] = 1;
                            relation[3] = i;
                            relation[6] = 1;
                            continue;
                        }
                    }

                    // These tests are the opposite side of those above and fill slots 1/4/7.
                    Vector3d vec4 = walls[floor][i].endPoints[0].Coord - v.Coord;
                    if (vec4.Length() < thresh)
                    {
                        if ((type == 0 && walls[floor][i].endPoints[1].Coord.x < v.Coord.x) ||
                              (type == 2 && walls[floor][i].endPoints[1].Coord.x > v.Coord.x) ||
                              (type == 1 && walls[floor][i].endPoints[1].Coord.y > v.Coord.y) ||
                              (type == 3 && walls[floor][i].endPoints[1].Coord.y < v.Coord.y))
                        {
                            relation[1] = 1;
                            relation[4] = i;
                            relation[7] = 0;
                            continue;
                        }
                    }
                    Vector3d vec41 = walls[floor][i].endPoints[1].Coord - v.Coord;
                    if (vec41.Length() < thresh)
                    {
                        if ((type == 0 && walls[floor][i].endPoints[0].Coord.x < v.Coord.x) ||
                              (type == 2 && walls[floor][i].endPoints[0].Coord.x > v.Coord.x) ||
                              (type == 1 && walls[floor][i].endPoints[0].Coord.y > v.Coord.y ||
                              (type == 3 && walls[floor][i].endPoints[0].Coord.y < v.Coord.y)))
                        {
                            relation[1] = 1;
                            relation[4] = i;
                            relation[7] = 1;
                        }
                    }
                }
                else
                {
                    // A wall that is not perpendicular and touches v counts unless its far end
                    // passes Point_In_Line with v and v0.
                    Vector3d vec41 = walls[floor][i].endPoints[0].Coord - v.Coord;
                    if (vec41.Length() < thresh && !Point_In_Line(v.Coord, v0.Coord, walls[floor][i].endPoints[1].Coord))
                    {
                        relation[2] = 1;

                        relation[5] = i;
                        relation[8] = 0;
                    }
                    else if ((walls[floor][i].endPoints[1].Coord - v.Coord).Length() < thresh)
                    {
                        if (!Point_In_Line(v.Coord, v0.Coord, walls[floor][i].endPoints[0].Coord))
                        {
                            relation[2] = 1;

                            relation[5] = i;
                            relation[8] = 1;
                        }
                        
                    }
                }
            }
            
            // An all-zero group means nothing was found there, since its flag slot is still 0.
            return relation;
        }

        /// <summary>
        /// Collects the walls of currFloor that lie along the segment from v to v0. formed0 is set
        /// when e is 0, and formed1 for any other e. The flag is set only for walls matched by an
        /// end test, not for those caught by the first test.
        /// </summary>
        public List<int> SearchFormedWallVertices(Vertex v, int type, Vertex v0, int e)
        {
            List<int> formedWallIndices = new List<int>();
            // A floor with no wall list, or an empty one, gives an empty result and leaves the
            // flags as they were.
            if (walls[currFloor] == null || walls[currFloor].Count == 0)
            {
                return formedWallIndices;
            }

            for (int i = 0; i < walls[currFloor].Count; i++)
            {
                // A wall whose two ends both pass Point_In_Line against v and v0 is taken without
                // setting a flag.
                if (Point_In_Line(v.Coord, v0.Coord, walls[currFloor][i].endPoints[0].Coord) && 
                    Point_In_Line(v.Coord, v0.Coord, walls[currFloor][i].endPoints[1].Coord))
                {
                    formedWallIndices.Add(i);
                }
                else
                {
                    // The same or the reversed endpoints within thresh of v and v0 mean the wall
                    // coincides with the segment.
                    Vector3d vec5 = walls[currFloor][i].endPoints[0].Coord - v.Coord;
                    if (vec5.Length() < thresh)
                    {
                        Vector3d vecx2 = walls[currFloor][i].endPoints[1].Coord - v0.Coord;
                        if (vecx2.Length() < thresh)
                        {
                            formedWallIndices.Add(i);
                            if (e == 0)
                                formed0 = true;
                            else formed1 = true;

                            continue;
                        }
                    }
                    Vector3d vec6 = walls[currFloor][i].endPoints[0].Coord - v0.Coord;
                    if (vec6.Length() < thresh)
                    {
                        Vector3d vec7 = walls[currFloor][i].endPoints[1].Coord - v.Coord;
                        if (vec7.Length() < thresh)
                        {
                            formedWallIndices.Add(i);
                            if (e == 0)
                                formed0 = true;
                            else formed1 = true;

                            continue;
                        }
                    }

                    // A wall that starts at v and whose other end passes Point_In_Line also
                    // counts. The next test checks the same thing with the wall's ends swapped.
                    Vector3d vec3 = walls[currFloor][i].endPoints[0].Coord - v.Coord;
                    if (vec3.Length() < thresh && Point_In_Line(v.Coord, v0.Coord, walls[currFloor][i].endPoints[1].Coord))
                    {
                        formedWallIndices.Add(i);
                        if (e == 0)
                            formed0 = true;
                        else formed1 = true;

                        continue;
                    }

                    Vector3d vec4 = walls[currFloor][i].endPoints[1].Coord - v.Coord;
                    if (vec4.Length() < thresh && Point_In_Line(v.Coord, v0.Coord, walls[currFloor][i].endPoints[0].Coord))
                    {
                        formedWallIndices.Add(i);
                        if (e == 0)
                            formed0 = true;
                        else formed1 = true;
                    }
                }
            }
            // Each wall is added at most once, in wall index order.
            return formedWallIndices;
        }
    }
}
