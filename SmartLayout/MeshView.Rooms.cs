/*
 * Edits and checks the rectangular rooms kept per floor in recRooms, where each room carries four
 * corners in vertex, a center, asratio, area and a conns list of room indices. LiftRoomWall moves
 * one wall of a room and drags neighbouring walls that sat on the same line. AdjustAspectRatio
 * re-splits a too-thin room together with a neighbour that shares its long side. CheckConnectivity
 * uses Connected to count conns entries whose rooms do not touch, then swaps room geometries to
 * reduce that count. ConnectedRooms and KeyRooms work on the conns graph, BuildWalls runs the
 * per-floor wall build, and FindBoundRoom groups rooms by the floor's boundary edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using MyGeometry;


namespace SmartLayout
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// Moves one wall of room indr by dist and shifts matching walls of the other rooms on the
        /// floor by the same vector. With lw == 1, corners 1 and 2 move along y; any other lw moves
        /// an x wall, either corners 2 and 3 or corners 0 and 1, as chosen by OnBoundary.
        /// </summary>
        public void LiftRoomWall(int floor, int indr, int lw, double dist)
        {
            int i;
            bool slant = false;
            double tmp;

            Vector2d vx = new Vector2d(1, 0);
            Vector2d vy = new Vector2d(0, 1);
            Vector2d v = new Vector2d();

            if(lw == 1)
            {
                // The old y of the wall is read before the move, so neighbours are matched against
                // where the wall was rather than where it now is.
                tmp = recRooms[floor][indr].vertex[1].y;
                recRooms[floor][indr].vertex[1] += vy * dist;
                recRooms[floor][indr].vertex[2] += vy * dist;

                v = vy * dist;

                // For each other room, at most one edge moves: the 0–3 edge is tested first, and
                // the 1–2 edge only if that test fails. Matching allows for a difference of up to
                // thresh.
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    if (i == indr) continue;

                    if (Math.Abs(recRooms[floor][i].vertex[0].y - tmp) < thresh && Math.Abs(recRooms[floor][i].vertex[3].y - tmp) < thresh)
                    {
                        recRooms[floor][i].vertex[0] += v;
                        recRooms[floor][i].vertex[3] += v;

                    }
                    else if (Math.Abs(recRooms[floor][i].vertex[1].y - tmp) < thresh && Math.Abs(recRooms[floor][i].vertex[2].y - tmp) < thresh)
                    {
                        recRooms[floor][i].vertex[1] += v;
                        recRooms[floor][i].vertex[2] += v;
                    }
                }
            }
            else
            {
                // If OnBoundary accepts the edge from corner 0 to corner 1, that side stays put
                // and the opposite edge (corners 2 and 3) moves by -dist in x. Otherwise corners 0
                // and 1 move by +dist.
                slant = OnBoundary(floor, recRooms[floor][indr].vertex[0], recRooms[floor][indr].vertex[1]);

                if (slant)
                {
                    tmp = recRooms[floor][indr].vertex[2].x;

                    recRooms[floor][indr].vertex[2] -= vx * dist;
                    recRooms[floor][indr].vertex[3] -= vx * dist;

                    v = vx * -dist;
                }
                else
                {
                    tmp = recRooms[floor][indr].vertex[0].x;

                    recRooms[floor][indr].vertex[0] += vx * dist;
                    recRooms[floor][indr].vertex[1] += vx * dist;

                    v = vx * dist;
                }

                // Adjust vertices of other rooms

                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    if (i == indr) continue;

                    // Same matching as the y case, on x: an edge whose two corners both sit within
                    // thresh of the old wall x follows the moved wall.
                    if (Math.Abs(recRooms[floor][i].vertex[0].x - tmp) < thresh && Math.Abs(recRooms[floor][i].vertex[1].x - tmp) < thresh)
                    {
                        recRooms[floor][i].vertex[0] += v;
                        recRooms[floor][i].vertex[1] += v;

                    }
                    else if (Math.Abs(recRooms[floor][i].vertex[2].x - tmp) < thresh && Math.Abs(recRooms[floor][i].vertex[3].x - tmp) < thresh)
                    {
                        recRooms[floor][i].vertex[2] += v;
                        recRooms[floor][i].vertex[3] += v;
                    }
                }

            }




        }


        /// <summary>
        /// Counts conns pairs whose rooms fail Connected, then makes one greedy pass over room
        /// pairs. For each i it tries swapping asratio, center and vertex with every later j, keeps
        /// the j with the fewest misses, and applies that swap only if it beats the current count.
        /// Names and conns stay with their rooms; only geometry moves.
        /// </summary>
        public void CheckConnectivity(int floor)
        {
            int i, j, k, l;
            int maxiter = 100;



            int miscon = 0;

            for (i = 0; i < recRooms[floor].Count; i++)
            {
                for(j = 0;j < recRooms[floor][i].conns.Count;j++)
                {
                    // Entries pointing to a lower index are skipped, so a pair listed in both
                    // rooms' conns is tested once, from the lower index.
                    if (recRooms[floor][i].conns[j] < i) continue;

                    bool ans = Connected(floor, i, recRooms[floor][i].conns[j]);

                    if (!ans) miscon++;
                }
            }

            Console.WriteLine("{0} : {1}", "Miss connections:", miscon);

            
            // Only floors above 0 look for a room named "Stair". It is left out of every swap as
            // both i and j; indstair stays -1 on floor 0.
            int indstair = -1;
            if (floor > 0)
            {
                for(i = 0;i < recRooms[floor].Count;i++)
                {
                    if (string.Compare(recRooms[floor][i].name, "Stair") == 0)
                    {
                        indstair = i;
                        break;
                    }
                }
            }
            


            // miscons[j] holds the trial miss count for swapping i with j. Only the entries for j
            // > i are read after each inner loop.
            int[] miscons = new int[recRooms[floor].Count];

            Vector2d tpvec1;

            List<Vector2d> vertex;

            List<Room> currRooms = new List<Room>();

            double tf;


            for (i = 0; i < recRooms[floor].Count - 1; ++i)
            {
                if (i == indstair)
                    continue;
                for (j = i + 1; j < recRooms[floor].Count; ++j)
                {
                    if (j == indstair)
                        continue;
                    // The preset of maxiter (100) stays in place for pairs that fail the
                    // similarity test below, so they lose to any real trial with fewer than 100
                    // misses.
                    miscons[j] = maxiter;

                    currRooms = new List<Room>();

                    double f1 = recRooms[floor][i].asratio;
                    double f2 = recRooms[floor][j].asratio;

                    // Aspect ratios are folded to at most 1 so that orientation does not matter: 2
                    // becomes 0.5, and compared with 0.4 gives a difference of 0.1, within the 0.3
                    // limit.
                    if (f1 > 1)
                        f1 = 1 / f1;
                    if (f2 > 1)
                        f2 = 1 / f2;

                    // Only rooms of similar area (difference of 0.08 or less) and similar shape
                    // are tried as swap partners.
                    if (Math.Abs(recRooms[floor][i].area - recRooms[floor][j].area) > 0.08 || Math.Abs(f1 - f2) > 0.3)
                        continue;

                    // A deep copy of every room is taken before the trial swap and used afterwards
                    // to restore the floor.
                    for (k = 0; k < recRooms[floor].Count; ++k)
                        currRooms.Add(new Room(recRooms[floor][k]));

                    tf = recRooms[floor][i].asratio;
                    tpvec1 = recRooms[floor][i].center;

                    vertex = new List<Vector2d>();
                    for (k = 0; k < recRooms[floor][i].vertex.Count; ++k)
                        vertex.Add(new Vector2d(recRooms[floor][i].vertex[k]));



                    // The swap copies vertex lists element by element into new lists, so the two
                    // rooms do not share corner objects.
                    recRooms[floor][i].asratio = recRooms[floor][j].asratio;
                    recRooms[floor][i].center = recRooms[floor][j].center;
                    recRooms[floor][i].vertex = new List<Vector2d>();
                    for (k = 0; k < recRooms[floor][j].vertex.Count; ++k)
                        recRooms[floor][i].vertex.Add(new Vector2d(recRooms[floor][j].vertex[k]));


                    recRooms[floor][j].asratio = tf;
                    recRooms[floor][j].center = tpvec1;
                    recRooms[floor][j].vertex = new List<Vector2d>();
                    for (k = 0; k < vertex.Count; ++k)
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[k]));


                    miscons[j] = 0;


                    // Recounts misses over the whole floor with the swap in place, using the same
                    // once-per-pair rule as the first count.
                    for (k = 0; k < recRooms[floor].Count; k++)
                    {
                        for (l = 0; l < recRooms[floor][k].conns.Count; l++)
                        {
                            if (recRooms[floor][k].conns[l] < k) continue;

                            bool ans = Connected(floor, k, recRooms[floor][k].conns[l]);

                            if (!ans) miscons[j]++;
                        }
                    }

                    // recRooms[floor] is replaced by fresh copies of the snapshot. Room objects
                    // taken from the list before this call are no longer the ones in it.
                    recRooms[floor] = new List<Room>();
                    for (k = 0; k < currRooms.Count; ++k)
                        recRooms[floor].Add(new Room(currRooms[k]));
                }


                // Picks the lowest trial count among j > i, skipping the stair; on a tie the first
                // such j wins because the test is strict.
                int mincos = maxiter;
                int mincons_id = -1;
                for (j = i + 1; j < recRooms[floor].Count; ++j)
                    if (j != indstair && miscons[j] < mincos)
                    {
                        mincos = miscons[j];
                        mincons_id = j;
                    }

                // The swap is kept only if it lowers the floor's miss count. miscon then carries
                // the new count into later values of i.
                if (mincons_id != -1 && mincos < miscon)
                {
                    miscon = mincos;
                    j = mincons_id;
                    tf = recRooms[floor][i].asratio;
                    tpvec1 = recRooms[floor][i].center;

                    vertex = new List<Vector2d>();
                    for (k = 0; k < recRooms[floor][i].vertex.Count; ++k)
                        vertex.Add(new Vector2d(recRooms[floor][i].vertex[k]));

                    recRooms[floor][i].asratio = recRooms[floor][j].asratio;
                    recRooms[floor][i].center = recRooms[floor][j].center;
                    recRooms[floor][i].vertex = new List<Vector2d>();
                    for (k = 0; k < recRooms[floor][j].vertex.Count; ++k)
                        recRooms[floor][i].vertex.Add(new Vector2d(recRooms[floor][j].vertex[k]));


                    recRooms[floor][j].asratio = tf;
                    recRooms[floor][j].center = tpvec1;
                    recRooms[floor][j].vertex = new List<Vector2d>();
                    for (k = 0; k < vertex.Count; ++k)
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[k]));
                }
            }

            Console.WriteLine("{0} {1}", "Miss connections after optim:", miscon);
        }

        ////////////////////////////////////////////////////////////////////////////////
        //
        //        
        //       
        //       adjust the aspect ratios of over skewed rooms 
        //
        ////////////////////////////////////////////////////////////////////////////////
        public void AdjustAspectRatio(int floor)
        {
            // Finds rooms whose side lengths are too skewed, and for each one looks for a
            // neighbour sharing its long side. The two rooms' bounding rectangle is then split
            // again by their stored areas. Centers are recomputed; asratio and area are left
            // unchanged.
            int i, j, t, k, l;
            int op = 0;
            double len1, len2, len, a1, a2, tmp;
            double ratioThresh = 0.1;

            Vector2d vx = new Vector2d(1, 0);
            Vector2d vy = new Vector2d(0, 1);
            Vector2d cen;


            List<int> list = new List<int>();
            List<Vector2d> vertex = new List<Vector2d>();


            for (i = 0; i < recRooms[floor].Count; ++i)
            {
                // len1 is the side from corner 0 to corner 1 and len2 the side from corner 0 to
                // corner 3; a1 is their shorter-over-longer ratio, so it is at most 1.
                len1 = (recRooms[floor][i].vertex[0] - recRooms[floor][i].vertex[1]).Length();
                len2 = (recRooms[floor][i].vertex[0] - recRooms[floor][i].vertex[3]).Length();
                if (recRooms[floor][i].asratio > 1)
                    a2 = 1 / recRooms[floor][i].asratio;
                else
                    a2 = recRooms[floor][i].asratio;
                a1 = len1 / len2;
                if (a1 > 1)
                    a1 = len2 / len1;
                tmp = a1;
               // The thinness limit is 0.2 when LayoutInd is 5 and 0.1 otherwise.
               if(LayoutInd == 5) ratioThresh = 0.2;
               else ratioThresh = 0.1;
                // A room is flagged if its sides are thinner than the limit (sides 1 and 12 give
                // 0.083 < 0.1), or, above floor 0, if its actual and stored ratios differ by more
                // than a factor of 5 (0.5 against 0.08 gives 6.25).
                if (tmp < ratioThresh || (floor > 0 && Math.Max(a1 / a2, a2 / a1) > 5))
                    list.Add(i);

            }

            // Side lengths are read again here because an earlier pass of this loop may already
            // have reshaped room t.
            for (i = 0; i < list.Count; ++i)
            {
                t = list[i];
                len1 = (recRooms[floor][t].vertex[0] - recRooms[floor][t].vertex[1]).Length();
                len2 = (recRooms[floor][t].vertex[0] - recRooms[floor][t].vertex[3]).Length();

                // op 1 means the 0–1 side is the longer one, op 2 the 0–3 side; the partner must
                // share that longer side.
                if (len1 > len2)
                    op = 1;
                else
                    op = 2;

                j = -1;

                // Finds the first room k that shares two corners with t, where the distance
                // between those two corners matches t's longer side within thresh. j stays -1 if
                // no such room exists, and then t is left as it is.
                for (k = 0; k < recRooms[floor].Count; ++k)
                {
                    if (t == k)
                        continue;

                    int ind1 = -1, ind2 = -1;

                    for (l = 0; l < 4; ++l)
                    {

                        for (int m = 0; m < 4; ++m)
                        {

                            // ind1 takes the first corner of t that matches any corner of k, and
                            // ind2 the next match. They are not reset between values of l, so
                            // corners found earlier still count.
                            if ((recRooms[floor][t].vertex[l] - recRooms[floor][k].vertex[m]).Length() < thresh)
                            {
                                if (ind1 != -1)
                                {

                                    ind2 = l;
                                    break;
                                }
                                else
                                    ind1 = l;
                            }
                        }
                        if (ind1 == -1 || ind2 == -1)
                            continue;

                        if ((op == 1 && Math.Abs(len1 - (recRooms[floor][t].vertex[ind1] - recRooms[floor][t].vertex[ind2]).Length()) < thresh) ||
                            (op == 2 && Math.Abs(len2 - (recRooms[floor][t].vertex[ind1] - recRooms[floor][t].vertex[ind2]).Length()) < thresh))
                        {

                            j = k;
                            break;
                        }
                    }
                    if (j != -1)
                        break;
                }

                if (j != -1)
                {
                    // Bounding rectangle of t and j, in the Room constructor's order: vertex 0 is
                    // bottom-right, 1 top-right, 2 top-left, 3 bottom-left. x from the right edges'
                    // max and left edges' min, y from the bottom min and top max.
                    vertex = new List<Vector2d>();
                    vertex.Add(new Vector2d(Math.Max(recRooms[floor][t].vertex[0].x, recRooms[floor][j].vertex[0].x),
                        Math.Min(recRooms[floor][t].vertex[0].y, recRooms[floor][j].vertex[0].y)));
                    vertex.Add(new Vector2d(vertex[0].x, Math.Max(recRooms[floor][t].vertex[1].y, recRooms[floor][j].vertex[1].y)));
                    vertex.Add(new Vector2d(Math.Min(recRooms[floor][t].vertex[2].x, recRooms[floor][j].vertex[2].x), vertex[1].y));
                    vertex.Add(new Vector2d(vertex[2].x, vertex[0].y));


                    // f1 is t's share of the pair's combined stored area; it sets where the merged
                    // rectangle is cut.
                    double f1 = recRooms[floor][t].area / (recRooms[floor][t].area + recRooms[floor][j].area);

                    if (op == 1)
                    {
                        // op 1: split by height. j takes the lower strip of height len1 (j's
                        // share), t the upper rest. With f1 = 0.25 and height 8, len1 = 6.
                        len1 = (vertex[0] - vertex[1]).Length() * (1 - f1);

                        recRooms[floor][j].vertex = new List<Vector2d>();
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[0]));
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[0] + vy * len1));
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[3] + vy * len1));
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[3]));

                        cen = new Vector2d();
                        for (k = 0; k < 4; ++k)
                            cen += recRooms[floor][j].vertex[k];

                        recRooms[floor][j].center = cen / 4;

                        recRooms[floor][t].vertex = new List<Vector2d>();
                        recRooms[floor][t].vertex.Add(new Vector2d(vertex[0] + vy * len1));
                        recRooms[floor][t].vertex.Add(new Vector2d(vertex[1]));
                        recRooms[floor][t].vertex.Add(new Vector2d(vertex[2]));
                        recRooms[floor][t].vertex.Add(new Vector2d(vertex[3] + vy * len1));

                        cen = new Vector2d();
                        for (k = 0; k < 4; ++k)
                            cen += recRooms[floor][t].vertex[k];

                        recRooms[floor][t].center = cen / 4;
                    }
                    else
                    {
                        // op 2 cuts by width: t takes the strip of width W*f1 next to corners 0
                        // and 1, and j takes the rest. With W = 10 and f1 = 0.3, t's strip is 3
                        // wide.
                        len2 = (vertex[0] - vertex[3]).Length() * f1;
                        recRooms[floor][t].vertex = new List<Vector2d>();
                        recRooms[floor][t].vertex.Add(new Vector2d(vertex[0]));
                        recRooms[floor][t].vertex.Add(new Vector2d(vertex[1]));
                        recRooms[floor][t].vertex.Add(new Vector2d(vertex[1] - vx * len2));
                        recRooms[floor][t].vertex.Add(new Vector2d(vertex[0] - vx * len2));

                        cen = new Vector2d();
                        for (k = 0; k < 4; ++k)
                            cen += recRooms[floor][t].vertex[k];

                        recRooms[floor][t].center = cen / 4;

                        recRooms[floor][j].vertex = new List<Vector2d>();
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[0] - vx * len2));
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[1] - vx * len2));
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[2]));
                        recRooms[floor][j].vertex.Add(new Vector2d(vertex[3]));

                        cen = new Vector2d();
                        for (k = 0; k < 4; ++k)
                            cen += recRooms[floor][j].vertex[k];

                        recRooms[floor][j].center = cen / 4;

                    }
                }

            }


        }

        // for a given edge, find the rooms connected to the 2 ends of the edge
        public List<List<int>> ConnectedRooms(int floor, int ind1, int ind2, List<int> inds)
        {
            // Splits the rooms in inds into two groups, one for each end of the edge between ind1
            // and ind2, and returns them as [group of ind1, group of ind2]. ind1 and ind2
            // themselves are skipped in inds and appended to their own groups.
            List<int> inds1 = new List<int>();
            List<int> inds2 = new List<int>();
            List<int> inds3 = new List<int>();

            List<int> nums1, nums2;
            List<List<int>> ret = new List<List<int>>();
            
            int i, id;
            for(i = 0;i < inds.Count;i++)
            {
                id = inds[i];
                if (id == ind1 || id == ind2) continue;

                // A room linked to exactly one end joins that end's group. A room linked to both
                // ends waits in inds3.
                if (recRooms[floor][id].conns.IndexOf(ind1) != -1 && recRooms[floor][id].conns.IndexOf(ind2) == -1)
                    inds1.Add(id);
                if (recRooms[floor][id].conns.IndexOf(ind2) != -1 && recRooms[floor][id].conns.IndexOf(ind1) == -1)
                    inds2.Add(id);
                if (recRooms[floor][id].conns.IndexOf(ind1) != -1 && recRooms[floor][id].conns.IndexOf(ind2) != -1)
                    inds3.Add(id);
            }

            // Each room linked to both ends goes to the group it shares more connections with, as
            // counted by Intersect; a tie goes to ind2's group.
            for(i = 0;i < inds3.Count;i++)
            {
                nums1 = Intersect(recRooms[floor][inds3[i]].conns, inds1);
                nums2 = Intersect(recRooms[floor][inds3[i]].conns, inds2);
                if (nums1.Count > nums2.Count)
                    inds1.Add(inds3[i]);
                else
                    inds2.Add(inds3[i]);
            }

            inds1.Add(ind1);
            inds2.Add(ind2);

            // Rooms linked to neither end join ind1's group if they connect to any current member
            // of it, including rooms added earlier in this loop; otherwise they fall into ind2's
            // group. The result therefore depends on the order of inds.
            for (i = 0; i < inds.Count; i++)
            {
                id = inds[i];

                if (inds1.IndexOf(id) != -1 || inds2.IndexOf(id) != -1)
                    continue;

                bool fd = false;
                for (int j = 0; j < inds1.Count; j++)
                {
                    if (recRooms[floor][id].conns.IndexOf(inds1[j]) != -1)
                    {
                        inds1.Add(id);
                        fd = true;
                        break;
                    }
                }

                if (!fd)
                    inds2.Add(id);
            }

            // Both groups are put through Sort before they are returned.
            Sort(inds1);
            Sort(inds2);

            ret.Add(inds1);
            ret.Add(inds2);
            return ret;
        }


        /// <summary>
        /// Picks two rooms from inds; it needs at least two entries in both nums and inds. The
        /// first two rooms are ordered by nums, and each later room is then ranked by conns count
        /// against the current pair. Example: inds [a,b,c], nums [5,3], conns counts a 2, b 4, c 4
        /// gives [a,b] and then [b,c], because c ties b.
        /// </summary>
        public int[] KeyRooms(int floor, List<int> nums, List<int> inds)
        {
            int[] keys = new int[2];
            int ind, i;

            if (nums[0] > nums[1])
            {
                keys[0] = inds[0];
                keys[1] = inds[1];
            }
            else
            {
                keys[0] = inds[1];
                keys[1] = inds[0];
            }

            for (i = 2; i < inds.Count; i++)
            {
                ind = inds[i];

                // This compares a connection count with the connection count of the room keys[1].
                if (recRooms[floor][ind].conns.Count >= recRooms[floor][keys[1]].conns.Count)
                {
                    // The room just beaten moves down to keys[0], and the new room takes keys[1].
                    keys[0] = keys[1];
                    keys[1] = ind;
                }
                else if (recRooms[floor][ind].conns.Count > recRooms[floor][keys[0]].conns.Count)
                    keys[0] = ind;
            }
            return keys;
        }


        /// <summary>
        /// Two rooms count as connected when a corner of one lies inside the other, or when enough
        /// corners of one fall on the edges of the other. Each edge test needs 2 or more hits.
        /// </summary>
        public bool Connected(int floor, int ind1, int ind2)
        {
            bool connected = false;
            int i, j;
            int num = 0;

            // Tests run from cheapest to most involved, and the method returns at the first one
            // that succeeds: corners of ind1 inside ind2, corners of ind2 inside ind1, then the
            // two edge-hit passes.
            for (i = 0; i < recRooms[floor][ind1].vertex.Count; i++)
            {
                if (PointInPoly(recRooms[floor][ind1].vertex[i], recRooms[floor][ind2].vertex))
                {
                    connected = true;
                    break;
                }
            }
            if (connected) return connected;
            for (i = 0; i < recRooms[floor][ind2].vertex.Count; i++)
            {
                if (PointInPoly(recRooms[floor][ind2].vertex[i], recRooms[floor][ind1].vertex))
                {
                    connected = true;
                    break;
                }
            }
            if (connected) return connected;

            // num adds up hits over all edges of ind1 in this pass, so two corners of ind2 lying
            // on two different edges of ind1 also reach 2. It is reset before the reverse pass.
            for (i = 0; i < recRooms[floor][ind1].vertex.Count; i++)
                for (j = 0; j < recRooms[floor][ind2].vertex.Count; j++)
                {
                    if (Point_On_Line(recRooms[floor][ind1].vertex[i], recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count],
                        recRooms[floor][ind2].vertex[j]))
                        num++;
                    if (num >= 2)
                    {
                        connected = true;
                        break;
                    }
                }
            if (connected) return connected;

            num = 0;
            for (i = 0; i < recRooms[floor][ind2].vertex.Count; i++)
                for (j = 0; j < recRooms[floor][ind1].vertex.Count; j++)
                {
                    if (Point_On_Line(recRooms[floor][ind2].vertex[i], recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count],
                        recRooms[floor][ind1].vertex[j]))
                        num++;
                    if (num >= 2)
                    {
                        connected = true;
                        break;
                    }
                }
            if (connected) return connected;
            return connected;
        }

        /// <summary>
        /// Crosses p1-p3 and p2-p3 with the direction p4-p3; a product of zero or below puts p1 and
        /// p2 on opposite sides of the line through p3 and p4, or on it. Example: p3 (0,0), p4
        /// (1,0), p1 (0,1), p2 (0,-1) gives -1 times 1, so the result is true. This is one straddle
        /// test only, not a two-sided segment test.
        /// </summary>
        public bool Intersect(Vector2d p1, Vector2d p2,
                     Vector2d p3, Vector2d p4)
        {
            bool result = false;
            double temp;
            Vector2d tp0 = p1 - p3;
            Vector2d tp1 = p2 - p3;
            Vector2d tp2 = p4 - p3;
            temp = (tp0.x * tp2.y - tp0.y * tp2.x) * (tp1.x * tp2.y - tp1.y * tp2.x);
            if (temp <= 0)
                result = true;
            return result;
        }

        /// <summary>
        /// Returns every room corner on the floor that Point_In_Line accepts for the segment from
        /// v1 to v2, lifted to z = 0 and ordered by distance from v1. A corner shared by several
        /// rooms is added once for each room.
        /// </summary>
        public List<Vector3d> FindIncludedPoint(int floor, Vector3d v1, Vector3d v2)
        {
            int i, j;
            double len1;
            List<Vector3d> ret = new List<Vector3d>();

            List<Vector3d> ps = new List<Vector3d>();
            // collect room vertices lying on the segment
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                    if (Point_In_Line(v1, v2, new Vector3d(recRooms[floor][i].vertex[j].x, recRooms[floor][i].vertex[j].y, 0)))
                        ps.Add(new Vector3d(recRooms[floor][i].vertex[j].x, recRooms[floor][i].vertex[j].y, 0));
            }

            // sort relative position
            if (ps.Count > 0)
            {
                ret.Add(ps[0]);

                // Insertion into ret by distance from v1, nearest first.
                for (i = 1; i < ps.Count; i++)
                {
                    // Walks back through the sorted ret and inserts after the first entry that is
                    // strictly nearer. A point at the same distance as existing entries is placed
                    // before them, and one nearer than all of them lands at index 0.
                    len1 = (ps[i] - v1).Length();
                    for (j = i - 1; j >= 0; j--)
                    {
                        if (len1 > (ret[j] - v1).Length())
                        {
                            ret.Insert(j + 1, ps[i]);
                            break;
                        }
                    }
                    if (j == -1)
                        ret.Insert(0, ps[i]);
                }
            }
            return ret;
        }

        // collect wall of each floor, create Wall object, convert them into 3D cuboid
        public void BuildWalls()
        {
            // Runs the per-floor build in a fixed order, with currFloor set before the calls.
            // FindBoundRoom reads each room's vertices list (its Coord entries) rather than
            // vertex.
            for (int i = 0; i < numFloor; i++)
            {
                // walls, cuboids and doors gain one list per floor by appending, so floor i's
                // lists sit at index i only if these collections start empty.
                walls.Add(new List<Wall>());
                cuboids.Add(new List<Cuboid>());
                doors.Add(new List<Door>());
                currFloor = i;
                BuildWallOnAFloor(i);
                FindRoomVertices(i);

                FindBoundRoom(i);


                AddConnection(i,true);
            }

            

            // Cross-floor work runs once, after all floors are built, and Refresh then redraws the
            // control.
            ConnectGraphAfter();
            this.Refresh();
        }

        /// <summary>
        /// For each edge of bounds[floor], from point i to point i+1 with wrap-around, lists the
        /// rooms that have a polygon edge accepted by OnBoundaryInd, ordered along the boundary
        /// edge. bdInds and bdOptInds are replaced on each call, so they hold only the latest
        /// floor.
        /// </summary>
        public void FindBoundRoom(int floor)
        {
            int i, j;
            bool fs = false;
            bool op = false;
            Vector2d vertex1 = new Vector2d();
            Vector2d vertex2 = new Vector2d();
            double len1;
            int type = -1;

            bdInds = new List<int>[bounds[floor].Count];
            bdOptInds = new List<int>[bounds[floor].Count];

            for (i = 0; i < bounds[floor].Count; i++)
            {
                bdInds[i] = new List<int>();
                bdOptInds[i] = new List<int>();
                len1 = (bounds[floor][i] - bounds[floor][(i + 1) % bounds[floor].Count]).Length();

                // type 0 marks an edge whose end x values agree within thresh (a vertical edge),
                // and type 1 marks any other edge; the type chooses the sort key below.
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh)
                    type = 0;
                else
                    type = 1;


                for (j = 0; j < recRooms[floor].Count; j++)
                {
                    for (int k = 0; k < recRooms[floor][j].vertices.Count; k++)
                    {
                        vertex1 = new Vector2d(recRooms[floor][j].vertices[k].Coord.x, recRooms[floor][j].vertices[k].Coord.y);
                        vertex2 = new Vector2d(recRooms[floor][j].vertices[(k + 1) % recRooms[floor][j].vertices.Count].Coord.x,
                            recRooms[floor][j].vertices[(k + 1) % recRooms[floor][j].vertices.Count].Coord.y);
                        fs = OnBoundaryInd(floor, i, vertex1, vertex2);

                        // op is worked out for the edge just tested, so after the break it
                        // describes the room edge that matched the boundary.
                        if ((vertex1 - vertex2).Length() > 0.5 * recRooms[floor][j].length)
                            op = true;
                        else
                            op = false;
                        if (fs)
                            break;
                    }
                    // A room counts once for each boundary edge. It also goes into bdOptInds when
                    // its matching edge is longer than half its length, for example 6 against a
                    // length of 10.
                    if (fs)
                    {
                        bdInds[i].Add(j);

                        if (op)
                            bdOptInds[i].Add(j);
                    }
                }


                int l, tmp;
                // Exchange sort by center y on vertical edges and by center x otherwise, in
                // ascending order; bdOptInds keeps the scan order.
                for (j = 0; j < bdInds[i].Count - 1; j++)
                {
                    for (l = j + 1; l < bdInds[i].Count; l++)
                    {
                        if (type == 0)
                        {
                            if (recRooms[floor][bdInds[i][j]].center.y > recRooms[floor][bdInds[i][l]].center.y)
                            {
                                tmp = bdInds[i][j];
                                bdInds[i][j] = bdInds[i][l];
                                bdInds[i][l] = tmp;
                            }
                        }
                        else
                        {
                            if (recRooms[floor][bdInds[i][j]].center.x > recRooms[floor][bdInds[i][l]].center.x)
                            {
                                tmp = bdInds[i][j];
                                bdInds[i][j] = bdInds[i][l];
                                bdInds[i][l] = tmp;
                            }
                        }
                    }
                }
            }
        }
    }
}
