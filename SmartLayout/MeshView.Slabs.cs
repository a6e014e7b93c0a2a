/*
 * Splits each wall into standard precast panels ("casts") sized from the lengths in blocks, and
 * counts how many of each size are used. PutSlab lays one wall's front face, gaps before doors,
 * fillers above and below doors, and its back face. PutRods chooses the panel counts that cover a
 * span. FitWindow chooses which panels fill the gap before a door. A mismatch between panels and
 * span is absorbed by moving a wall end, by shifting a door, or by cutting a span's last panel.
 * PutRods hands the covered length back through the shared field W2, which PutSlab reads right
 * after each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;

using MyGeometry;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Lays one wall of a floor as panels and appends them to the wall's casts, with matching
        /// castType entries. Front panels are added first, then back panels, then the back copies
        /// of the door fillers. The per-size tallies in slabType and the ncuts counter are updated
        /// as it goes. Returns 0 when the wall's label is not 1, and -1 when no back edge parallel
        /// to the front is found. Otherwise it returns the length by which a wall end was moved, or
        /// 0 when none moved.
        /// </summary>
        public double PutSlab(int floor, int index)
		{
            // indecate block
            List<Plane> rods2 = new List<Plane>();
            List<int> slabType2_type = new List<int>();
            int[] slabType = new int[blocks.Length + 1];
            int[] onebay = new int[blocks.Length];
            int[] typescnt = new int[3];
            int i, j;
            int sum = 0;
			int size = 100;
			int len = 0;
			int sum2 = 0;
            double l1 = 0.0;
            double l2 = 0.0;
            double l2_ = 0.0;
            double diff = 0.0;
            double diff_h = 0.0;
            double t;
            double num;
			int uio = -1;
			int wWW = 0;
			int opp1 = -1;
			int opp2 = -1;
            bool isCut = false;

            indwalls = new List<int>();
            if (walls[floor][index].label != 1)
                return 0.0;

            // The cuboid's vertices are taken as two halves, so offset indexes the second half and
            // vertex offset-1 is the far front corner.
            int offset = walls[floor][index].cuboid.vertices.Count / 2;
            // t1 is only handed to UpdateWall and UpdateDoor, and falls back to the identity
            // matrix when no transformation is set.
            Matrix4d t1 = (currTransformation == null) ? Matrix4d.IdentityMatrix() : this.currTransformation;
            // W1 is the front face length from vertex 0 to vertex offset-1, and frontDir is the
            // unit vector along it.
            W1 = (walls[floor][index].cuboid.vertices[0].Coord - walls[floor][index].cuboid.vertices[offset-1].Coord).Length();
            Vector3d frontDir = walls[floor][index].cuboid.vertices[offset - 1].Coord - walls[floor][index].cuboid.vertices[0].Coord;
            frontDir = frontDir.Normalize();
			// Scans the first-half edges for one parallel to frontDir, where a near-zero cross
			// product means parallel. That edge is the back face, and when several match, the last
			// one scanned is kept in opp1 and opp2.
			for (i = 1; i < offset -1 ; i++)
			{
				j = (i + 1) % walls[floor][index].cuboid.vertices.Count;
                Vector3d bb = walls[floor][index].cuboid.vertices[j].Coord - walls[floor][index].cuboid.vertices[i].Coord;
				bb = bb.Normalize();
				if (frontDir.Cross(bb).Length() < 0.001)
				{
					opp1 = i;
					opp2 = j;
				}
			}
			if (opp1 == -1 || opp2 == -1)
			{
				return -1;
			}
			// w2 is the back face length, used only in the first diff below.
			double w2 = (walls[floor][index].cuboid.vertices[opp1].Coord - walls[floor][index].cuboid.vertices[opp2].Coord).Length();
            H1 = walls[floor][index].cuboid.height;
            int totalLen = (int)(Math.Round(H1 * size));
			int slabLen = (int)(Math.Round(slabHeight * size));
			int offset2 = 0;
			// uio is 1 when the cuboid's end points share x within thresh, so the wall runs along
			// y. It is 2 otherwise, and it picks which coordinate every later placement steps
			// along.
			if(Math.Abs(walls[floor][index].cuboid.endPoints[0].Coord.x - walls[floor][index].cuboid.endPoints[1].Coord.x) < thresh) uio = 1;
            else uio = 2;
            if (walls[floor][index].doors.Count > 0)
            {
                num = (walls[floor][index].doors[0].cuboid.vertices[1].Coord - walls[floor][index].doors[0].cuboid.vertices[2].Coord).Length();
                W1 -= wWW;
                w2 -= wWW;
            }
            diff = Math.Abs(W1 - w2);
			// A front shorter than the smallest block still gets one such block, and W2 is set
			// here because PutRods is not called. Otherwise PutRods leaves the covered length in
			// W2, and its counts are copied from number[1..] into onebay.
			if (W1 < blocks[0])
			{
				onebay[0] += 1;
				W2 = blocks[0];
			}
			else
			{
                int[] number = PutRods(blocks, W1);
				for (i = 1; i < blocks.Length + 1; i++)
				{
					onebay[i - 1] = number[i];
				}
			}
			sum = CalSum(onebay);
			// A wall with a door that would get fewer than two pieces gets exactly two of
			// blocks[0] instead, and W2 is set to their total.
			if(sum < 2 && walls[floor][index].doors.Count > 0)
			{
				for (i = 0; i < onebay.Length; i++) onebay[i] = 0;
				onebay[0] = 2;
				W2 = blocks[0] * 2;
			}
			sum = CalSum(onebay);

            // diff is the panel overshoot. For example, W1 = 0.33 with W2 = 0.35 gives diff =
            // 0.02, meaning the panels are 0.02 longer than the front.
            diff = W2 - W1;
			l2_ = Math.Abs(W2 - W1);
            bool b = true;
			// b is false for a wall whose end points share x, and it selects the visit_v flags
			// instead of visit_h.
			if (Math.Abs(walls[floor][index].endPoints[0].Coord.x - walls[floor][index].endPoints[1].Coord.x) < thresh) b = false;
            bool bee = false;
            // bee is set only when there is a mismatch and both ends are already visited for this
            // orientation. In that case neither end may move, and the overshoot is left for
            // cutting.
            if (b && l2_ > thresh)
            {
                if(walls[floor][index].visit_h[0] == true && walls[floor][index].visit_h[1] == true) bee = true;
            }else if(!b && l2_ > thresh)
            {
                if (walls[floor][index].visit_v[0] == true && walls[floor][index].visit_v[1] == true) bee = true;
            }

            if(l2_ > thresh && bee == false)
            {
                // End 1 is preferred. It is pushed by (W2 - W1) along direction so the wall grows
                // to the panel length, for example by 0.02. The last two plane vertices, or the
                // last three when vertexType[1] is 2, travel with that end.
                if ((b == true && walls[floor][index].visit_h[1] != true) || (b == false && walls[floor][index].visit_v[1] != true))
                {
                    Vector3d tmp_vec = new Vector3d(walls[floor][index].cuboid.endPoints[1].Coord);
                    Vector3d tmp = walls[floor][index].direction * (W2 - W1);
                    walls[floor][index].cuboid.endPoints[1].Coord += tmp;
                    int offset3 = walls[floor][index].cuboid.planeVertices.Count;
                    walls[floor][index].cuboid.planeVertices[offset3-1].Coord += tmp;
                    walls[floor][index].cuboid.planeVertices[offset3-2].Coord += tmp;
                    if(walls[floor][index].vertexType[1] == 2) walls[floor][index].cuboid.planeVertices[offset3-3].Coord += tmp;
                    walls[floor][index].cuboid.UpdatePlaneVertices();
					// ReBuildWalls receives the end's position before the move, the axis code uio,
					// the shift and this wall's index.
					ReBuildWalls(floor, tmp_vec, uio, tmp, index);
                }
                else if ((b == true && walls[floor][index].visit_h[0] != true) || (b == false && walls[floor][index].visit_v[0] != true))
                {
                    // If end 1 is fixed, end 0 moves instead, by (W1 - W2) along direction. That
                    // is the opposite sign from end 1's shift, and the first plane vertices travel
                    // with it.
                    Vector3d tmp_vec = new Vector3d(walls[floor][index].cuboid.endPoints[0].Coord);
                    Vector3d tmp = walls[floor][index].direction * (W1 - W2);
                    walls[floor][index].cuboid.endPoints[0].Coord += tmp;
                    walls[floor][index].cuboid.planeVertices[0].Coord += tmp;
                    walls[floor][index].cuboid.planeVertices[1].Coord += tmp;
                    if (walls[floor][index].vertexType[0] == 2) walls[floor][index].cuboid.planeVertices[2].Coord += tmp;
                    walls[floor][index].cuboid.UpdatePlaneVertices();
                    ReBuildWalls(floor, tmp_vec, uio, tmp, index);
                }
                // The moved length becomes the return value. l2_ and diff are zeroed so the
                // front's last panel is not cut, since the wall now fits the panels exactly.
                diff_h = l2_;
                l2_ = 0;
				diff = 0;
            }
            // Both ends of this wall count as visited for its orientation from now on, whether or
            // not an end moved.
            if(b)
            {
                walls[floor][index].visit_h[0] = true;
                walls[floor][index].visit_h[1] = true;
            }
            else
            {
                walls[floor][index].visit_v[0] = true;
                walls[floor][index].visit_v[1] = true;
            }
            // Any other wall on the floor with an end within thresh of either end of this wall
            // gets that end flagged for this wall's orientation. A later call on a wall of that
            // orientation therefore will not move the shared corner.
            for (i = 0; i < walls[floor].Count; i++)
            {
                if(i == index) continue;
                for (j = 0; j < 2; j++)
                {
                    if ((walls[floor][i].endPoints[j].Coord - walls[floor][index].endPoints[0].Coord).Length() < thresh || (walls[floor][i].endPoints[j].Coord - walls[floor][index].endPoints[1].Coord).Length() < thresh)
                    {
                        if (b) walls[floor][i].visit_h[j] = true;
                        else walls[floor][i].visit_v[j] = true;
                    }
                }
            }
			// Only for the wall at index 0 is the height reset to slabHeight and the wall rebuilt
			// before panels are laid.
			if (index == 0)
			{
				for (i = 0; i < walls[floor].Count; i++)
				{
					walls[floor][index].cuboid.height = slabHeight;
					walls[floor][index].UpdateWall(t1);
				}
			}

			// 1bay
			double[] array = new double[sum];
			// array and arr both list one block length per chosen piece, in block order. For
			// example, onebay {1,1,2} over {0.05,0.06,0.12} gives {0.05, 0.06, 0.12, 0.12}. arr
			// stays fixed for the door gaps, while array is replaced by what they leave over.
			double[] arr = new double[sum];
			int cnt3 = 0;
			int cnt = 0;
			int cnt2 = 0;
			int support = offset2;
			int bayindex = 0;
			double x_y = 0.0;
			double y_y = 0.0;
			double dir = 0.0;
            double x_y2 = 0.0;
            double y_y2 = 0.0;
            // The front cursor (x_y, y_y) starts at vertex 0. The back cursor (x_y2, y_y2) starts
            // at the back corner vertices[opp1].
            x_y = walls[floor][index].cuboid.vertices[0].Coord.x;
            y_y = walls[floor][index].cuboid.vertices[0].Coord.y;
            x_y2 = walls[floor][index].cuboid.vertices[opp1].Coord.x;
            y_y2 = walls[floor][index].cuboid.vertices[opp1].Coord.y;
            // dir is the cuboid direction's component along the wall's axis. Each panel steps the
            // cursor by length * dir, so a negative dir lays panels toward smaller coordinates.
            if (uio == 1) dir = walls[floor][index].cuboid.direction.y;
			else dir = walls[floor][index].cuboid.direction.x;
			for (i = 0; i < blocks.Length; i++)
			{
				if (bayindex >= sum) break;
				for (j = 0; j < onebay[i]; j++)
				{
					if (bayindex >= sum) break;
					array[bayindex] = blocks[i];
					arr[bayindex++] = blocks[i];
				}
			}
			// Each door splits the front. The gap before it is filled from arr, then a filler is
			// placed below the door (when raised) and above it, on both faces.
			for (i = 0; i < walls[floor][index].doors.Count; i++)
			{
				// num is the door's width along the wall, from its vertex 0 to vertex 3.
				num = (walls[floor][index].doors[i].cuboid.vertices[3].Coord - walls[floor][index].doors[i].cuboid.vertices[0].Coord).Length();
                int[] anumber = new int[arr.Count()];
				if (i == 0)
				{
					// The first gap runs from the wall's vertex 0 to the door's vertex 0. Later
					// gaps run from the previous door's vertex 3, and the cursor restarts at the
					// previous door's vertex 2.
					if (uio == 1) l1 = walls[floor][index].doors[i].cuboid.vertices[0].Coord.y - walls[floor][index].cuboid.vertices[0].Coord.y;
					else l1 = walls[floor][index].doors[i].cuboid.vertices[0].Coord.x - walls[floor][index].cuboid.vertices[0].Coord.x;
				}
				else
				{
					if (uio == 1)
					{
						l1 = walls[floor][index].doors[i].cuboid.vertices[0].Coord.y - walls[floor][index].doors[i - 1].cuboid.vertices[3].Coord.y;
						x_y = walls[floor][index].doors[i - 1].cuboid.vertices[2].Coord.x;
						y_y = walls[floor][index].doors[i - 1].cuboid.vertices[2].Coord.y;
					}
					else
					{
						l1 = walls[floor][index].doors[i].cuboid.vertices[0].Coord.x - walls[floor][index].doors[i - 1].cuboid.vertices[3].Coord.x;
						x_y = walls[floor][index].doors[i - 1].cuboid.vertices[2].Coord.x;
						y_y = walls[floor][index].doors[i - 1].cuboid.vertices[2].Coord.y;
					}
				}
				cnt2 = 0;
				double[] slab_arr = new double[0];
				l2 = 0;
				l1 = Math.Abs(l1);
				// FitWindow marks the panels that best fill the gap. If none fits, the first panel
				// is taken anyway, so every gap gets at least one panel.
				anumber = FitWindow(l1, arr);
				sum2 = CalSum(anumber);
				if (sum2 == 0)
				{
					anumber[0] = 1;
					sum2 = 1;
				}
				cnt3 = sum2;
				slab_arr = new double[sum2];
				// The marked panels go to slab_arr in arr order and add up to l2. The unmarked
				// ones become the new array.
				array = new double[arr.Count() - sum2];
				l2 = 0;
				cnt = 0;
				for (j = 0; j < arr.Count(); j++)
				{
					if (anumber[j] != 0)
					{
						l2 += arr[j];
						slab_arr[cnt2++] = arr[j];
					}
					else array[cnt++] = arr[j];
				}
				// diff is how far the chosen panels overrun the gap. For example, l2 = 0.30
				// against l1 = 0.31 gives diff = -0.01.
				diff = l2 - l1;
				l2_ = Math.Abs(diff);
                // When arr has more than two panels, the door is moved by (l2 - l1) along its own
                // direction, so the gap equals the panels and nothing is cut. Otherwise diff
                // stays, and the gap's last panel is cut.
                if (arr.Count() > 2) {
                    walls[floor][index].doors[i].cuboid.endPoints[0].Coord += walls[floor][index].doors[i].cuboid.direction * (l2 - l1);
                    walls[floor][index].doors[i].cuboid.endPoints[1].Coord += walls[floor][index].doors[i].cuboid.direction * (l2 - l1);
                    walls[floor][index].doors[i].UpdateDoor(t1);
                    diff = 0;
                    l2_ = 0;
                }
                        if (uio == 1)
				{
					for (j = 0; j < cnt2; j++)
					{
						List<Vertex> pl = new List<Vertex>();
						pl.Add(new Vertex(x_y, y_y, 0));
						pl.Add(new Vertex(x_y, y_y, slabHeight));
						pl.Add(new Vertex(x_y, y_y + slab_arr[j] * dir, slabHeight));
						pl.Add(new Vertex(x_y, y_y + slab_arr[j] * dir, 0));
						y_y += slab_arr[j] * dir;
						walls[floor][index].castType.Add(0);
                        isCut = false;
						// Only the gap's last panel is cut. The cursor is pulled back by diff *
						// dir and the panel's far edge is set there, so diff = 0.02 shortens a
						// 0.12 panel to 0.10. Its castType becomes blocks.Length + 1 and ncuts
						// grows.
						if (l2_ > thresh && j == (cnt2 - 1))
						{
							y_y -= diff * dir;
							pl[2].Coord.y = y_y;
							pl[3].Coord.y = y_y;

							ncuts++;
                            isCut = true;
                            walls[floor][index].castType[walls[floor][index].castType.Count-1] = blocks.Length+1;
                        }
						walls[floor][index].casts.Add(new Plane(pl, pl));
						// slabType counts the panel under the block whose nominal length matches,
						// even when the panel was cut. castType is set to that block index only if
						// the panel is uncut.
						for (int el = 0; el < blocks.Length; el++)
						{
							if (Math.Abs(slab_arr[j] - blocks[el]) < thresh)
							{
								walls[floor][index].slabType[el]++;
								if(isCut == false) walls[floor][index].castType[walls[floor][index].castType.Count-1] = el;
								break;
							}
						}
					}
					// A door raised above thresh gets a filler below it, as wide as the door and
					// as tall as the elevation. The front filler goes straight into casts. The
					// back copy, offset to the back corner's x, waits in rods2 so that casts after
					// num_front_cast start with the back panels.
					l1 = walls[floor][index].doors[0].elevation;
					if (l1 > thresh)
					{
						List<Vertex> candidate = new List<Vertex>();
                        candidate.Add(new Vertex(x_y, y_y, 0));
						candidate.Add(new Vertex(x_y, y_y, l1));
						candidate.Add(new Vertex(x_y, y_y + num * dir, l1));
						candidate.Add(new Vertex(x_y, y_y + num * dir, 0));
						walls[floor][index].casts.Add(new Plane(candidate, candidate));

						candidate = new List<Vertex>();
						candidate.Add(new Vertex(x_y2, y_y, 0));
						candidate.Add(new Vertex(x_y2, y_y, l1));
						candidate.Add(new Vertex(x_y2, y_y + num * dir, l1));
						candidate.Add(new Vertex(x_y2, y_y + num * dir, 0));
						rods2.Add(new Plane(candidate, candidate));

						// The filler counts under the first block it fits, either upright (width
						// within the block, height within slabHeight) or turned. That block gains
						// 2, for front and back, and one type entry each goes to castType and
						// slabType2_type.
						for (j = 0; j < blocks.Length; j++)
						{
							if ((num <= blocks[j] && l1 <= slabHeight) || (l1 <= blocks[j] && num <= slabHeight))
							{
								walls[floor][index].slabType[j] += 2;
                                walls[floor][index].castType.Add(blocks.Length);
                                slabType2_type.Add(blocks.Length);
                                break;
                            }
						}
					}
                    // The filler above the door runs from the door's top (elevation + height) to
                    // the wall height. l1 is then reused as that filler's height for the size
                    // check.
                    l1 = walls[floor][index].doors[0].elevation + walls[floor][index].doors[0].height;
					List<Vertex> pll22 = new List<Vertex>();
                    pll22.Add(new Vertex(x_y, y_y, l1));
                    pll22.Add(new Vertex(x_y, y_y, walls[floor][index].cuboid.height));
					pll22.Add(new Vertex(x_y, y_y + num * dir, walls[floor][index].cuboid.height));
					pll22.Add(new Vertex(x_y, y_y + num * dir, l1));
					walls[floor][index].casts.Add(new Plane(pll22, pll22));

                    pll22 = new List<Vertex>();
                    pll22.Add(new Vertex(x_y2, y_y, l1));
                    pll22.Add(new Vertex(x_y2, y_y, walls[floor][index].cuboid.height));
                    pll22.Add(new Vertex(x_y2, y_y + num * dir, walls[floor][index].cuboid.height));
                    pll22.Add(new Vertex(x_y2, y_y + num * dir, l1));
                    rods2.Add(new Plane(pll22, pll22));
                    l1 = walls[floor][index].cuboid.height - l1;
					for (j = 0; j < blocks.Length; j++)
					{
						if ((num <= blocks[j] && l1 <= slabHeight) || (l1 <= blocks[j] && num <= slabHeight))
						{
							walls[floor][index].slabType[j] += 2;
                            walls[floor][index].castType.Add(blocks.Length);
                            slabType2_type.Add(blocks.Length);
                            
                            break;
						}
					}
					// The cursor jumps over the door's width, so the next gap or span starts past
					// it.
					y_y += num * dir;
				}
				else
				{
					// Same layout as the y-axis branch, stepping along x. The back copies are
					// offset to the back corner's y.
					for (j = 0; j < cnt2; j++)
					{
						List<Vertex> pl = new List<Vertex>();
                        pl.Add(new Vertex(x_y, y_y, 0));
						pl.Add(new Vertex(x_y, y_y, slabHeight));
						pl.Add(new Vertex(x_y + slab_arr[j] * dir, y_y, slabHeight));
						pl.Add(new Vertex(x_y + slab_arr[j] * dir, y_y, 0));
						x_y += slab_arr[j] * dir;
						walls[floor][index].castType.Add(0);
                        isCut = false;

                        if (l2_ > thresh && j == (cnt2 - 1))
						{
							x_y -= diff * dir;
							pl[2].Coord.x = x_y;
							pl[3].Coord.x = x_y;

							ncuts++;
                            isCut = true;
                            walls[floor][index].castType[walls[floor][index].castType.Count - 1] = blocks.Length + 1;
                        }
						walls[floor][index].casts.Add(new Plane(pl, pl));
						for (int el = 0; el < blocks.Length; el++)
						{
							if (Math.Abs(slab_arr[j] - blocks[el]) < thresh)
							{
								walls[floor][index].slabType[el]++;
                                if (!isCut) walls[floor][index].castType[walls[floor][index].castType.Count - 1] = el;
                                break;
							}
						}
                    }

                    l1 = walls[floor][index].doors[0].elevation;
					if (l1 > thresh)
					{
						List<Vertex> candidate = new List<Vertex>();
                        candidate.Add(new Vertex(x_y, y_y, 0));
						candidate.Add(new Vertex(x_y, y_y, l1));
						candidate.Add(new Vertex(x_y + num * dir, y_y, l1));
						candidate.Add(new Vertex(x_y + num * dir, y_y, 0));
						walls[floor][index].casts.Add(new Plane(candidate, candidate));

                        candidate = new List<Vertex>();
						candidate.Add(new Vertex(x_y, y_y2, 0));
						candidate.Add(new Vertex(x_y, y_y2, l1));
						candidate.Add(new Vertex(x_y + num * dir, y_y2, l1));
						candidate.Add(new Vertex(x_y + num * dir, y_y2, 0));
						rods2.Add(new Plane(candidate, candidate));
						for (j = 0; j < blocks.Length; j++)
						{
							if ((num <= blocks[j] && l1 <= slabHeight) || (l1 <= blocks[j] && num <= slabHeight))
							{
								walls[floor][index].slabType[j] += 2;
                                slabType2_type.Add(blocks.Length);
                                walls[floor][index].castType.Add(blocks.Length);
                                
                                break;
                            }
						}
					}
                    l1 = walls[floor][index].doors[0].elevation + walls[floor][index].doors[0].height;
					List<Vertex> pl22 = new List<Vertex>();
					pl22.Add(new Vertex(x_y, y_y, l1));
                    pl22.Add(new Vertex(x_y, y_y, walls[floor][index].cuboid.height));
					pl22.Add(new Vertex(x_y + num * dir, y_y, walls[floor][index].cuboid.height));
					pl22.Add(new Vertex(x_y + num * dir, y_y, l1));
					walls[floor][index].casts.Add(new Plane(pl22, pl22));

                    pl22 = new List<Vertex>();
                    pl22.Add(new Vertex(x_y, y_y2, l1));
                    pl22.Add(new Vertex(x_y, y_y2, walls[floor][index].cuboid.height));
                    pl22.Add(new Vertex(x_y + num * dir, y_y2, walls[floor][index].cuboid.height));
                    pl22.Add(new Vertex(x_y + num * dir, y_y2, l1));
                    rods2.Add(new Plane(pl22, pl22));

                    l1 = walls[floor][index].cuboid.height - l1;
					for (j = 0; j < blocks.Length; j++)
					{
						if ((num <= blocks[j] && l1 <= slabHeight) || (l1 <= blocks[j] && num <= slabHeight))
						{
							walls[floor][index].slabType[j] += 2;
                            walls[floor][index].castType.Add(blocks.Length);
                            slabType2_type.Add(blocks.Length);
                            break;
						}
					}
					x_y += num * dir;
				}
			}
			// The last front span runs between doors[0]'s vertex 3 and the far front corner,
			// vertex offset-1. The cursor starts at that door vertex and the span is re-split with
			// PutRods, or one smallest block when it is too short.
			if (walls[floor][index].doors.Count > 0)
			{
				if (uio == 1) l1 = Math.Abs(walls[floor][index].cuboid.vertices[offset-1].Coord.y - walls[floor][index].doors[0].cuboid.vertices[3].Coord.y);
				else l1 = Math.Abs(walls[floor][index].cuboid.vertices[offset-1].Coord.x - walls[floor][index].doors[0].cuboid.vertices[3].Coord.x);
				x_y = walls[floor][index].doors[0].cuboid.vertices[3].Coord.x;
				y_y = walls[floor][index].doors[0].cuboid.vertices[3].Coord.y;
				if (l1 < blocks[0])
				{
					onebay = new int[blocks.Length];
					onebay[0] = 1;
					W2 = blocks[0];
				}
				else
				{
                    int[] number = PutRods(blocks, l1);
					for (i = 1; i < blocks.Length + 1; i++)
					{
						onebay[i - 1] = number[i];
					}
				}
				// As before, diff is the overshoot that the span's last panel loses. For example,
				// W2 = 0.35 over l1 = 0.33 cuts 0.02.
				diff = W2 - l1;
				l2_ = Math.Abs(diff);
				array = new double[Sum(onebay)];
				bayindex = 0;
				for (i = 0; i < blocks.Length; i++)
				{
					for (j = 0; j < onebay[i]; j++)
					{
						array[bayindex++] = blocks[i];
					}
				}
			}
			// Lays the remaining front panels from array. Without doors, this is the whole front,
			// using the counts found for W1.
			if (uio == 1)
			{
				for (i = 0; i < array.Count(); i++)
				{
					List<Vertex> pl = new List<Vertex>();
					pl.Add(new Vertex(x_y, y_y, 0));
					pl.Add(new Vertex(x_y, y_y, walls[floor][index].cuboid.height));
					pl.Add(new Vertex(x_y, y_y + array[i] * dir, walls[floor][index].cuboid.height));
					pl.Add(new Vertex(x_y, y_y + array[i] * dir, 0));
					walls[floor][index].castType.Add(0);
                    isCut = false;
                    // The last panel's far edge is pulled back by diff * dir when the overshoot
                    // exceeds thresh.
                    if (l2_ > thresh && i == array.Count() -1)
					{
						pl[2].Coord.y -= diff * dir;
						pl[3].Coord.y -= diff * dir;
						ncuts++;
                        walls[floor][index].castType[walls[floor][index].castType.Count - 1] = blocks.Length + 1;
                        isCut = true;
                    }
					walls[floor][index].casts.Add(new Plane(pl, pl));
					for (int el = 0; el < blocks.Length; el++)
					{
						if (Math.Abs(array[i] - blocks[el]) < thresh)
						{
							walls[floor][index].slabType[el]++;
                            if(!isCut) walls[floor][index].castType[walls[floor][index].castType.Count - 1] = el;
                            break;
                        }
					}
					// The cursor follows the panel's end as placed, including any cut.
					y_y = pl[3].Coord.y;
				}
			}
			else
			{
				for (i = 0; i < array.Count(); i++)
				{
					List<Vertex> pl = new List<Vertex>();
					pl.Add(new Vertex(x_y, y_y, 0));
					pl.Add(new Vertex(x_y, y_y, slabHeight));
					pl.Add(new Vertex(x_y + array[i] * dir, y_y, slabHeight));
					pl.Add(new Vertex(x_y + array[i] * dir, y_y, 0));
					walls[floor][index].castType.Add(0);
                    isCut = false;
                    if (l2_ > thresh && i == array.Count() - 1)
					{
						pl[2].Coord.x -= diff * dir;
						pl[3].Coord.x -= diff * dir;
						ncuts++;
                        walls[floor][index].castType[walls[floor][index].castType.Count - 1] = blocks.Length + 1;
                        isCut = true;
                    }
					walls[floor][index].casts.Add(new Plane(pl, pl));
					for (int el = 0; el < 3; el++)
					{
						if (Math.Abs(array[i] - blocks[el]) < thresh)
						{
							walls[floor][index].slabType[el]++;
                            if(!isCut) walls[floor][index].castType[walls[floor][index].castType.Count - 1] = el;
                            break;
                        }
					}
					x_y = pl[3].Coord.x;
				}
			}
			// The wall is rebuilt once the front is done, before num_front_cast fixes the split
			// between front and back casts.
			walls[floor][index].UpdateWall(t1);

			t = 0;
			// casts below this index are front panels and fillers. The back panels and the back
			// fillers from rods2 follow it.
			walls[floor][index].num_front_cast = walls[floor][index].casts.Count;
			// back
			for (int op1 = 0; op1 < walls[floor][index].doors.Count + 1; op1++)
			{
                // The back face has one more span than the wall has doors. Each span after the
                // first starts at the previous door's vertex 2 on the back cursor's axis.
                if (op1 > 0 && walls[floor][index].doors.Count > 0)
                {
                    if(uio == 1) y_y2 = walls[floor][index].doors[op1 - 1].cuboid.vertices[2].Coord.y;
                    else x_y2 = walls[floor][index].doors[op1 - 1].cuboid.vertices[2].Coord.x;
                }
				// Without doors, the back span is the whole back edge. With doors, the first span
				// runs from vertices[opp1] to doors[0]'s vertex 1, and each later one from
				// doors[0]'s vertex 2 to vertices[opp2].
				if (walls[floor][index].doors.Count == 0)
					num = (walls[floor][index].cuboid.vertices[opp2].Coord - walls[floor][index].cuboid.vertices[opp1].Coord).Length();
				else
				{
                    if (op1 == 0)
                        if (uio == 1) num = Math.Abs(walls[floor][index].doors[0].cuboid.vertices[1].Coord.y - walls[floor][index].cuboid.vertices[opp1].Coord.y);
                        else num = Math.Abs(walls[floor][index].doors[0].cuboid.vertices[1].Coord.x - walls[floor][index].cuboid.vertices[opp1].Coord.x);
                    else
                        if (uio == 1) num = Math.Abs(walls[floor][index].doors[0].cuboid.vertices[2].Coord.y - walls[floor][index].cuboid.vertices[opp2].Coord.y);
                    else num = Math.Abs(walls[floor][index].doors[0].cuboid.vertices[2].Coord.x - walls[floor][index].cuboid.vertices[opp2].Coord.x);
				}
				// As on the front, a span shorter than blocks[0] gets one smallest block with W2
				// set here. Otherwise PutRods sets W2 and the counts.
				if (num < blocks[0])
				{
					onebay = new int[blocks.Length];
					onebay[0] += 1;
					W2 = blocks[0];
				}
				else
				{
                    int[] number = PutRods(blocks, num);
					for (i = 1; i < blocks.Length + 1; i++)
					{
						onebay[i - 1] = number[i];
					}
				}
				// diff is the back span's overshoot, which the span's last panel loses below.
				diff = W2 - num;
				l2_ = Math.Abs(diff);
				array = new double[Sum(onebay)];
				bayindex = 0;
				for (i = 0; i < blocks.Length; i++)
				{
					for (j = 0; j < onebay[i]; j++)
					{
						array[bayindex++] = blocks[i];
					}
				}
				// Back panels span the full wall height from the back cursor. The last one is
				// trimmed like the front panels, and the cursor follows each panel's end.
				if (uio == 1)
				{
					for (i = 0; i < array.Count(); i++)
					{
						List<Vertex> pl = new List<Vertex>();
						pl.Add(new Vertex(x_y2, y_y2, 0));
						pl.Add(new Vertex(x_y2, y_y2, walls[floor][index].cuboid.height));
						pl.Add(new Vertex(x_y2, y_y2 + array[i] * dir, walls[floor][index].cuboid.height));
						pl.Add(new Vertex(x_y2, y_y2 + array[i] * dir, 0));
						walls[floor][index].castType.Add(0);
                        isCut = false;

                        if (l2_ > thresh && i == array.Count() - 1)
						{
							pl[2].Coord.y -= diff * dir;
							pl[3].Coord.y -= diff * dir;
							ncuts++;
                            isCut = true;
                            walls[floor][index].castType[walls[floor][index].castType.Count - 1] = blocks.Length + 1;
                        }
						walls[floor][index].casts.Add(new Plane(pl, pl));
						for (int el = 0; el < 3; el++)
						{
							if (Math.Abs(array[i] - blocks[el]) < thresh)
							{
								walls[floor][index].slabType[el]++;
                                if(!isCut) walls[floor][index].castType[walls[floor][index].castType.Count - 1] = el;
                                break;
                            }
						}
						y_y2 = pl[3].Coord.y;
					}
				}
				else
				{
					for (i = 0; i < array.Count(); i++)
					{
						List<Vertex> pl = new List<Vertex>();
						pl.Add(new Vertex(x_y2, y_y2, 0));
						pl.Add(new Vertex(x_y2, y_y2, walls[floor][index].cuboid.height));
						pl.Add(new Vertex(x_y2 + array[i] * dir, y_y2, walls[floor][index].cuboid.height));
						pl.Add(new Vertex(x_y2 + array[i] * dir, y_y2, 0));
						walls[floor][index].castType.Add(0);
                        isCut = false;

						if (l2_ > thresh && i == array.Count() - 1)
						{
							pl[2].Coord.x -= diff * dir;
							pl[3].Coord.x -= diff * dir;
							ncuts++;
                            isCut = true;
                            walls[floor][index].castType[walls[floor][index].castType.Count - 1] = blocks.Length + 1;
                        }
						walls[floor][index].casts.Add(new Plane(pl, pl));
						for (int el = 0; el < 3; el++)
						{
							if (Math.Abs(array[i] - blocks[el]) < thresh)
							{
								walls[floor][index].slabType[el]++;
                                if(!isCut) walls[floor][index].castType[walls[floor][index].castType.Count - 1] = el;
                                break;
                            }
						}
						x_y2 = pl[3].Coord.x;
					}
				}

			}
			// The back door fillers are appended last. Each takes its type from slabType2_type at
			// the same position, so castType keeps pace with casts.
			if(rods2.Count > 0)
			{
				for (int op1 = 0; op1 < rods2.Count; op1++)
				{
                    walls[floor][index].casts.Add(rods2[op1]);
                    walls[floor][index].castType.Add(slabType2_type[op1]);
                }
			}
			// diff_h is nonzero only when an end of this wall was moved above.
			return diff_h;
		}

        /// <summary>
        /// Chooses how many blocks of each size make up the length len. The blocks reach at least
        /// len, as close to it as they can, and among equally long choices the one with the fewest
        /// pieces wins. number[i + 1] is the count of blocks[i] and number[0] is the total number
        /// of pieces. The length of the chosen blocks is left in W2, so the caller trims or moves
        /// by W2 - len. For example, len = 0.35 with blocks {0.05, 0.06, 0.12} gives {4, 1, 1, 2}:
        /// one 0.05, one 0.06 and two 0.12, and W2 = 0.35.
        /// </summary>
        public int[] PutRods(double[] blocks, double len)
        {
            // number is the result, and counts is the working choice that the recursion fills.
            // Starting best at MaxValue lets the first complete choice win.
            int[] number = new int[blocks.Length + 1];
            int[] counts = new int[blocks.Length];
            double best = double.MaxValue;
            int bestCnt = int.MaxValue;
            FillRods(blocks, len, blocks.Length - 1, 0.0, counts, number, ref best, ref bestCnt);
            // W2 is how the covered length reaches PutSlab, which reads it right after this call.
            W2 = best;
            number[0] = bestCnt;
            return number;
        }

        /// <summary>
        /// Tries every count of blocks[k] down to blocks[1] for PutRods, and tops up with as many
        /// blocks[0] as it takes to reach len. The best choice so far is kept in number, best (its
        /// length) and bestCnt (its number of pieces).
        /// </summary>
        private void FillRods(double[] blocks, double len, int k, double used, int[] counts, int[] number, ref double best, ref int bestCnt)
        {
            int i;
            // At the smallest size, the rest of len is covered by rounding up. For example, used =
            // 0.30, len = 0.35 and blocks[0] = 0.05 give 1 more block, as long as thresh is below
            // 0.05. Allowing thresh under len keeps rounding noise from adding a block.
            if (k == 0)
            {
                counts[0] = (int)Math.Ceiling((len - used - thresh) / blocks[0]);
                if (counts[0] < 0) counts[0] = 0;
                double total = used + counts[0] * blocks[0];
                int cnt = CalSum(counts);
                // A choice wins when it is shorter by more than thresh, or when it is about as
                // long and uses fewer pieces.
                if (total < best - thresh || (total < best + thresh && cnt < bestCnt))
                {
                    best = total;
                    bestCnt = cnt;
                    for (i = 0; i < counts.Length; i++)
                        number[i + 1] = counts[i];
                }
                return;
            }
            // More blocks of this size are tried until they alone already reach len.
            for (counts[k] = 0; ; counts[k]++)
            {
                // Each count is tried, including the first count that alone reaches len, and then
                // the loop stops. A negative or zero len therefore tries only the zero count.
                FillRods(blocks, len, k - 1, used + counts[k] * blocks[k], counts, number, ref best, ref bestCnt);
                if (used + counts[k] * blocks[k] >= len - thresh) break;
            }
            // counts[k] is cleared so the caller's next try at the larger size starts from zero
            // here.
            counts[k] = 0;
        }

        /// <summary>
        /// The total number of pieces in counts, the sum of its entries.
        /// </summary>
        public int CalSum(int[] counts)
        {
            return Sum(counts);
        }

        /// <summary>
        /// Marks with 1 the panels of arr that go into the gap l1 before a door, and the rest
        /// with 0. The marked panels are the set whose total is the longest that still fits in
        /// the gap (up to thresh over), with the fewest pieces among equally long sets. When even
        /// the shortest panel is longer than the gap nothing is marked.
        /// </summary>
        public int[] FitWindow(double l1, double[] arr)
        {
            int i, j, k;
            int[] marks = new int[arr.Length];
            // Panels of the same length are interchangeable, so only how many of each length are
            // taken matters. members[k] lists the entries of arr whose length is sizes[k].
            List<double> sizes = new List<double>();
            List<List<int>> members = new List<List<int>>();
            // Lengths within thresh of each other share a group. For example, arr {0.12, 0.12,
            // 0.06, 0.05} gives sizes {0.12, 0.06, 0.05} and members {{0,1},{2},{3}}.
            for (i = 0; i < arr.Length; i++)
            {
                for (k = 0; k < sizes.Count; k++)
                    if (Math.Abs(sizes[k] - arr[i]) < thresh) break;
                if (k == sizes.Count)
                {
                    sizes.Add(arr[i]);
                    members.Add(new List<int>());
                }
                members[k].Add(i);
            }
            int[] counts = new int[sizes.Count];
            int[] bestCounts = new int[sizes.Count];
            // best starts at -1 so the empty choice, which has length 0, is recorded first. A gap
            // with no fitting panel then leaves every mark at 0.
            double best = -1;
            int bestCnt = 0;
            FitGroups(sizes, members, l1, 0, 0.0, counts, bestCounts, ref best, ref bestCnt);
            // The first bestCounts[k] entries of each group are marked. For l1 = 0.30 with the arr
            // above, that is 0.12 + 0.12 + 0.06, giving marks {1,1,1,0}.
            for (k = 0; k < sizes.Count; k++)
                for (j = 0; j < bestCounts[k]; j++)
                    marks[members[k][j]] = 1;
            return marks;
        }

        /// <summary>
        /// Tries every count of each panel length from sizes[k] on for FitWindow, as long as the
        /// total stays within l1, and keeps the best counts in bestCounts.
        /// </summary>
        private void FitGroups(List<double> sizes, List<List<int>> members, double l1, int k, double used, int[] counts, int[] bestCounts, ref double best, ref int bestCnt)
        {
            if (k == sizes.Count)
            {
                int cnt = CalSum(counts);
                // Longer by more than thresh wins. About as long with fewer pieces also wins.
                if (used > best + thresh || (used > best - thresh && cnt < bestCnt))
                {
                    best = used;
                    bestCnt = cnt;
                    Array.Copy(counts, bestCounts, counts.Length);
                }
                return;
            }
            // A group's count is bounded by its number of panels, and by the total staying within
            // l1 + thresh.
            for (counts[k] = 0; counts[k] <= members[k].Count && used + counts[k] * sizes[k] <= l1 + thresh; counts[k]++)
                FitGroups(sizes, members, l1, k + 1, used + counts[k] * sizes[k], counts, bestCounts, ref best, ref bestCnt);
            // Clearing counts[k] lets the caller's next count start this group again from zero.
            counts[k] = 0;
        }

        /// <summary>
        /// Traditional casting of one wall: the wall is split into standard panels as PutSlab does,
        /// but both its ends stay where the layout put them, and the panel that overruns a span is
        /// cut instead. Returns what PutSlab returns, 0 as no end moves, or -1 when the wall cannot
        /// be laid out.
        /// </summary>
        public double TraditionPutSlab(int floor, int i)
        {
            // PutSlab moves an end only while one end is unvisited for the wall's orientation, so
            // marking both ends visited for both orientations keeps the wall in place.
            walls[floor][i].visit_h[0] = true;
            walls[floor][i].visit_h[1] = true;
            walls[floor][i].visit_v[0] = true;
            walls[floor][i].visit_v[1] = true;
            return PutSlab(floor, i);
        }

        /// <summary>
        /// Prints each cast's castType at the centre of the cast, on every floor: the block index
        /// for a standard panel, blocks.Length for a door filler and blocks.Length + 1 for a cut
        /// panel. The labels are drawn slightly in front, so a cast does not hide its own label.
        /// </summary>
        public void DrawSlabLabel()
        {
            int f, i, j, k;
            // Compressing the depth range below 1 makes the labels pass the depth test against the
            // casts they sit on.
            Gl.glDepthRange(0.0, 0.9997000098228455);
            for (f = 0; f < walls.Count; f++)
            {
                for (i = 0; i < walls[f].Count; i++)
                {
                    // Merges can leave castType shorter than casts, so only casts with a type get
                    // a label.
                    for (j = 0; j < walls[f][i].casts.Count && j < walls[f][i].castType.Count; j++)
                    {
                        // The label sits at the mean of the cast's vertices, which for the
                        // four-vertex casts above is the rectangle's centre.
                        Vector3d center = new Vector3d();
                        for (k = 0; k < walls[f][i].casts[j].vertices.Count; k++)
                            center += walls[f][i].casts[j].vertices[k].Coord;
                        center /= walls[f][i].casts[j].vertices.Count;
                        Print3DText(center, walls[f][i].castType[j].ToString());
                    }
                }
            }
            // The full depth range is restored so later drawing is not pulled forward.
            Gl.glDepthRange(0.0, 1.0);
        }
    }
}
