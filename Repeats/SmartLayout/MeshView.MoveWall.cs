/*
 * Lets the user drag one wall of a floor plan with the mouse and then repairs the plan around it.
 * SelectCuboid hit-tests the mouse against every cuboid. MoveCuboid turns a picked cuboid with
 * label 1 into a wall selection in moveWall and calls MoveWall. On the first call of a drag,
 * MoveWall snapshots the wall, its doors and its allowed range; on each later call it places them
 * at snapshot plus offset and resizes the adjoining rooms. ReBuildWalls must run after that first
 * call, because it fills relatedVerts and deleteVertex, which MoveWall creates. It splits, deletes
 * and adds walls on activeFloor, clears the selection and rebuilds the floor's cuboids.
 * UpdateArea, RoomBelong and SnapWall keep room outlines, room-to-wall links and near-coincident
 * room corners consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;



using Tao.OpenGl;
using Tao.Platform.Windows;
using Emgu.CV;
using Emgu.CV.Structure;
using ClipperLib;
using MyGeometry;

// The display window and operations on display window
namespace SmartLayout
{
    public partial class MeshView: SimpleOpenGlControl
    {
        /// <summary>
        /// Runs once per pointer step of a drag on the wall in moveWall. Positions are rebuilt from
        /// the snapshots taken on the first call plus the current offset, so rounding and repeated
        /// steps do not accumulate. Rooms, in contrast, are updated incrementally from currmove,
        /// the change since the previous accepted step.
        /// </summary>
        private void MoveWall(int up)
        {
            // The transform is only passed to UpdateDoor; without one, the identity matrix is
            // used.
            Matrix4d ctrans;
            if (this.currTransformation == null)
                ctrans = Matrix4d.IdentityMatrix();
            else
                ctrans = this.currTransformation;

            int i, j;
            // du and ev walk t_doorVertices and t_doorEndPoints in the same order the snapshot
            // filled them. The doors and their vertex counts must therefore not change during a
            // drag.
            int du = 0;
            int ev = 0;
            // moveWall holds the floor and the wall index; -1 in either slot means no wall is
            // selected.
            int floor = moveWall[0];
            int ind = moveWall[1];

            // Called before the early return below, so it runs even when no wall is selected.
            MouseMovePos(XYPlane);

            if (up == 1)
            {
                up = 0;
            }

            // Once limit is set, because a room became too small, every later call returns here.
            // In the shown code, limit is only cleared again in the first-call setup.
            if (moveWall[0] == -1 || moveWall[1] == -1 || limit == true)
            {
                return;
            }

            // ReBuildWalls and RoomBelong work on activeFloor, so it is pinned to the dragged
            // wall's floor here.
            activeFloor = moveWall[0];

            int indoffloor;
            Vector3d ca;
            Vector2d ctn;
            // One-time setup at the start of a drag; times is raised at the end so this block runs
            // only once.
            if (times == 0)
            {
                relatedVerts = new List<Vertex>();
                deleteVertex = new List<int>();
                wallinds = new List<int>();

                // The result is read two entries at a time by the UpdateRelatedWall loop further
                // down.
                wallinds = GetRelatedWall(moveWall, walls[floor][ind].type);

                // orv0 and orv1 keep the pre-drag endpoints. ReBuildWalls uses them to find walls
                // that met the wall's old position.
                orv0 = new Vertex(walls[floor][ind].endPoints[0]);
                orv1 = new Vertex(walls[floor][ind].endPoints[1]);
                // currLimits is [min x, min y, max x, max y]. It starts unbounded, and each
                // adjoining room tightens one side.
                currLimits[0] = Double.MinValue;
                currLimits[1] = Double.MinValue;
                currLimits[2] = Double.MaxValue;
                currLimits[3] = Double.MaxValue;
                mwc = new List<Vector2d>();
                for (i = 0; i < walls[floor][ind].roomIndices.Count; i++)
                {
                    indoffloor = walls[floor][ind].roomIndices[i];
                    ctn = recRooms[floor][indoffloor].center;
                    ca = walls[floor][ind].endPoints[0].Coord;
                    // Both ends share x, so the wall is vertical and can only move along x (mxy =
                    // 0). Otherwise it moves along y (mxy = 1).
                    if (Math.Abs(ca.x - walls[floor][ind].endPoints[1].Coord.x) < thresh)
                    {
                        mxy = 0;
                        // mwc records, for each adjoining room in roomIndices order, which side of
                        // the room the wall is on, as a unit vector along the moving axis.
                        // Example: wall at x = 5 and room centre at x = 3 give (1, 0).
                        mwc.Add(new Vector2d(ca.x - ctn.x, 0));
                        mwc[mwc.Count - 1] = mwc[mwc.Count - 1].Normalize();
                        if (mwc[mwc.Count - 1].x < 0)
                        { //increase left
                            // The wall may travel as far as the room's far side, capped by the
                            // floor bound, less half the minimum wall length. Example: ca.x = 2,
                            // width = 4, blimits = 10, minLenOfWall = 1 gives min(10, 6) - 0.5 =
                            // 5.5.
                            currLimits[2] = Math.Min(blimits[floor, 2], ca.x + recRooms[floor][indoffloor].width) - minLenOfWall / 2.0;
                        }
                        else
                        {
                            // This is the mirror case: a lower bound on x from the room's extent,
                            // raised by half the minimum wall length.
                            currLimits[0] = Math.Max(blimits[floor, 0], ca.x - recRooms[floor][indoffloor].width) + minLenOfWall / 2.0;
                        }
                    }
                    else
                    {
                        mxy = 1;
                        // Same as the x case, but along y, using the room's length.
                        mwc.Add(new Vector2d(0, ca.y - ctn.y));
                        mwc[mwc.Count - 1] = mwc[mwc.Count - 1].Normalize();
                        if (mwc[mwc.Count - 1].y < 0)
                        { //increase left
                            currLimits[3] = Math.Min(blimits[floor, 3], ca.y + recRooms[floor][indoffloor].length) - minLenOfWall / 2.0;
                        }
                        else
                        {
                            currLimits[1] = Math.Max(blimits[floor, 1], ca.y - recRooms[floor][indoffloor].length) + minLenOfWall / 2.0;
                        }
                    }

                }
                GetNeighborsOnAFloor(floor);
                limit = false;

                // Resetting lastMove at the start of a drag lets the IsNull test below choose
                // between measuring from the previous pointer position and measuring from
                // clickPoint.
                lastMove = new Vector3d(0, 0, 0);
                
                // The snapshots copy each coordinate into a new Vector3d, so moving the live Coord
                // values later leaves the originals intact for the offset arithmetic.
                t_vertices = new List<Vector3d>();
                t_doorVertices = new List<Vector3d>();
                t_endPoints = new List<Vector3d>();
                t_doorEndPoints = new List<Vector3d>();
                Vector3d paint;
                for (i = 0; i < walls[floor][ind].cuboid.vertices.Count; i++)
                {
                    paint = walls[floor][ind].cuboid.vertices[i].Coord;
                    t_vertices.Add(new Vector3d(paint.x, paint.y, paint.z));
                }
                paint = walls[floor][ind].endPoints[0].Coord;
                t_endPoints.Add(new Vector3d(paint.x, paint.y, paint.z));
                paint = walls[floor][ind].endPoints[1].Coord;
                t_endPoints.Add(new Vector3d(paint.x, paint.y, paint.z));

                // A wall without a door list contributes nothing to the door snapshots.
                if (walls[floor][ind].doors != null)
                {
                    Door door;
                    for (i = 0; i < walls[floor][ind].doors.Count; i++)
                    {
                        door = walls[floor][ind].doors[i];
                        for (j = 0; j < door.cuboid.vertices.Count; j++)
                        {
                            paint = door.cuboid.vertices[j].Coord;
                            t_doorVertices.Add(new Vector3d(paint.x, paint.y, paint.z));
                        }
                        paint = door.cuboid.endPoints[0].Coord;
                        t_doorEndPoints.Add(new Vector3d(paint.x, paint.y, paint.z));
                        paint = door.cuboid.endPoints[1].Coord;
                        t_doorEndPoints.Add(new Vector3d(paint.x, paint.y, paint.z));
                    }
                }
                ++times;
            }
            // A pointer outside the allowed range on the moving axis is ignored. The geometry
            // stays at the last accepted step, and lastMove is not updated.
            if ((mxy == 0 && (releasePoint.x > currLimits[2] || releasePoint.x < currLimits[0])) ||
                (mxy == 1 && (releasePoint.y > currLimits[3] || releasePoint.y < currLimits[1])))
            {
                return;
            }
            // movedist is the total offset from the click. dist1 is its full length, never
            // negative, so the direction of the move comes from normal alone.
            Vector3d movedist = releasePoint - clickPoint;
            double dist1 = movedist.Length();
            // currmove is the signed change along the moving axis since the last accepted step, or
            // since the click on the first step. Example: click x = 2, last accepted 2.5, now 2.8
            // gives 0.3.
            if (!lastMove.IsNull())
            {
                if (mxy == 0)
                {
                    currmove = releasePoint.x - lastMove.x;
                }
                else {
                    currmove = releasePoint.y - lastMove.y;
                }

            }
            else
            {
                if (mxy == 0)
                {
                    currmove = releasePoint.x - clickPoint.x;
                }
                else
                {
                    currmove = releasePoint.y - clickPoint.y;
                }

            }
            lastMove = releasePoint;
            // z is dropped only for the direction test below; dist1 was already taken from the
            // full vector.
            movedist.z = 0;
            Vector3d normal = new Vector3d();
            if (walls[floor][ind].label == 1)
            { //exterior wall
                // The wall normal is flipped to point the way the pointer has moved from the
                // click. currmove then takes the sign of that normal's axis component, so it is
                // positive while the pointer keeps moving away from the click. Example: drag left,
                // normal (-1, 0), step -0.3 gives +0.3.
                normal = walls[floor][ind].normal;
                Vector3d n1 = movedist.Normalize();
                if (n1.Dot(normal) < 0)
                {
                    normal = -1 * normal;
                }
                currmove *= Math.Sign(mxy == 0 ? normal.x : normal.y);
            }
            else
            {
                currmove = Math.Abs(currmove);
            }
            Console.WriteLine("{0} {1}", "Movedist", dist1);
            Console.WriteLine("{0} {1}", "Currmove", currmove);
            // Endpoints move by the full pointer distance along the normal, measured from the
            // snapshot, not from the previous step.
            walls[floor][ind].endPoints[0].Coord = t_endPoints[0] + dist1 * normal;
            walls[floor][ind].endPoints[1].Coord = t_endPoints[1] + dist1 * normal;

            // This is the strip swept in this step: wall length times currmove. Example: length 4
            // and currmove 0.3 give 1.2.
            double area_change = ((walls[floor][ind].endPoints[0].Coord - walls[floor][ind].endPoints[1].Coord).Length() * currmove);
            int indoffloor1;
            Vector2d norm;
            double area_room_before;
            // Each adjoining room's centre moves half the step along the normal. The room's area
            // changes by area_change, and its size along the moving axis is recomputed as area
            // divided by the other side. Example: width 3, length 4, gaining 1.2 gives width 13.2
            // / 4 = 3.3.
            for (i = 0; i < walls[floor][ind].roomIndices.Count; i++)
            {
                indoffloor1 = walls[floor][ind].roomIndices[i];
                norm = new Vector2d(normal.x, normal.y);
                area_room_before = recRooms[floor][indoffloor1].width * recRooms[floor][indoffloor1].length;
                recRooms[floor][indoffloor1].center += currmove / 2 * norm;
                // mwc[i] lines up with roomIndices[i] because both were filled in the same loop. A
                // positive dot product means the wall moves away from this room's centre.
                if (mwc[i].Dot(norm) > 0)
                {//增大 //area_room增大
                    area_room_before += area_change;
                    if (mxy == 0)
                    {
                        recRooms[floor][indoffloor1].width = area_room_before / recRooms[floor][indoffloor1].length;
                    }
                    else {
                        recRooms[floor][indoffloor1].length = area_room_before / recRooms[floor][indoffloor1].width;
                    }
                }
                else
                {
                    area_room_before -= area_change;
                    if (mxy == 0)
                    {
                        recRooms[floor][indoffloor1].width = area_room_before / recRooms[floor][indoffloor1].length;
                    }
                    else
                    {
                        recRooms[floor][indoffloor1].length = area_room_before / recRooms[floor][indoffloor1].width;
                    }
                    // Only a shrinking room can trip the limit. The current step is still applied,
                    // but later calls stop at the guard near the top.
                    if (recRooms[floor][indoffloor1].length < minLenOfWall ||
                        recRooms[floor][indoffloor1].width < minLenOfWall)
                    {
                        limit = true;
                    }
                }
            }
            for (i = 0; i < walls[floor][ind].cuboid.vertices.Count; i++)
            {
                walls[floor][ind].cuboid.vertices[i].Coord = t_vertices[i] + dist1 * normal;
            }

            // 判断xx or yy 两种情况，是否在同一直线，更新spine point

            double sp = 0;
            // A normal with no y component means a vertical wall, so its x coordinate is the value
            // passed on to the related walls.
            if (Math.Abs(normal.y) < thresh)
            {
                sp = walls[floor][ind].endPoints[0].Coord.x;
            }
            else
            {
                sp = walls[floor][ind].endPoints[0].Coord.y;
            }

            // Entries are consumed in pairs, so wallinds must have an even count.
            for (i = 0; i < wallinds.Count; i += 2)
            {
                UpdateRelatedWall(wallinds[i], wallinds[i + 1], normal, sp);
            }

            if (walls[floor][ind].doors != null)
            {
                Door door;
                for (i = 0; i < walls[floor][ind].doors.Count; i++)
                {
                    door = walls[floor][ind].doors[i];
                    for (j = 0; j < door.cuboid.vertices.Count; j++)
                    {
                        // Each door is placed from its snapshot plus the same offset as the wall,
                        // then refreshed with the current transform.
                        door.cuboid.vertices[j].Coord = t_doorVertices[du++] + dist1 * normal;
                    }
                    door.cuboid.endPoints[0].Coord = t_doorEndPoints[ev++] + dist1 * normal;
                    door.cuboid.endPoints[1].Coord = t_doorEndPoints[ev++] + dist1 * normal;

                    door.UpdateDoor(ctrans);
                }
            }
        }

        //调整floor层墙的顶点，room的顶点
        public void ReBuildWalls(int floor)
        {
            // Repairs activeFloor after a drag; it works on activeFloor, which MoveWall set. Walls
            // that met the old endpoints are split at the new and old corners, zero-length walls
            // are removed, and connectors are added where the old corner is left open. Finally the
            // selection is cleared and the floor's cuboids are rebuilt. Room wallIndices are
            // shifted by hand after every insert or removal so they keep pointing at the same
            // walls.
            int i, j, k, p;
            List<int> iAB1 = new List<int>();
            // This must run while the selection is still set. It clears the selection itself
            // further down.
            if (moveWall[0] == -1 || moveWall[1] == -1)
            {
                return;
            }
            // add endpoints
            bool blp1, blp2;
            bool A = false, B = false;
            // A records whether any wall touches the old endpoint orv0, and B the same for orv1.
            // Because of the continue, a wall touching both points counts only for orv0. One copy
            // of the point is added per touching wall.
            for (i = 0; i < walls[activeFloor].Count; i++)
            {
                if ((walls[activeFloor][i].endPoints[0].Coord - orv0.Coord).Length() < thresh || (walls[activeFloor][i].endPoints[1].Coord - orv0.Coord).Length() < thresh)
                { //walls[floor][i] and orv0, have common endpoint
                    relatedVerts.Add(new Vertex(orv0));
                    A = true;
                    continue;
                }
                if ((walls[activeFloor][i].endPoints[0].Coord - orv1.Coord).Length() < thresh || (walls[activeFloor][i].endPoints[1].Coord - orv1.Coord).Length() < thresh)
                {
                    relatedVerts.Add(new Vertex(orv1));
                    B = true;
                    continue;
                }
            }
            // The moved wall's new endpoints are also split points for the walls they land on.
            relatedVerts.Add(new Vertex(walls[activeFloor][moveWall[1]].endPoints[0]));
            relatedVerts.Add(new Vertex(walls[activeFloor][moveWall[1]].endPoints[1]));

            //find zero length walls
            for (i = 0; i < walls[activeFloor].Count; i++)
            { //zero length line
                // An endpoint distance under thresh marks a wall as collapsed. The list may
                // already hold entries from earlier in the drag session.
                if ((walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][i].endPoints[1].Coord).Length() < thresh)
                {
                    deleteVertex.Add(i);
                }
            }
            InverseSort(deleteVertex);
            Distinct(deleteVertex);

            // Each removal shifts later walls down by one, so room wallIndices above del, and
            // moveWall[1], are decremented to match.
            if (deleteVertex.Count > 0)  //delete walls
            {
                int del;
                for (i = 0; i < deleteVertex.Count; i++)
                {
                    del = deleteVertex[i];
                    walls[activeFloor].RemoveAt(del);
                    if (moveWall[1] > del)
                    {
                        moveWall[1]--;
                    }
                    for (j = 0; j < recRooms[activeFloor].Count; j++)
                    {
                        recRooms[activeFloor][j].wallIndices.Remove(del);
                        for (k = 0; k < recRooms[activeFloor][j].wallIndices.Count; k++)
                        {
                            if (recRooms[activeFloor][j].wallIndices[k] > del)
                            {
                                recRooms[activeFloor][j].wallIndices[k]--;
                            }
                        }
                    }
                }
            }
            // currDelFloor lets the loop skip the second half of a split wall: after a split, i
            // becomes i + 1 and the for step moves past both pieces.
            int currDelFloor = -1;
            for (i = 0; i < walls[activeFloor].Count; i++)
            { // it will change the wall index of floor in recRooms
                if (indwalls != null && indwalls.Count > 0)
                {
                    // The walls at the two indices in indwalls are never split here.
                    if (i == indwalls[0] || i == indwalls[1]) continue;
                }
                Vertex curP1 = walls[activeFloor][i].endPoints[0];
                Vertex curP2 = walls[activeFloor][i].endPoints[1];
                currDelFloor = i;
                for (j = 0; j < relatedVerts.Count; j++)
                {
                    if (Point_In_Line(curP1.Coord, curP2.Coord, relatedVerts[j].Coord))
                    {
                        // Both pieces of the split wall inherit the rooms this wall shares with
                        // the moved wall, in addition to whatever RoomBelong finds.
                        iAB1 = Intersect(walls[activeFloor][i].roomIndices, walls[activeFloor][moveWall[1]].roomIndices);
                        walls[activeFloor].RemoveAt(i);
                        for (k = 0; k < recRooms[activeFloor].Count; k++)
                        {
                            recRooms[activeFloor][k].wallIndices.Remove(i);
                        }
                        walls[activeFloor].Insert(i, new Wall(new Vertex(curP1), new Vertex(relatedVerts[j])));
                        walls[activeFloor][i].roomIndices = new List<int>();
                        RoomBelong(i);
                        for (k = 0; k < iAB1.Count; k++)
                        {
                            walls[activeFloor][i].roomIndices.Add(iAB1[k]);
                        }
                        FindRoomWalls(activeFloor);
                        walls[activeFloor].Insert(i + 1, new Wall(new Vertex(relatedVerts[j]), new Vertex(curP2)));
                        walls[activeFloor][i + 1].roomIndices = new List<int>();
                        // Removing one wall and inserting two shifts every later wall up by one.
                        // Room indices above i are raised after the second insert to match.
                        for (p = 0; p < recRooms[activeFloor].Count; p++)
                        {
                            for (int q = 0; q < recRooms[activeFloor][p].wallIndices.Count; q++)
                            {
                                if (recRooms[activeFloor][p].wallIndices[q] > i)
                                {
                                    recRooms[activeFloor][p].wallIndices[q]++;
                                }
                            }
                        }
                        for (k = 0; k < iAB1.Count; k++)
                        {
                            walls[activeFloor][i + 1].roomIndices.Add(iAB1[k]);
                        }
                        RoomBelong(i + 1);
                        FindRoomWalls(activeFloor);
                        // The moved wall itself shifts up when the split happened before it.
                        if (i < moveWall[1])
                        {
                            moveWall[1]++;
                        }
                        walls[activeFloor][moveWall[1]].special[0] = false;
                        currDelFloor = i + 1;
                        break;
                    }
                }
                i = currDelFloor;
            }
            FindRoomWalls(activeFloor);
            bool[] curLineFlag = new bool[2];
            // curLineFlag[0] becomes true when some wall passes through both the old endpoint orv0
            // and the moved wall's new endpoint 0, meaning the old and new corners are already
            // joined. curLineFlag[1] is the same test for the other end.
            for (i = 0; i < walls[activeFloor].Count; i++)
            {
                blp1 = Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, orv0.Coord);
                bool b1 = Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, walls[activeFloor][moveWall[1]].endPoints[0].Coord);
                if (blp1 == true)
                {
                    if (b1 == true)
                    {
                        curLineFlag[0] = true;
                    }
                }
                blp2 = Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, orv1.Coord);
                bool b2 = Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, walls[activeFloor][moveWall[1]].endPoints[1].Coord);
                if (blp2 == true)
                {
                    if (b2 == true)
                    {
                        curLineFlag[1] = true;
                    }
                }
            }
            // When a wall met the old corner and nothing joins it to the new one, a connector is
            // inserted right after the moved wall. Example: a neighbour ends at (2,0), and the
            // wall's end moved to (3,0) with no wall covering that stretch, so (2,0)-(3,0) is
            // added.
            if (A == true && curLineFlag[0] == false)
            {
                walls[activeFloor].Insert(moveWall[1] + 1, new Wall(new Vertex(orv0), new Vertex(walls[activeFloor][moveWall[1]].endPoints[0].Coord)));
                walls[activeFloor][moveWall[1] + 1].special[1] = true;
                walls[activeFloor][moveWall[1] + 1].roomIndices = new List<int>();
                for (i = 0; i < recRooms[activeFloor].Count; i++)
                {
                    for (j = 0; j < recRooms[activeFloor][i].wallIndices.Count; j++)
                    {
                        if (recRooms[activeFloor][i].wallIndices[j] > moveWall[1])
                        {
                            recRooms[activeFloor][i].wallIndices[j]++;
                        }
                    }
                }
                RoomBelong(moveWall[1] + 1);
                FindRoomWalls(activeFloor);
            }
            // This is the mirror connector for the other end. It is also inserted at moveWall[1] +
            // 1, so when both are added, this one sits before the first.
            if (B == true && curLineFlag[1] == false)
            {
                walls[activeFloor].Insert(moveWall[1] + 1, new Wall(new Vertex(walls[activeFloor][moveWall[1]].endPoints[1].Coord), new Vertex(orv1)));
                walls[activeFloor][moveWall[1] + 1].special[1] = true;
                walls[activeFloor][moveWall[1] + 1].special[0] = true;
                walls[activeFloor][moveWall[1] + 1].roomIndices = new List<int>();
                for (i = 0; i < recRooms[activeFloor].Count; i++)
                {
                    for (j = 0; j < recRooms[activeFloor][i].wallIndices.Count; j++)
                    {
                        if (recRooms[activeFloor][i].wallIndices[j] > moveWall[1])
                        {
                            recRooms[activeFloor][i].wallIndices[j]++;
                        }
                    }
                }
                RoomBelong(moveWall[1] + 1);
                FindRoomWalls(activeFloor);
            }

            // Clearing both selections makes MoveWall, MoveCuboid and ReBuildWalls return early
            // until a new wall is picked.
            moveCuboid[0] = -1;
            moveCuboid[1] = -1;
            moveWall[0] = -1;
            moveWall[1] = -1;
            
            //重新构建这一层
            cuboids[activeFloor] = new List<Cuboid>();
            // newed gets two slots per wall. Normals are refreshed for every wall in one pass
            // before any NewVertices call.
            newed = new int[walls[activeFloor].Count * 2];
            
            for (i = 0; i < walls[activeFloor].Count; i++)
            {
                walls[activeFloor][i].GetNormal();
            }
            for (i = 0; i < walls[activeFloor].Count; i++)
            {
                NewVertices(activeFloor, i);
            }
            AddConnection(activeFloor, true);
        }
        //更新地板面积
        public void UpdateArea(int activeF)
        {
            // Sums the polygon areas of all rooms on floor activeF into Area. For each room, it
            // picks a lower-left corner among the room's walls and then chains walls end to end
            // from there, snapping each joined endpoint onto the previous one.
            Area = 0;

            int i1, j, k, k3;
            Vector3d pn;
            List<int> currentroom1;
            double buchang = 0.001;
            bool cant_find = false;
            for (i1 = 0; i1 < recRooms[activeF].Count; i1++)
            {

                currentroom1 = new List<int>();
                k = 0;
                // wallIndices[0] is read unconditionally, so each room must list at least one
                // wall.
                currentroom1.Add(recRooms[activeF][i1].wallIndices[0]);
                // k3 picks the endpoint of the first wall that is not right of or above the other
                // beyond thresh, i.e. its lower-left end.
                if (walls[activeF][currentroom1[0]].endPoints[0].Coord.x < walls[activeF][currentroom1[0]].endPoints[1].Coord.x + thresh && walls[activeF][currentroom1[0]].endPoints[0].Coord.y < walls[activeF][currentroom1[0]].endPoints[1].Coord.y + thresh)
                {
                    k3 = 0;
                }
                else
                {
                    k3 = 1;
                }
                // A later wall of type 0 or 2 replaces the candidate corner when one of its
                // endpoints is at or below and left of the current corner within thresh. Endpoint
                // 0 is tested first, and a match skips the endpoint-1 test.
                for (j = 1; j < recRooms[activeF][i1].wallIndices.Count; j++)
                {
                    currentroom1.Add(recRooms[activeF][i1].wallIndices[j]);
                    if (walls[activeF][currentroom1[j]].endPoints[0].Coord.x < walls[activeF][currentroom1[k]].endPoints[k3].Coord.x + thresh && walls[activeF][currentroom1[j]].endPoints[0].Coord.y < walls[activeF][currentroom1[k]].endPoints[k3].Coord.y + thresh)
                    {
                        if (walls[activeF][currentroom1[j]].type == 0 || walls[activeF][currentroom1[j]].type == 2)
                        {
                            k = j;
                            k3 = 0;
                            continue;
                        }
                    }
                    if (walls[activeF][currentroom1[j]].endPoints[1].Coord.x <= walls[activeF][currentroom1[k]].endPoints[k3].Coord.x + thresh && walls[activeF][currentroom1[j]].endPoints[1].Coord.y <= walls[activeF][currentroom1[k]].endPoints[k3].Coord.y + thresh)
                    {
                        if (walls[activeF][currentroom1[j]].type == 0 || walls[activeF][currentroom1[j]].type == 2)
                        {
                            k = j;
                            k3 = 1;
                        }
                    }
                }
                recRooms[activeF][i1].vertices = new List<Vertex>();
                // The chain starts at the chosen corner and runs to the other end of that wall.
                // That wall is then dropped from the remaining list.
                recRooms[activeF][i1].vertices.Add(walls[activeF][currentroom1[k]].endPoints[k3]);
                recRooms[activeF][i1].vertices.Add(walls[activeF][currentroom1[k]].endPoints[Math.Abs(k3 - 1)]);
                currentroom1.RemoveAt(k);
                // The walk stops with one wall left unvisited, the wall that would lead back to
                // the start.
                while (currentroom1.Count > 1)
                {
                    cant_find = false;
                    pn = recRooms[activeF][i1].vertices[recRooms[activeF][i1].vertices.Count - 1].Coord;
                    for (j = 0; j < currentroom1.Count; j++)
                    {
                        // Ends within 0.001 count as joined. The found endpoint's x and y are
                        // overwritten with the previous vertex so consecutive walls share exact
                        // coordinates.
                        if ((pn - walls[activeF][currentroom1[j]].endPoints[0].Coord).Length() < buchang)
                        {
                            walls[activeF][currentroom1[j]].endPoints[0].Coord.x = pn.x;
                            walls[activeF][currentroom1[j]].endPoints[0].Coord.y = pn.y;
                            recRooms[activeF][i1].vertices.Add(walls[activeF][currentroom1[j]].endPoints[1]);
                            currentroom1.RemoveAt(j);
                            cant_find = true;
                            break;
                        }
                        else if ((pn - walls[activeF][currentroom1[j]].endPoints[1].Coord).Length() < buchang)
                        {

                            walls[activeF][currentroom1[j]].endPoints[1].Coord.x = pn.x;
                            walls[activeF][currentroom1[j]].endPoints[1].Coord.y = pn.y;
                            recRooms[activeF][i1].vertices.Add(walls[activeF][currentroom1[j]].endPoints[0]);
                            currentroom1.RemoveAt(j);
                            cant_find = true;
                            break;
                        }
                    }
                    // A gap in the chain ends this room's walk; its area is taken from the
                    // corners found so far, and the other rooms are still summed.
                    if (!cant_find)
                        break;
                }

                Area += PolygonArea(recRooms[activeF][i1].vertices);
            }
        }

        //每一个room记录它属于哪些墙
        public void RoomBelong(int ind)
        {
            // Appends to the roomIndices of wall ind, on activeFloor, every room whose walls
            // contain both of its endpoints; each endpoint may lie on a different wall of the
            // room. It only appends, so callers create a fresh list first.
            bool blp3, blp4;
            for (int i = 0; i < recRooms[activeFloor].Count; i++)
            {
                blp3 = false;//curwall loop has p1
                blp4 = false;//curwall loop has p2
                for (int j = 0; j < recRooms[activeFloor][i].wallIndices.Count; j++)
                {
                    int k = recRooms[activeFloor][i].wallIndices[j];
                    if (Point_On_Line(walls[activeFloor][k].endPoints[0].Coord, walls[activeFloor][k].endPoints[1].Coord, walls[activeFloor][ind].endPoints[0].Coord))
                    {
                        blp3 = true;
                    }
                    if (Point_On_Line(walls[activeFloor][k].endPoints[0].Coord, walls[activeFloor][k].endPoints[1].Coord, walls[activeFloor][ind].endPoints[1].Coord))
                    {
                        blp4 = true;
                    }
                }
                if (blp3 == true)
                {
                    if (blp4 == true)
                    {
                        walls[activeFloor][ind].roomIndices.Add(i);
                    }
                }

            }
        }

        //小于两个墙宽的点吸到一起
        public void SnapWall(int floor)
        {
            // Snaps room corners on a floor that lie between 0.001 and two wall thicknesses apart.
            // Room j's corner takes room i's coordinate on one axis, along with the neighbouring
            // corner on the same edge so the edge stays straight. Every other room with a corner
            // on the old line is moved the same way. xnum holds rooms already moved, so each room
            // moves at most once per call.
            int i, j, k, h;
            int M = -1, N = -1, W = -1;
            double dist, XDIST, YDIST, TEMPVALUE;// XDIST,YDIST 大于0即可，方向不一致 ,TEMPVALUE临时值标记它
            double upward = wallThickness * 2;
            double downward = 0.001;// 最小吸附值
            bool xybl;
            List<int> xnum = new List<int>();
            List<Vector2d> markpos = new List<Vector2d>();
            Vector2d mpos = new Vector2d();
            for (i = 0; i < recRooms[floor].Count - 1; i++)
            {
                for (j = i + 1; j < recRooms[floor].Count; j++)
                {
                    if (xnum.IndexOf(j) == -1)
                    {
                        xybl = false;
                        for (k = 0; k < recRooms[floor][i].vertex.Count; k++)
                        {
                            for (h = 0; h < recRooms[floor][j].vertex.Count; h++)
                            {
                                dist = (recRooms[floor][j].vertex[h] - recRooms[floor][i].vertex[k]).Length();
                                // Only the first corner pair in range is used for a pair of rooms.
                                if (dist <= upward && dist >= downward)
                                {
                                    YDIST = Math.Abs(recRooms[floor][i].vertex[k].y - recRooms[floor][j].vertex[h].y);
                                    XDIST = Math.Abs(recRooms[floor][i].vertex[k].x - recRooms[floor][j].vertex[h].x);

                                    // Corners on the same row (y within 0.001) are aligned in x (M
                                    // = 0). Any other pair is aligned in y, even when both
                                    // coordinates differ.
                                    if (YDIST < downward)
                                    {
                                        M = 0;
                                    }
                                    else
                                    {
                                        M = 1;
                                    }
                                    xybl = true;
                                    N = k; W = h;
                                    xybl = true;
                                    break;
                                }
                            }
                            if (xybl == true)
                            {
                                break;
                            }
                        }
                        if (xybl == true)
                        {
                            xnum.Add(j);
                            mpos = new Vector2d(recRooms[floor][j].vertex[W]);
                            if (M == 0)
                            {
                                TEMPVALUE = recRooms[floor][i].vertex[N].x;
                                // Moving one side of a box moves its centre by half as much.
                                // Example: with wallThickness 0.2, corners at x 5.0 and 5.3 are
                                // 0.3 apart, within 0.4; the corner snaps to 5.0 and the centre
                                // moves by -0.15.
                                recRooms[floor][j].center.x += 0.5 * (TEMPVALUE - mpos.x);
                                recRooms[floor][j].vertex[W] = new Vector2d(TEMPVALUE, recRooms[floor][j].vertex[W].y);
                                // The corner sharing the old x is the next one around the outline,
                                // or else the previous one, with wrap-around. Example: with 4
                                // corners and W = 0, the next is 1 and the previous is 3.
                                h = (W + 1) % recRooms[floor][j].vertex.Count;
                                if (Math.Abs(recRooms[floor][j].vertex[h].x - mpos.x) > downward)
                                {
                                    h = (W - 1 + recRooms[floor][j].vertex.Count) % recRooms[floor][j].vertex.Count;
                                }
                                recRooms[floor][j].vertex[h] = new Vector2d(TEMPVALUE, recRooms[floor][j].vertex[h].y);
                                for (k = 0; k < recRooms[floor].Count; k++)
                                {
                                    if (k != i && k != j && xnum.IndexOf(k) == -1)
                                    {
                                        for (int l = 0; l < recRooms[floor][k].vertex.Count; l++)
                                        {
                                            // Only the first matching corner of each other room is
                                            // moved, along with its neighbour on the same edge.
                                            if (Math.Abs(recRooms[floor][k].vertex[l].x - mpos.x) < downward)
                                            {
                                                xnum.Add(k);
                                                recRooms[floor][k].center.x += 0.5 * (TEMPVALUE - mpos.x);
                                                recRooms[floor][k].vertex[l] = new Vector2d(TEMPVALUE, recRooms[floor][k].vertex[l].y);
                                                h = (l + 1) % recRooms[floor][k].vertex.Count;
                                                if (Math.Abs(recRooms[floor][k].vertex[h].x - mpos.x) > downward)
                                                {
                                                    h = (l - 1 + recRooms[floor][k].vertex.Count) % recRooms[floor][k].vertex.Count;
                                                }
                                                recRooms[floor][k].vertex[h] = new Vector2d(TEMPVALUE, recRooms[floor][k].vertex[h].y);

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Same steps as the x case, applied to y.
                                TEMPVALUE = recRooms[floor][i].vertex[N].y;
                                recRooms[floor][j].center.y += 0.5 * (TEMPVALUE - mpos.y);
                                recRooms[floor][j].vertex[W] = new Vector2d(recRooms[floor][j].vertex[W].x, TEMPVALUE);
                                h = (W + 1) % recRooms[floor][j].vertex.Count;
                                if (Math.Abs(recRooms[floor][j].vertex[h].y - mpos.y) > downward)
                                {
                                    h = (W - 1 + recRooms[floor][j].vertex.Count) % recRooms[floor][j].vertex.Count;
                                }
                                recRooms[floor][j].vertex[h] = new Vector2d(recRooms[floor][j].vertex[h].x, TEMPVALUE);
                                for (k = 0; k < recRooms[floor].Count; k++)
                                {
                                    if (k != i && k != j && xnum.IndexOf(k) == -1)
                                    {
                                        for (int l = 0; l < recRooms[floor][k].vertex.Count; l++)
                                        {
                                            if (Math.Abs(recRooms[floor][k].vertex[l].y - mpos.y) < downward)
                                            {
                                                xnum.Add(k);
                                                recRooms[floor][k].center.y += 0.5 * (TEMPVALUE - mpos.y);
                                                recRooms[floor][k].vertex[l] = new Vector2d(recRooms[floor][k].vertex[l].x, TEMPVALUE);
                                                h = (l + 1) % recRooms[floor][k].vertex.Count;
                                                if (Math.Abs(recRooms[floor][k].vertex[h].y - mpos.y) > downward)
                                                {
                                                    h = (l - 1 + recRooms[floor][k].vertex.Count) % recRooms[floor][k].vertex.Count;
                                                }
                                                recRooms[floor][k].vertex[h] = new Vector2d(recRooms[floor][k].vertex[h].x, TEMPVALUE);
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
            // Rooms with more than four corners lose both corners of any adjacent pair closer than
            // 0.001. The pair formed by the last and first corners is not checked, and rooms of
            // four or fewer corners are left alone.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                if (recRooms[floor][i].vertex.Count > 4)
                {
                    for (j = 0; j < recRooms[floor][i].vertex.Count - 1; j++)
                    {
                        if ((recRooms[floor][i].vertex[j] - recRooms[floor][i].vertex[j + 1]).Length() < downward)
                        {
                            recRooms[floor][i].vertex.RemoveAt(j + 1);
                            recRooms[floor][i].vertex.RemoveAt(j);
                        }
                    }
                }
            }
        }

        private void MoveCuboid()
        {
            Matrix4d ctranst;
            if (this.currTransformation == null)
                ctranst = Matrix4d.IdentityMatrix();
            else
                ctranst = this.currTransformation;
            if (moveCuboid[0] == -1 || moveCuboid[1] == -1)
            {
                return;
            }

            int floor = this.moveCuboid[0];
            int ind = this.moveCuboid[1];
            // Only cuboids with label 1 start a wall drag. Their wallIndex selects the wall on the
            // same floor.
            if (cuboids[floor][ind].label == 1)
            {
                //movecuboid's oppo is structure
                this.moveWall[0] = floor;
                this.moveWall[1] = cuboids[floor][ind].wallIndex;
                int k = this.moveWall[1];
                Vector2d wp1, wp2;
                bool blp;
                wp1 = new Vector2d(walls[floor][k].endPoints[0].Coord.x, walls[floor][k].endPoints[0].Coord.y);
                wp2 = new Vector2d(walls[floor][k].endPoints[1].Coord.x, walls[floor][k].endPoints[1].Coord.y);
                // OnBoundary receives activeFloor, which SelectCuboid sets to the picked floor. A
                // wall on the boundary clears both selections instead of moving.
                blp = OnBoundary(activeFloor, wp1, wp2);
                if (blp == true)
                {
                    moveWall = new int[2] { -1, -1 };
                    moveCuboid = new int[2] { -1, -1 };
                    return;
                }
                MoveWall(0);
            }
        }

        private int[] SelectCuboid()
        {
            // Returns the floor and index of the first cuboid, in list order, whose first plane
            // contains the mouse on screen, or -1, -1 when none does. activeFloor is set to the
            // returned floor, including -1.
            Matrix3d H;
            int i, j;
            Vector3d[] vForPlane;
            Plane plane;
            int[] curInd = new int[2] { -1, -1 };
            bool blp = false;
            for (i = 0; i < cuboids.Count; i++)
            {
                for (j = 0; j < cuboids[i].Count; j++)
                {
                    plane = cuboids[i][j].planes[0];

                    // The plane's screen coordinates are recomputed on every call before
                    // PointInPoly tests currMousePosition against them.
                    GetHomoMatrix(plane, out H, out vForPlane);
                    plane.SetScreenCoordinate(vForPlane);

                    blp = PointInPoly(currMousePosition, plane.screenCoord);
                    if (blp)
                    {
                        curInd[0] = i;
                        curInd[1] = j;
                        break;
                    }
                }
                // blp still holds the inner loop's result, so a hit ends both loops.
                if (blp)
                {
                    break;
                }
            }
            activeFloor = curInd[0];
            return curInd;
        }

    }
}
