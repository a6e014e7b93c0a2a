/*
 * Repairs one floor's room layout in place by turning every distinct vertex x and y into grid
 * lines and testing the midpoint of each grid cell against every room polygon. Cells that no room
 * covers become gaps and cells that two or more rooms cover become overlaps, both kept as flat
 * groups of four numbers that MergeRects joins into larger rectangles. FindInsideGaps stretches
 * one neighboring room across each gap, and FindOverlaps cuts each overlap out of one covering
 * room by notching a corner or moving an edge. Throughout, a room's width is its x extent, its
 * length is its y extent, and coordinates within 0.001 count as equal. ConnectedRoom and Neighbors
 * find rooms touching along an edge in one of four directions, ResetVertex rebuilds a rectangle
 * from center and size, and ApproxRect fits an area-preserving rectangle to a polygon.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;
using System.Drawing.Drawing2D;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        // find all gaps in the room layout plan and stretch a neighboring room to fill each of them
        public void FindInsideGaps(int floor)
        {
            int i, j, k, l, n;
            // newInd and sameLine hold the chosen room and the index of the first vertex of its
            // matching edge; they are not reset for each gap, so side alone shows whether a choice
            // was made.
            int newInd = -1, sameLine = -1;
            int fakeRoomInd, side;
            double sX, sY, dist, minDist, delta;
            double left, right, bottom, top;
            // Tolerance used for every coordinate comparison in this method.
            double thresh = 0.001;
            Vector2d center, newCenter;
            Vector2d[] tempC = new Vector2d[4];
            List<int>[] neighbors;
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();
            List<double> gapList = new List<double>();

            // Each room vertex adds its x and y to the grid lines only if no entry is already
            // within 0.001, so each line appears once.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                {
                    if (!Contain(xList, recRooms[floor][i].vertex[j].x))
                    {
                        xList.Add(recRooms[floor][i].vertex[j].x);
                    }
                    if (!Contain(yList, recRooms[floor][i].vertex[j].y))
                    {
                        yList.Add(recRooms[floor][i].vertex[j].y);
                    }
                }
            }

            // After sorting, consecutive entries bound one strip; xList {0, 4, 6} gives the x
            // strips [0,4] and [4,6].
            Sort(xList);
            Sort(yList);

            // For rooms whose edges lie on the grid lines, a cell is wholly inside or wholly
            // outside each room, so testing its midpoint is enough.
            for (i = 0; i < xList.Count - 1; i++)
            {
                for (j = 0; j < yList.Count - 1; j++)
                {
                    sX = (xList[i] + xList[i + 1]) / 2.0;
                    sY = (yList[j] + yList[j + 1]) / 2.0;
                    center = new Vector2d(sX, sY);
                    n = 0;
                    for (k = 0; k < recRooms[floor].Count; k++)
                    {
                        if (PointInPoly(center, recRooms[floor][k].vertex))
                        {
                            n++;
                        }
                    }
                    // A cell no room contains is a gap, stored as left, right, bottom, top.
                    if (n == 0)
                    {
                        gapList.Add(xList[i]);
                        gapList.Add(xList[i + 1]);
                        gapList.Add(yList[j]);
                        gapList.Add(yList[j + 1]);
                    }
                }
            }
            // Cells sharing a full edge are joined so each gap is filled once; cells [4,6]x[0,1]
            // and [4,6]x[1,3] become [4,6]x[0,3].
            MergeRects(gapList);

            // fill the gaps
            for (i = 0; i < gapList.Count; i += 4)
            {
                left = gapList[i];
                right = gapList[i + 1];
                bottom = gapList[i + 2];
                top = gapList[i + 3];
                // The gap is appended as a temporary room so NeighborInFourDir can look it up by
                // index; its corners go right-bottom, right-top, left-top, left-bottom, the same
                // order ResetVertex uses.
                recRooms[floor].Add(new Room());
                fakeRoomInd = recRooms[floor].Count - 1;
                recRooms[floor][fakeRoomInd].center = new Vector2d((left + right) / 2.0, (bottom + top) / 2.0);
                tempC[0] = new Vector2d(right, bottom);
                recRooms[floor][fakeRoomInd].vertex.Add(tempC[0]);
                tempC[1] = new Vector2d(right, top);
                recRooms[floor][fakeRoomInd].vertex.Add(tempC[1]);
                tempC[2] = new Vector2d(left, top);
                recRooms[floor][fakeRoomInd].vertex.Add(tempC[2]);
                tempC[3] = new Vector2d(left, bottom);
                recRooms[floor][fakeRoomInd].vertex.Add(tempC[3]);

                neighbors = NeighborInFourDir(floor, fakeRoomInd, true);
                // The temporary room is the last entry, so removing it leaves the indices of all
                // rooms before it unchanged.
                recRooms[floor].RemoveAt(fakeRoomInd);

                newCenter = new Vector2d((left + right) / 2.0, (bottom + top) / 2.0);
                // minDist is shared by all four side loops, so the lowest score over every side
                // wins and a later candidate replaces an earlier one only when strictly lower.
                minDist = double.MaxValue;
                side = -1;

                // Side 0 candidates need an edge whose two ends share x (a vertical edge) lying at
                // the gap's right bound; the score is the vertical offset between the gap center
                // and the room center. Stair rooms are never stretched.
                for (j = 0; j < neighbors[0].Count; j++)
                {
                    k = neighbors[0][j];
                    if (recRooms[floor][k].name == "Stair")
                        continue;
                    for (l = 0; l < recRooms[floor][k].vertex.Count; l++)
                    {
                        if (Math.Abs(recRooms[floor][k].vertex[l].x - recRooms[floor][k].vertex[(l + 1) % recRooms[floor][k].vertex.Count].x) < thresh
                            && Math.Abs(right - recRooms[floor][k].vertex[l].x) < thresh && Math.Abs(recRooms[floor][k].vertex[l].x - right) < thresh)
                        {
                            dist = Math.Abs(newCenter.y - recRooms[floor][k].center.y);
                            if (dist < minDist)
                            {
                                minDist = dist;
                                newInd = k;
                                sameLine = l;
                                side = 0;
                                // This leaves the room's edges only after an edge improves the
                                // score; an edge that matches without improving lets the scan go
                                // on.
                                break;
                            }
                        }
                    }
                }

                // Side 1 is the same test against the gap's left bound.
                for (j = 0; j < neighbors[1].Count; j++)
                {
                    k = neighbors[1][j];
                    if (recRooms[floor][k].name == "Stair")
                        continue;
                    for (l = 0; l < recRooms[floor][k].vertex.Count; l++)
                    {
                        if (Math.Abs(recRooms[floor][k].vertex[l].x - recRooms[floor][k].vertex[(l + 1) % recRooms[floor][k].vertex.Count].x) < thresh
                            && Math.Abs(left - recRooms[floor][k].vertex[l].x) < thresh && Math.Abs(recRooms[floor][k].vertex[l].x - left) < thresh)
                        {
                            dist = Math.Abs(newCenter.y - recRooms[floor][k].center.y);
                            if (dist < minDist)
                            {
                                minDist = dist;
                                newInd = k;
                                sameLine = l;
                                side = 1;
                                break;
                            }
                        }
                    }
                }

                // Side 2 needs a horizontal edge (ends sharing y) at the gap's top bound; the
                // score is the horizontal offset between centers.
                for (j = 0; j < neighbors[2].Count; j++)
                {
                    k = neighbors[2][j];
                    if (recRooms[floor][k].name == "Stair")
                        continue;
                    for (l = 0; l < recRooms[floor][k].vertex.Count; l++)
                    {
                        if (Math.Abs(recRooms[floor][k].vertex[l].y - recRooms[floor][k].vertex[(l + 1) % recRooms[floor][k].vertex.Count].y) < thresh
                            && Math.Abs(top - recRooms[floor][k].vertex[l].y) < thresh && Math.Abs(recRooms[floor][k].vertex[l].y - top) < thresh)
                        {
                            dist = Math.Abs(newCenter.x - recRooms[floor][k].center.x);
                            if (dist < minDist)
                            {
                                minDist = dist;
                                newInd = k;
                                sameLine = l;
                                side = 2;
                                break;
                            }
                        }
                    }
                }

                // Side 3 needs a horizontal edge at the gap's bottom bound.
                for (j = 0; j < neighbors[3].Count; j++)
                {
                    k = neighbors[3][j];
                    if (recRooms[floor][k].name == "Stair")
                        continue;
                    for (l = 0; l < recRooms[floor][k].vertex.Count; l++)
                    {
                        if (Math.Abs(recRooms[floor][k].vertex[l].y - recRooms[floor][k].vertex[(l + 1) % recRooms[floor][k].vertex.Count].y) < thresh
                            && Math.Abs(bottom - recRooms[floor][k].vertex[l].y) < thresh && Math.Abs(recRooms[floor][k].vertex[l].y - bottom) < thresh)
                        {
                            // Here the score is how far the edge length differs from the gap
                            // width, so an edge as wide as the gap scores 0; a gap 2 wide and an
                            // edge 5 long score 3.
                            dist = Math.Abs(right - left - Math.Abs(recRooms[floor][k].vertex[l].x - recRooms[floor][k].vertex[(l + 1) % recRooms[floor][k].vertex.Count].x));
                            if (dist < minDist)
                            {
                                minDist = dist;
                                newInd = k;
                                sameLine = l;
                                side = 3;
                                break;
                            }
                        }
                    }
                }

                // If no room qualifies, the gap is left empty.
                if (side == -1)
                    continue;

                // The chosen vertical edge moves to the gap's far bound. With the gap at left=4
                // and right=6 and the edge at x=6, delta is -2, the edge moves to x=4, center.x
                // shifts by -1 and width grows by 2.
                if ((side == 0) || (side == 1))
                {
                    if (Math.Abs(recRooms[floor][newInd].vertex[sameLine].x - left) < thresh)
                    {
                        delta = right - left;
                    }
                    else
                    {
                        delta = left - right;
                    }
                    recRooms[floor][newInd].vertex[sameLine] = new Vector2d(recRooms[floor][newInd].vertex[sameLine].x + delta, recRooms[floor][newInd].vertex[sameLine].y);
                    // sameLine+1 wraps to vertex 0 when the chosen edge is the closing edge of the
                    // polygon.
                    k = (sameLine + 1) % recRooms[floor][newInd].vertex.Count;
                    recRooms[floor][newInd].vertex[k] = new Vector2d(recRooms[floor][newInd].vertex[k].x + delta, recRooms[floor][newInd].vertex[k].y);
                    // Only one side of the room moves, so the center shifts by half of delta.
                    recRooms[floor][newInd].center.x += delta / 2.0;
                    recRooms[floor][newInd].width += Math.Abs(delta);
                }
                else
                {
                    // A horizontal edge moves the same way along y. With bottom=0 and top=3 and
                    // the edge at y=3, delta is -3, the edge moves to y=0, center.y drops by 1.5
                    // and length grows by 3.
                    if (Math.Abs(recRooms[floor][newInd].vertex[sameLine].y - bottom) < thresh)
                    {
                        delta = top - bottom;
                    }
                    else
                    {
                        delta = bottom - top;
                    }
                    recRooms[floor][newInd].vertex[sameLine] = new Vector2d(recRooms[floor][newInd].vertex[sameLine].x, recRooms[floor][newInd].vertex[sameLine].y + delta);
                    k = (sameLine + 1) % recRooms[floor][newInd].vertex.Count;
                    recRooms[floor][newInd].vertex[k] = new Vector2d(recRooms[floor][newInd].vertex[k].x, recRooms[floor][newInd].vertex[k].y + delta);
                    recRooms[floor][newInd].center.y += delta / 2.0;
                    recRooms[floor][newInd].length += Math.Abs(delta);
                }
            }
        }
        

        // find regions covered by two or more rooms and reshape a room so that it no longer covers them
        public void FindOverlaps(int floor)
        {
            int i, j, k, l, m, n, b;
            int newVertexInd = -1, holeInd = -1, tempInd;
            double sX, sY;
            double thresh = 0.001;
            Vector2d center, newVertex1, newVertex2;
            List<int> rects = new List<int>();
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();
            List<double> vector2DList = new List<double>();

            // Same grid construction as in FindInsideGaps.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                {
                    if (!Contain(xList, recRooms[floor][i].vertex[j].x))
                    {
                        xList.Add(recRooms[floor][i].vertex[j].x);
                    }
                    if (!Contain(yList, recRooms[floor][i].vertex[j].y))
                    {
                        yList.Add(recRooms[floor][i].vertex[j].y);
                    }
                }
            }

            Sort(yList);
            Sort(xList);

            for (i = 0; i < xList.Count - 1; i++)
            {
                for (j = 0; j < yList.Count - 1; j++)
                {
                    sX = 0.5 * (xList[i] + xList[i + 1]);
                    sY = 0.5 * (yList[j] + yList[j + 1]);
                    center = new Vector2d(sX, sY);
                    n = 0;
                    for (k = 0; k < recRooms[floor].Count; k++)
                    {
                        if (PointInPoly(center, recRooms[floor][k].vertex))
                        {
                            n++;
                        }
                    }
                    // A cell whose midpoint lies in two or more rooms is an overlap.
                    if (n >= 2)
                    {
                        vector2DList.Add(xList[i]);
                        vector2DList.Add(xList[i + 1]);
                        vector2DList.Add(yList[j]);
                        vector2DList.Add(yList[j + 1]);
                    }
                }
            }
            MergeRects(vector2DList);

            for (i = 0; i < vector2DList.Count; i += 4)
            {
                double x1, x2, y1, y2;
                // Each group holds left, right, bottom, top; x1 and y1 take the two x bounds and
                // x2 and y2 the two y bounds.
                x1 = vector2DList[i];
                y1 = vector2DList[i + 1];
                x2 = vector2DList[i + 2];
                y2 = vector2DList[i + 3];
                // Corners run left-bottom, left-top, right-top, right-bottom, so index (l+2)%4 is
                // the corner diagonally opposite l and l±1 are its two neighbors.
                List<Vector2d> vertices = new List<Vector2d>();
                vertices.Add(new Vector2d(x1, x2));
                vertices.Add(new Vector2d(x1, y2));
                vertices.Add(new Vector2d(y1, y2));
                vertices.Add(new Vector2d(y1, x2));
                rects = new List<int>();
                center = new Vector2d(0.5 * (x1 + y1), 0.5 * (x2 + y2));
                // Only rooms whose interior holds the overlap's center, as PointInsidePoly
                // reports, are candidates.
                for (j = 0; j < recRooms[floor].Count; j++)
                {
                    if (PointInsidePoly(center, recRooms[floor][j].vertex))
                    {
                        rects.Add(j);
                    }
                }
                // b first excludes the last covering room from the candidates; each skipped
                // candidate raises b by one, capped at rects.Count, so after a skip the last room
                // can be tried.
                b = rects.Count - 1;
                for (j = 0; j < b; j++)
                {
                    k = rects[j];
                    if (recRooms[floor][k].name == "Stair")
                    {
                        b = Math.Min(b + 1, rects.Count);
                        continue;
                    }
                    // holeIndSet gets one pair (overlap corner l, room vertex m) for each overlap
                    // corner that meets a vertex of room k, so a count of 2 means one shared
                    // corner and 4 means two.
                    List<int> holeIndSet = new List<int>();
                    for (l = 0; l < 4; l++)
                    {
                        for (m = 0; m < recRooms[floor][k].vertex.Count; m++)
                        {
                            if ((vertices[l] - recRooms[floor][k].vertex[m]).Length() < thresh)
                            {
                                holeIndSet.Add(l);
                                holeIndSet.Add(m);
                            }
                        }
                    }
                    // A room sharing no corner, or more than two, is skipped.
                    if (holeIndSet.Count == 0 || holeIndSet.Count > 4)
                    {
                        b = Math.Min(b + 1, rects.Count);
                        continue;
                    }
                    // One shared corner: that room vertex is replaced by the opposite overlap
                    // corner and its two neighbors, cutting a notch. With the overlap at x 4..6, y
                    // 0..2 and the room at (6,-3),(6,2),(0,2),(0,-3), the shared (6,2) becomes
                    // (6,0),(4,0),(4,2), giving an L-shape that no longer covers the overlap.
                    if (holeIndSet.Count == 2)
                    {
                        newVertexInd = holeIndSet[1];
                        holeInd = (holeIndSet[0] + 2) % 4;
                        Vector2d tempV = new Vector2d(vertices[holeInd]);
                        newVertex1 = new Vector2d(vertices[(holeInd + 1) % 4]);
                        newVertex2 = new Vector2d(vertices[(holeInd - 1 + 4) % 4]);
                        // Each Insert at the same index pushes the earlier inserts along, so the
                        // list reads newVertex2, tempV, newVertex1 from newVertexInd on.
                        recRooms[floor][k].vertex.RemoveAt(newVertexInd);
                        recRooms[floor][k].vertex.Insert(newVertexInd, newVertex1);
                        recRooms[floor][k].vertex.Insert(newVertexInd, tempV);
                        recRooms[floor][k].vertex.Insert(newVertexInd, newVertex2);
                        tempInd = newVertexInd;
                        // tempInd is the vertex just before the notch, wrapping to the last vertex
                        // when the notch starts at 0.
                        tempInd = (tempInd - 1 + recRooms[floor][k].vertex.Count) % recRooms[floor][k].vertex.Count;
                        // If the edge from that previous vertex to the notch's first vertex
                        // changes both x and y, the notch's ends are swapped so the first shares a
                        // coordinate with the previous vertex; newVertexInd+2 is in range because
                        // the list grew by two.
                        if ((Math.Abs((recRooms[floor][k].vertex[newVertexInd].x - recRooms[floor][k].vertex[tempInd].x)) > thresh) && (Math.Abs((recRooms[floor][k].vertex[newVertexInd].y - recRooms[floor][k].vertex[tempInd].y)) > thresh))
                        {
                            newVertex1 = new Vector2d(recRooms[floor][k].vertex[newVertexInd]);
                            newVertex2 = new Vector2d(recRooms[floor][k].vertex[newVertexInd + 2]);
                            recRooms[floor][k].vertex.RemoveAt(newVertexInd + 2);
                            recRooms[floor][k].vertex.RemoveAt(newVertexInd);
                            recRooms[floor][k].vertex.Insert(newVertexInd, newVertex2);
                            recRooms[floor][k].vertex.Insert(newVertexInd + 2, newVertex1);
                        }
                    }
                    else
                    {
                        double delta = 0;
                        // holeIndSet[1] and holeIndSet[3] are this room's indices for the two
                        // shared corners, so both of its vertices there move by the same delta.
                        newVertex1 = new Vector2d(recRooms[floor][k].vertex[holeIndSet[1]]);
                        newVertex2 = new Vector2d(recRooms[floor][k].vertex[holeIndSet[3]]);
                        // A vertical shared edge moves along x. Example: overlap left=4, right=6,
                        // with the edge at x=4. Then delta=2, the edge moves to 6 and width
                        // shrinks by the size of delta.
                        if (Math.Abs(newVertex1.x - newVertex2.x) < thresh)
                        {
                            if (Math.Abs(newVertex1.x - x1) < thresh)
                            {
                                delta = y1 - newVertex1.x;
                            }
                            else
                            {
                                delta = x1 - newVertex1.x;
                            }
                            recRooms[floor][k].vertex[holeIndSet[1]] += delta * (new Vector2d(1, 0));
                            recRooms[floor][k].vertex[holeIndSet[3]] += delta * (new Vector2d(1, 0));
                            recRooms[floor][k].width -= Math.Abs(delta);
                        }
                        else
                        {
                            // A horizontal shared edge moves along y between bottom and top in the
                            // same way, shrinking length.
                            if (Math.Abs(newVertex1.y - x2) < thresh)
                            {
                                delta = y2 - newVertex1.y;
                            }
                            else
                            {
                                delta = x2 - newVertex1.y;
                            }
                            recRooms[floor][k].vertex[holeIndSet[1]] += delta * (new Vector2d(0, 1));
                            recRooms[floor][k].vertex[holeIndSet[3]] += delta * (new Vector2d(0, 1));
                            recRooms[floor][k].length -= Math.Abs(delta);
                        }
                    }
                    // Only the first room that passes these checks is reshaped for each overlap.
                    break;
                }
            }

        }
        

        // merge all rectangles that share a full edge
        public void MergeRects(List<double> set)
        {
            int i, j, removeInd;
            double x, y;
            // set holds groups of left, right, bottom, top; each group is compared with every
            // later one, and an empty list skips the loop.
            for (i = 0; i < set.Count - 4; i += 4)
            {
                for (j = i + 4; j < set.Count; j += 4)
                {
                    // thresh here is the class member, since this method declares none. Groups
                    // with equal x ranges whose y ranges meet end to end are joined into group i;
                    // (0,2,0,1) and (0,2,1,3) become (0,2,0,3).
                    if ((Math.Abs(set[i] - set[j]) < thresh) && (Math.Abs(set[i + 1] - set[j + 1]) < thresh))
                    {
                        if ((Math.Abs(set[i + 3] - set[j + 2]) < thresh) || (Math.Abs(set[i + 2] - set[j + 3]) < thresh))
                        {
                            x = Math.Min(set[i + 2], set[j + 2]);
                            y = Math.Max(set[i + 3], set[j + 3]);
                            set[i + 2] = x;
                            set[i + 3] = y;
                            // Removing from j+3 down to j keeps the indices still to be removed
                            // unchanged.
                            for (removeInd = 3; removeInd >= 0; removeInd--)
                            {
                                set.RemoveAt(j + removeInd);
                            }
                            // With the loop's j += 4, this re-examines index j, which now holds
                            // the next group.
                            j -= 4;
                            continue;
                        }
                    }
                    // Groups with equal y ranges whose x ranges meet end to end are joined along x
                    // in the same way.
                    if ((Math.Abs(set[i + 2] - set[j + 2]) < thresh) && (Math.Abs(set[i + 3] - set[j + 3]) < thresh))
                    {
                        if ((Math.Abs(set[i + 1] - set[j]) < thresh) || (Math.Abs(set[i] - set[j + 1]) < thresh))
                        {
                            x = Math.Min(set[i], set[j]);
                            y = Math.Max(set[i + 1], set[j + 1]);
                            set[i] = x;
                            set[i + 1] = y;
                            for (removeInd = 3; removeInd >= 0; removeInd--)
                            {
                                set.RemoveAt(j + removeInd);
                            }
                            j -= 4;
                            continue;
                        }
                    }
                }
            }
        }
        

        // reset the vertices and center of a room into a rectangle
        public void ResetVertex(int floor, int ind)
        {
            // A fresh list drops any extra vertices, leaving four corners right-bottom, right-top,
            // left-top, left-bottom from center, width along x and length along y; center (5,5),
            // width 4 and length 2 give (7,4),(7,6),(3,6),(3,4). The center itself is kept.
            recRooms[floor][ind].vertex = new List<Vector2d>();
            recRooms[floor][ind].vertex.Add(new Vector2d());
            recRooms[floor][ind].vertex[0] = new Vector2d((recRooms[floor][ind].center.x + recRooms[floor][ind].width / 2.0), (recRooms[floor][ind].center.y - recRooms[floor][ind].length / 2.0));
            recRooms[floor][ind].vertex.Add(new Vector2d());
            recRooms[floor][ind].vertex[1] = new Vector2d((recRooms[floor][ind].center.x + recRooms[floor][ind].width / 2.0), (recRooms[floor][ind].center.y + recRooms[floor][ind].length / 2.0));
            recRooms[floor][ind].vertex.Add(new Vector2d());
            recRooms[floor][ind].vertex[2] = new Vector2d((recRooms[floor][ind].center.x - recRooms[floor][ind].width / 2.0), (recRooms[floor][ind].center.y + recRooms[floor][ind].length / 2.0));
            recRooms[floor][ind].vertex.Add(new Vector2d());
            recRooms[floor][ind].vertex[3] = new Vector2d((recRooms[floor][ind].center.x - recRooms[floor][ind].width / 2.0), (recRooms[floor][ind].center.y - recRooms[floor][ind].length / 2.0));
        }
        

        /// <summary>
        /// Linear scan that returns true at the first entry within 0.001 of num; with {1.0}, 1.0004
        /// gives true and 1.002 false, and an empty list gives false.
        /// </summary>
        public bool Contain(List<double> nums, double num)
        {
            bool result = false;
            double thresh = 0.001;
            for (int i = 0; i < nums.Count; i++)
            {
                if (Math.Abs(nums[i] - num) < thresh)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        

        // find the first vertex of one room that lies inside another room, or -1 if there is none
        public int InsidePoly(int floor, int ind1, int ind2)
        {
            int i;
            int output = -1;
            // Vertices of room ind2 are tested against the polygon of room ind1 with PointInPoly,
            // and the result indexes ind2's vertex list.
            for (i = 0; i < recRooms[floor][ind2].vertex.Count; i++)
            {
                Vector2d vert = recRooms[floor][ind2].vertex[i];
                if (PointInPoly(vert, recRooms[floor][ind1].vertex))
                {
                    output = i;
                    break;
                }
            }
            return output;
        }


        // find the neighbors of a target rectangle in the given direction
        public List<int> Neighbors(int floor, int r, int dir)
        {
            bool flag;
            List<int> output = new List<int>();
            // Every room except r, in index order, for which ConnectedRoom holds in direction dir;
            // the list is empty when none does.
            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                if (i != r)
                {
                    flag = ConnectedRoom(floor, r, i, dir);
                    if (flag)
                    {
                        output.Add(i);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Edges of ind1 are checked against vertices of ind2, then edges of ind2 against vertices
        /// of ind1. The result is true only when contact is found and ind2's center lies in
        /// direction dir from ind1's: 0 larger x, 1 smaller x, 2 larger y, 3 smaller y.
        /// </summary>
        public bool ConnectedRoom(int floor, int ind1, int ind2, int dir)
        {
            bool connected = false;
            bool dir_res = false;
            for (int i = 0; i < recRooms[floor][ind1].vertex.Count; i++)
            {
                // Directions 0 and 1 check only edges whose ends differ in y; directions 2 and 3
                // check only edges whose ends differ in x.
                if (dir == 0 || dir == 1)
                {
                    if (Math.Abs(recRooms[floor][ind1].vertex[i].y - recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count].y) < thresh)
                    {
                        continue;
                    }
                }
                else
                {
                    if (Math.Abs(recRooms[floor][ind1].vertex[i].x - recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count].x) < thresh)
                    {
                        continue;
                    }
                }
                for (int j = 0; j < recRooms[floor][ind2].vertex.Count; j++)
                {
                    // Contact is Point_In_Line holding for one vertex of ind2, or Point_On_Line
                    // holding for both ends of one edge of ind2.
                    if (Point_In_Line(recRooms[floor][ind1].vertex[i], recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count], recRooms[floor][ind2].vertex[j]))
                    {
                        connected = true;
                        break;
                    }
                    else if ((Point_On_Line(recRooms[floor][ind1].vertex[i], recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count], recRooms[floor][ind2].vertex[j])) && (Point_On_Line(recRooms[floor][ind1].vertex[i], recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count], recRooms[floor][ind2].vertex[(j + 1) % recRooms[floor][ind2].vertex.Count])))
                    {
                        connected = true;
                        break;
                    }
                }
                // connected is never reset, so after the first contact the direction test runs
                // again for each later edge, and dir_res can only turn true.
                if (connected)
                {
                    switch (dir)
                    {
                        // This break leaves only the switch, not the edge loop.
                        case 0:
                        {
                            if (recRooms[floor][ind2].center.x > recRooms[floor][ind1].center.x)
                            {
                                dir_res = true;
                            }
                            break;
                        }
                        case 1:
                        {
                            if (recRooms[floor][ind2].center.x < recRooms[floor][ind1].center.x)
                            {
                                dir_res = true;
                            }
                            break;
                        }
                        case 2:
                        {
                            if (recRooms[floor][ind2].center.y > recRooms[floor][ind1].center.y)
                            {
                                dir_res = true;
                            }
                            break;
                        }
                        case 3:
                        {
                            if (recRooms[floor][ind2].center.y < recRooms[floor][ind1].center.y)
                            {
                                dir_res = true;
                            }
                            break;
                        }
                    }
                }
            }
            // With the roles swapped, contact along an edge of ind2 also counts; the center tests
            // still compare ind2 to ind1.
            for (int i = 0; i < recRooms[floor][ind2].vertex.Count; i++)
            {
                if (dir == 0 || dir == 1)
                {
                    if (Math.Abs(recRooms[floor][ind2].vertex[i].y - recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count].y) < thresh)
                    {
                        continue;
                    }
                }
                else
                {
                    if (Math.Abs(recRooms[floor][ind2].vertex[i].x - recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count].x) < thresh)
                    {
                        continue;
                    }
                }
                for (int j = 0; j < recRooms[floor][ind1].vertex.Count; j++)
                {
                    if (Point_In_Line(recRooms[floor][ind2].vertex[i], recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count], recRooms[floor][ind1].vertex[j]))
                    {
                        connected = true;
                        break;
                    }
                    else if ((Point_On_Line(recRooms[floor][ind2].vertex[i], recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count], recRooms[floor][ind1].vertex[j])) && (Point_On_Line(recRooms[floor][ind2].vertex[i], recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count], recRooms[floor][ind1].vertex[(j + 1) % recRooms[floor][ind1].vertex.Count])))
                    {
                        connected = true;
                        break;
                    }
                }
                if (connected)
                {
                    switch (dir)
                    {
                        case 0:
                        {
                            if (recRooms[floor][ind2].center.x > recRooms[floor][ind1].center.x)
                            {
                                dir_res = true;
                            }
                            break;
                        }
                        case 1:
                        {
                            if (recRooms[floor][ind2].center.x < recRooms[floor][ind1].center.x)
                            {
                                dir_res = true;
                            }
                            break;
                        }
                        case 2:
                        {
                            if (recRooms[floor][ind2].center.y > recRooms[floor][ind1].center.y)
                            {
                                dir_res = true;
                            }
                            break;
                        }
                        case 3:
                        {
                            if (recRooms[floor][ind2].center.y < recRooms[floor][ind1].center.y)
                            {
                                dir_res = true;
                            }
                            break;
                        }
                    }
                }
            }
            return dir_res;
        }

        // find an approximate rectangle of polygon
        public double[] ApproxRect(int floor, int r)
        {
            
            int i;
            double[] target = new double[4];

            double tempLength, maxLength = double.MinValue, minLength = double.MaxValue, minX = double.MaxValue, minY = double.MaxValue;
            int maxInd = -1;
            int tempInd;
            // Area comes from the vertices member, a different list from the vertex list the other
            // methods edit, and vs copies its coordinates.
            double area = PolygonArea(recRooms[floor][r].vertices);

            Vector2d temp = new Vector2d();
            List<Vector2d> vs = new List<Vector2d>();
            for (i = 0; i < recRooms[floor][r].vertices.Count; i++)
            {
                vs.Add(new Vector2d(recRooms[floor][r].vertices[i].Coord.x,recRooms[floor][r].vertices[i].Coord.y));
            }

            for (i = 0; i < vs.Count; i++)
            {
                // An edge whose ends share x counts as vertical with length |dy| and tempInd 0;
                // any other edge is measured by |dx| with tempInd 1.
                if (Math.Abs(vs[i].x - vs[(i + 1) % vs.Count].x) < thresh)
                {
                    tempLength = Math.Abs(vs[i].y - vs[(i + 1) % vs.Count].y);
                    tempInd = 0;
                }
                else
                {
                    tempLength = Math.Abs(vs[i].x - vs[(i + 1) % vs.Count].x);
                    tempInd = 1;
                }
                // The strict comparison keeps the first of several equally long edges.
                if (maxLength < tempLength)
                {
                    maxLength = tempLength;
                    maxInd = tempInd;
                }
                if (minLength > tempLength)
                {
                    minLength = tempLength;
                }
                // minX and minY track the lower-left corner of the bounding box.
                if (minX > vs[i].x)
                {
                    minX = vs[i].x;
                }
                if (minY > vs[i].y)
                {
                    minY = vs[i].y;
                }
            }

            target[0] = temp.x;
            target[1] = temp.y;
            // The longest edge fixes one side and area divided by it gives the other, so target[2]
            // is the y extent, target[3] the x extent and their product is the area. For an
            // L-shape (0,0),(4,0),(4,1),(1,1),(1,3),(0,3) with area 6, the longest edge is the
            // horizontal 4, so target[3]=4 and target[2]=1.5.
            if (maxInd == 0)
            {
                target[2] = maxLength;
                target[3] = area / maxLength;
            }
            else
            {
                target[3] = maxLength;
                target[2] = area / maxLength;
            }

            recRooms[floor][r].length = target[2];
            recRooms[floor][r].width = target[3];
            // The rectangle's lower-left corner is placed at (minX, minY); the L-shape example
            // gets center (2, 0.75).
            recRooms[floor][r].center = new Vector2d(minX + 0.5 * target[3], minY + 0.5 * target[2]);

            // diff is the fitted rectangle's area minus the room's area field, and it is written
            // to the console.
            double diff = target[2] * target[3] - recRooms[floor][r].area;
            
            System.Console.WriteLine(diff);
            
            return target;
        }
        
    }
}
