/*
 * Merges runs of selected wall panels (casts) into fewer panels of standard block length, and
 * builds the full panel layout of one floor. MergeGivenCasts and MergeSelectedCasts read pickCasts
 * as {floor, wall, cast} triples and add up the lengths of the slab-height panels. They split that
 * total into block counts with PutRods, delete the picked panels, and lay new panels end to end
 * along the run from one end of the picked span. MergeSelectedCasts also tells the user what
 * happened, marks the panels it touched with castVisit, and rebuilds the global types tally;
 * FinishMerge clears those marks. CastAfloor places slab panels on every wall of a floor, merges
 * them, then appends side-wall and door panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.Platform.Windows;

using Tao.OpenGl;

using System.Drawing.Imaging;

using MyGeometry;


namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Merges without any user feedback. It works on the floor of the first pick only. cnt
        /// counts the picked slab panels whose length matches none of blocks[0..2], which are the
        /// cut panels a merge could remove. When merging would not lower the cut count, it returns
        /// early and leaves pickCasts as it was.
        /// </summary>
        public void MergeGivenCasts()
        {
            int i;
            int wallind;
            int castind;
            int k;
            int floorind;
            int val;
            int sign;
            int[] vals;
            // Number of new panels of each block size, indexed like blocks.
            int[] types1 = new int[blocks.Length];

            double len = 0;
            double ymax;
            double ymin;
            // ygmin and ygmax gather the extent of all picked panels along the run axis. They
            // start at opposite extremes so the first pick sets both.
            double ygmin = double.MaxValue;
            double ygmax = double.MinValue;
            double[] lengths;
            List<List<int>> orders = new List<List<int>>();
            List<Vertex> points;
            List<Plane> castPair;
            Plane p;
            // With fewer than two picks there is nothing to merge, and pickCasts is kept.
            if (pickCasts.Count < 2) return;
            // Every pick is looked up on this floor; the floor entries of later picks are not
            // read.
            floorind = pickCasts[0][0];
            castPair = new List<Plane>();
            int cnt = 0;
            for (i=0; i < pickCasts.Count; i++) {
                wallind = pickCasts[i][1];
                castind = pickCasts[i][2];
                // castPair holds the picked planes in pick order, so their geometry can still be
                // read after they are removed from the wall below.
                castPair.Add(walls[floorind][wallind].casts[castind]);
                // Vertex 0 to 1 is the panel height. A panel that is not one slab tall stays in
                // castPair but adds nothing to len or cnt.
                if (Math.Abs((walls[floorind][wallind].casts[castind].vertices[0].Coord - walls[floorind][wallind].casts[castind].vertices[1].Coord).Length() - slabHeight) > thresh)//not a slab, so skip
                    continue;
                // Vertex 0 to 3 is the panel's length along the wall.
                double temps = (walls[floorind][wallind].casts[castind].vertices[0].Coord - walls[floorind][wallind].casts[castind].vertices[3].Coord).Length();
                len += temps;
                // A panel already equal to one of the first three block sizes is not a cut and is
                // not counted.
                if (Math.Abs(temps - blocks[0]) < thresh || Math.Abs(temps - blocks[1]) < thresh || Math.Abs(temps - blocks[2]) < thresh) continue;//cannot be reduced
                cnt++;
            }
            //here is the many-to-one merge
            if (Math.Abs(castPair[0].vertices[0].Coord.x - castPair[0].vertices[3].Coord.x) < thresh)
            {
                // The first picked panel sets the run axis for all picks. If both ends share an x,
                // the run goes along y (val 1); otherwise it goes along x (val 2). sign is +1 when
                // vertex 3 lies at the larger coordinate.
                val = 1;
                if (castPair[0].vertices[0].Coord.y > castPair[0].vertices[3].Coord.y)
                    sign = -1;
                else sign = 1;//-1 in decreasing direction, 1 in increasing direction
            }
            else
            {
                val = 2;
                if (castPair[0].vertices[0].Coord.x > castPair[0].vertices[3].Coord.x)
                    sign = -1;
                else sign = 1;
            }
                 
            // When the total is shorter than the smallest block, one smallest block replaces the
            // picks, and the last-panel trim below shortens it by res to fit.
            if (len < blocks[0])
            {
                types1[0]++;
            }
            else
            {
                // Block counts are read from vals starting at index 1, so vals[i + 1] is the count
                // for blocks[i].
                vals = PutRods(blocks, len);//third 
                for (i = 0; i < blocks.Length; i++)
                    types1[i] = vals[i + 1];
            }
            // res is the gap between W2 and the merged length. If it exceeds thresh, the last new
            // panel is trimmed and stays a cut.
            double res = W2 - len;
            int ind = 0;
            double st, ee;
            // No gain: either there are no cut panels, or there is only one and the result still
            // needs a trimmed panel. For example, cnt = 1 with |res| > thresh would remove one cut
            // and create another.
            if (cnt == 0 || (Math.Abs(res)>thresh && cnt<=1))
            {

                return;
            }
            for (i = 0; i < pickCasts.Count; i++)
            {
                wallind = pickCasts[i][1];
                castind = pickCasts[i][2];
                // ymax and ymin hold the panel's two ends on the run axis: y for val 1, x for val
                // 2.
                if (val == 1)//collect to the max
                {
                    ymax = Math.Max(castPair[ind].vertices[0].Coord.y, castPair[ind].vertices[3].Coord.y);
                    ymin = Math.Min(castPair[ind].vertices[0].Coord.y, castPair[ind].vertices[3].Coord.y);
                }
                else {
                    ymax = Math.Max(castPair[ind].vertices[0].Coord.x, castPair[ind].vertices[3].Coord.x);
                    ymin = Math.Min(castPair[ind].vertices[0].Coord.x, castPair[ind].vertices[3].Coord.x);
                }
                // ind advances with i, so castPair[ind] is the same panel as pick i.
                ind++;
                if (ymax > ygmax) ygmax = ymax;
                if (ymin < ygmin) ygmin = ymin;
                // Takes the removed panel out of the wall's per-block tally, under the size it was
                // counted as: its castType, or for a cut panel or filler the smallest block that
                // covers it.
                for (k = 0; k < blocks.Length; k++)
                    if (walls[floorind][wallind].castType[castind] == k || (walls[floorind][wallind].castType[castind] >= blocks.Length
                        && (walls[floorind][wallind].casts[castind].vertices[0].Coord - walls[floorind][wallind].casts[castind].vertices[3].Coord).Length() < blocks[k] + thresh))
                    {
                        walls[floorind][wallind].slabType[k]--;
                        break;
                    }
                    // Removing the panel shifts every later entry of this wall's casts and
                    // castType down by one.
                    walls[floorind][wallind].casts.RemoveAt(castind);
                    walls[floorind][wallind].castType.RemoveAt(castind);
                    // Later picks on the same wall with a higher index are moved down so they
                    // still name the same panel. For example, with picks 2 and 5 on one wall,
                    // removing 2 turns pick 5 into 4.
                    for (k = i + 1; k < pickCasts.Count; k++)
                    {
                        if (wallind == pickCasts[k][1])
                        {
                            if (pickCasts[k][2] > castind)
                                pickCasts[k][2]--;
                        }
                    }
                    // orderCasts also stores {floor, wall, cast} triples, so it needs the same
                    // shift to keep pointing at the same panels.
                    for (int o = 0; o < orderCasts.Count; o++)
                    {
                        for (k = 0; k < orderCasts[o].Count; k++)
                        {
                            if (orderCasts[o][k][0] == floorind && orderCasts[o][k][1] == wallind && orderCasts[o][k][2] > castind)
                                orderCasts[o][k][2]--;
                        }
                    }
            }
            // Total number of new panels.
            int cbh=Sum(types1);

             // lengths lists the new panel sizes in block-index order. For example, types1 {1, 0,
             // 2} gives {blocks[0], blocks[2], blocks[2]}.
             lengths= new double[cbh];
            k = 0;
            for (i = 0; i < blocks.Length; i++)
            {
                for (ind = 0; ind < types1[i]; ind++)
                    lengths[k++] = blocks[i];
            }
            // All new panels go onto the wall of the first pick, even when the picks span several
            // walls.
            wallind = pickCasts[0][1];
            // st is x and ee is y of the running start point. The fixed coordinate comes from the
            // first panel's vertex 0. The moving one starts at the end of the span that the run
            // grows away from: ygmin when sign is 1, ygmax when sign is -1.
            if (val == 1)
            {
                st = castPair[0].vertices[0].Coord.x;
                if (sign == 1) ee = ygmin;
                else ee = ygmax;
            }
            else
            {
                if (sign == 1) st = ygmin;
                else st = ygmax;
                ee = castPair[0].vertices[0].Coord.y;
            }

            //construct the planes
            for (i=0;i<lengths.Length;i++)
            {
                // Each panel is a rectangle from z 0 to slabHeight. Vertices 0 and 1 sit at the
                // start and 2 and 3 at the far end, the same order the height and length checks
                // above rely on.
                points = new List<Vertex>();
                if (val == 1)
                {
                    points.Add(new Vertex(st, ee, 0));
                    points.Add(new Vertex(st, ee, slabHeight));
                    points.Add(new Vertex(st, ee + lengths[i] * (int)sign, slabHeight));
                    points.Add(new Vertex(st, ee + lengths[i] * (int)sign, 0));
                    // The next panel starts where this one ends, taken before any trim.
                    ee = points[3].Coord.y;
                    // The far end of the last panel moves by res against the run direction so the
                    // row ends at W2 from its start. That panel remains a cut, so cnt drops by
                    // one. For example, with sign 1 and res 0.1, both far vertices move 0.1 lower
                    // in y.
                    if (Math.Abs(res) > thresh && i == lengths.Length - 1) {
                        points[2].Coord.y -= res * sign;
                        points[3].Coord.y -= res * sign;
                        cnt--;
                    }
                }
                else
                {
                    points.Add(new Vertex(st, ee, 0));
                    points.Add(new Vertex(st, ee, slabHeight));
                    points.Add(new Vertex(st + lengths[i] * (int)sign, ee, slabHeight));
                    points.Add(new Vertex(st + lengths[i] * (int)sign, ee, 0));
                    st = points[3].Coord.x;
                    if (Math.Abs(res) > thresh && i == lengths.Length - 1) {
                        points[2].Coord.x -= res * sign;
                        points[3].Coord.x -= res * sign;
                        cnt--;
                    }
                }
                p=new Plane(points, points);
                p.UpdateVertexRelatedInfo();
                walls[floorind][wallind].casts.Add(p);
                // Tallied by block size. The trimmed last panel is still counted under its
                // untrimmed block.
                for (k = 0; k < blocks.Length; k++)
                    if (Math.Abs(lengths[i] - blocks[k]) < thresh)
                    {
                        walls[floorind][wallind].slabType[k]++;
                        walls[floorind][wallind].castType.Add(k);
                        break;
                    }

            }
            // ncuts drops by the number of cut panels removed, less one if a trimmed panel was
            // made.
            ncuts -= cnt;
            // Picks are cleared only after a completed merge.
            pickCasts = new List<int[]>();
            return;
        }



        /// <summary>
        /// Interactive merge. It warns through message boxes and clears pickCasts on every exit. It
        /// flags new panels with castVisit and rebuilds types at the end. Unlike MergeGivenCasts,
        /// it counts only panels shorter than blocks[0], always calls PutRods, matches removed
        /// panels by measured length, and leaves orderCasts untouched.
        /// </summary>
        public void MergeSelectedCasts()
        {
            int i=0;
            int wallind;
            int castind;
            int k;
            int floorind;
            int val;
            int sign;
            int[] vals;
            int[] types1 = new int[blocks.Length];
            double len = 0;
            double ymax;
            double ymin;
            double ygmin = double.MaxValue;
            double ygmax = double.MinValue;
            double[] lengths;
            List<List<int>> orders = new List<List<int>>();
            List<Plane> castPair;
            if (pickCasts.Count < 2)
            {
                System.Windows.Forms.MessageBox.Show("Please select at least two casts!");
                pickCasts = new List<int[]>();
                return;
            }
            floorind = pickCasts[0][0];
            castPair = new List<Plane>();
            // hasSmallGap counts slab panels shorter than the smallest block and fills the role
            // that cnt has in MergeGivenCasts.
            int hasSmallGap = 0;
            double tmpRes;
            for (i = 0; i < pickCasts.Count; i++)
            {
                wallind = pickCasts[i][1];
                castind = pickCasts[i][2];
                castPair.Add(walls[floorind][wallind].casts[castind]);
                if (Math.Abs((walls[floorind][wallind].casts[castind].vertices[0].Coord - walls[floorind][wallind].casts[castind].vertices[1].Coord).Length() - slabHeight) > thresh)//not a slab, so skip
                    continue;
                tmpRes = (walls[floorind][wallind].casts[castind].vertices[0].Coord - walls[floorind][wallind].casts[castind].vertices[3].Coord).Length();
                if (tmpRes < blocks[0])
                    hasSmallGap++;
                len += tmpRes;
            }
            //here is the many-to-one merge
            if (Math.Abs(castPair[0].vertices[0].Coord.x - castPair[0].vertices[3].Coord.x) < thresh)
            {
                val = 1;
                if (castPair[0].vertices[0].Coord.y > castPair[0].vertices[3].Coord.y)
                    sign = -1;
                else sign = 1;//-1 in decreasing direction, 1 in increasing direction
            }
            else
            {
                val = 2;
                if (castPair[0].vertices[0].Coord.x > castPair[0].vertices[3].Coord.x)
                    sign = -1;
                else sign = 1;
            }

            // There is no single-block shortcut when len < blocks[0]; PutRods gets the total as it
            // is.
            vals = PutRods(blocks, len);//third 
            for (i = 0; i < blocks.Length; i++)
                types1[i] = vals[i + 1];
            double res = W2 - len;
            int ind = 0;
            double st, ee;
            // When there is no gain, the picked panels are flagged castVisit before the picks are
            // cleared, and nothing is removed.
            if (hasSmallGap == 0 || (Math.Abs(res) > thresh && hasSmallGap <= 1))
            {
                System.Windows.Forms.MessageBox.Show("The merge won't decrease the number of cuts.");
                for (ind = 0; ind < pickCasts.Count; ind++)
                {
                    wallind = pickCasts[ind][1];
                    castind = pickCasts[ind][2];
                    walls[floorind][wallind].casts[castind].castVisit = true;
                }
                pickCasts = new List<int[]>(); return;
            }
            for (i = 0; i < pickCasts.Count; i++)
            {
                wallind = pickCasts[i][1];
                castind = pickCasts[i][2];
                if (val == 1)//collect to the max
                {
                    ymax = Math.Max(castPair[ind].vertices[0].Coord.y, castPair[ind].vertices[3].Coord.y);
                    
                    ymin = Math.Min(castPair[ind].vertices[0].Coord.y, castPair[ind].vertices[3].Coord.y);
                }
                else
                {
                    ymax = Math.Max(castPair[ind].vertices[0].Coord.x, castPair[ind].vertices[3].Coord.x);
                    ymin = Math.Min(castPair[ind].vertices[0].Coord.x, castPair[ind].vertices[3].Coord.x);
                }
                ind++;
                if (ymax > ygmax) ygmax = ymax;
                if (ymin < ygmin) ygmin = ymin;
                // The tally is lowered by measured length. A panel within thresh of no block
                // leaves slabType unchanged.
                for (k = 0; k < blocks.Length; k++)
                    if (Math.Abs((walls[floorind][wallind].casts[castind].vertices[0].Coord - walls[floorind][wallind].casts[castind].vertices[3].Coord).Length() - blocks[k]) < thresh)
                    {
                        walls[floorind][wallind].slabType[k]--;
                        break;
                    }
                // casts and castType are shortened here. Picks after this one on the same wall are shifted
                // so they keep naming the same panel.
                walls[floorind][wallind].casts.RemoveAt(castind);
                walls[floorind][wallind].castType.RemoveAt(castind);
                    for (k = i+1; k < pickCasts.Count; k++)
                    {
                        if (wallind == pickCasts[k][1])
                        {
                            if (pickCasts[k][2] > castind)
                                pickCasts[k][2]-=1;
                        }
                    }
            }
    

            int cbh = Sum(types1);
             lengths= new double[cbh];
            k = 0;
            for (i = 0; i < blocks.Length; i++)
            {
                for (ind = 0; ind < types1[i]; ind++)
                    lengths[k++] = blocks[i];
            }
            // New panels are placed exactly as in MergeGivenCasts, onto the first pick's wall.
            wallind = pickCasts[0][1];
            if (val == 1)
            {
                st = castPair[0].vertices[0].Coord.x;
                if (sign == 1) ee = ygmin;
                else ee = ygmax;
            }
            else
            {
                if (sign == 1) st = ygmin;
                else st = ygmax;
                ee = castPair[0].vertices[0].Coord.y;
            }

            //construct the planes
            for (i = 0; i < lengths.Length; i++)
            {
                List<MyGeometry.Vertex> points = new List<MyGeometry.Vertex>();
                if (val == 1)
                {
                    points.Add(new MyGeometry.Vertex(st, ee, 0));
                    points.Add(new MyGeometry.Vertex(st, ee, slabHeight));
                    points.Add(new MyGeometry.Vertex(st, ee + lengths[i] * (int)sign, slabHeight));
                    points.Add(new MyGeometry.Vertex(st, ee + lengths[i] * (int)sign, 0));
                    ee = points[3].Coord.y;
                    if (Math.Abs(res) > thresh && i == lengths.Length - 1) {
                        points[2].Coord.y -= res * sign;
                        points[3].Coord.y -= res * sign;
                        hasSmallGap--;
                    }
                }
                else
                {
                    points.Add(new MyGeometry.Vertex(st, ee, 0));
                    points.Add(new MyGeometry.Vertex(st, ee, slabHeight));
                    points.Add(new MyGeometry.Vertex(st + lengths[i] * (int)sign, ee, slabHeight));
                    points.Add(new MyGeometry.Vertex(st + lengths[i] * (int)sign, ee, 0));
                    st = points[3].Coord.x;
                    if (Math.Abs(res) > thresh && i == lengths.Length - 1) {
                        points[2].Coord.x -= res * sign;
                        points[3].Coord.x -= res * sign;
                        hasSmallGap--;
                    }
                }
                Plane p = new MyGeometry.Plane(points, points);
                p.UpdateVertexRelatedInfo();
                // New panels carry the same castVisit flag as rejected picks until FinishMerge
                // clears it.
                p.castVisit = true;
                walls[floorind][wallind].casts.Add(p);
                for (k = 0; k < blocks.Length; k++)
                    if (Math.Abs(lengths[i] - blocks[k]) < thresh)
                    {
                        walls[floorind][wallind].slabType[k]++;
                        walls[floorind][wallind].castType.Add(k);
                        break;
                    }
            }
            // Cut count falls by the short panels removed, less one for a trimmed last panel.
            ncuts -= hasSmallGap;
            // types is rebuilt from scratch as the sum, per block, of every wall's slabType on all
            // numFloor floors.
            for (i = 0; i < types.Length; i++) types[i] = 0;
            for (i = 0; i < numFloor; i++)
                for (int j = 0; j < walls[i].Count; j++)
                    for (k = 0; k < walls[i][j].slabType.Length; k++)
                        types[k] += walls[i][j].slabType[k];
            pickCasts = new List<int[]>();
            return;
        }
        /// <summary>
        /// Clears castVisit on every panel of every floor, undoing the flags set by
        /// MergeSelectedCasts.
        /// </summary>
        public void FinishMerge()
        {
            int i, k;
            for (i = 0; i < numFloor; i++)
                for (int j = 0; j < walls[i].Count; j++)
                    for (k = 0; k < walls[i][j].casts.Count; k++)
                        walls[i][j].casts[k].castVisit = false;
        }
        /// <summary>
        /// Builds every panel of one floor in this order: slab placement per wall, MergeCasts,
        /// recording num_front_cast, side-wall layers, door faces, then a refresh of each panel's
        /// vertex info. Returns the summed result of the slab placement, which the console output
        /// calls the translation distance.
        /// </summary>
        public double CastAfloor(int floor)
        {
            int i, j, k;
            int wallInd;
            Vertex cor1, cor2, cor3;
            List<Vertex> points;
            int h;
            Vector3d d;
            double castlen = 0;
            for (i = 0; i < walls[floor].Count; i++)
            {
                // casts and slabType start empty for each wall; castType is not reset here.
                walls[floor][i].casts = new List<Plane>();
                walls[floor][i].slabType = new int[blocks.Length];
                for (j=0;j<walls[floor][i].slabType.Count();j++)
                    walls[floor][i].slabType[j] = 0;
                double t;
                // trad selects TraditionPutSlab. A result of -1 makes the method return 0 at once,
                // so walls already handled keep their new panels and the rest of the floor is left
                // as it was.
                if (!trad) t = PutSlab(floor, i);
                else t = TraditionPutSlab(floor, i);
                if (t == -1) return 0;
                castlen += t;
            }
            MergeCasts(floor);
            for (i = 0; i < walls[floor].Count; i++)
                walls[floor][i].num_front_cast = walls[floor][i].casts.Count;
            Console.WriteLine("Total distance of traslating walls[floor] to cast concretes:");
            Console.WriteLine(castlen);
            AddSideWallPlanes(floor);
            for (i = 0; i < sideWallPlanes[floor].Count; i++)
            {
                points = new List<Vertex>();
                cor1 = sideWallPlanes[floor][i].vertices[0];
                wallInd = sideWallPlanes[floor][i].wallInd;
                // h is the number of slab layers on the wall. For example, height 3.0 with
                // slabHeight 0.6 gives 5.
                h = (int)Math.Round(walls[floor][wallInd].cuboid.height / slabHeight);
                d = sideWallPlanes[floor][i].vertices[1].Coord - sideWallPlanes[floor][i].vertices[0].Coord;
                double lens=d.Length();
                d = d.Normalize();
                // cor2 is a copy, so raising it layer by layer leaves the side plane's own vertex
                // in place.
                cor2 = new Vertex(cor1);
                for (j = 0; j < h; j++)
                {
                    points = new List<Vertex>();
                    points.Add(new Vertex(cor2));
                    points.Add(new Vertex(cor2.Coord.x, cor2.Coord.y, cor2.Coord.z + slabHeight));
                    // cor3 is a copy of vertex 1 lifted j layers, so it lines up with cor2 on the
                    // current layer.
                    cor3 = new Vertex(sideWallPlanes[floor][i].vertices[1]);
                    cor3.Coord.z += j * slabHeight;
                    points.Add(new Vertex(cor3.Coord.x, cor3.Coord.y, cor3.Coord.z + slabHeight));
                    points.Add(cor3);
                    walls[floor][wallInd].casts.Add(new Plane(points,points));

                    // Counted under blocks[0] in slabType, but its castType of blocks.Length + 1
                    // lies outside the block range.
                    walls[floor][wallInd].slabType[0]++;
                    walls[floor][wallInd].castType.Add(blocks.Length+1);
                    cor2.Coord.z += slabHeight;
                    // Each layer of a side plane whose width differs from blocks[0] adds one cut.
                    if (Math.Abs(lens-blocks[0])>thresh) ncuts++;
                }
            }

            for (i = 0; i < walls[floor].Count; i++)
            {
                // Only the first door of a wall gets panels.
                if (walls[floor][i].doors.Count == 0) continue;

                // A door raised above the floor gets an extra panel on cuboid vertices 3 to 0 and
                // adds 4 to wcuts and totalw. A floor-level door adds 2 to wcuts and totald.
                if (walls[floor][i].doors[0].elevation > thresh)
                {
                    points = new List<Vertex>();
                    points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[3]));
                    points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[2]));
                    points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[1]));
                    points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[0]));
                    walls[floor][i].casts.Add(new Plane(points, points));
                    walls[floor][i].slabType[0]++;
                    walls[floor][i].castType.Add(blocks.Length + 1);
                    wcuts += 4; totalw += 4;
                }
                else
                {
                    wcuts += 2; totald += 2;
                }
                // Every door gets three more faces from its cuboid. slabType[0] rises by 1 for
                // this face, 0 for the next and 2 for the last, so 3 in total, or 4 with the
                // raised-door panel.
                points = new List<Vertex>();
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[7]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[6]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[5]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[4]));
                walls[floor][i].casts.Add(new Plane(points, points));
                walls[floor][i].slabType[0]++;
                walls[floor][i].castType.Add(blocks.Length + 1);
                points = new List<Vertex>();
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[1]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[0]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[4]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[5]));
                walls[floor][i].casts.Add(new Plane(points, points));
                walls[floor][i].castType.Add(blocks.Length + 1);
                points = new List<Vertex>();
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[3]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[2]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[6]));
                points.Add(new Vertex(walls[floor][i].doors[0].cuboid.vertices[7]));
                walls[floor][i].casts.Add(new Plane(points, points));
                walls[floor][i].slabType[0] += 2;
                walls[floor][i].castType.Add(blocks.Length + 1);
            }
            // Refreshes vertex info on every panel of the floor, including the slab and merged
            // ones.
            for (i = 0; i < walls[floor].Count; i++)
                for (j = 0; j < walls[floor][i].casts.Count; j++)
                    walls[floor][i].casts[j].UpdateVertexRelatedInfo();

            return castlen;
        }
    }



}
