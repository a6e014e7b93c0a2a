/*
 * Adjusts the rooms of one floor in recRooms: it snaps nearby walls onto each other and onto the
 * floor boundary, stretches rooms over empty areas, and trims rooms where they cover the same
 * area. Each room carries a vertex list plus center, width (x extent) and length (y extent), and a
 * method that moves a wall updates those fields to match. Several methods index vertices by the
 * order ResetVertex builds. The gap and overlap searches share one scheme: grid lines come from
 * room vertex coordinates, each grid cell is classed by testing its midpoint against every room,
 * MergeRects joins the flagged cells, and each joined rectangle is then resolved by editing one
 * room.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using System.Collections.Generic;

using Tao.Platform.Windows;
using Tao.OpenGl;

using MyGeometry;
using MyContour;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// For each boundary edge j of bounds[floor], snaps the rooms listed in bdInds[j] onto that
        /// edge. Only vertices already within 1E-3 of the edge's start coordinate move, so this
        /// removes tiny float drift rather than relocating walls. j indexes both bdInds and
        /// bounds[floor], so bdInds must not have more entries than the boundary has points.
        /// </summary>
        public void FixBound(int floor)
        {
            int j, k, m, n, sig;
            double EPS = 1E-3;
            double g = 0;

            for (j = 0; j < bdInds.Length; j++)
            {
                // An edge whose end x matches its start x is vertical (sig 0), so room x
                // coordinates are compared. Any other edge is treated as horizontal and y is
                // compared. The modulo pairs the last boundary point with the first to close the
                // outline.
                if (Math.Abs(bounds[floor][j].x - bounds[floor][(j + 1) % bounds[floor].Count].x) < EPS)
                {
                    sig = 0;
                }
                else
                    sig = 1;

                for (k = 0; k < bdInds[j].Count(); k++)
                {
                    n = bdInds[j][k];
                    bool found = false;
                    if (sig == 0)
                    {
                        for (m = 0; m < recRooms[floor][n].vertex.Count; m++)
                        {
                            if (Math.Abs(recRooms[floor][n].vertex[m].x - bounds[floor][j].x) < EPS)
                            {
                                // g keeps only the offset of the last matched vertex and drives
                                // the size and center update below. Example: an edge at x 10 and a
                                // vertex at 9.9996 give g 0.0004, so width grows by 0.0004 and the
                                // center moves 0.0002.
                                g = bounds[floor][j].x - recRooms[floor][n].vertex[m].x;
                                recRooms[floor][n].vertex[m] = new Vector2d(bounds[floor][j].x, recRooms[floor][n].vertex[m].y);
                                found = true;
                            }
                        }
                        // Width and center are updated once per room, not once per moved vertex,
                        // so two vertices on the same wall don't apply the change twice.
                        if (found)
                        {
                            recRooms[floor][n].center = recRooms[floor][n].center + 0.5 * g * (new Vector2d(1, 0));
                            recRooms[floor][n].width = recRooms[floor][n].width + g;
                        }
                    }
                    else
                    {
                        for (m = 0; m < recRooms[floor][n].vertex.Count; m++)
                        {
                            if (Math.Abs(recRooms[floor][n].vertex[m].y - bounds[floor][j].y) < EPS)
                            {
                                g = bounds[floor][j].y - recRooms[floor][n].vertex[m].y;
                                recRooms[floor][n].vertex[m] = new Vector2d(recRooms[floor][n].vertex[m].x, bounds[floor][j].y);
                                found = true;
                            }
                        }
                        if (found)
                        {
                            recRooms[floor][n].center = recRooms[floor][n].center + 0.5 * g * (new Vector2d(0, 1));
                            recRooms[floor][n].length = recRooms[floor][n].length + g;
                        }
                    }


                }


            }


        }
        /// <summary>
        /// Aligns walls of later rooms to walls of earlier rooms on the same floor when they differ
        /// by less than 0.04. Rooms need at least four vertices in ResetVertex order: 0 and 1 on
        /// the right, 2 and 3 on the left, 0 and 3 at the bottom, and 1 and 2 at the top. Room n is
        /// only moved toward room j with j &lt; n, so room 0 is never moved and serves as the fixed
        /// reference.
        /// </summary>
        public void FixRounding(int floor)
        {
            int j, k, n;
            double diff;
            // This tolerance is far wider than the 1E-3 used elsewhere, so walls that are close
            // but clearly unequal are also pulled together.
            double eps = 0.04;
            Vector2d xD = new Vector2d(1, 0), yD = new Vector2d(0, 1);
            for (j = 0; j < recRooms[floor].Count - 1; j++)
            {
                // k takes the values 0 and 2, which give the right and left x of room j.
                for (k = 0; k < 4; k += 2)
                {
                    var x = recRooms[floor][j].vertex[k].x;
                    for (n = j + 1; n < recRooms[floor].Count; n++)
                    {
                        // Room n's right side (vertices 0 and 1) snaps to x. Widening by diff and
                        // moving the center by half of diff keeps the left side fixed. Example: x
                        // 5.00 and a right side at 4.98 give diff 0.02, so width grows by 0.02 and
                        // the center moves 0.01.
                        diff = x - recRooms[floor][n].vertex[0].x;
                        if (Math.Abs(diff) < eps)
                        {
                            recRooms[floor][n].vertex[0] = new Vector2d(x, recRooms[floor][n].vertex[0].y);
                            recRooms[floor][n].vertex[1] = new Vector2d(x, recRooms[floor][n].vertex[1].y);
                            recRooms[floor][n].width = recRooms[floor][n].width + diff;
                            recRooms[floor][n].center = recRooms[floor][n].center + 0.5 * diff * xD;
                        }
                        // Room n's left side (vertices 2 and 3) snaps to x. That side is the
                        // minimum x, so moving it by diff changes width by minus diff. Example: x
                        // 5.00 and a left side at 4.97 give diff 0.03, so width shrinks by 0.03
                        // and the center moves 0.015 right.
                        diff = x - recRooms[floor][n].vertex[2].x;
                        if (Math.Abs(diff) < eps)
                        {
                            recRooms[floor][n].vertex[2] = new Vector2d(x, recRooms[floor][n].vertex[2].y);
                            recRooms[floor][n].vertex[3] = new Vector2d(x, recRooms[floor][n].vertex[3].y);
                            recRooms[floor][n].width = recRooms[floor][n].width - diff;
                            recRooms[floor][n].center = recRooms[floor][n].center + 0.5 * diff * xD;
                        }
                    }
                }
                // k takes the values 0 and 1, which give the bottom and top y of room j.
                for (k = 0; k < 2; k++)
                {
                    var y = recRooms[floor][j].vertex[k].y;
                    for (n = j + 1; n < recRooms[floor].Count; n++)
                    {
                        // Room n's bottom side is vertices 0 and 3. Raising it by diff shortens
                        // length by diff while the top stays fixed.
                        diff = y - recRooms[floor][n].vertex[0].y;
                        if (Math.Abs(diff) < eps)
                        {
                            recRooms[floor][n].vertex[0] = new Vector2d(recRooms[floor][n].vertex[0].x, y);
                            recRooms[floor][n].vertex[3] = new Vector2d(recRooms[floor][n].vertex[3].x, y);
                            recRooms[floor][n].length = recRooms[floor][n].length - diff;
                            recRooms[floor][n].center = recRooms[floor][n].center + 0.5 * diff * yD;
                        }
                        // Room n's top side is vertices 1 and 2. Raising it by diff lengthens the
                        // room by diff.
                        diff = y - recRooms[floor][n].vertex[1].y;
                        if (Math.Abs(diff) < eps)
                        {
                            recRooms[floor][n].vertex[1] = new Vector2d(recRooms[floor][n].vertex[1].x, y);
                            recRooms[floor][n].vertex[2] = new Vector2d(recRooms[floor][n].vertex[2].x, y);
                            recRooms[floor][n].length = recRooms[floor][n].length + diff;
                            recRooms[floor][n].center = recRooms[floor][n].center + 0.5 * diff * yD;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Finds empty areas inside the floor plan and fills each one by stretching one
        /// neighbouring room across it. Returns true when at least one empty cell was found, judged
        /// before any filling. Rooms named Stair are never stretched.
        /// </summary>
        public bool FindInsideGaps(int floor)
        {
            int rind = -1, vind = -1;
            bool flag = false;



            var EPS = 1E-3;
            Vector2d[] fc = new Vector2d[4] { new Vector2d(), new Vector2d(), new Vector2d(), new Vector2d() };
            List<int> cnind = new List<int>();
            List<int> nind = new List<int>();
            List<int>[] neiLap = new List<int>[4];
            List<double> xs = new List<double>();
            List<double> ys = new List<double>();
            List<double> rects = new List<double>();
            List<double> rectt = new List<double>();

            int i, j, k;
            double Dx, X1, X2, Y1, Y2;
            // Collects grid coordinates from room vertices. Contain drops any value within 1E-3 of
            // one already kept, so rounding noise does not create sliver cells.
            for (k = 0; k < recRooms[floor].Count; k++)
            {
                for (i = 0; i < recRooms[floor][k].vertex.Count; i++)
                {
                    if (!Contain(xs, recRooms[floor][k].vertex[i].x))
                    {
                        xs.Add(recRooms[floor][k].vertex[i].x);
                    }
                    else if (!Contain(ys, recRooms[floor][k].vertex[i].y))
                    {
                        ys.Add(recRooms[floor][k].vertex[i].y);
                    }
                }
            }
            Sort(xs);
            Sort(ys);



            k = 0;
            // Each cell between consecutive entries of xs and ys is tested at its midpoint, and a
            // cell no room contains counts as a gap. Cells go into rectt as four numbers: x1, x2,
            // y1, y2. Example: xs 0, 4, 6 and ys 0, 3 give the cells [0,4]x[0,3] and [4,6]x[0,3].
            while (k < xs.Count - 1)
            {
                for (i = 0; i < ys.Count - 1; i++)
                {
                    var x = (xs[k] + xs[k + 1]) / 2.0;
                    var y = (ys[i] + ys[i + 1]) / 2.0;
                    var fa = new Vector2d(x, y);
                    int num = 0;
                    for (j = 0; j < recRooms[floor].Count; j++)
                    {
                        if (PointInPoly(fa, recRooms[floor][j].vertex))
                            num++;
                    }
                    if (num == 0)
                    {
                        rectt.Add(xs[k]);
                        rectt.Add(xs[k + 1]);
                        rectt.Add(ys[i]);
                        rectt.Add(ys[i + 1]);
                    }
                }
                k++;
            }

            // Joins gap cells that share a full side into larger rectangles, editing rectt in
            // place. Passing null turns off the room-based veto that the overlap search uses.
            MergeRects(rectt, null, floor);
            if (rectt.Count > 0)
                flag = true;
            else
                flag = false;

            for (k = 0; k < rectt.Count; k += 4)
            {
                X1 = rectt[k];
                X2 = rectt[k + 1];
                Y1 = rectt[k + 2];
                Y2 = rectt[k + 3];
                // Appends a temporary room shaped like the gap, in ResetVertex order, so
                // NeighborInFourDir can find the rooms around it by index. It is removed before
                // any room is edited, which leaves the list unchanged.
                recRooms[floor].Add(new Room());
                var num = recRooms[floor].Count - 1;
                recRooms[floor][num].center = new Vector2d((X1 + X2) / 2.0, (Y1 + Y2) / 2.0);
                fc[0] = new Vector2d(X2, Y1);
                recRooms[floor][num].vertex.Add(fc[0]);
                fc[1] = new Vector2d(X2, Y2);
                recRooms[floor][num].vertex.Add(fc[1]);
                fc[2] = new Vector2d(X1, Y2);
                recRooms[floor][num].vertex.Add(fc[2]);
                fc[3] = new Vector2d(X1, Y1);
                recRooms[floor][num].vertex.Add(fc[3]);
                neiLap = NeighborInFourDir(floor, num, true);
                recRooms[floor].RemoveAt(num);
                var dc = new Vector2d((X1 + X2) / 2.0, (Y1 + Y2) / 2.0);
                // dist is shared by all four directions, so the single candidate with the smallest
                // score across them wins. UorD records the winning direction; it stays -1 when no
                // candidate qualifies, and the gap is then left unfilled.
                double dist = double.MaxValue;
                double m;
                int UorD = -1;
                // A direction 0 candidate needs a vertical edge lying on the gap's right side X2,
                // scored by how far the room's center is from the gap's center in y. The break
                // leaves that room's edge loop once one of its edges improves the best score.
                for (j = 0; j < neiLap[0].Count; j++)
                {
                    var wall = neiLap[0][j];
                    if (recRooms[floor][wall].name == "Stair")
                    {
                        continue;
                    }
                    for (i = 0; i < recRooms[floor][wall].vertex.Count; i++)
                    {
                        if (Math.Abs(recRooms[floor][wall].vertex[i].x - recRooms[floor][wall].vertex[(i + 1) % recRooms[floor][wall].vertex.Count].x) < EPS &&
                            Math.Abs(X2 - recRooms[floor][wall].vertex[i].x) < EPS)
                        {
                            if (Math.Abs(recRooms[floor][wall].vertex[i].x - X2) < EPS)
                            {
                                m = Math.Abs(dc.y - recRooms[floor][wall].center.y);
                                if (m < dist)
                                {
                                    dist = m;
                                    rind = wall;
                                    vind = i;
                                    UorD = 0;
                                    break;
                                }
                            }

                        }
                    }
                }
                // Direction 1 applies the same test to the gap's left side X1.
                for (j = 0; j < neiLap[1].Count; j++)
                {
                    var wall = neiLap[1][j];
                    if (recRooms[floor][wall].name == "Stair")
                    {
                        continue;
                    }
                    for (i = 0; i < recRooms[floor][wall].vertex.Count; i++)
                    {
                        if (Math.Abs(recRooms[floor][wall].vertex[i].x - recRooms[floor][wall].vertex[(i + 1) % recRooms[floor][wall].vertex.Count].x) < EPS &&
                        Math.Abs(X1 - recRooms[floor][wall].vertex[i].x) < EPS)
                        {
                            if (Math.Abs(recRooms[floor][wall].vertex[i].x - X1) < EPS)
                            {
                                m = Math.Abs(dc.y - recRooms[floor][wall].center.y);
                                if (m < dist)
                                {
                                    dist = m;
                                    rind = wall;
                                    vind = i;
                                    UorD = 1;
                                    break;
                                }
                            }

                        }
                    }
                }
                // Directions 2 and 3 look for horizontal edges on the gap's top Y2 and bottom Y1.
                // Direction 2 scores by center offset in x. Direction 3 scores by how much the
                // edge length differs from the gap width, so an edge exactly as wide as the gap
                // scores 0.
                for (j = 0; j < neiLap[2].Count; j++)
                {
                    var wall = neiLap[2][j];
                    if (recRooms[floor][wall].name == "Stair")
                    {
                        continue;
                    }
                    for (i = 0; i < recRooms[floor][wall].vertex.Count; i++)
                    {
                        if (Math.Abs(recRooms[floor][wall].vertex[i].y - recRooms[floor][wall].vertex[(i + 1) % recRooms[floor][wall].vertex.Count].y) < EPS &&
                        Math.Abs(Y2 - recRooms[floor][wall].vertex[i].y) < EPS)
                        {
                            if (Math.Abs(recRooms[floor][wall].vertex[i].y - Y2) < EPS)
                            {
                                m = Math.Abs(dc.x - recRooms[floor][wall].center.x);
                                if (m < dist)
                                {
                                    dist = m;
                                    rind = wall;
                                    vind = i;
                                    UorD = 2;
                                    break;
                                }
                            }

                        }
                    }
                }
                for (j = 0; j < neiLap[3].Count; j++)
                {
                    var wall = neiLap[3][j];
                    if (recRooms[floor][wall].name == "Stair")
                    {
                        continue;
                    }
                    for (i = 0; i < recRooms[floor][wall].vertex.Count; i++)
                    {
                        if (Math.Abs(recRooms[floor][wall].vertex[i].y - recRooms[floor][wall].vertex[(i + 1) % recRooms[floor][wall].vertex.Count].y) < EPS &&
                        Math.Abs(Y1 - recRooms[floor][wall].vertex[i].y) < EPS)
                        {
                            if (Math.Abs(recRooms[floor][wall].vertex[i].y - Y1) < EPS)
                            {
                                m = Math.Abs(X2 - X1 - Math.Abs(recRooms[floor][wall].vertex[i].x - recRooms[floor][wall].vertex[(i + 1) % recRooms[floor][wall].vertex.Count].x));
                                if (m < dist)
                                {
                                    dist = m;
                                    rind = wall;
                                    vind = i;
                                    UorD = 3;
                                    break;
                                }
                            }

                        }
                    }
                }
                // The chosen edge moves across the gap to the gap's far side: an edge at X1 moves
                // right by the gap width, and an edge at X2 moves left. Both ends (vind and the
                // next vertex) move, so the edge stays vertical. Example: gap X1 4 and X2 6 with
                // the edge at 6 give Dx -2, so the edge ends at 4, width grows by 2 and center.x
                // moves by -1.
                if (UorD == 0 || UorD == 1)
                {
                    if (Math.Abs(recRooms[floor][rind].vertex[vind].x - X1) < EPS)
                    {
                        Dx = X2 - X1;
                    }
                    else
                    {
                        Dx = X1 - X2;
                    }
                    recRooms[floor][rind].vertex[vind] = new Vector2d(recRooms[floor][rind].vertex[vind].x + Dx, recRooms[floor][rind].vertex[vind].y);
                    var ii = (vind + 1) % recRooms[floor][rind].vertex.Count;
                    recRooms[floor][rind].vertex[ii] = new Vector2d(recRooms[floor][rind].vertex[ii].x + Dx, recRooms[floor][rind].vertex[ii].y);
                    recRooms[floor][rind].center.x = recRooms[floor][rind].center.x + Dx / 2.0;
                    recRooms[floor][rind].width += Math.Abs(Dx);
                }
                else if (UorD == 2 || UorD == 3)
                {
                    // The same move in y: an edge at Y1 rises by the gap height, an edge at Y2
                    // drops by it, and length grows by that height.
                    if (Math.Abs(recRooms[floor][rind].vertex[vind].y - Y1) < EPS)
                    {
                        Dx = Y2 - Y1;
                    }
                    else
                    {
                        Dx = Y1 - Y2;
                    }
                    recRooms[floor][rind].vertex[vind] = new Vector2d(recRooms[floor][rind].vertex[vind].x, recRooms[floor][rind].vertex[vind].y + Dx);
                    var ii = (vind + 1) % recRooms[floor][rind].vertex.Count;
                    recRooms[floor][rind].vertex[ii] = new Vector2d(recRooms[floor][rind].vertex[ii].x, recRooms[floor][rind].vertex[ii].y + Dx);
                    recRooms[floor][rind].center.y = recRooms[floor][rind].center.y + Dx / 2.0;
                    recRooms[floor][rind].length += Math.Abs(Dx);
                }

            }

            return flag;
        }
        /// <summary>
        /// Finds areas covered by two or more rooms and removes each one from a single room. It
        /// does this either by pulling back a whole side of that room or by cutting a corner notch,
        /// which adds two vertices to the room's outline. Returns true when at least one
        /// overlapping cell was found. Rooms named Stair are never changed.
        /// </summary>
        public bool FindOverlaps(int floor)
        {
            var EPS = 1E-3;
            bool flag = false;
            var Ld = new Vector2d(1, 0); var Td = new Vector2d(0, 1);
            int rind = -1;
            var lind = 0;
            var vind = -1;
            double X1, X2, Y1, Y2;
            int[] sc = new int[4] { 0, 0, 0, 0 };
            int i, j, k, e, n;
            List<int> nlap = new List<int>();
            List<int> pm;
            List<List<int>> overlaps = new List<List<int>>();
            List<double> xs = new List<double>();
            List<double> ys = new List<double>();
            List<double> rects = new List<double>();
            List<double> rectt = new List<double>();
            Vector2d Ff;
            for (k = 0; k < recRooms[floor].Count; k++)
            {
                for (i = 0; i < recRooms[floor][k].vertex.Count; i++)
                {
                    if (!Contain(xs, recRooms[floor][k].vertex[i].x))
                    {
                        xs.Add(recRooms[floor][k].vertex[i].x);
                    }
                    else if (!Contain(ys, recRooms[floor][k].vertex[i].y))
                    {
                        ys.Add(recRooms[floor][k].vertex[i].y);
                    }
                }
            }
            Sort(xs);
            Sort(ys);



            k = 0;
            // A grid cell whose midpoint lies in two or more rooms is an overlap. The indices of
            // the rooms covering it go into overlaps in the same order as the cells in rectt, and
            // MergeRects reads them by that position.
            while (k < xs.Count - 1)
            {
                for (i = 0; i < ys.Count - 1; i++)
                {
                    var x = (xs[k] + xs[k + 1]) / 2.0;
                    var y = (ys[i] + ys[i + 1]) / 2.0;
                    Ff = new Vector2d(x, y);
                    int num = 0;
                    pm = new List<int>();
                    for (j = 0; j < recRooms[floor].Count; j++)
                    {
                        if (PointInPoly(Ff, recRooms[floor][j].vertex))
                        {
                            num++;
                            pm.Add(j);
                        }
                    }
                    if (num >= 2)
                    {
                        rectt.Add(xs[k]);
                        rectt.Add(xs[k + 1]);
                        rectt.Add(ys[i]);
                        rectt.Add(ys[i + 1]);
                        overlaps.Add(pm);
                    }
                }
                k++;
            }

            MergeRects(rectt, overlaps, floor);
            if (rectt.Count() > 0)
                flag = true;

            for (k = 0; k < rectt.Count; k += 4)
            {
                X1 = rectt[k];
                X2 = rectt[k + 1];
                Y1 = rectt[k + 2];
                Y2 = rectt[k + 3];
                // poly lists the merged overlap's corners as bottom-left, top-left, top-right,
                // bottom-right. So (i + 2) % 4 is the corner opposite corner i, and i ± 1 are its
                // neighbours.
                var poly = new List<Vector2d>();
                poly.Add(new Vector2d(X1, Y1));
                poly.Add(new Vector2d(X1, Y2));
                poly.Add(new Vector2d(X2, Y2));
                poly.Add(new Vector2d(X2, Y1));
                nlap = new List<int>();
                Ff = new Vector2d((X1 + X2) / 2.0, (Y1 + Y2) / 2.0);
                // Rooms are matched by the overlap's center only, using PointInsidePoly rather
                // than the PointInPoly test used on the grid cells.
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    if (PointInsidePoly(Ff, recRooms[floor][i].vertex))
                    {
                        nlap.Add(i);
                    }
                }


                // e starts one below the number of matched rooms, so the last room is normally
                // left alone. Each skipped room lets the loop reach one more room, capped at the
                // list length. Both handled cases end in break, so each overlap changes at most
                // one room.
                e = nlap.Count - 1;
                for (i = 0; i < e; i++)
                {
                    j = nlap[i];
                    if (recRooms[floor][j].name == "Stair")
                    {
                        e = Math.Min(e + 1, nlap.Count);
                        continue;
                    }

                    pm = new List<int>();

                    // pm collects pairs of (overlap corner, room vertex) that coincide within EPS,
                    // so half its count is the number of shared corners.
                    for (lind = 0; lind < 4; lind++)
                    {
                        for (n = 0; n < recRooms[floor][j].vertex.Count; n++)
                        {
                            if ((poly[lind] - recRooms[floor][j].vertex[n]).Length() < EPS)
                            {
                                pm.Add(lind);
                                pm.Add(n);
                            }
                        }
                    }
                    // Rooms sharing no corner with the overlap, or more than two corners, are
                    // skipped.
                    if (pm.Count == 0 || pm.Count > 4)
                    {
                        e = Math.Min(e + 1, nlap.Count);
                        continue;
                    }
                    // With one shared corner, the overlap fills a corner of the room, and that
                    // vertex is replaced by three: the overlap's opposite corner and the two
                    // corners beside it. Example: a 0..10 square with overlap [8,10]x[8,10] shares
                    // (10,10), which is poly index 2 and room vertex 1. vind is then 0 and the
                    // outline becomes (10,0), (10,8), (8,8), (8,10), (0,10), (0,0). Width, length
                    // and center are left as they were.
                    if (pm.Count == 2)
                    {
                        rind = pm[1];
                        vind = (pm[0] + 2) % 4;
                        var fg = new Vector2d(poly[vind]);
                        var fh = new Vector2d(poly[(vind + 1) % 4]);
                        var fi = new Vector2d(poly[(vind - 1 + 4) % 4]);
                        recRooms[floor][j].vertex.RemoveAt(rind);
                        recRooms[floor][j].vertex.Insert(rind, fh);
                        recRooms[floor][j].vertex.Insert(rind, fg);
                        recRooms[floor][j].vertex.Insert(rind, fi);
                        var ri = rind;
                        ri = (ri - 1 + recRooms[floor][j].vertex.Count) % recRooms[floor][j].vertex.Count;
                        // If the first inserted vertex shares neither x nor y with the vertex
                        // before it, the edge between them would be diagonal. The two side corners
                        // are then swapped so the notch is walked the other way round.
                        if (Math.Abs(recRooms[floor][j].vertex[rind].x - recRooms[floor][j].vertex[ri].x) > EPS && Math.Abs(recRooms[floor][j].vertex[rind].y - recRooms[floor][j].vertex[ri].y) > EPS)
                        {
                            var fj = new Vector2d(recRooms[floor][j].vertex[rind]);
                            var fk = new Vector2d(recRooms[floor][j].vertex[rind + 2]);
                            recRooms[floor][j].vertex.RemoveAt(rind + 2);
                            recRooms[floor][j].vertex.RemoveAt(rind);
                            recRooms[floor][j].vertex.Insert(rind, fk);
                            recRooms[floor][j].vertex.Insert(rind + 2, fj);
                        }
                        break;
                    }
                    // With two shared corners, the overlap covers a full side of the room, and
                    // that side is pulled back to the overlap's far edge, shrinking width or
                    // length by the same amount. Example: a room spanning x 0..10 with X1 8 and X2
                    // 10 over its right side has fm.x 10, which is not X1, so lap is -2. The side
                    // goes to 8, width drops from 10 to 8 and center.x from 5 to 4.
                    var lap = 0.0;
                    var fm = new Vector2d(recRooms[floor][j].vertex[pm[1]]);
                    var fn = new Vector2d(recRooms[floor][j].vertex[pm[3]]);
                    if (Math.Abs(fm.x - fn.x) < EPS)
                    {
                        if (Math.Abs(fm.x - X1) < EPS)
                            lap = X2 - fm.x;
                        else
                            lap = X1 - fm.x;
                        recRooms[floor][j].vertex[pm[1]] = recRooms[floor][j].vertex[pm[1]] + lap * Ld;
                        recRooms[floor][j].vertex[pm[3]] = recRooms[floor][j].vertex[pm[3]] + lap * Ld;
                        recRooms[floor][j].width -= Math.Abs(lap);
                        recRooms[floor][j].center = recRooms[floor][j].center + 0.5 * lap * Ld;
                    }
                    else
                    {
                        if (Math.Abs(fm.y - Y1) < EPS)
                            lap = Y2 - fm.y;
                        else
                            lap = Y1 - fm.y;
                        recRooms[floor][j].vertex[pm[1]] = recRooms[floor][j].vertex[pm[1]] + lap * Td;
                        recRooms[floor][j].vertex[pm[3]] = recRooms[floor][j].vertex[pm[3]] + lap * Td;
                        recRooms[floor][j].length -= Math.Abs(lap);
                        recRooms[floor][j].center = recRooms[floor][j].center + 0.5 * lap * Td;
                    }
                    break;
                }
            }

            return flag;
        }


        /// <summary>
        /// Merges rectangles stored flat in set as groups of x1, x2, y1, y2, editing set in place.
        /// Two groups join when they have the same x range within thresh and touch top to bottom,
        /// or the same y range and touch side to side. Each anchor group absorbs later groups one
        /// at a time, so a chain of cells collapses into one. Example: (0,2,0,1) and (0,2,1,3)
        /// become (0,2,0,3). When nlaps is given, its entry lists the rooms covering a group and
        /// can veto a merge.
        /// </summary>
        public void MergeRects(List<double> set, List<List<int>> nlaps, int floor)
        {
            int i, j, k;
            int si = 0;
            int index;
            bool TorF = true;
            double dim;
            double X1, Y2;
            double t;
            // The last group is never an anchor, only a partner, because it has already been
            // compared with every earlier group.
            for (i = 0; i < set.Count - 4; i += 4)
            {
                TorF = true;
                // index picks the nlaps entry for partner j and advances once per examined j. si
                // advances once per anchor and once per merge.
                index = si + 1;
                dim = set[i + 3] - set[i + 2];
                t = set[i + 1] - set[i];
                if (nlaps != null)
                {
                    int l;
                    double dim1;
                    for (l = 0; l < nlaps[si].Count; l++)
                    {
                        k = nlaps[si][l];
                        dim1 = (recRooms[floor][k].vertex[0] - recRooms[floor][k].vertex[1]).Length();
                        if (Math.Abs(dim - dim1) < thresh)
                        {
                        }
                        else
                        {
                            dim1 = (recRooms[floor][k].vertex[0] - recRooms[floor][k].vertex[3]).Length();
                            if (Math.Abs(t - dim1) < thresh)
                            {
                            }
                        }

                    }
                }
                for (j = i + 4; j < set.Count; j += 4)
                {
                    dim = set[j + 3] - set[j + 2];
                    t = set[j + 1] - set[j];
                    if (Math.Abs(set[i] - set[j]) < thresh && Math.Abs(set[i + 1] - set[j + 1]) < thresh &&
                        (Math.Abs(set[i + 3] - set[j + 2]) < thresh || Math.Abs(set[i + 2] - set[j + 3]) < thresh))
                    {
                        if (nlaps != null)
                        {
                            int l;
                            double dim1;
                            for (l = 0; l < nlaps[index].Count; l++)
                            {
                                k = nlaps[index][l];
                                // A merge is vetoed when a room covering j has a side from vertex
                                // 0 to 1, the y side under ResetVertex order, as long as j's
                                // height. A veto skips only this j.
                                dim1 = (recRooms[floor][k].vertex[0] - recRooms[floor][k].vertex[1]).Length();
                                if (Math.Abs(dim - dim1) < thresh)
                                {
                                    TorF = false;
                                    break;
                                }
                            }
                        }
                        // A vetoed partner stays in set, and TorF is reset so the next partner
                        // gets its own check.
                        if (!TorF)
                        {
                            TorF = true;
                            index++;
                            continue;
                        }
                        // X1 and Y2 hold the merged y range here: the lower bottom and the higher
                        // top.
                        X1 = Math.Min(set[i + 2], set[j + 2]);
                        Y2 = Math.Max(set[i + 3], set[j + 3]);
                        set[i + 2] = X1;
                        set[i + 3] = Y2;
                        // Removing from the back keeps j..j+3 on the same group while it is
                        // deleted. Stepping j back by 4 makes the loop's += 4 land on the group
                        // that slid into j's place, so no group is skipped.
                        for (k = 3; k >= 0; k--)
                            set.RemoveAt(j + k);
                        j = (int)Math.Max(0, j - 4);
                        si++;
                    }
                    else if (Math.Abs(set[i + 2] - set[j + 2]) < thresh && Math.Abs(set[i + 3] - set[j + 3]) < thresh &&
                        (Math.Abs(set[i + 1] - set[j]) < thresh || Math.Abs(set[i] - set[j + 1]) < thresh))
                    {
                        if (nlaps != null)
                        {
                            int l;
                            double dim1;
                            for (l = 0; l < nlaps[index].Count; l++)
                            {
                                k = nlaps[index][l];
                                // Horizontal merges are vetoed the same way, comparing j's width
                                // with the side from vertex 0 to 3, which is the x side under
                                // ResetVertex order.
                                dim1 = (recRooms[floor][k].vertex[0] - recRooms[floor][k].vertex[3]).Length();
                                if (Math.Abs(dim - dim1) < thresh)
                                {
                                    TorF = false;
                                    break;
                                }
                            }
                        }
                        if (!TorF)
                        {
                            TorF = true;
                            index++;
                            continue;
                        }
                        // The merged x range keeps the leftmost x1 and the rightmost x2.
                        X1 = Math.Min(set[i], set[j]);
                        Y2 = Math.Max(set[i + 1], set[j + 1]);
                        set[i] = X1;
                        set[i + 1] = Y2;
                        for (k = 3; k >= 0; k--)
                            set.RemoveAt(j + k);
                        j = (int)Math.Max(0, j - 4);
                        si++;
                    }
                    index++;
                }
                si++;
            }
        }

        /// <summary>
        /// Rebuilds a room's outline as a rectangle from its center, width (x) and length (y),
        /// discarding any extra vertices such as a corner notch. The order is bottom-right,
        /// top-right, top-left, bottom-left, which is the layout other methods index into. Example:
        /// center (5,5), width 4 and length 2 give (7,4), (7,6), (3,6), (3,4).
        /// </summary>
        public void ResetVertex(int floor, int ind)
        {
            recRooms[floor][ind].vertex = new List<Vector2d>();
            recRooms[floor][ind].vertex.Add(new Vector2d());
            recRooms[floor][ind].vertex[0] = new Vector2d(recRooms[floor][ind].center.x + recRooms[floor][ind].width / 2.0, recRooms[floor][ind].center.y - recRooms[floor][ind].length / 2.0);
            recRooms[floor][ind].vertex.Add(new Vector2d());
            recRooms[floor][ind].vertex[1] = new Vector2d(recRooms[floor][ind].center.x + recRooms[floor][ind].width / 2.0, recRooms[floor][ind].center.y + recRooms[floor][ind].length / 2.0);
            recRooms[floor][ind].vertex.Add(new Vector2d());
            recRooms[floor][ind].vertex[2] = new Vector2d(recRooms[floor][ind].center.x - recRooms[floor][ind].width / 2.0, recRooms[floor][ind].center.y + recRooms[floor][ind].length / 2.0);
            recRooms[floor][ind].vertex.Add(new Vector2d());
            recRooms[floor][ind].vertex[3] = new Vector2d(recRooms[floor][ind].center.x - recRooms[floor][ind].width / 2.0, recRooms[floor][ind].center.y - recRooms[floor][ind].length / 2.0);
        }
        /// <summary>
        /// Scans nums linearly for a value within 1E-3 of num. An empty list gives false.
        /// </summary>
        public bool Contain(List<double> nums, double num)
        {
            bool flag = false;
            double EPS = 1E-3;
            for (int k = 0; k < nums.Count; k++)
                if (Math.Abs(nums[k] - num) < EPS)
                {
                    flag = true;
                    break;
                }
            return flag;
        }
        /// <summary>
        /// Returns the index of the first vertex of room ind2 that PointInPoly places in room ind1,
        /// or -1 when none does.
        /// </summary>
        public int InsidePoly(int floor, int ind1, int ind2)
        {
            int j;
            int res = -1;

            for (j = 0; j < recRooms[floor][ind2].vertex.Count; j++)
            {
                var v = recRooms[floor][ind2].vertex[j];
                if (PointInPoly(v, recRooms[floor][ind1].vertex) == true)
                {
                    res = j;
                    break;
                }
            }

            return res;
        }
        /// <summary>
        /// Lists, in ascending index order, every other room on the floor that ConnectedRoom
        /// reports as joined to room r in direction dir. r itself is never included.
        /// </summary>
        public List<int> Neighbors(int floor, int r, int dir)
        {
            List<int> res = new List<int>();
            bool TorF;
            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                if (i == r)
                    continue;
                else
                {
                    TorF = ConnectedRoom(floor, r, i, dir);
                    if (TorF)
                        res.Add(i);
                }
            }
            return res;
        }
    }
}
