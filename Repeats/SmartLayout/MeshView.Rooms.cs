/*
 * Adjusts and checks rectangular room layouts stored per floor in recRooms, where each room has
 * four corners in vertex (indices 0 to 3) and a conns list of linked room indices. LiftRoomWall
 * moves one edge of a room and drags along every other room edge lying at the edge's old
 * coordinate. AdjustAspectRatio re-splits a thin room together with a neighbour by area.
 * CheckConnectivity counts conns links whose rectangles fail the Connected test, and keeps swaps
 * of similar rooms that lower that count. Every method edits recRooms in place, so the result of
 * one call is what the next call reads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

using Tao.OpenGl;
using Tao.Platform.Windows;

using MyGeometry;
using MeshBoolean;

using System.Drawing.Imaging;


namespace SmartLayout
{
    /// <summary>
    /// The main control for visualization.
    /// </summary>
	public partial class MeshView : SimpleOpenGlControl
	{
        /// <summary>
        /// Adjust the layout of the current floor. When a room is changed, it means that all its parallel aligned rooms should also change
        /// </summary>
        /// <param name="floor">Current floor</param>
        /// <param name="indr">Room Index</param>
        /// <param name="lw">Room to lift or to drive the wall growth</param>
        /// <param name="dist">Distance to move</param>
        public void LiftRoomWall(int floor, int indr, int lw, double dist)
        {
            // lw == 1 moves the edge through vertices 1 and 2 along y. Any other lw value moves
            // one of the x-aligned edges along x, with the side chosen by the OnBoundary result.
            int i;
            bool b = false;
            double d = 0.0;
            Vector2d horiAxis = new Vector2d(1.0, 0.0), vertAxis = new Vector2d(0, 1.0), offset = new Vector2d();

            if (lw == 1)
            {
                // Lift
                d = recRooms[floor][indr].vertex[1].y;
                recRooms[floor][indr].vertex[1] += vertAxis * dist;
                recRooms[floor][indr].vertex[2] += vertAxis * dist;
                offset = vertAxis * dist;
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    if (i == indr)
                        continue;
                    // A room whose 0–3 edge sits at d is moved first. The else-if means that a
                    // room with both edges at d shifts only its 0–3 edge.
                    if (Math.Abs(recRooms[floor][i].vertex[0].y - d) < thresh && Math.Abs(recRooms[floor][i].vertex[3].y - d) < thresh)
                    {
                        recRooms[floor][i].vertex[0] += offset;
                        recRooms[floor][i].vertex[3] += offset;
                    }
                    else if (Math.Abs(recRooms[floor][i].vertex[1].y - d) < thresh && Math.Abs(recRooms[floor][i].vertex[2].y - d) < thresh)
                    {
                        recRooms[floor][i].vertex[1] += offset;
                        recRooms[floor][i].vertex[2] += offset;
                    }
                }
            }
            else
            {
                //Line "0-1" or "2-3" are on the boundary
                b = OnBoundary(floor, recRooms[floor][indr].vertex[0], recRooms[floor][indr].vertex[1]);
                // When OnBoundary reports true for the 0–1 edge, the room's 2–3 edge moves by
                // -dist in x. Otherwise its 0–1 edge moves by +dist, so the edge given to
                // OnBoundary is the one left in place.
                if (b)
                {
                    d = recRooms[floor][indr].vertex[2].x;
                    recRooms[floor][indr].vertex[2] -= horiAxis * dist;
                    recRooms[floor][indr].vertex[3] -= horiAxis * dist;
                    offset = horiAxis * (-dist);
                }
                else
                {
                    d = recRooms[floor][indr].vertex[0].x;
                    recRooms[floor][indr].vertex[0] += horiAxis * dist;
                    recRooms[floor][indr].vertex[1] += horiAxis * dist;
                    offset = horiAxis * (dist);
                }
                // This does the same neighbour pass as the lift branch, but it matches by x. Rooms
                // with both corners of their 0–1 or 2–3 edge at the old x within thresh get the
                // same offset, and the 0–1 edge is tried first.
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    if (i == indr)
                        continue;
                    if (Math.Abs(recRooms[floor][i].vertex[0].x - d) < thresh && Math.Abs(recRooms[floor][i].vertex[1].x - d) < thresh)
                    {
                        recRooms[floor][i].vertex[0] += offset;
                        recRooms[floor][i].vertex[1] += offset;
                    }
                    else if (Math.Abs(recRooms[floor][i].vertex[2].x - d) < thresh && Math.Abs(recRooms[floor][i].vertex[3].x - d) < thresh)
                    {
                        recRooms[floor][i].vertex[2] += offset;
                        recRooms[floor][i].vertex[3] += offset;
                    }
                }
            }
        }

        /// <summary>
        /// Check/Optimize layout to assure that the graph from the planar map is the same as reconstruced layout
        /// </summary>
        /// <param name="floor">Current floor</param>
        public void CheckConnectivity(int floor)
        {
            // miss = 100 marks a pair that was never tried, and it is also the starting value in
            // the minimum search. best_miss starts at 0 and becomes the current count of failed
            // links.
            int i, j, k, l, miss = (int)100;
            int best_miss = 0;
            int indExchange = -1;
            double a, imp_a;
            bool c;

            //Compute initial connection rate
            int[] missges = new int[recRooms[floor].Count];
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                for (j = 0; j < recRooms[floor][i].conns.Count; j++)
                {
                    // A link is counted only from the side where the neighbour's index is not
                    // below the room's own index. A pair listed in both rooms' conns therefore
                    // counts once.
                    if (recRooms[floor][i].conns[j] < i)
                        continue;
                    c = Connected(floor, i, recRooms[floor][i].conns[j]);
                    if (!c)
                        best_miss++;
                }

            }
            Console.WriteLine("{0} : {1}", "Miss connections:", best_miss);

            //Find the stair room, to avoid it be exchanged
            if (floor > 0)
            {
                // On floors above 0, the first room named exactly "Stair" is kept out of every
                // swap, both as i and as j.
                for (i = 0; i < recRooms[floor].Count; i++)
                    if (String.Compare(recRooms[floor][i].name, "Stair") == 0)
                    {
                        indExchange = i;
                        break;
                    }
            }

            //Exchange all pair of same size rooms to compute missing graph edge
            for (i = 0; i < recRooms[floor].Count - 1; i++)
            {
                if (i == indExchange)
                    continue;
                for (j = i + 1; j < recRooms[floor].Count; j++)
                {
                    if (j == indExchange)
                        continue;
                    // The value is preset so that a pair rejected by the size filter keeps 100 and
                    // cannot win the later minimum search.
                    missges[j] = miss;
                    List<Room> origi_rooms = new List<Room>();
                    //Temporary backup
                    double a1, a2;
                    a1 = recRooms[floor][i].asratio;
                    a2 = recRooms[floor][j].asratio;
                    // Aspect ratios are folded to at most 1, so 2.0 and 0.5 compare as equal. A
                    // pair is tried only if the areas differ by at most 0.08 and the folded ratios
                    // by at most 0.3. For example, areas 0.30 and 0.35 with ratios 0.5 and 0.7
                    // pass.
                    if (a1 > 1.0)
                        a1 = 1.0f / a1;
                    if (a2 > 1.0 )
                        a2 = 1.0f / a2;
                    if (Math.Abs(recRooms[floor][j].area - recRooms[floor][i].area) > 0.08 || Math.Abs(a2 - a1) > 0.3)
                        continue;
                    // A snapshot of every room is built with the Room constructor, and the floor
                    // list is rebuilt from it after the trial.
                    for (k = 0; k < recRooms[floor].Count; k++)
                        origi_rooms.Add(new Room(recRooms[floor][k]));

                    // Only asratio, center and vertex are exchanged. Name, conns and area stay
                    // with the index, so each room's links are tested against the other room's
                    // geometry.
                    a = recRooms[floor][i].asratio;
                    Vector2d a1v = recRooms[floor][i].center;
                    List<Vector2d> ria_vertex = new List<Vector2d>();
                    for (k = 0; k < recRooms[floor][i].vertex.Count; k++)
                        ria_vertex.Add(new Vector2d(recRooms[floor][i].vertex[k]));

                    recRooms[floor][i].asratio = recRooms[floor][j].asratio;
                    recRooms[floor][i].center = recRooms[floor][j].center;
                    recRooms[floor][i].vertex = new List<Vector2d>();
                    for (k = 0; k < recRooms[floor][j].vertex.Count; k++)
                        recRooms[floor][i].vertex.Add(new Vector2d(recRooms[floor][j].vertex[k]));

                    recRooms[floor][j].asratio = a;
                    recRooms[floor][j].center = a1v;
                    recRooms[floor][j].vertex = new List<Vector2d>();
                    for (k = 0; k < ria_vertex.Count; k++)
                        recRooms[floor][j].vertex.Add(new Vector2d(ria_vertex[k]));

                    //Compute missing parts
                    missges[j] = 0;
                    // The failed links under the trial swap are counted with the same rule as the
                    // initial count.
                    for (k = 0; k < recRooms[floor].Count; k++)
                    {
                        for (l = 0; l < recRooms[floor][k].conns.Count; l++)
                        {
                            if (recRooms[floor][k].conns[l] < k)
                                continue;
                            c = Connected(floor, k, recRooms[floor][k].conns[l]);
                            if (!c)
                                missges[j]++;
                        }
                    }
                    //Return to the origianl ones
                    recRooms[floor] = new List<Room>();
                    for (k = 0; k < origi_rooms.Count; k++)
                        recRooms[floor].Add(new Room(origi_rooms[k]));
                }
                //Find the room that has the minimal connection update
                int imp_mis = miss, imp_ind = -1;
                for (j = i + 1; j < recRooms[floor].Count; j++)
                    if (j != indExchange && missges[j] < imp_mis)
                    {
                        imp_mis = missges[j];
                        imp_ind = j;
                    }
                //Exchange two same rooms to keep optimal
                if (imp_ind != -1 && imp_mis < best_miss)
                {
                    best_miss = imp_mis;
                    j = imp_ind;

                    // This repeats the trial exchange of asratio, center and vertex without
                    // restoring. Later values of i therefore see the updated layout.
                    imp_a = recRooms[floor][i].asratio;
                    Vector2d imp_center = recRooms[floor][i].center;
                    List<Vector2d> imp_vertex = new List<Vector2d>();
                    for (k = 0; k < recRooms[floor][i].vertex.Count; k++)
                        imp_vertex.Add(new Vector2d(recRooms[floor][i].vertex[k]));

                    recRooms[floor][i].asratio = recRooms[floor][j].asratio;
                    recRooms[floor][i].center = recRooms[floor][j].center;
                    recRooms[floor][i].vertex = new List<Vector2d>();
                    for (k = 0; k < recRooms[floor][j].vertex.Count; k++)
                        recRooms[floor][i].vertex.Add(new Vector2d(recRooms[floor][j].vertex[k]));

                    recRooms[floor][j].asratio = imp_a;
                    recRooms[floor][j].center = imp_center;
                    recRooms[floor][j].vertex = new List<Vector2d>();
                    for (k = 0; k < imp_vertex.Count; k++)
                        recRooms[floor][j].vertex.Add(new Vector2d(imp_vertex[k]));
                }
            }
            Console.WriteLine("{0} {1}", "Miss connections after optim:", best_miss);
        }

        /// <summary>
        /// Adjust and optimize the aspect ratio of rooms, search for room with abnormal spect ratio, exchange it with a room of
        /// similar area and similar orientation. repeat the process untill convergent.
        /// </summary>
        /// <param name="floor">Current floor</param>
        public void AdjustAspectRatio(int floor)
        {
            int i, j, k, l, vert_ind = 0, horiz_ind = 0, share_ind = 0;
            int axis_type = 0;
            double l1, l2, aratio, imp_a_1, imp_a_2, oneratio;
            // The threshold is set again for each room from LayoutInd. It is 0.2 when LayoutInd is
            // 5 and 0.1 otherwise.
            double thresh_asratio = 0.1;

            Vector2d horiAxis = new Vector2d(1.0, 0.0), vertAxis = new Vector2d(0, 1.0);
            Vector2d v;
            List<int> inds = new List<int>();
            List<Vector2d> ul = new List<Vector2d>();
            //Compute inds of small rooms
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                // l1 is the length of edge 0–1 and l2 the length of edge 0–3. imp_a_2 is their
                // short-to-long ratio from the current corners, and imp_a_1 is the stored asratio
                // folded to at most 1.
                l1 = (recRooms[floor][i].vertex[0] - recRooms[floor][i].vertex[1]).Length();
                l2 = (recRooms[floor][i].vertex[0] - recRooms[floor][i].vertex[3]).Length();
                //Store the aspect ratio -- use short/height
                if (recRooms[floor][i].asratio > 1.0)
                    imp_a_1 = 1.0f / recRooms[floor][i].asratio;
                else
                    imp_a_1 = recRooms[floor][i].asratio;
                imp_a_2 = l1 / l2;
                if (imp_a_2 > 1)
                    imp_a_2 = l2 / l1;
                aratio = imp_a_2;

                if (LayoutInd == 5)
                    thresh_asratio = 0.2;
                else
                    thresh_asratio = 0.1;
                // A room is flagged when its real ratio is below the threshold. On floors above 0,
                // it is also flagged when the real and stored ratios differ by more than a factor
                // of 5. For example, stored 0.8 against real 0.1 gives 8, so the room is flagged.
                if (aratio < thresh_asratio || (floor > 0 && Math.Max(imp_a_2 / imp_a_1, imp_a_1 / imp_a_2) > 5.0))
                    inds.Add(i);
            }
            for (i = 0; i < inds.Count; i++)
            {
                j = inds[i];
                //Compute room size
                l1 = (recRooms[floor][j].vertex[0] - recRooms[floor][j].vertex[1]).Length();
                l2 = (recRooms[floor][j].vertex[0] - recRooms[floor][j].vertex[3]).Length();
                // axis_type 1 means edge 0–1 is the longer side, and axis_type 2 means edge 0–3 is
                // the longer side or equal to it.
                if (l1 > l2)
                    axis_type = 1;
                else
                    axis_type = 2;
                //Find one room that has same size attribute on x or y axis
                for (k = 0, vert_ind = -1; k < recRooms[floor].Count; k++)
                {
                    if (j == k)
                        continue;
                    // share_ind is the first corner of j found on a corner of k, and horiz_ind is
                    // a later one. Both reset only once per candidate k, not once per corner.
                    for (l = 0, share_ind = -1, horiz_ind = -1; l < 4; l++)
                    {
                        for (int t = 0; t < 4; t++)
                        {
                            if ((recRooms[floor][j].vertex[l] - recRooms[floor][k].vertex[t]).Length() < thresh)
                            {
                                if (share_ind == -1)
                                    share_ind = l;
                                else
                                {
                                    horiz_ind = l;
                                    break;
                                }
                            }
                        }
                        if (share_ind == -1 || horiz_ind == -1)
                            continue;
                        if (((axis_type == 1) && Math.Abs(l1 - (recRooms[floor][j].vertex[share_ind] - recRooms[floor][j].vertex[horiz_ind]).Length()) < thresh) ||
                             ((axis_type == 2) && Math.Abs(l2 - (recRooms[floor][j].vertex[share_ind] - recRooms[floor][j].vertex[horiz_ind]).Length()) < thresh))
                        {
                            vert_ind = k;
                            break;
                        }
                    }
                    if (vert_ind != -1)
                        break;
                }
                // If no partner shares the long side, room j is left as it is.
                if (vert_ind != -1)
                {
                    // ul spans the whole x-range and y-range of both rooms. Its corners keep the
                    // room order: 0 high x and low y, 1 high x and high y, 2 low x and high y, 3
                    // low x and low y.
                    ul = new List<Vector2d>();
                    ul.Add(new Vector2d(Math.Max(recRooms[floor][j].vertex[0].x, recRooms[floor][vert_ind].vertex[0].x), Math.Min(recRooms[floor][j].vertex[0].y, recRooms[floor][vert_ind].vertex[0].y)));
                    ul.Add(new Vector2d(ul[0].x, Math.Max(recRooms[floor][j].vertex[1].y, recRooms[floor][vert_ind].vertex[1].y)));
                    ul.Add(new Vector2d(Math.Min(recRooms[floor][j].vertex[2].x, recRooms[floor][vert_ind].vertex[2].x), ul[1].y));
                    ul.Add(new Vector2d(ul[2].x, ul[0].y));
                    // oneratio is j's share of the combined area. For example, areas 2 and 6 give
                    // 0.25.
                    oneratio = recRooms[floor][j].area / (recRooms[floor][j].area + recRooms[floor][vert_ind].area);
                    if (axis_type == 1)
                    {
                        // The cut runs horizontally. vert_ind receives a band from the bottom of
                        // ul whose height is ul's height times its own share, 1 - oneratio, and j
                        // takes the rest above it. For example, a height of 8 with oneratio 0.25
                        // puts the cut 6 above the bottom.
                        l1 = (ul[0] - ul[1]).Length() * (1 - oneratio);
                        recRooms[floor][vert_ind].vertex = new List<Vector2d>();
                        recRooms[floor][vert_ind].vertex.Add(new Vector2d(ul[0]));
                        // The new corners keep the 0 to 3 order, so later code that reads vertex
                        // 0, 1, 2 and 3 still finds the same sides.
                        recRooms[floor][vert_ind].vertex.Add(new Vector2d(ul[0] + vertAxis * l1));
                        recRooms[floor][vert_ind].vertex.Add(new Vector2d(ul[3] + vertAxis * l1));
                        recRooms[floor][vert_ind].vertex.Add(new Vector2d(ul[3]));
                        v = new Vector2d();
                        for (l = 0; l < 4; l++)
                            v += recRooms[floor][vert_ind].vertex[l];
                        // The center is reset to the mean of the four new corners.
                        recRooms[floor][vert_ind].center = v / 4.0;
                        recRooms[floor][j].vertex = new List<Vector2d>();
                        recRooms[floor][j].vertex.Add(new Vector2d(ul[0] + vertAxis * l1));
                        recRooms[floor][j].vertex.Add(new Vector2d(ul[1]));
                        recRooms[floor][j].vertex.Add(new Vector2d(ul[2]));
                        recRooms[floor][j].vertex.Add(new Vector2d(ul[3] + vertAxis * l1));
                        v = new Vector2d();
                        for (l = 0; l < 4; l++)
                            v += recRooms[floor][j].vertex[l];
                        recRooms[floor][j].center = v / 4.0;
                    }
                    else
                    {
                        // The cut runs vertically. Room j takes a strip on the high-x side whose
                        // width is ul's width times oneratio, and vert_ind takes the rest toward
                        // low x. For example, a width of 10 with oneratio 0.25 gives j a strip 2.5
                        // wide.
                        l2 = (ul[0] - ul[3]).Length() * oneratio;
                        recRooms[floor][j].vertex = new List<Vector2d>();
                        recRooms[floor][j].vertex.Add(new Vector2d(ul[0]));
                        recRooms[floor][j].vertex.Add(new Vector2d(ul[1]));
                        recRooms[floor][j].vertex.Add(new Vector2d(ul[1] - horiAxis * l2));
                        recRooms[floor][j].vertex.Add(new Vector2d(ul[0] - horiAxis * l2));
                        v = new Vector2d();
                        for (l = 0; l < 4; l++)
                            v += recRooms[floor][j].vertex[l];
                        recRooms[floor][j].center = v / 4.0;

                        recRooms[floor][vert_ind].vertex = new List<Vector2d>();
                        recRooms[floor][vert_ind].vertex.Add(new Vector2d(ul[0] - horiAxis * l2));
                        recRooms[floor][vert_ind].vertex.Add(new Vector2d(ul[1] - horiAxis * l2));
                        recRooms[floor][vert_ind].vertex.Add(new Vector2d(ul[2]));
                        recRooms[floor][vert_ind].vertex.Add(new Vector2d(ul[3]));
                        v = new Vector2d();
                        for (l = 0; l < 4; l++)
                            v += recRooms[floor][vert_ind].vertex[l];
                        recRooms[floor][vert_ind].center = v / 4.0;
                    }
                }
            }
        }
        /// <summary>
        /// Get all sets of relationships involving latent hidden doors, split into the rooms on the side of the first
        /// start room and the rooms on the side of the second start room
        /// </summary>
        /// <param name="floor">Current floor</param>
        /// <param name="ind1">Start room index</param>
        /// <param name="ind2">Opposite start room index</param>
        /// <param name="inds">Room index</param>
        /// <returns>Two sets of rooms</returns>
        public List<List<int>> ConnectedRooms(int floor, int ind1, int ind2,List<int> inds)
        {
            List<int> inds1 = new List<int>();
            List<int> inds2 = new List<int>();
            List<int> Midinds = new List<int>();
            List<int> ci;
            List<int> opp;
            List<List<int>> indss = new List<List<int>>();
            int i, j ;
            int ind,cind;
            // Each room in inds other than the two start rooms is sorted by its conns. A room
            // linked only to ind1 goes to side 1, one linked only to ind2 goes to side 2, and one
            // linked to both is held back. A room linked to neither waits for the last pass.
            for (i = 0; i < inds.Count; i++)
            {
                ind = inds[i];
                if (ind == ind1 || ind == ind2)
                    continue;
                if (recRooms[floor][ind].conns.IndexOf(ind1) != -1 && recRooms[floor][ind].conns.IndexOf(ind2) == -1)
                        inds1.Add(ind);
                else if (recRooms[floor][ind].conns.IndexOf(ind2) != -1 && recRooms[floor][ind].conns.IndexOf(ind1) == -1)
                        inds2.Add(ind);
                else if (recRooms[floor][ind].conns.IndexOf(ind1) != -1 && recRooms[floor][ind].conns.IndexOf(ind2) != -1)
                    Midinds.Add(ind);

            }
            // A room linked to both starts joins the side holding more of its conns, counted
            // through the list Intersect results. Ties go to side 2, so 2 against 2 lands in
            // inds2.
            for (i = 0; i < Midinds.Count; i++)
            {
                cind = Midinds[i];
                ci = Intersect(recRooms[floor][cind].conns, inds1);
                opp = Intersect(recRooms[floor][cind].conns, inds2);
                if (ci.Count > opp.Count)
                    inds1.Add(Midinds[i]);
                else
                    inds2.Add(Midinds[i]);
            }
            // The start rooms are added only after the split of the rooms linked to both. They
            // therefore do not count toward those majorities, and they are added even if inds does
            // not contain them.
            inds1.Add(ind1);
            inds2.Add(ind2);
            // Remaining rooms are taken in inds order. Each joins side 1 if it links to any room
            // already there, including rooms added earlier in this pass, and otherwise it goes to
            // side 2.
            for (i = 0; i < inds.Count; i++)
            {
                ind = inds[i];
                if (inds1.IndexOf(ind) != -1 || inds2.IndexOf(ind) != -1)
                    continue;
                bool filled = false;
                for (j = 0; j < inds1.Count; j++)
                    if (recRooms[floor][ind].conns.IndexOf(inds1[j]) != -1)
                    {
                        inds1.Add(ind);
                        filled = true;
                        break;
                    }
                if (!filled)
                    inds2.Add(ind);
            }
            // Both lists are passed to Sort before returning. Element 0 of the result is the ind1
            // side and element 1 is the ind2 side.
            Sort(inds1);
            Sort(inds2);
            indss.Add(inds1);
            indss.Add(inds2);
            return indss;
        }
        /// <summary>
        /// Determine which room in livtab are connected to door
        /// </summary>
        /// <param name="floor">Current floor</param>
        /// <param name="nums">Connectivity rate</param>
        /// <param name="inds">Room Index</param>
        /// <returns>Array containing two room indices</returns>
        public int[] KeyRooms(int floor, List<int> nums, List<int> inds)
        {
            int i;
            int ind;
            int[] ret = new int[2];
            // The first two entries of inds are ordered by nums. ret[0] gets the one with the
            // higher nums value, and a tie puts inds[1] in ret[0]. Both nums and inds need at
            // least two entries.
            if (nums[0] > nums[1])
            {
                ret[0] = inds[0];
                ret[1] = inds[1];
            }
            else
            {
                ret[0] = inds[1];
                ret[1] = inds[0];
            }
            // The remaining rooms are ranked by conns count, not by nums. A room with at least as
            // many links as ret[1] takes that slot and pushes the old ret[1] down to ret[0]. For
            // example, with A:3 in ret[0] and B:2 in ret[1], a room C with 4 gives ret = [B, C].
            for (i = 2; i < inds.Count; i++)
            {
                ind = inds[i];
                if (recRooms[floor][ind].conns.Count >= recRooms[floor][ret[1]].conns.Count)
                {
                    ret[0] = ret[1];
                    ret[1] = ind;
                }
                else if (recRooms[floor][ind].conns.Count > recRooms[floor][ret[0]].conns.Count)
                    ret[0] = ind;
            }
            return ret;
        }
        /// <summary>
        /// Judge whether two faces are connected, one poly totally contains another or some overlayed sides
        /// </summary>
        /// <param name="floor">Current floor</param>
        /// <param name="ind1">Room index one</param>
        /// <param name="ind2">Room index two</param>
        public bool Connected(int floor, int ind1, int ind2)
        {
            int i, j, c = 0;
            bool ret = false;
            // Any corner of one room that PointInPoly places in the other room's polygon makes
            // them connected. This is checked in both directions before edges are tested.
            for (i = 0; i < recRooms[floor][ind1].vertex.Count; i++)
                if (PointInPoly(recRooms[floor][ind1].vertex[i], recRooms[floor][ind2].vertex))
                {
                    ret = true;
                    break;
                }
            if (ret)
                return ret;
            for (i = 0; i < recRooms[floor][ind2].vertex.Count; i++)
                if (PointInPoly(recRooms[floor][ind2].vertex[i], recRooms[floor][ind1].vertex))
                {
                    ret = true;
                    break;
                }
            if (ret)
                return ret;
            // Otherwise, corners lying on the other room's edges are counted, with the closing
            // edge included through the modulo. c counts edge-and-corner pairs, so a corner on two
            // edges counts twice. Edges of either room need at least two.
            for (i = 0; i < recRooms[floor][ind1].vertex.Count; i++)
                for (j = 0; j < recRooms[floor][ind2].vertex.Count; j++)
                {
                    if (Point_On_Line(recRooms[floor][ind1].vertex[i], recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count], recRooms[floor][ind2].vertex[j]))
                        c++;
                    if (c >= 2)
                    {
                        ret = true;
                        break;
                    }
                }
            if (ret)
                return ret;
            // c is reset so that the second pass counts only corners of ind1 lying on edges of
            // ind2.
            c = 0;
            for (i = 0; i < recRooms[floor][ind2].vertex.Count; i++)
                for (j = 0; j < recRooms[floor][ind1].vertex.Count; j++)
                {
                    if (Point_On_Line(recRooms[floor][ind2].vertex[i], recRooms[floor][ind2].vertex[(i+1)%recRooms[floor][ind2].vertex.Count], recRooms[floor][ind1].vertex[j]))
                        c++;
                    if (c >= 2)
                    {
                        ret = true;
                        break;
                    }
                }
            if (ret)
                return ret;
            return ret;
        }
        /// <summary>
        /// Determine intersection
        /// </summary>
        public bool Intersect(Vector2d p1, Vector2d p2, Vector2d p3, Vector2d p4)
        {
            bool ret = false;
            double v1;
            // This multiplies the cross products of p1 - p3 and p2 - p3 with the direction p4 -
            // p3. The result is at most zero when p1 and p2 lie on opposite sides of the infinite
            // line through p3 and p4, or one of them lies on it. For example, p3 = (0,0), p4 =
            // (1,0), p1 = (0,1) and p2 = (0,-1) give -1, so the result is true.
            Vector2d u = p1 - p3, v = p2 - p3;
            Vector2d w = p4 - p3;
            v1 = (u.x * w.y - u.y * w.x) * (v.x * w.y - v.y * w.x);
            if (v1 <= 0.0)
                ret = true;
            return ret;
        }
        /// <summary>
        /// When checking candidate door locations, all connected rooms should also affected, so that should be evaluated
        /// as a set.
        /// </summary>
        /// <param name="floor">Current floor</param>
        /// <param name="v1">First endpoint</param>
        /// <param name="v2">Second endpoint</param>
        public List<Vector3d> FindIncludedPoint(int floor, Vector3d v1, Vector3d v2)
        {
            int i, j;
            double dist;
            List<Vector3d> ips = new List<Vector3d>();
            List<Vector3d> ret = new List<Vector3d>();
            // Every room corner on the floor that Point_In_Line accepts for v1 and v2 is collected
            // at z = 0. A corner shared by several rooms is added once per room.
            for (i = 0; i < recRooms[floor].Count; i++)
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                    if (Point_In_Line(v1, v2, new Vector3d(recRooms[floor][i].vertex[j].x, recRooms[floor][i].vertex[j].y, 0.0)))
                        ips.Add(new Vector3d(recRooms[floor][i].vertex[j].x, recRooms[floor][i].vertex[j].y, 0.0));
            if (ips.Count > 0)
            {
                ret.Add(ips[0]);
                // This is an insertion sort by distance from v1. The scan goes backward from the
                // last sorted entry and inserts after the first entry that is strictly closer, so
                // equal distances go before earlier ones. For example, distances 3, 1, 2 end as 1,
                // 2, 3.
                for (i = 1; i < ips.Count; i++)
                {
                    dist = (ips[i] - v1).Length();
                    for (j = i - 1; j >= 0; j--)
                    {
                        if (dist > (ret[j] - v1).Length())
                        {
                            ret.Insert(j + 1, ips[i]);
                            break;
                        }
                    }
                    if (j == -1)
                        ret.Insert(0, ips[i]);
                }
            }
            return ret;
        }
        /// <summary>
        /// Build the wall from room information
        /// </summary>
        public void BuildWalls()
        {
            // Each floor appends one new list to walls, cuboids and doors, so list index matches
            // floor number only when these start empty. currFloor is set to the floor before its
            // steps run, in this order: BuildWallOnAFloor, FindRoomVertices, FindBoundRoom, then
            // AddConnection.
            for (int i = 0; i < numFloor; i++)
            {
                walls.Add(new List<Wall>());
                cuboids.Add(new List<Cuboid>());
                doors.Add(new List<Door>());
                currFloor = i;
                BuildWallOnAFloor(i);
                FindRoomVertices(i);
                FindBoundRoom(i);
                AddConnection(i, true);
            }
            // ConnectGraphAfter runs once after all floors are built. Refresh then invalidates the
            // control and redraws it at once.
            ConnectGraphAfter();
            this.Refresh();
        }
        /// <summary>
        /// When finding candidate door positions, two endpoints should be sorted along the specific direction.
        /// i.e. horizontal or vertical wall, then along the height or width ordering
        /// </summary>
        /// <param name="floor">Current floor</param>
        public void FindBoundRoom(int floor)
        {
            int i, j;
            bool onbound = false, Added = false;
            Vector2d p1 = new Vector2d(), p2 = new Vector2d();
            double len;
            int hori = -1;
            // Both arrays are replaced on each call, with one list per edge of bounds[floor]. They
            // therefore hold only the most recently processed floor.
            bdInds = new List<int>[bounds[floor].Count];
            bdOptInds = new List<int>[bounds[floor].Count];
            for (i = 0; i < bounds[floor].Count; i++)
            {
                bdInds[i] = new List<int>();
                bdOptInds[i] = new List<int>();
                len = (bounds[floor][i] - bounds[floor][(i + 1) % bounds[floor].Count]).Length();
                // hori is 0 when the boundary edge's end x values agree within thresh, meaning a
                // vertical edge. Otherwise hori is 1.
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh)
                    hori = 0;
                else
                    hori = 1;
                for (j = 0; j < recRooms[floor].Count; j++)
                {
                    // This walks the closed edge loop of the room's vertices list, not its vertex
                    // list, and stops at the first edge that OnBoundaryInd accepts for boundary
                    // edge i. Added describes that same edge.
                    for (int k = 0; k < recRooms[floor][j].vertices.Count; k++)
                    {
                        p1 = new Vector2d(recRooms[floor][j].vertices[k].Coord.x, recRooms[floor][j].vertices[k].Coord.y);
                        p2 = new Vector2d(recRooms[floor][j].vertices[(k + 1) %
                            recRooms[floor][j].vertices.Count].Coord.x,
                            recRooms[floor][j].vertices[(k + 1) % recRooms[floor][j].vertices.Count].Coord.y);
                        onbound = OnBoundaryInd(floor, i, p1, p2);
                        // The edge counts as long when it exceeds half the room's length. For
                        // example, with length 4, an edge of 2.5 qualifies, and such rooms also go
                        // into bdOptInds.
                        if ((p1 - p2).Length() > 0.5 * recRooms[floor][j].length)
                            Added = true;
                        else
                            Added = false;
                        if (onbound)
                            break;
                    }
                    if (onbound)
                    {
                        bdInds[i].Add(j);
                        if (Added)
                            bdOptInds[i].Add(j);
                    }
                }
                int imp;
                // This exchange sort orders bdInds[i] by room center ascending: by y along a
                // vertical boundary edge and by x otherwise. bdOptInds keeps discovery order.
                for (j = 0; j < bdInds[i].Count - 1; j++)
                    for (int k = j + 1; k < bdInds[i].Count; k++)
                    {
                        if (hori == 0)
                        {
                            if (recRooms[floor][bdInds[i][j]].center.y > recRooms[floor][bdInds[i][k]].center.y)
                            {
                                imp = bdInds[i][j];
                                bdInds[i][j] = bdInds[i][k];
                                bdInds[i][k] = imp;
                            }
                        }
                        else
                        {
                            if (recRooms[floor][bdInds[i][j]].center.x > recRooms[floor][bdInds[i][k]].center.x)
                            {
                                imp = bdInds[i][j];
                                bdInds[i][j] = bdInds[i][k];
                                bdInds[i][k] = imp;
                            }
                        }
                    }
            }
        }
    }
}
