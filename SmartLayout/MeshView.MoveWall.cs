/*
 * Lets the user drag one wall of a floor plan along its normal, then repairs the walls and room
 * outlines around it. MoveWall runs on each pointer update: its first call (times == 0) caches the
 * wall's original endpoints, its travel limits, the related walls and a copy of its geometry.
 * Later calls shift the wall, its cuboid and its doors by the pointer's movement, and can also
 * rescale the sizes of adjacent rooms. With up == 1 the wall snaps to a nearly aligned wall and
 * the related walls follow. ReBuildWalls then splits, bridges and trims walls while keeping every
 * room's wallIndices consistent, and FindRoomVertices with OrderRoomVertices rebuilds each room's
 * ordered vertex ring, its centre and the total Area. The methods share MeshView state (walls,
 * recRooms, moveWall, orv0/orv1, relatedVerts, deleteVertex, times), so ReBuildWalls depends on
 * lists that MoveWall's first call created.
 */
using MyGeometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Emgu.CV;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Tao.Platform.Windows;
using Tao.OpenGl;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Fits an axis-aligned rectangle with the polygon's own area to room r of the given floor.
        /// The longest edge fixes one side and the area divided by that edge gives the other.
        /// Example: an L-shaped room of area 12 whose longest edge is a vertical run of 4 gets
        /// newR[2] = 4 and newR[3] = 3. The side lengths are also written back into the room's
        /// length, width and center.
        /// </summary>
        public double[] ApproxRect(int floor, int r)
        {
            double[] newR = new double[4];
            int i, dir = -1, dir2 = -1, dir3 = -1;
            double maxSize = double.MinValue, currSize, minx = double.MaxValue, miny = double.MaxValue, minSize = double.MaxValue;
            List<Vector2d> sq = new List<Vector2d>();

            // Only x and y are copied, so the edge scan below works in the floor plane.
            for(i = 0; i < recRooms[floor][r].vertices.Count; i++)
                sq.Add(new Vector2d(recRooms[floor][r].vertices[i].Coord.x, recRooms[floor][r].vertices[i].Coord.y));

            // The area comes from the room's original vertex list, in whatever order those
            // vertices are stored.
            double ar = PolygonArea(recRooms[floor][r].vertices);

            Vector2d ct = new Vector2d();

            for (i = 0; i < sq.Count; i++)
            {
                // The modulo pairs the last vertex with the first, which closes the polygon. An
                // edge whose x values differ by less than thresh counts as vertical (dir 0) and is
                // measured by its y extent; any other edge is measured by its x extent.
                if (Math.Abs(sq[i].x - sq[(i + 1) % sq.Count].x) < thresh)
                {
                    currSize = Math.Abs(sq[i].y - sq[(i + 1) % sq.Count].y);
                    dir = 0;
                }
                else
                {
                    currSize = Math.Abs(sq[i].x - sq[(i + 1) % sq.Count].x);
                    dir = 1;
                }

                // Remembers the orientation of the longest edge, which decides below whether
                // maxSize becomes newR[2] or newR[3].
                if (maxSize < currSize)
                {
                    maxSize = currSize;
                    dir2 = dir;
                }

                if (minSize > currSize)
                {
                    minSize = currSize;
                    dir3 = dir;
                }

                // Tracks the smallest x and y of the outline; the centre is placed relative to
                // this corner.
                if (minx > sq[i].x)
                    minx = sq[i].x;
                if (miny > sq[i].y)
                    miny = sq[i].y;
            }

            newR[0] = ct.x;
            newR[1] = ct.y;
            // A vertical longest edge gives newR[2]; otherwise it gives newR[3]. In both cases the
            // other side is area / maxSize, so the rectangle keeps the polygon's area.
            if (dir2 == 0)
            {
                newR[2] = maxSize;
                newR[3] = ar / maxSize;
            }
            else
            {
                newR[3] = maxSize;
                newR[2] = ar / maxSize;
            }


            recRooms[floor][r].length = newR[2];
            recRooms[floor][r].width = newR[3];

            // Places the centre half of newR[3] past the smallest x and half of newR[2] past the
            // smallest y.
            recRooms[floor][r].center = new Vector2d(minx + 0.5 * newR[3], miny + 0.5 * newR[2]);

            // Difference between the fitted rectangle's area and the area stored on the room,
            // written to the console.
            double diff = newR[2] * newR[3] - recRooms[floor][r].area;


            Console.WriteLine(diff);

            return newR;
        }

        /// <summary>
        /// Moves the selected wall (moveWall holds [floor, wall]) by the pointer's movement since
        /// the previous call. The movement is always applied along the wall's normal, so an
        /// axis-aligned wall stays axis-aligned. up == 1 marks the final update of a drag, which
        /// snaps the wall, updates related walls and rebuilds the room vertex rings.
        /// </summary>
        private void MoveWall(int up)
        {
            // Falls back to the identity matrix, so the doors can be updated with a matrix even
            // before any transformation is set.
            Matrix4d ctrans = (currTransformation == null) ? Matrix4d.IdentityMatrix() : currTransformation;


            int i, j;
            // The floor and wall indices are read here, and the pointer position is refreshed
            // before the -1 check, which returns early when no wall is selected.
            int mf = moveWall[0], mw = moveWall[1];

            MouseMovePos(XYPlane);
            if (moveWall[0] == -1 || moveWall[1] == -1)
                return;
            activeFloor = moveWall[0];

            int k;
            int p;
            int l;

            // Set-up for the first call of a drag. times is incremented at the end of this block,
            // so later calls skip it and reuse the cached state.
            if (times == 0)
            {
                relatedVerts = new List<Vertex>();

                deleteVertex = new List<int>();

                wallinds = new List<int>();

                // The related walls come back as a flat list that the release step reads two
                // entries at a time.
                wallinds = GetRelatedWall(moveWall, walls[mf][mw].type);

                // Copies of the original endpoints. ReBuildWalls uses them to find the walls that
                // met this wall before it moved.
                orv0 = new Vertex(walls[mf][mw].endPoints[0]);
                orv1 = new Vertex(walls[mf][mw].endPoints[1]);
                // currLimits holds [min x, min y, max x, max y]. The bounds start inverted so that
                // the Min/Max calls below can only narrow them.
                currLimits[0] = double.MaxValue;
                currLimits[1] = double.MaxValue;
                currLimits[2] = double.MinValue;
                currLimits[3] = double.MinValue;

                mwc = new List<Vector2d>();
                for(k = 0; k < walls[mf][mw].roomIndices.Count; k++)
                {
                    p = walls[mf][mw].roomIndices[k];
                    // Endpoints with the same x mark a vertical wall, which moves along x (mxy =
                    // 0).
                    if (Math.Abs(walls[mf][mw].endPoints[0].Coord.x - walls[mf][mw].endPoints[1].Coord.x) < thresh)
                    {
                        mxy = 0;

                        // One entry per adjacent room, in the same order as roomIndices: a unit
                        // vector along the moving axis pointing from the room's centre toward the
                        // wall. Example: wall at x = 5 with the room centre at x = 3 gives (1, 0).
                        // The area update later relies on this index alignment.
                        mwc.Add(new Vector2d(walls[mf][mw].endPoints[0].Coord.x - recRooms[mf][p].center.x, 0));
                        mwc[mwc.Count - 1] = mwc[mwc.Count - 1].Normalize();

                       
                        for(l = 0; l < recRooms[mf][p].wallIndices.Count; l++)
                        {
                            j = recRooms[mf][p].wallIndices[l];

                            // Only the room's other walls that are parallel to the moved wall
                            // (direction with almost no x component) can bound its travel.
                            if (j == mw || Math.Abs(walls[mf][j].direction.x) > thresh)
                                continue;

                            // For parallel walls on the larger-x side, the kept value is the
                            // largest x minus half of minLenOfWall. Example: a wall at x = 8 with
                            // minLenOfWall 1 gives 7.5.
                            if (walls[mf][j].endPoints[0].Coord.x > walls[mf][mw].endPoints[0].Coord.x)
                                currLimits[2] = Math.Max(currLimits[2], walls[mf][j].endPoints[0].Coord.x - minLenOfWall / 2);

                            // For parallel walls on the smaller-x side, the lower bound is the
                            // smallest x plus half of minLenOfWall.
                            if (walls[mf][j].endPoints[0].Coord.x < walls[mf][mw].endPoints[0].Coord.x)
                                currLimits[0] = Math.Min(currLimits[0], walls[mf][j].endPoints[0].Coord.x + minLenOfWall / 2);
                        }

                    }
                    else
                    {
                        // Horizontal wall: the same logic as above on the y axis (mxy = 1, limits
                        // 1 and 3).
                        mxy = 1;

                        mwc.Add(new Vector2d(0, walls[mf][mw].endPoints[0].Coord.y - recRooms[mf][p].center.y));
                        mwc[mwc.Count - 1] = mwc[mwc.Count - 1].Normalize();

                        for(l = 0; l < recRooms[mf][p].wallIndices.Count; l++)
                        {
                            j = recRooms[mf][p].wallIndices[l];
                            if (j == mw || Math.Abs(walls[mf][j].direction.y) > thresh)
                                continue;

                            if (walls[mf][j].endPoints[0].Coord.y > walls[mf][mw].endPoints[0].Coord.y)
                                currLimits[3] = Math.Max(currLimits[3], walls[mf][j].endPoints[0].Coord.y - minLenOfWall / 2);

                            if (walls[mf][j].endPoints[0].Coord.y < walls[mf][mw].endPoints[0].Coord.y)
                                currLimits[1] = Math.Min(currLimits[1], walls[mf][j].endPoints[0].Coord.y + minLenOfWall / 2);
                        }

                    }
                }

                // A bound that no parallel wall touched is flipped to the opposite extreme, which
                // removes it. Example: with no wall on the smaller-x side, currLimits[0] becomes
                // MinValue, so the clamp never fires on that side.
                if (currLimits[0] == double.MaxValue)
                    currLimits[0] = double.MinValue;
                if (currLimits[2] == double.MinValue)
                    currLimits[2] = double.MaxValue;
                if (currLimits[1] == double.MaxValue)
                    currLimits[1] = double.MinValue;
                if (currLimits[3] == double.MinValue)
                    currLimits[3] = double.MaxValue;

                // In optimisation mode the travel is further limited to the floor's bounds in
                // blimits, which use the same layout as currLimits.
                if (isOpt)
                {
                    currLimits[0] = Math.Max(blimits[mf, 0], currLimits[0]);
                    currLimits[2] = Math.Min(blimits[mf, 2], currLimits[2]);
                    currLimits[1] = Math.Max(blimits[mf, 1], currLimits[1]);
                    currLimits[3] = Math.Min(blimits[mf, 3], currLimits[3]);
                }

                GetNeighborsOnAFloor(mf);

                // A zero lastMove marks that no update has happened yet, so the first movement is
                // measured from clickPoint.
                lastMove = new Vector3d(0, 0, 0);

                // Snapshot of the wall's cuboid vertices and endpoints before it moves.
                // t_endPoints[0] later gives the overall direction of the move.
                t_vertices = new List<Vector3d>();
                t_endPoints = new List<Vector3d>();
                Vector3d tcoord;
                for (i = 0; i < walls[mf][mw].cuboid.vertices.Count; i++)
                {
                    tcoord = walls[mf][mw].cuboid.vertices[i].Coord;

                    t_vertices.Add(new Vector3d(tcoord.x, tcoord.y, tcoord.z));

                }
                tcoord = walls[mf][mw].endPoints[0].Coord;
                t_endPoints.Add(new Vector3d(tcoord.x, tcoord.y, tcoord.z));
                tcoord = walls[mf][mw].endPoints[1].Coord;
                t_endPoints.Add(new Vector3d(tcoord.x, tcoord.y, tcoord.z));

                times++;
            }


            // Clamps the pointer to the travel limits on the moving axis only. Example: with mxy =
            // 0 and currLimits[2] = 7.5, a pointer at x = 9 is treated as x = 7.5.
            if ((mxy == 0 && (releasePoint.x > currLimits[2] || releasePoint.x < currLimits[0]) || (mxy == 1 && (releasePoint.y > currLimits[3] || releasePoint.y < currLimits[1]))))
            {
                if (mxy == 0 && releasePoint.x > currLimits[2])
                    releasePoint.x = currLimits[2];
                else if (mxy == 0 && releasePoint.x < currLimits[0])
                    releasePoint.x = currLimits[0];
                else if (mxy == 1 && releasePoint.y > currLimits[3])
                    releasePoint.y = currLimits[3];
                else
                    releasePoint.y = currLimits[1];
            }

            Vector3d tr = releasePoint - clickPoint;
            Vector3d currArr;

            double trd = tr.Length();

            // currmove is the unsigned distance along the moving axis since the last update, or
            // since the click on the first one. Example: x moves from 2.0 to 2.3, so currmove =
            // 0.3. Its sign is supplied by the normal below.
            if (!lastMove.IsNull())
            {
                currArr = releasePoint - lastMove;
                if (mxy == 0)
                    currmove = Math.Abs(releasePoint.x - lastMove.x);
                else
                    currmove = Math.Abs(releasePoint.y - lastMove.y);
            }
            else
            {
                currArr = releasePoint - clickPoint;
                if (mxy == 0)
                    currmove = Math.Abs(releasePoint.x - clickPoint.x);
                else
                    currmove = Math.Abs(releasePoint.y - clickPoint.y);
            }


            // Stored so that the next call measures only the new increment.
            lastMove = releasePoint;


            tr.z = 0;


            Vector3d norma = new Vector3d();


            // Only walls with label 1 take their normal. For any other wall norma stays zero, so
            // the wall, its cuboid and its doors shift by nothing and the room-area update is
            // skipped.
            if (walls[mf][mw].label == 1)
            {
                norma = walls[mf][mw].normal;
                // Flips the normal to the side the pointer moved toward, because currmove carries
                // no sign.
                if (currArr.Normalize().Dot(norma) < 0)
                    norma = -1 * norma;
            }

            // Endpoints and cuboid vertices get the same shift, so the drawn wall stays aligned
            // with its logical endpoints.
            walls[mf][mw].endPoints[0].Coord += currmove * norma;
            walls[mf][mw].endPoints[1].Coord += currmove * norma;

            for (i = 0; i < walls[mf][mw].cuboid.vertices.Count; i++)
                walls[mf][mw].cuboid.vertices[i].Coord += currmove * norma;


            // The area swept by the wall is its length times currmove. Each adjacent room whose
            // mwc vector points the same way as the normal gains that area, and every other
            // adjacent room loses it. The side perpendicular to the motion is then recomputed from
            // the new area. Example: a wall of length 4 moving 0.5 adds 2 to one room and removes
            // 2 from the room behind it.
            if (isOpt && !norma.IsNull())
            {
                double roome = (walls[mf][mw].endPoints[0].Coord - walls[mf][mw].endPoints[1].Coord).Length() * currmove;
                for (i = 0; i < walls[mf][mw].roomIndices.Count; i++)
                {
                    int ci = walls[mf][mw].roomIndices[i];

                    Vector2d vorma = new Vector2d(norma.x, norma.y);
                    double currArea = recRooms[mf][ci].width * recRooms[mf][ci].length;
                    if (mwc[i].Dot(vorma) > 0)
                    {
                        currArea += roome;
                        if (mxy == 0)
                            recRooms[mf][ci].width = currArea / recRooms[mf][ci].length;
                        else
                            recRooms[mf][ci].length = currArea / recRooms[mf][ci].width;

                    }
                    else
                    {
                        currArea -= roome;
                        if (mxy == 0)
                            recRooms[mf][ci].width = currArea / recRooms[mf][ci].length;
                        else
                            recRooms[mf][ci].length = currArea / recRooms[mf][ci].width;

                    }

                    recRooms[mf][ci].area = currArea;
                }
            }

            // Final update of the drag: snap, then propagate the change to related walls and room
            // outlines.
            if (up == 1)
            {
                // SnapWall moves only the endpoints, so its returned offset is applied to the
                // cuboid here. Absolute normal components keep the offset on the moving axis with
                // snp's own sign. The first half of the cuboid vertices is mirrored into
                // planeVertices, which must therefore hold at least that many entries.
                double snp = SnapWall(mf, mw);

                Vector3d vec;
                if (Math.Abs(snp) > thresh)
                {
                    vec = new Vector3d(Math.Abs(norma.x), Math.Abs(norma.y), 0);
                    for (i = 0; i < walls[mf][mw].cuboid.vertices.Count; i++)
                    {
                        walls[mf][mw].cuboid.vertices[i].Coord += snp * vec;

                        if (i < walls[mf][mw].cuboid.vertices.Count / 2)
                            walls[mf][mw].cuboid.planeVertices[i].Coord = walls[mf][mw].cuboid.vertices[i].Coord;
                    }

                }

                // refConst is the wall's final coordinate on its moving axis: x when the normal
                // has no y component, y otherwise.
                double refConst = 0;
                if (Math.Abs(norma.y) < thresh)
                    refConst = walls[mf][mw].endPoints[0].Coord.x;
                else
                    refConst = walls[mf][mw].endPoints[0].Coord.y;

                // Unit direction from the original first endpoint to its final position. It is
                // passed with refConst to every related wall pair, so wallinds must have an even
                // count.
                vec = (walls[mf][mw].endPoints[0].Coord - t_endPoints[0]).Normalize();
                for (i = 0; i < wallinds.Count; i += 2)
                    UpdateRelatedWall(wallinds[i], wallinds[i + 1], vec, refConst);
       
                // Rebuilds every room's vertex ring on the floor now that the wall has moved.
                FindRoomVertices(mf);
            }

            // Doors on the wall follow the same incremental shift, then are rebuilt with the
            // current transformation.
            if (walls[mf][mw].doors != null)
            {
                Door dr;
                for (i = 0; i < walls[mf][mw].doors.Count; i++)
                {
                    dr = walls[mf][mw].doors[i];

                    for (j = 0; j < dr.cuboid.vertices.Count; j++)
                        dr.cuboid.vertices[j].Coord += currmove * norma;
                    dr.cuboid.endPoints[0].Coord += currmove * norma;
                    dr.cuboid.endPoints[1].Coord += currmove * norma;

                    dr.UpdateDoor(ctrans);
                }


            }
        }

        /// <summary>
        /// Snaps wall indW to the nearest other wall of compatible type whose coordinate on the
        /// moving axis is within 0.04, setting both endpoints to that coordinate. Returns the
        /// signed offset applied, or 0 when nothing is close enough. Example: a target at x = 5.02
        /// and the wall at x = 5.00 returns 0.02 and sets both endpoint x values to 5.02.
        /// </summary>
        public double SnapWall(int indF, int indW)
        {
            int i;
            int indWall1 = -1;
            double val = 0, min = double.MaxValue;
            // This local thresh hides the class field for the rest of the method.
            double thresh = 0.04;
            // wall matching
            for (i = 0; i < walls[indF].Count; i++)
            {
                if (i == indW)
                    continue;

                // Compatible means the same type or |type - 2|. So type 0 matches 0 or 2, type 2
                // matches 2 or 0, type 3 matches 3 or 1, and type 1 matches only 1. Types 0 and 2
                // compare x; all other types compare y, using only endPoints[0].
                if (walls[indF][i].type == walls[indF][indW].type || walls[indF][i].type == Math.Abs(walls[indF][indW].type - 2))
                {
                    if (walls[indF][indW].type == 0 || walls[indF][indW].type == 2)
                    {
                        val = Math.Abs(walls[indF][i].endPoints[0].Coord.x - walls[indF][indW].endPoints[0].Coord.x);
                        if (val < min)
                        {
                            min = val;
                            indWall1 = i;
                        }
                    }
                    else
                    {
                        val = Math.Abs(walls[indF][i].endPoints[0].Coord.y - walls[indF][indW].endPoints[0].Coord.y);
                        if (val < min)
                        {
                            min = val;
                            indWall1 = i;
                        }
                    }
                }
            }
            val = 0;
            // When no candidate exists, min stays at MaxValue and nothing snaps. indWall1 is set
            // whenever this test passes.
            if (min <= thresh)
            {
                if (walls[indF][indW].type == 0 || walls[indF][indW].type == 2)
                {
                    val = walls[indF][indWall1].endPoints[0].Coord.x - walls[indF][indW].endPoints[0].Coord.x;
                    walls[indF][indW].endPoints[0].Coord.x = walls[indF][indWall1].endPoints[0].Coord.x;
                    walls[indF][indW].endPoints[1].Coord.x = walls[indF][indWall1].endPoints[0].Coord.x;
                }
                else
                {
                    val = walls[indF][indWall1].endPoints[0].Coord.y - walls[indF][indW].endPoints[0].Coord.y;
                    walls[indF][indW].endPoints[0].Coord.y = walls[indF][indWall1].endPoints[0].Coord.y;
                    walls[indF][indW].endPoints[1].Coord.y = walls[indF][indWall1].endPoints[0].Coord.y;
                }

            }

            return val;
        }


        /// <summary>
        /// Repairs the wall list of activeFloor after a drag. Walls that lost length are deleted,
        /// walls crossed by the old or new endpoints are split, missing bridges to the old
        /// endpoints are added, and overlapping collinear walls are trimmed or removed. Throughout,
        /// every room's wallIndices is shifted to match. Requires MoveWall's first call to have
        /// created relatedVerts and deleteVertex and set orv0/orv1. The method ends by clearing the
        /// selection and regenerating cuboids, normals and room vertices.
        /// </summary>
        public void ReBuildWalls(int floor)
        {
            int i, j, k, l;

            List<int> rois = new List<int>();

            List<int> nwInds = new List<int>();
            if (moveWall[0] == -1 || moveWall[1] == -1)
                return;

            MyGeometry.Vertex ep0, ep1;
            bool b0t, b1t;

            bool[] connected0 = new bool[2];

            connected0[0] = false;
            connected0[1] = false;


            // A copy of an original endpoint is added once for each wall touching it, so
            // duplicates are possible. connected0 records which end had a neighbour. Because of
            // the else, a wall touching both ends counts only for orv0.
            for (i = 0; i < walls[activeFloor].Count; i++)
            {
                if ((walls[activeFloor][i].endPoints[0].Coord - orv0.Coord).Length() < thresh || (walls[activeFloor][i].endPoints[1].Coord - orv0.Coord).Length() < thresh)
                {
                    relatedVerts.Add(new Vertex(orv0));
                    connected0[0] = true;
                }
                else if ((walls[activeFloor][i].endPoints[0].Coord - orv1.Coord).Length() < thresh || (walls[activeFloor][i].endPoints[1].Coord - orv1.Coord).Length() < thresh)
                {
                    relatedVerts.Add(new Vertex(orv1));
                    connected0[1] = true;
                }
            }

            // The moved wall's new endpoints also become split candidates.
            relatedVerts.Add(new Vertex(walls[activeFloor][moveWall[1]].endPoints[0]));
            relatedVerts.Add(new Vertex(walls[activeFloor][moveWall[1]].endPoints[1]));

            // Walls collapsed to near-zero length by the move are queued for deletion.
            for (i = 0; i < walls[activeFloor].Count; i++)
            {
                if ((walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][i].endPoints[1].Coord).Length() < thresh)
                    deleteVertex.Add(i);
            }

            // The deletion loop never adjusts the remaining entries of deleteVertex, so their
            // order and uniqueness prepared here matter.
            InverseSort(deleteVertex);

            Distinct(deleteVertex);

            int p, q, r;
            List<int> inds;


            if (deleteVertex.Count > 0)
            {
                for (i = 0; i < deleteVertex.Count; i++)
                {
                    // After wall k is removed, every room drops k and shifts higher indices down
                    // by one, and so does the selected wall's index. Example: removing 3 turns
                    // room indices 4 and 7 into 3 and 6.
                    k = deleteVertex[i];

                    walls[activeFloor].RemoveAt(k);

                    if (moveWall[1] > k)
                        moveWall[1]--;
                    for (j = 0; j < recRooms[activeFloor].Count; j++)
                    {
                        recRooms[activeFloor][j].wallIndices.Remove(k);

                        for (l = 0; l < recRooms[activeFloor][j].wallIndices.Count; l++)
                            if (recRooms[activeFloor][j].wallIndices[l] > k)
                                recRooms[activeFloor][j].wallIndices[l] -= 1;
                    }
                }
            }

            int add2move = -1; // index of the new wall after intersection
            for (i = 0; i < walls[activeFloor].Count; i++)
            {
                // Walls listed in indwalls, when present, are never split.
                if ((indwalls != null && indwalls.Count > 0) && (i == indwalls[0] || i == indwalls[1]))
                    continue;

                ep0 = walls[activeFloor][i].endPoints[0];
                ep1 = walls[activeFloor][i].endPoints[1];

                add2move = i;
                for (j = 0; j < relatedVerts.Count; j++)
                {
                    // Re-read on each pass, so after a split the remaining related vertices are
                    // tested against the new first half at index i.
                    ep0 = walls[activeFloor][i].endPoints[0];
                    ep1 = walls[activeFloor][i].endPoints[1];
                    // A related vertex lying on wall i splits it into ep0→vertex and vertex→ep1.
                    // Both halves get only the rooms that the wall shares with the moved wall.
                    // Example: a wall (0,0)-(6,0) with a vertex at (2,0) becomes (0,0)-(2,0) and
                    // (2,0)-(6,0).
                    if (Point_In_Line(ep0.Coord, ep1.Coord, relatedVerts[j].Coord))
                    {

                        inds = new List<int>();

                        inds = Intersect(walls[activeFloor][i].roomIndices, walls[activeFloor][moveWall[1]].roomIndices);

                        // Higher indices are not shifted down here because the insert at the same
                        // position restores the count. Only the second insert, at i + 1, pushes
                        // room indices above i up by one.
                        walls[activeFloor].RemoveAt(i);

                        for (k = 0; k < recRooms[activeFloor].Count; k++)
                            recRooms[activeFloor][k].wallIndices.Remove(i);


                        walls[activeFloor].Insert(i, new Wall(new Vertex(ep0), new Vertex(relatedVerts[j])));
                        walls[activeFloor][i].roomIndices = new List<int>();

                        nwInds.Add(i);

                        for (k = 0; k < inds.Count; k++)
                            walls[activeFloor][i].roomIndices.Add(inds[k]);

                        FindRoomWalls(activeFloor);
                        // new walls
                        walls[activeFloor].Insert(i + 1, new Wall(new Vertex(relatedVerts[j]), new Vertex(ep1)));
                        walls[activeFloor][i + 1].roomIndices = new List<int>();

                        for (p = 0; p < recRooms[activeFloor].Count; p++)
                        {
                            for (q = 0; q < recRooms[activeFloor][p].wallIndices.Count; q++)
                                if (recRooms[activeFloor][p].wallIndices[q] > i)
                                    recRooms[activeFloor][p].wallIndices[q] += 1;


                        }

                        for (k = 0; k < inds.Count; k++)
                            walls[activeFloor][i + 1].roomIndices.Add(inds[k]);

                        nwInds.Add(i + 1);

                        FindRoomWalls(activeFloor);

                        // A split before the selected wall moves its index up by one.
                        if (i < moveWall[1])
                            moveWall[1]++;


                        walls[activeFloor][moveWall[1]].special[0] = false;

                        add2move = i + 1;
                        continue;
                    }

                }
            }

            // Works out room membership for each wall created by a split.
            for (i = 0; i < nwInds.Count; i++)
                RoomBelong(nwInds[i]);

            FindRoomWalls(activeFloor);

            bool[] connectedn = new bool[2] { false, false };




            // connectedn[e] is true when some wall contains both the original and the new position
            // of end e, meaning a wall already bridges the gap that the move opened.
            for (i = 0; i < walls[activeFloor].Count; i++)
            {
                b0t = Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, orv0.Coord);

                bool btn0 = Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, walls[activeFloor][moveWall[1]].endPoints[0].Coord);

                if (b0t && btn0)
                    connectedn[0] = true;

                b1t = Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, orv1.Coord);

                bool btn1 = Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, walls[activeFloor][moveWall[1]].endPoints[1].Coord);

                if (b1t && btn1)
                    connectedn[1] = true;
            }


            // The old first end had a neighbour and nothing bridges it, so a wall from orv0 to the
            // new first endpoint is inserted just after the moved wall. Room indices above the
            // moved wall shift up. Example: moving a wall from x = 5 to x = 6 adds (5,0)-(6,0)
            // when orv0 is (5,0).
            if (connected0[0] && !connectedn[0])
            {
                walls[activeFloor].Insert(moveWall[1] + 1, new Wall(new Vertex(orv0), new Vertex(walls[activeFloor][moveWall[1]].endPoints[0].Coord)));
                walls[activeFloor][moveWall[1] + 1].special[1] = true;
                walls[activeFloor][moveWall[1] + 1].roomIndices = new List<int>();

                for (q = 0; q < recRooms[activeFloor].Count; q++)
                {
                    for (r = 0; r < recRooms[activeFloor][q].wallIndices.Count; r++)
                        if (recRooms[activeFloor][q].wallIndices[r] > moveWall[1])
                            recRooms[activeFloor][q].wallIndices[r] += 1;
                }

                RoomBelong(moveWall[1] + 1);

                FindRoomWalls(activeFloor);
            }

            if (connected0[1] && !connectedn[1])
            {
                // Same for the second end, with the bridge running from the new endpoint to orv1
                // and both special flags set.
                walls[activeFloor].Insert(moveWall[1] + 1, new Wall(new Vertex(walls[activeFloor][moveWall[1]].endPoints[1].Coord), new Vertex(orv1)));
                walls[activeFloor][moveWall[1] + 1].special[1] = true;
                walls[activeFloor][moveWall[1] + 1].special[0] = true;
                walls[activeFloor][moveWall[1] + 1].roomIndices = new List<int>();

                for (q = 0; q < recRooms[activeFloor].Count; q++)
                {
                    for (r = 0; r < recRooms[activeFloor][q].wallIndices.Count; r++)
                        if (recRooms[activeFloor][q].wallIndices[r] > moveWall[1])
                            recRooms[activeFloor][q].wallIndices[r] += 1;
                }

                RoomBelong(moveWall[1] + 1);

                FindRoomWalls(activeFloor);
            }

            List<int> rmInds = new List<int>();
            bool change = false;

            // remove overlap and collinear walls
            int index, p2;
            // Overlap clean-up over all pairs. When change is set, i is stepped back so that the
            // wall shortened on the previous pass is compared again with its new geometry.
            for (i = 0; i < walls[activeFloor].Count - 1; i++)
            {
                if (change)
                {
                    i--;
                    change = false;
                }

                for (j = i + 1; j < walls[activeFloor].Count; j++)
                {
                    // Wall i lies within wall j. An equal length means a duplicate: j is removed,
                    // room indices are fixed, and j is reused. Otherwise j is trimmed by moving
                    // its shared endpoint to i's far end. Example: j (0,0)-(4,0) and i (0,0)-(1,0)
                    // make j (1,0)-(4,0).
                    if (Point_On_Line(walls[activeFloor][j].endPoints[0].Coord, walls[activeFloor][j].endPoints[1].Coord, walls[activeFloor][i].endPoints[0].Coord) && Point_On_Line(walls[activeFloor][j].endPoints[0].Coord, walls[activeFloor][j].endPoints[1].Coord, walls[activeFloor][i].endPoints[1].Coord))
                    {

                        if (Math.Abs((walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][i].endPoints[1].Coord).Length() - (walls[activeFloor][j].endPoints[0].Coord - walls[activeFloor][j].endPoints[1].Coord).Length()) < thresh)
                        {
                            for (p2 = 0; p2 < recRooms[activeFloor].Count; p2++)
                            {
                                recRooms[activeFloor][p2].wallIndices.Remove(j);

                                for (q = 0; q < recRooms[activeFloor][p2].wallIndices.Count; q++)
                                {
                                    index = recRooms[activeFloor][p2].wallIndices[q];
                                    if (index > j)
                                        recRooms[activeFloor][p2].wallIndices[q] -= 1;
                                }
                            }

                            walls[activeFloor].RemoveAt(j);

                            j--;

                            continue;

                        }

                        if ((walls[activeFloor][j].endPoints[0].Coord - walls[activeFloor][i].endPoints[0].Coord).Length() < thresh)
                            walls[activeFloor][j].endPoints[0] = new Vertex(walls[activeFloor][i].endPoints[1]);
                        else if ((walls[activeFloor][j].endPoints[0].Coord - walls[activeFloor][i].endPoints[1].Coord).Length() < thresh)
                            walls[activeFloor][j].endPoints[0] = new Vertex(walls[activeFloor][i].endPoints[0]);
                        else if ((walls[activeFloor][j].endPoints[1].Coord - walls[activeFloor][i].endPoints[0].Coord).Length() < thresh)
                            walls[activeFloor][j].endPoints[1] = new Vertex(walls[activeFloor][i].endPoints[1]);
                        else if ((walls[activeFloor][j].endPoints[1].Coord - walls[activeFloor][i].endPoints[1].Coord).Length() < thresh)
                            walls[activeFloor][j].endPoints[1] = new Vertex(walls[activeFloor][i].endPoints[0]);
                    }
                    else if (Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, walls[activeFloor][j].endPoints[0].Coord) && Point_On_Line(walls[activeFloor][i].endPoints[0].Coord, walls[activeFloor][i].endPoints[1].Coord, walls[activeFloor][j].endPoints[1].Coord))
                    {
                        // Wall j lies within wall i: i is trimmed the same way and revisited. If
                        // the two share no endpoint, i is left as it is.
                        if ((walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][j].endPoints[0].Coord).Length() < thresh)
                            walls[activeFloor][i].endPoints[0] = new Vertex(walls[activeFloor][j].endPoints[1]);
                        else if ((walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][j].endPoints[1].Coord).Length() < thresh)
                            walls[activeFloor][i].endPoints[0] = new Vertex(walls[activeFloor][j].endPoints[0]);
                        else if ((walls[activeFloor][i].endPoints[1].Coord - walls[activeFloor][j].endPoints[0].Coord).Length() < thresh)
                            walls[activeFloor][i].endPoints[1] = new Vertex(walls[activeFloor][j].endPoints[1]);
                        else if ((walls[activeFloor][i].endPoints[1].Coord - walls[activeFloor][j].endPoints[1].Coord).Length() < thresh)
                            walls[activeFloor][i].endPoints[1] = new Vertex(walls[activeFloor][j].endPoints[0]);
                        else
                            continue;

                        change = true;
                    }
                    else if (
                        (walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][j].endPoints[1].Coord).Length() < thresh
                        || (walls[activeFloor][i].endPoints[1].Coord - walls[activeFloor][j].endPoints[0].Coord).Length() < thresh
                        || (walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][j].endPoints[0].Coord).Length() < thresh
                        || (walls[activeFloor][i].endPoints[1].Coord - walls[activeFloor][j].endPoints[1].Coord).Length() < thresh
                        )
                    {
                        // Pairs that only touch at an endpoint are recorded two indices at a time.
                        rmInds.Add(i);
                        rmInds.Add(j);
                    }
                }
            }

            i = 0;
            while (i < rmInds.Count - 1)
            {
                i += 2;
            }

            // Ends the drag by clearing both the cuboid and the wall selection.
            moveCuboid[0] = -1;
            moveCuboid[1] = -1;
            moveWall[0] = -1;
            moveWall[1] = -1;

            // The floor's cuboids are discarded, and newed gets two slots per wall before each
            // wall's normal and vertices are regenerated.
            cuboids[activeFloor] = new List<Cuboid>();

            newed = new int[walls[activeFloor].Count * 2];

            for (i = 0; i < walls[activeFloor].Count; i++)
                walls[activeFloor][i].GetNormal();

            for (i = 0; i < walls[activeFloor].Count; i++)
                NewVertices(activeFloor, i);


            AddConnection(activeFloor, true);
            FindRoomVertices(activeFloor);
        }

        /// <summary>
        /// Builds each room's vertex ring by chaining its walls end to end. It starts from a wall
        /// of type 0 or 2 found at the lower-left end of the room, adds each room's polygon area to
        /// Area and sets the room centre to the mean of the ring's vertices. The ring holds the
        /// walls' own endpoint objects, so later wall edits also move the room's vertices.
        /// </summary>
        public void OrderRoomVertices(int activeF)
        {
            Area = 0;
            int i, j, k, dirA;
            Vector3d tmc, tlast;
            List<int> indsf;


            double vthresh = 0.001;
            bool changed = false;
            for (i = 0; i < recRooms[activeF].Count; i++)
            {

                indsf = new List<int>();
                k = 0;
                indsf.Add(recRooms[activeF][i].wallIndices[0]);
                // dirA selects the start end of the first wall: endpoint 0 when it is not beyond
                // endpoint 1 in both x and y (within thresh), otherwise endpoint 1.
                if (walls[activeF][indsf[0]].endPoints[0].Coord.x < walls[activeF][indsf[0]].endPoints[1].Coord.x + thresh && walls[activeF][indsf[0]].endPoints[0].Coord.y < walls[activeF][indsf[0]].endPoints[1].Coord.y + thresh)
                    dirA = 0;
                else
                    dirA = 1;


                // Replaces the current start whenever a later wall of type 0 or 2 has an endpoint
                // at or below-left of it, then records which end that is.
                for (j = 1; j < recRooms[activeF][i].wallIndices.Count; j++)
                {
                    indsf.Add(recRooms[activeF][i].wallIndices[j]);
                    if (walls[activeF][indsf[j]].endPoints[0].Coord.x < walls[activeF][indsf[k]].endPoints[dirA].Coord.x + thresh && walls[activeF][indsf[j]].endPoints[0].Coord.y < walls[activeF][indsf[k]].endPoints[dirA].Coord.y + thresh && (walls[activeF][indsf[j]].type == 0 || walls[activeF][indsf[j]].type == 2))
                    {
                        k = j;
                        dirA = 0;
                    }
                    else if (walls[activeF][indsf[j]].endPoints[1].Coord.x <= walls[activeF][indsf[k]].endPoints[dirA].Coord.x + thresh && walls[activeF][indsf[j]].endPoints[1].Coord.y <= walls[activeF][indsf[k]].endPoints[dirA].Coord.y + thresh && (walls[activeF][indsf[j]].type == 0 || walls[activeF][indsf[j]].type == 2))
                    {
                        k = j;
                        dirA = 1;
                    }
                }

                recRooms[activeF][i].vertices = new List<Vertex>();

                recRooms[activeF][i].vertices.Add(walls[activeF][indsf[k]].endPoints[dirA]);
                recRooms[activeF][i].vertices.Add(walls[activeF][indsf[k]].endPoints[1 - dirA]);

                // The start wall is used up, and its two ends seed the ring.
                indsf.RemoveAt(k);

                tmc = new Vector3d(0, 0, 0);
                tmc += recRooms[activeF][i].vertices[0].Coord;
                tmc += recRooms[activeF][i].vertices[1].Coord;

                // Stops with one wall left, which only closes the ring back to vertices[0].
                // Example: a four-wall room gives 2 start vertices plus 2 chained ones, so 4
                // vertices.
                while (indsf.Count > 1)
                {
                    changed = false;
                    tlast = recRooms[activeF][i].vertices[recRooms[activeF][i].vertices.Count - 1].Coord;
                    for (j = 0; j < indsf.Count; j++)
                    {
                        // An endpoint within vthresh (0.001) of the chain's end is snapped exactly
                        // onto it, removing drift, and the wall's other endpoint extends the ring.
                        if ((tlast - walls[activeF][indsf[j]].endPoints[0].Coord).Length() < vthresh)
                        {
                            walls[activeF][indsf[j]].endPoints[0].Coord.x = tlast.x;
                            walls[activeF][indsf[j]].endPoints[0].Coord.y = tlast.y;
                            recRooms[activeF][i].vertices.Add(walls[activeF][indsf[j]].endPoints[1]);
                            tmc += walls[activeF][indsf[j]].endPoints[1].Coord;
                            indsf.RemoveAt(j);

                            changed = true;
                            break;
                        }
                        else if ((tlast - walls[activeF][indsf[j]].endPoints[1].Coord).Length() < vthresh)
                        {
                            walls[activeF][indsf[j]].endPoints[1].Coord.x = tlast.x;
                            walls[activeF][indsf[j]].endPoints[1].Coord.y = tlast.y;
                            recRooms[activeF][i].vertices.Add(walls[activeF][indsf[j]].endPoints[0]);
                            tmc += walls[activeF][indsf[j]].endPoints[0].Coord;
                            indsf.RemoveAt(j);
                            changed = true;
                            break;
                        }
                    }

                    // No wall continues the chain, so the ring is left as built so far.
                    if (!changed)
                        break;
                }
                Area += PolygonArea(recRooms[activeF][i].vertices);
                // The mean of the vertices, not the area centroid. Example: (0,0), (4,0), (4,3),
                // (0,3) gives (2, 1.5).
                Vector3d tcenter = tmc / recRooms[activeF][i].vertices.Count;
                recRooms[activeF][i].center = new Vector2d(tcenter.x, tcenter.y);

            }
        }

        /// <summary>
        /// Resets Area and gathers both endpoints of every wall of each room, removing duplicates,
        /// then lets OrderRoomVertices rebuild the ordered rings, centres and Area. Each room needs
        /// at least one wall index, because wallIndices[0] is read.
        /// </summary>
        public void FindRoomVertices(int activeF)
        {
            Area = 0;
            int i, j, wind;
            List<int> indsf;
            for (i = 0; i < recRooms[activeF].Count; i++)
            {
                indsf = new List<int>();
                wind = 0;
                indsf.Add(recRooms[activeF][i].wallIndices[0]);
                recRooms[activeF][i].vertices = new List<Vertex>();
                for (j = 0; j < recRooms[activeF][i].wallIndices.Count; j++)
                {
                    wind = recRooms[activeF][i].wallIndices[j];
                    recRooms[activeF][i].vertices.Add(walls[activeF][wind].endPoints[0]);
                    recRooms[activeF][i].vertices.Add(walls[activeF][wind].endPoints[1]);
                }
            }

            // Each room's list holds two endpoints per wall, so shared corners appear twice until
            // removed here.
            for (i = 0; i < recRooms[activeF].Count; i++)
                Distinct(recRooms[activeF][i].vertices);


            OrderRoomVertices(activeF);
        }


    }

}
