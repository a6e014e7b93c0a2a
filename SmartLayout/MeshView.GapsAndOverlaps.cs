/*
 * Tidies the rectangular rooms of one floor, held in recRooms[floor], so that together they cover
 * the plan without slivers, gaps or overlaps. Room edges are snapped onto the floor outline and
 * onto each other's coordinates. The distinct vertex x and y values then form a grid whose cells
 * are probed at their midpoints. A cell that no room covers is filled by stretching a neighbouring
 * room across it, and a cell that two or more rooms cover is cut out of one of them. Rooms are
 * edited in place (vertex list, center, width, length), and the gap and overlap steps never pick a
 * room named "Stair" to change.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;

namespace SmartLayout
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// Snaps room edges lying within 1e-3 of a floor boundary edge exactly onto it.
        /// bounds[floor] is the outline as a closed polygon, and bdInds[i] lists the rooms along
        /// edge i, so bdInds must not have more entries than the outline has points. An edge whose
        /// ends share x is treated as vertical and snaps vertex x; every other edge snaps vertex y.
        /// The center moves by half the offset and width or length grows by it, using the offset of
        /// the last vertex snapped.
        /// </summary>
        public void FixBound(int floor)
        {
            int i, j, ind, k;
            // One tolerance serves both for deciding an edge's orientation and for matching
            // vertices to it.
            double th = 1e-3;
            double delx = 0;
            for (i = 0; i < bdInds.Length; i++)
            {
                // Vertical when both ends share x, e.g. (0,0) to (0,8); the % wrap lets the last
                // outline point pair with point 0 to close the polygon.
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < th)
                {
                    k = 0;
                }
                else
                {
                    k = 1;
                }
                for (j = 0; j < bdInds[i].Count(); j++)
                {
                    ind = bdInds[i][j];
                    bool fixed1 = false;
                    if (k == 0)
                    {
                        for (int ii = 0; ii < recRooms[floor][ind].vertex.Count; ii++)
                        {
                            // Only the coordinate across the edge is compared, not whether the
                            // vertex lies between the edge's ends, so any vertex of a listed room
                            // at that x is moved.
                            if (Math.Abs(recRooms[floor][ind].vertex[ii].x - bounds[floor][i].x) < th)
                            {
                                delx = bounds[floor][i].x - recRooms[floor][ind].vertex[ii].x;
                                recRooms[floor][ind].vertex[ii] = new MyGeometry.Vector2d(bounds[floor][i].x, recRooms[floor][ind].vertex[ii].y);
                                fixed1 = true;
                            }
                        }

                        if (fixed1)
                        {
                            // Example: boundary x = 10.0 and a vertex at 9.9995 give delx =
                            // 0.0005, so the center shifts 0.00025 right and width grows by
                            // 0.0005.
                            recRooms[floor][ind].center = recRooms[floor][ind].center + delx / 2 * new MyGeometry.Vector2d(1, 0);
                            recRooms[floor][ind].width += delx;
                        }
                    }
                    else
                    {
                        for (int ii = 0; ii < recRooms[floor][ind].vertex.Count; ii++)
                        {
                            if (Math.Abs(recRooms[floor][ind].vertex[ii].y - bounds[floor][i].y) < th)
                            {
                                // In this branch delx holds a y offset, and it feeds length rather
                                // than width.
                                delx = bounds[floor][i].y - recRooms[floor][ind].vertex[ii].y;
                                recRooms[floor][ind].vertex[ii] = new MyGeometry.Vector2d(recRooms[floor][ind].vertex[ii].x, bounds[floor][i].y);                             
                                fixed1 = true;
                            }
                        }
                        if (fixed1)
                        {
                            recRooms[floor][ind].center = recRooms[floor][ind].center + delx / 2 * new MyGeometry.Vector2d(0,1);
                            recRooms[floor][ind].length += delx;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Removes small mismatches between the edges of different rooms by copying coordinates
        /// from earlier rooms in the list onto later ones. It relies on the vertex order set by
        /// ResetVertex: vertices 0 and 1 form the right edge, 2 and 3 the left, 0 and 3 the bottom,
        /// and 1 and 2 the top. For each pair i &lt; j, room i's right and left x (vertices 0 and
        /// 2) and bottom and top y (vertices 0 and 1) are compared with each side of room j. Any
        /// side within 0.04 is moved onto that value, together with its paired vertex, the width or
        /// length, and the center.
        /// </summary>
        public void FixRounding(int floor)
        {
            int i, j, kk;
            double d;
            double th = 0.04;// [(0,th)]->[0]
            MyGeometry.Vector2d rj = new MyGeometry.Vector2d(1, 0);
            MyGeometry.Vector2d up = new MyGeometry.Vector2d(0, 1);
            // Room i is the reference and only rooms after it move, so earlier rooms win; a room
            // that was moved as j later serves as the reference for the rooms after it.
            for (i = 0; i < recRooms[floor].Count - 1; i++)
            {
                for (kk = 0; kk < 4; kk += 2)
                {
                    for (j = i + 1; j < recRooms[floor].Count; j++)
                    {
                        d = recRooms[floor][i].vertex[kk].x;
                        d = d - recRooms[floor][j].vertex[0].x;
                        // Example: room i at x 5.00 and room j's right edge at 5.03 give d =
                        // -0.03, so j's right edge moves to 5.00, its width shrinks by 0.03 and
                        // its center shifts by -0.015. An exact match gives d = 0 and changes
                        // nothing.
                        if (Math.Abs(d) < th)
                        {// round inconsistent, need to round vertex j[0],[1]
                            recRooms[floor][j].vertex[0] = new MyGeometry.Vector2d(recRooms[floor][i].vertex[kk].x, recRooms[floor][j].vertex[0].y);
                            recRooms[floor][j].vertex[1] = new MyGeometry.Vector2d(recRooms[floor][i].vertex[kk].x, recRooms[floor][j].vertex[1].y);
                            recRooms[floor][j].width += d;
                            recRooms[floor][j].center = recRooms[floor][j].center + d / 2 * rj;
                        }
                        d = recRooms[floor][i].vertex[kk].x;
                        d = d - recRooms[floor][j].vertex[2].x;
                        if (Math.Abs(d) < th)
                        {// round inconsistent, need to round vertex j[2],[3]
                            recRooms[floor][j].vertex[2] = new MyGeometry.Vector2d(recRooms[floor][i].vertex[kk].x, recRooms[floor][j].vertex[2].y);
                            recRooms[floor][j].vertex[3] = new MyGeometry.Vector2d(recRooms[floor][i].vertex[kk].x, recRooms[floor][j].vertex[3].y);
                            // A left edge that moves right narrows the room, so width takes minus
                            // d, while the center still shifts by d/2.
                            recRooms[floor][j].width -= d;
                            recRooms[floor][j].center = recRooms[floor][j].center + d / 2 * rj;
                        }
                    }
                }
                for (kk = 0; kk < 2; kk++)
                {
                    for (j = i + 1; j < recRooms[floor].Count; j++)
                    {
                        d = recRooms[floor][i].vertex[kk].y;
                        d = d - recRooms[floor][j].vertex[0].y;
                        if (Math.Abs(d) < th)
                        {// round inconsistent, need to round vertex j[0],[3]
                            recRooms[floor][j].vertex[0] = new MyGeometry.Vector2d(recRooms[floor][j].vertex[0].x, recRooms[floor][i].vertex[kk].y);
                            recRooms[floor][j].vertex[3] = new MyGeometry.Vector2d(recRooms[floor][j].vertex[3].x, recRooms[floor][i].vertex[kk].y);

                            // A bottom edge that moves up shortens the room, so length drops by d;
                            // the top-edge case below adds d instead.
                            recRooms[floor][j].length -= d;
                            recRooms[floor][j].center = recRooms[floor][j].center + d / 2 * up;
                        }
                        d = recRooms[floor][i].vertex[kk].y;
                        d = d - recRooms[floor][j].vertex[1].y;
                        if (Math.Abs(d) < th)
                        {// round inconsistent, need to round vertex j[1],[2]
                            recRooms[floor][j].vertex[1] = new MyGeometry.Vector2d(recRooms[floor][j].vertex[1].x, recRooms[floor][i].vertex[kk].y);
                            recRooms[floor][j].vertex[2] = new MyGeometry.Vector2d(recRooms[floor][j].vertex[2].x, recRooms[floor][i].vertex[kk].y);
                            recRooms[floor][j].length += d;
                            recRooms[floor][j].center = recRooms[floor][j].center + d / 2 * up;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills uncovered cells of the floor by stretching one neighbouring room over each. It
        /// builds a grid from the rooms' vertex coordinates and records every cell whose midpoint
        /// lies in no room. For each such cell it picks an adjacent non-stair room whose edge lies
        /// on a side of the cell, and moves that edge across the cell. It returns true when any
        /// uncovered cell was found, even if none could be filled. Rooms change during the loop, so
        /// a cell found up front may already be covered when its turn comes.
        /// </summary>
        public bool FindInsideGaps(int floor)
        {
            //this procedure only focuses on gaps in the interior, and gaps on the boundary will be handled in another procedure
            int i, j, k, n;
            int ind = -1, ind1 = -1, ind2;
            int flag, side;
            bool willshow = false, found = false;

            double x, y;
            double x0, y0, x3, y3, ddsp;
            double dd, ddmin, th = 1e-3;
            MyGeometry.Vector2d orig, newvert;
            MyGeometry.Vector2d[] newgap = new MyGeometry.Vector2d[4];

            List<int>[] inds = new List<int>[4];
            List<double> xx = new List<double>();
            List<double> yy = new List<double>();
            List<double> insidegaps = new List<double>();
            //find gaps on the interior
            //gather different x-lines and y-lines of all rectangles by collecting their vertex coordinates
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                {
                    // Contain removes near-duplicates within 1e-3. The else branch runs only when
                    // the x was already recorded, so a vertex contributes its y only in that case.
                    if (!Contain(xx, recRooms[floor][i].vertex[j].x))
                    {
                        xx.Add(recRooms[floor][i].vertex[j].x);
                    }
                    else if (!Contain(yy, recRooms[floor][i].vertex[j].y))
                    {
                        yy.Add(recRooms[floor][i].vertex[j].y);
                    }
                }
            }
            // Sorted so that each pair of neighbouring entries bounds one grid cell.
            Sort(xx);
            Sort(yy);

            //go through each grid to find gaps
            for (i = 0; i < xx.Count - 1; i++)
            {
                for (j = 0; j < yy.Count - 1; j++)
                {
                    // The cell midpoint is probed so the test never lands on a room edge; e.g. xx
                    // 4 and 6 with yy 3 and 5 probe (5,4).
                    x = (xx[i] + xx[i + 1]) / 2;
                    y = (yy[j] + yy[j + 1]) / 2;
                    newvert = new MyGeometry.Vector2d(x, y);
                    //if the new vertex falls in none of the rectangles, we claim this grid is a gap
                    flag = 0;
                    for (k = 0; k < recRooms[floor].Count; k++)
                    {
                        if (PointInPoly(newvert, recRooms[floor][k].vertex))
                        {
                            flag += 1;
                        }
                    }
                    // No room holds the midpoint, so the cell's x0, x3, y0 and y3 are appended as
                    // four entries; insidegaps is read back four at a time below.
                    if (flag == 0)
                    {
                        //for all rooms falls in the gap, generate new rectangular room inside the gap
                        insidegaps.Add(xx[i]);
                        insidegaps.Add(xx[i + 1]);
                        insidegaps.Add(yy[j]);
                        insidegaps.Add(yy[j + 1]);
                    }
                }
            }
            if (insidegaps.Count > 0)
                willshow = true;
            else
                willshow = false;
            for (i = 0; i < insidegaps.Count; i += 4)
            {
                x0 = insidegaps[i];
                x3 = insidegaps[i + 1];
                y0 = insidegaps[i + 2];
                y3 = insidegaps[i + 3];
                // A temporary room with the gap's corners in ResetVertex order (right-bottom,
                // right-top, left-top, left-bottom) lets NeighborInFourDir search around the gap
                // as it would around any room.
                recRooms[floor].Add(new MyGeometry.Room());
                n = recRooms[floor].Count - 1;
                recRooms[floor][n].center = new MyGeometry.Vector2d((x0 + x3) / 2, (y0 + y3) / 2);
                newgap[0] = new MyGeometry.Vector2d(x3, y0);
                recRooms[floor][n].vertex.Add(newgap[0]);
                newgap[1] = new MyGeometry.Vector2d(x3, y3);
                recRooms[floor][n].vertex.Add(newgap[1]);
                newgap[2] = new MyGeometry.Vector2d(x0, y3);
                recRooms[floor][n].vertex.Add(newgap[2]);
                newgap[3] = new MyGeometry.Vector2d(x0, y0);
                recRooms[floor][n].vertex.Add(newgap[3]);

                inds = NeighborInFourDir(floor, n, true);
                // The temporary room is last in the list, so removing it keeps the neighbour
                // indices in inds valid.
                recRooms[floor].RemoveAt(n); //neighbors already found, remove

                orig = new MyGeometry.Vector2d((x0 + x3) / 2, (y0 + y3) / 2);
                // ddmin and side are reset for each gap, but ind and ind1 are not; side stays -1
                // unless a candidate is chosen, and that guards the use of ind below. All four
                // directions share one ddmin, and on a tie the earlier direction is kept.
                ddmin = double.MaxValue;
                side = -1;
                // Skips the cell when a single room already covers all four corners, e.g. after an
                // earlier pass of this loop stretched a neighbour over it.
                found = GapMerged(newgap, floor);
                if (found) continue;

                for (j = 0; j < inds[0].Count; j++)
                {
                    ind2 = inds[0][j];
                    if (recRooms[floor][ind2].name == "Stair") continue; //stairs cannot be changed

                    for (k = 0; k < recRooms[floor][ind2].vertex.Count; k++)
                    {
                        // Accepts a vertical edge of the neighbour, from vertex k to k+1, that
                        // lies on the gap's right side x3; that edge is the one that would be
                        // moved.
                        if ((Math.Abs(recRooms[floor][ind2].vertex[k].x - recRooms[floor][ind2].vertex[(k + 1) % recRooms[floor][ind2].vertex.Count].x) < th) && (Math.Abs(x3 - recRooms[floor][ind2].vertex[k].x) < th))
                        {
                            if (Math.Abs(recRooms[floor][ind2].vertex[k].x - x3) < th)
                            {
                                // The score is how far the neighbour's center lies from the gap's
                                // midline in y, and a smaller score wins. The break stops the scan
                                // at the first edge that improves the score.
                                ddsp = Math.Abs(orig.y - recRooms[floor][ind2].center.y);
                                if (ddsp < ddmin)
                                {
                                    ddmin = ddsp;
                                    ind = ind2;
                                    ind1 = k;
                                    side = 0;
                                    break;
                                }
                            }
                        }
                    }
                }

                for (j = 0; j < inds[1].Count; j++)
                {
                    ind2 = inds[1][j];
                    if (recRooms[floor][ind2].name == "Stair") continue; //stairs cannot be changed

                    for (k = 0; k < recRooms[floor][ind2].vertex.Count; k++)
                    {
                        // Same test against the gap's left side x0.
                        if ((Math.Abs(recRooms[floor][ind2].vertex[k].x - recRooms[floor][ind2].vertex[(k + 1) % recRooms[floor][ind2].vertex.Count].x) < th) && (Math.Abs(x0 - recRooms[floor][ind2].vertex[k].x) < th))
                        {
                            if (Math.Abs(recRooms[floor][ind2].vertex[k].x - x0) < th)
                            {
                                ddsp = Math.Abs(orig.y - recRooms[floor][ind2].center.y);
                                if (ddsp < ddmin)
                                {
                                    ddmin = ddsp;
                                    ind = ind2;
                                    ind1 = k;
                                    side = 1;
                                    break;
                                }
                            }
                        }
                    }
                }
                //up 
                for (j = 0; j < inds[2].Count; j++)
                {
                    ind2 = inds[2][j];
                    if (recRooms[floor][ind2].name == "Stair") continue; //stairs cannot be changed

                    for (k = 0; k < recRooms[floor][ind2].vertex.Count; k++)
                    {
                        // Horizontal edge on the gap's top side y3, scored by the horizontal
                        // offset between the centers.
                        if ((Math.Abs(recRooms[floor][ind2].vertex[k].y - recRooms[floor][ind2].vertex[(k + 1) % recRooms[floor][ind2].vertex.Count].y) < th) && (Math.Abs(y3 - recRooms[floor][ind2].vertex[k].y) < th))
                        {
                            if (Math.Abs(recRooms[floor][ind2].vertex[k].y - y3) < th)
                            {
                                ddsp = Math.Abs(orig.x - recRooms[floor][ind2].center.x);
                                if (ddsp < ddmin)
                                {//the distance from the midpoint of edge to the gap
                                    ddmin = ddsp;
                                    ind = ind2;
                                    ind1 = k;
                                    side = 2;
                                    break;
                                }
                            }
                        }
                    }
                }

                //down
                for (j = 0; j < inds[3].Count; j++)
                {
                    ind2 = inds[3][j];
                    if (recRooms[floor][ind2].name == "Stair") continue; //stairs cannot be changed

                    for (k = 0; k < recRooms[floor][ind2].vertex.Count; k++)
                    {
                        if ((Math.Abs(recRooms[floor][ind2].vertex[k].y - recRooms[floor][ind2].vertex[(k + 1) % recRooms[floor][ind2].vertex.Count].y) < th) && (Math.Abs(y0 - recRooms[floor][ind2].vertex[k].y) < th))
                        {
                            if (Math.Abs(recRooms[floor][ind2].vertex[k].y - y0) < th)
                            {
                                // This direction is scored differently: by the difference between
                                // the gap width and the length of the neighbour's edge on y0, so
                                // an edge exactly as wide as the gap scores 0.
                                ddsp = Math.Abs(x3 - x0 - Math.Abs(recRooms[floor][ind2].vertex[k].x - recRooms[floor][ind2].vertex[(k + 1) % recRooms[floor][ind2].vertex.Count].x));
                                if (ddsp < ddmin)
                                {
                                    ddmin = ddsp;
                                    ind = ind2;
                                    ind1 = k;
                                    side = 3;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (side == -1) continue; //no neighbor can be extended into this gap
                if (((side == 0) || (side == 1)))
                {
                    // Moves the chosen edge to the gap's far side. Example: gap x0 = 4 and x3 = 6
                    // with the neighbour's edge at x = 4 give dd = 2, so the edge goes to 6, the
                    // center moves 1 to the right and width grows by 2. An edge at 6 gives dd = -2
                    // instead.
                    if (Math.Abs(recRooms[floor][ind].vertex[ind1].x - x0) < th)
                    {
                        dd = x3 - x0;
                    }
                    else
                    {
                        dd = x0 - x3;
                    }
                    recRooms[floor][ind].vertex[ind1] = new MyGeometry.Vector2d(recRooms[floor][ind].vertex[ind1].x + dd, recRooms[floor][ind].vertex[ind1].y);
                    // The edge's second vertex is the next one in cyclic order, matching the k to
                    // k+1 edge tested above.
                    ind2 = (ind1 + 1) % recRooms[floor][ind].vertex.Count;
                    recRooms[floor][ind].vertex[ind2] = new MyGeometry.Vector2d(recRooms[floor][ind].vertex[ind2].x + dd, recRooms[floor][ind].vertex[ind2].y);
                    recRooms[floor][ind].center.x += dd / 2;
                    recRooms[floor][ind].width += Math.Abs(dd);
                }
                else
                {
                    // Vertical counterpart: the edge moves from y0 to y3 or back, and length grows
                    // by the gap height.
                    if (Math.Abs(recRooms[floor][ind].vertex[ind1].y - y0) < th)
                    {
                        dd = y3 - y0;
                    }
                    else
                    {
                        dd = y0 - y3;
                    }
                    recRooms[floor][ind].vertex[ind1] = new MyGeometry.Vector2d(recRooms[floor][ind].vertex[ind1].x, recRooms[floor][ind].vertex[ind1].y + dd);
                    ind2 = (ind1 + 1) % recRooms[floor][ind].vertex.Count;
                    recRooms[floor][ind].vertex[ind2] = new MyGeometry.Vector2d(recRooms[floor][ind].vertex[ind2].x, recRooms[floor][ind].vertex[ind2].y + dd);
                    recRooms[floor][ind].center.y += dd / 2;
                    recRooms[floor][ind].length += Math.Abs(dd);
                }
            }
            return willshow;
        }
        /// <summary>
        /// Reports whether one room alone covers every point in gaps. A point counts when
        /// PointInPoly accepts it or when it lies on one of the room's edges from vertex j to the
        /// next. en marks points already counted, so a point on two edges adds only once. The first
        /// covering room ends the search. Points split across several rooms do not count, and an
        /// empty gaps array matches the first room.
        /// </summary>
        public bool GapMerged(MyGeometry.Vector2d[] gaps, int floor)
        {
            int i, j, k, n;
            bool found = false;
            // go through each room to test if the four sides intersect gaps
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                found = false;
                n = 0; // counter for gaps falling on the 4 edges
                bool[] en = new bool[gaps.Length];
                for (k = 0; k < gaps.Length; k++)
                    if (PointInPoly(gaps[k], recRooms[floor][i].vertex))
                    {
                        en[k] = true;
                        n++;
                    }
                // All points accepted by PointInPoly is enough, and the edge pass is skipped.
                if (n == gaps.Length)
                {
                    found = true;
                    break;
                }
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                {
                    int u = (j + 1) % (recRooms[floor][i].vertex.Count);
                    for (k = 0; k < gaps.Length; k++)
                        if (!en[k])
                        {
                            if (Point_On_Line(recRooms[floor][i].vertex[j], recRooms[floor][i].vertex[u], gaps[k]))
                            {
                                n++;
                                en[k] = true;
                            }
                        }
                }

                if (n >= gaps.Length)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }
        /// <summary>
        /// Detects grid cells covered by two or more rooms and trims one room per cell. times == 1
        /// reads the grid lines from vertex, and any other value reads them from vertices[].Coord,
        /// while the coverage tests always use vertex. Each overlap cell is stored as four numbers
        /// in olaps, with its list of rooms in inds2, and MergeRects may join neighbouring cells.
        /// Each cell is then resolved by cutting a corner notch, removing a three-corner step or
        /// pulling back a whole side. Returns true when any overlap cell was found.
        /// </summary>
        public bool FindOverlaps(int floor, int times)
        {
            int i, j, k, l, q, n;
            int ind = -1;
            int jj = -1;
            double x0, y0, x3, y3, dd1;
            double th = 1e-3;
            MyGeometry.Vector2d orig, newvert, ii, jj2;
            List<int> ttind;

            List<List<int>> inds2 = new List<List<int>>();

            List<double> xx = new List<double>();
            List<double> yy = new List<double>();
            List<double> olaps = new List<double>();
            bool willshow = false;
            if (times == 1)
            {
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                    {
                        // Here x and y are collected independently, each with near-duplicates
                        // within 1e-3 removed.
                        if (!Contain(xx, recRooms[floor][i].vertex[j].x))
                        {
                            xx.Add(recRooms[floor][i].vertex[j].x);
                        }
                        if (!Contain(yy, recRooms[floor][i].vertex[j].y))
                        {
                            yy.Add(recRooms[floor][i].vertex[j].y);
                        }
                    }
                }
            }
            else
            {
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    for (j = 0; j < recRooms[floor][i].vertices.Count; j++)
                    {
                        if (!Contain(xx, recRooms[floor][i].vertices[j].Coord.x))
                        {
                            xx.Add(recRooms[floor][i].vertices[j].Coord.x);
                        }
                        if (!Contain(yy, recRooms[floor][i].vertices[j].Coord.y))
                        {
                            yy.Add(recRooms[floor][i].vertices[j].Coord.y);
                        }
                    }
                }
            }

            Sort(xx);
            Sort(yy);

            //go through each grid to detect overlaps
            for (i = 0; i < xx.Count - 1; i++)
            {
                for (j = 0; j < yy.Count - 1; j++)
                {
                    x0 = (xx[i] + xx[i + 1]) / 2;
                    y0 = (yy[j] + yy[j + 1]) / 2;
                    newvert = new MyGeometry.Vector2d(x0, y0);
                    q = 0;//number of rooms overlapping on this grid
                    List<int> gridinds = new List<int>();
                    for (k = 0; k < recRooms[floor].Count; k++)
                        if (PointInPoly(newvert, recRooms[floor][k].vertex))
                        {
                            q++;
                            gridinds.Add(k);
                        }
                    // inds2 gets one entry per recorded cell, so inds2[m] belongs to olaps entries
                    // 4m to 4m+3 until MergeRects reshapes olaps.
                    if (q >= 2)
                    {
                        olaps.Add(xx[i]);
                        olaps.Add(xx[i + 1]);
                        olaps.Add(yy[j]);
                        olaps.Add(yy[j + 1]);
                        inds2.Add(gridinds);
                    }
                }
            }
            // Neighbouring overlap cells are merged only for this layout and floor; in every other
            // case each cell is handled on its own.
            if ((LayoutInd == 2) && (floor == 1))
                MergeRects(olaps, inds2, floor);
            if (olaps.Count() > 0)
                willshow = true;
            else
                willshow = false;


            //deal with all discovered overlaps grid by grid
            for (i = 0; i < olaps.Count; i += 4)
            {
                x0 = olaps[i];
                x3 = olaps[i + 1];
                y0 = olaps[i + 2];
                y3 = olaps[i + 3];
                List<MyGeometry.Vector2d> olapsquare = new List<MyGeometry.Vector2d>();

                // Corners run bottom-left, top-left, top-right, bottom-right, so (q + 2) % 4 is
                // the corner opposite q.
                olapsquare.Add(new MyGeometry.Vector2d(x0, y0));
                olapsquare.Add(new MyGeometry.Vector2d(x0, y3));
                olapsquare.Add(new MyGeometry.Vector2d(x3, y3));
                olapsquare.Add(new MyGeometry.Vector2d(x3, y0));

                ttind = new List<int>();
                orig = new MyGeometry.Vector2d((x0 + x3) / 2, (y0 + y3) / 2);
                // Rooms are gathered again at the cell center with PointInsidePoly rather than
                // taken from inds2, so changes made for earlier cells are taken into account.
                for (l = 0; l < recRooms[floor].Count; l++)
                    if (PointInsidePoly(orig, recRooms[floor][l].vertex))
                        ttind.Add(l);
                // Only the first ttind.Count - 1 rooms are candidates, so the last room is left
                // alone; each skipped room widens the window by one, up to ttind.Count. Example:
                // ttind {2, 5} checks room 2 and reaches room 5 only if room 2 is a stair or has
                // no matching corner.
                j = ttind.Count - 1;
                for (k = 0; k < j; k++)
                {
                    n = ttind[k];
                    if (recRooms[floor][n].name == "Stair")
                    {
                        j = Math.Min(j + 1, ttind.Count);
                        continue; //stairs cannot be changed
                    }
                    //check if the corner of the overlap grid falls on any vertex of the rectangle
                    List<int> ind1s = new List<int>();
                    // Each match adds the pair (overlap corner q, room vertex l), so the list
                    // holds two entries per coinciding corner.
                    for (q = 0; q < 4; q++)
                        for (l = 0; l < recRooms[floor][n].vertex.Count; l++)
                            if ((olapsquare[q] - recRooms[floor][n].vertex[l]).Length() < th)
                            {
                                ind1s.Add(q);
                                ind1s.Add(l);
                            }
                    //fix the rectangle to remove the overlap
                    if (ind1s.Count == 0)
                    {
                        j = Math.Min(j + 1, ttind.Count);
                        continue;
                    }
                    // One coinciding corner: the room's vertex there is replaced by the other
                    // three cell corners, cutting a notch. Example: room (6,0),(6,4),(0,4),(0,0)
                    // and a cell spanning x 4 to 6 and y 0 to 2 match corner 3 = (6,0) at vertex
                    // 0. Inserting (4,0),(4,2),(6,2) at index 0 makes the room L-shaped. Only the
                    // vertex list changes; center, width and length stay as they were.
                    if (ind1s.Count == 2)
                    {//only one corner is inside the rectangle
                        jj = ind1s[1];
                        ind = (ind1s[0] + 2) % 4;
                        ii = new MyGeometry.Vector2d(olapsquare[ind]);
                        jj2 = new MyGeometry.Vector2d(olapsquare[(ind + 1) % 4]);
                        orig = new MyGeometry.Vector2d(olapsquare[(ind - 1 + 4) % 4]);
                        recRooms[floor][n].vertex.RemoveAt(jj);
                        recRooms[floor][n].vertex.Insert(jj, jj2);
                        // Each insert goes in at the same index, so the final order from jj is
                        // orig, ii, jj2.
                        recRooms[floor][n].vertex.Insert(jj, ii);
                        recRooms[floor][n].vertex.Insert(jj, orig);
                        l = jj;
                        l = (l - 1 + recRooms[floor][n].vertex.Count) % recRooms[floor][n].vertex.Count;
                        // If the edge from the previous vertex to the first inserted point would
                        // run diagonally, the first and third inserted points swap places so every
                        // edge stays axis-aligned. In the example above, (0,0) to (4,0) shares y
                        // and is kept.
                        if ((Math.Abs(recRooms[floor][n].vertex[jj].x - recRooms[floor][n].vertex[l].x) > th) && (Math.Abs(recRooms[floor][n].vertex[jj].y - recRooms[floor][n].vertex[l].y) > th))
                        {
                            jj2 = new MyGeometry.Vector2d(recRooms[floor][n].vertex[jj]);
                            orig = new MyGeometry.Vector2d(recRooms[floor][n].vertex[jj + 2]);
                            recRooms[floor][n].vertex.RemoveAt(jj + 2);
                            recRooms[floor][n].vertex.RemoveAt(jj);
                            recRooms[floor][n].vertex.Insert(jj, orig);
                            recRooms[floor][n].vertex.Insert(jj + 2, jj2);
                        }
                        break;
                    }
                    else if (ind1s.Count == 6)
                    {//two corners are inside the rectangle
                        // Three coinciding corners (six entries): those room vertices are removed
                        // and the remaining cell corner takes their place, cutting the cell off a
                        // stepped room. After sorting, removal runs from the last index back so
                        // the earlier indices stay valid, and the new corner goes in at the lowest
                        // removed index. This branch has no break, so the next candidate room is
                        // also processed.
                        List<int> zz = new List<int>();
                        List<int> zz1 = new List<int>();
                        for (q = 0; q < ind1s.Count / 2; q++)
                        {
                            zz.Add(ind1s[q * 2]);
                            zz1.Add(ind1s[q * 2 + 1]);
                        }
                        Sort(zz1);
                        for (q = zz1.Count - 1; q >= 0; q--)
                            recRooms[floor][n].vertex.RemoveAt(zz1[q]);
                        orig = new MyGeometry.Vector2d();
                        for (q = 0; q < 4; q++)
                        {
                            if (zz.IndexOf(q) == -1)
                            {
                                orig = new MyGeometry.Vector2d(olapsquare[q]);
                                break;
                            }
                        }
                        recRooms[floor][n].vertex.Insert(zz1[0], orig);

                    }
                    else
                    {
                        //the rectangle has two edges inside the overlap grid
                        dd1 = 0;
                        // Reached with two coinciding corners (four entries) or more. The room
                        // vertices of the first two matches form the side lying on the cell.
                        // Example: a side at x = 6 on a cell spanning 4 to 6 gives dd1 = -2, which
                        // moves the side to 4, cuts the width by 2 and shifts the center by -1.
                        ii = new MyGeometry.Vector2d(recRooms[floor][n].vertex[ind1s[1]]);
                        jj2 = new MyGeometry.Vector2d(recRooms[floor][n].vertex[ind1s[3]]);
                        if (Math.Abs(ii.x - jj2.x) < th)
                        {
                            if (Math.Abs(ii.x - x0) < th)
                                dd1 = x3 - ii.x;
                            else dd1 = x0 - ii.x;
                            recRooms[floor][n].vertex[ind1s[1]] += dd1 * new MyGeometry.Vector2d(1, 0);
                            recRooms[floor][n].vertex[ind1s[3]] += dd1 * new MyGeometry.Vector2d(1, 0);
                            recRooms[floor][n].width -= Math.Abs(dd1);
                            recRooms[floor][n].center = recRooms[floor][n].center + dd1 / 2 * new MyGeometry.Vector2d(1, 0);
                        }
                        else
                        {
                            // A horizontal side is moved across the cell to the opposite y, and
                            // length shrinks by the cell height.
                            if (Math.Abs(ii.y - y0) < th)
                                dd1 = y3 - ii.y;
                            else dd1 = y0 - ii.y;
                            recRooms[floor][n].vertex[ind1s[1]] += dd1 * new MyGeometry.Vector2d(0, 1);
                            recRooms[floor][n].vertex[ind1s[3]] += dd1 * new MyGeometry.Vector2d(0, 1);

                            recRooms[floor][n].length -= Math.Abs(dd1);
                            recRooms[floor][n].center = recRooms[floor][n].center + dd1 / 2 * new MyGeometry.Vector2d(0, 1);
                        }
                        break;

                    }
                }
            }

            return willshow;

        }
        /// <summary>
        /// Joins neighbouring cells in set, a flat list holding x0, x3, y0 and y3 for each cell, in
        /// place. A later cell with the same x-span that touches above or below, or with the same
        /// y-span that touches left or right, is folded into the earlier cell: the earlier range
        /// widens and the later four entries are removed. Matching uses the field thresh. When
        /// nlaps is given, a merge is refused if a room listed there has a side as long as the
        /// later cell's height or width. nlaps itself is never shortened.
        /// </summary>
        public void MergeRects(List<double> set, List<List<int>> nlaps, int floor)
        {
            int i, j, ii;
            int ind = 0;
            int ind1, ind2, ind12;
            double ll, ww, tmp1, tmp2, dist;
            bool flag;
            // Stops before the last cell, which has no later cell to compare with; set.Count is
            // read again as merges shrink the list.
            for (i = 0; i < set.Count - 4; i += 4)
            {
                flag = true;
                // ind1 is the nlaps entry consulted for the cell at j. It starts at ind + 1 and
                // advances once per j, while ind grows once per outer pass and once per merge.
                ind1 = ind + 1;
                for (j = i + 4; j < set.Count; j += 4)
                {
                    ll = set[j + 3] - set[j + 2];
                    ww = set[j + 1] - set[j];
                    // Same x-span, with i's top equal to j's bottom or i's bottom equal to j's
                    // top. Example: (4,6,0,2) and (4,6,2,3) merge into (4,6,0,3).
                    if ((Math.Abs(set[i] - set[j]) < thresh) && (Math.Abs(set[i + 1] - set[j + 1]) < thresh) && ((Math.Abs(set[i + 3] - set[j + 2]) < thresh) || (Math.Abs(set[i + 2] - set[j + 3]) < thresh)))
                    {
                        if (nlaps != null)
                        {
                            for (ind12 = 0; ind12 < nlaps[ind1].Count; ind12++)
                            {
                                ind2 = nlaps[ind1][ind12];
                                // Vertices 0 to 1 form the right side, so dist is the room's
                                // vertical extent, which is compared with the later cell's height
                                // ll.
                                dist = (recRooms[floor][ind2].vertex[0] - recRooms[floor][ind2].vertex[1]).Length();
                                if (Math.Abs(ll - dist) < thresh)
                                {
                                    // A refused merge only skips this j; flag is reset so the next
                                    // cell is tested afresh.
                                    flag = false;
                                    break;
                                }
                            }
                        }
                        if (flag)
                        {
                            tmp1 = Math.Min(set[i + 2], set[j + 2]);
                            tmp2 = Math.Max(set[i + 3], set[j + 3]);
                            set[i + 2] = tmp1;
                            set[i + 3] = tmp2;
                            // Removes j's four entries from the last one back; j -= 4 makes the
                            // loop revisit the cell that moved into position j.
                            for (ii = 3; ii >= 0; ii--)
                                set.RemoveAt(j + ii);
                            j = j - 4;
                            ind = ind + 1;
                        }
                        else
                            flag = true;
                    }
                    else if ((Math.Abs(set[i + 2] - set[j + 2]) < thresh) && (Math.Abs(set[i + 3] - set[j + 3]) < thresh) && ((Math.Abs(set[i + 1] - set[j]) < thresh) || (Math.Abs(set[i] - set[j + 1]) < thresh)))
                    {
                        if (nlaps != null)
                        {
                            for (ind12 = 0; ind12 < nlaps[ind1].Count; ind12++)
                            {
                                ind2 = nlaps[ind1][ind12];
                                // Vertices 0 to 3 form the bottom side, the room's horizontal
                                // extent, which is compared with the later cell's width ww.
                                dist = (recRooms[floor][ind2].vertex[0] - recRooms[floor][ind2].vertex[3]).Length();
                                if (Math.Abs(ww - dist) < thresh)
                                {
                                    flag = false;
                                    break;
                                }
                            }
                        }
                        if (flag)
                        {
                            tmp1 = Math.Min(set[i], set[j]);
                            tmp2 = Math.Max(set[i + 1], set[j + 1]);
                            set[i] = tmp1;
                            set[i + 1] = tmp2;
                            for (ii = 3; ii >= 0; ii--)
                                set.RemoveAt(j + ii);
                            j = j - 4;
                            ind = ind + 1;
                        }
                        else
                            flag = true;
                    }
                    ind1++;
                }
                ind++;
            }


        }

        /// <summary>
        /// Rebuilds a room's four corners from center, width (along x) and length (along y). The
        /// order is right-bottom, right-top, left-top, left-bottom, and any extra vertices, such as
        /// a notch, are discarded. Example: center (3,2), width 6 and length 4 give (6,0), (6,4),
        /// (0,4), (0,0). FixRounding's fixed vertex indices depend on this order.
        /// </summary>
        public void ResetVertex(int floor, int ind)
        {
            //initialize
            recRooms[floor][ind].vertex = new List<MyGeometry.Vector2d>();
            recRooms[floor][ind].vertex.Add(new MyGeometry.Vector2d());
            recRooms[floor][ind].vertex[0] = new MyGeometry.Vector2d(recRooms[floor][ind].center.x + recRooms[floor][ind].width / 2, recRooms[floor][ind].center.y - recRooms[floor][ind].length / 2);
            recRooms[floor][ind].vertex.Add(new MyGeometry.Vector2d());
            recRooms[floor][ind].vertex[1] = new MyGeometry.Vector2d(recRooms[floor][ind].center.x + recRooms[floor][ind].width / 2, recRooms[floor][ind].center.y + recRooms[floor][ind].length / 2);
            recRooms[floor][ind].vertex.Add(new MyGeometry.Vector2d());
            recRooms[floor][ind].vertex[2] = new MyGeometry.Vector2d(recRooms[floor][ind].center.x - recRooms[floor][ind].width / 2, recRooms[floor][ind].center.y + recRooms[floor][ind].length / 2);
            recRooms[floor][ind].vertex.Add(new MyGeometry.Vector2d());
            recRooms[floor][ind].vertex[3] = new MyGeometry.Vector2d(recRooms[floor][ind].center.x - recRooms[floor][ind].width / 2, recRooms[floor][ind].center.y - recRooms[floor][ind].length / 2);
        }

        /// <summary>
        /// Linear tolerance test: returns true as soon as any entry is within 1e-3 of num, and
        /// false for an empty list. It is used to drop near-duplicate grid lines, so the first
        /// value seen stands; e.g. 1.0005 counts as present once 1.0 is in the list.
        /// </summary>
        public bool Contain(List<double> nums, double num)
        {
            bool c = false;
            double th = 1e-3;
            for (int i = 0; i < nums.Count; i++)
                if (Math.Abs(nums[i] - num) < th)
                {
                    c = true;
                    break;
                }
            return c;
        }

        //whether a vertex of the ind2-th rectangle is inside the ind1-th rectangle, return -1 if not; otherwise, return the index of that vertex of the ind2-th rectangle
        public int InsidePoly(int floor, int ind1, int ind2)
        {
            int i;
            int ind = -1;
            // Returns the first matching vertex in list order, and -1 when room ind2 has no
            // vertices. Whether a vertex on an edge of room ind1 counts depends on PointInPoly.
            for (i = 0; i < recRooms[floor][ind2].vertex.Count; i++)
            {
                MyGeometry.Vector2d pt = recRooms[floor][ind2].vertex[i];
                if (PointInPoly(pt, recRooms[floor][ind1].vertex))
                {
                    ind = i; break;
                }
            }
            return ind;
        }

        //r is the index of the rectangle; dir is the direction to search in
        public List<int> Neighbors(int floor, int r, int dir)
        {
            List<int> ttind = new List<int>();
            // Indices come out in ascending order and never include r itself. The list is empty
            // when ConnectedRoom accepts no room.
            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                if (i == r)
                    continue;
                bool c = ConnectedRoom(floor, r, i, dir);
                if (c)
                    ttind.Add(i);
            }
            return ttind;
        }
    }



}
