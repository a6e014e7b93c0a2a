/*
 * Builds and tidies a layout of rectangular rooms on one floor, inside a boundary polygon whose
 * edges are treated as either vertical or horizontal. GlobalFunction returns an energy and its
 * gradient over a flat vector that holds four numbers per room: two position coordinates and two
 * extents. GlobalFuncValue returns the same energy without the gradient. Both read recRooms,
 * bounds, neigbs, bdOptInds and initialv for currentFloor. FindGapOnBound, FixBound and
 * FixRounding then edit the stored vertices, centres and sizes of one floor's rooms: they shift
 * the layout so a room named "Stair" meets the boundary, pull rooms onto their edges, close gaps
 * along an edge and snap nearly equal coordinates together. They share bdInds, which lists for
 * each boundary edge the rooms on it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Concurrent;
using Tao.OpenGl;
using Tao.Platform.Windows;

using MyGeometry;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        #region Global Solution
        /// <summary>
        /// Writes the energy at variables into func and, when grad is not null, its gradient. Room
        /// i owns entries 4i to 4i+3. Each term is built twice: once in plain doubles for the value
        /// and once as an AutoDiff term over auvariables, which is differentiated at the same
        /// point. The two forms of every term must therefore be edited together, or func and grad
        /// will describe different functions.
        /// </summary>
        public void GlobalFunction(double[] variables, ref double func, double[] grad, object obj)
        {
            double v0, tempV, energ = 0, ellipse = 0, area = 0;
            int v1, v2, v3;
            double residual;
            // Weights of the four terms: area match (start), boundary edge length (ratio),
            // neighbour contact (neigb) and aspect (ar). GlobalFuncValue repeats these values, and
            // they must stay equal for its result to match func here.
            double start = 0.2;
            double ratio = 0.1;
            double neigb = 0.0;
            double ar = 0.6;

            AutoDiff.Term funcVal = 0.0;
            AutoDiff.Term neigbV = 0.0;
            AutoDiff.Term ellipseV = 0.0;
            AutoDiff.Term product = 0.0;

            // One AutoDiff variable per entry of variables, in the same order. Differentiate binds
            // them to the current values by position, so both arrays must have the same length.
            AutoDiff.Variable[] auvariables = new AutoDiff.Variable[variables.Length];
            for(int i = 0; i < variables.Length; i++)
                auvariables[i] = new AutoDiff.Variable();

            // func is assigned, not added onto, so whatever value the caller passes in is
            // discarded.
            func = 0;
            //first term
            for (int i = 0; i < recRooms[currentFloor].Count; i++)
            { 
                // Area term: the product of the two extents at 4i+2 and 4i+3 against the room's
                // target area, squared. Example: extents 3 and 4 with target 10 give 0.2 * (12 -
                // 10)^2 = 0.8.
                func += (start) * Math.Pow(variables[4 * i + 2] * variables[4 * i + 3] - recRooms[currentFloor][i].area, 2);
                funcVal += start * AutoDiff.TermBuilder.Power(auvariables[4 * i + 2] * auvariables[4 * i + 3] - recRooms[currentFloor][i].area, 2);
                area += variables[4 * i + 2] * variables[4 * i + 3];
                product = auvariables[4 * i + 2] * auvariables[4 * i + 3];
                // Divides the extent that was smaller in initialv by the other, and (ratio - 1)^2
                // pulls the room toward a square. Example: extents 2 and 4 give (0.5 - 1)^2 =
                // 0.25, weighted by 0.6 to 0.15. The choice comes from initialv, not the current
                // extents, so it cannot flip during optimisation. A zero extent makes the quotient
                // infinite or NaN.
                if (initialv[4 * i + 2] < initialv[4 * i + 3])
                {
                    ellipse += Math.Pow(variables[4 * i + 2] / variables[4 * i + 3] - 1, 2.0);
                    ellipseV += AutoDiff.TermBuilder.Power(auvariables[4 * i + 2] / auvariables[4 * i + 3] - 1,2.0);
                }
                else
                {
                    ellipse += Math.Pow(variables[4 * i + 3] / variables[4 * i + 2] - 1, 2.0);
                    ellipseV += AutoDiff.TermBuilder.Power(auvariables[4 * i + 3] / auvariables[4 * i + 2] - 1,2.0);
                }

            }
            double totalarea = PolygonArea(bounds[currentFloor]);
            residual = Math.Pow(area - totalarea, 2.0);
            AutoDiff.Term resV = AutoDiff.TermBuilder.Power(product - totalarea, 2.0);

            //second term
            func += (ar) * ellipse;
            funcVal += (ar) * ellipseV;

            // Neighbour term: neigbs holds four lists per room, at 4i to 4i+3. The loop stops one
            // room short, so the last room's own lists are skipped, although it can still appear
            // as a neighbour in other rooms' lists.
            for (int i = 0; i < recRooms[currentFloor].Count-1; i++)
            {
                for (int j = 0; j < neigbs[4 * i].Count; j++)
                {
                    int ind = neigbs[4 * i][j];
                    // For list 4i, the term is zero when room ind lies on the larger-x side of
                    // room i and the two touch: the position gap equals half the sum of their
                    // offset-3 extents. Example: x 0 and 3 with extents 2 and 4 give 3 - 0 - 1 - 2
                    // = 0.
                    energ += Math.Pow(variables[4 * ind] - variables[4 * i] - 0.5 * variables[4 * ind + 3] - 0.5 * variables[4 * i + 3], 2.0);
                    neigbV += AutoDiff.TermBuilder.Power(auvariables[4 * ind] - auvariables[4 * i] - 0.5 * auvariables[4 * ind + 3]
                        - 0.5 * auvariables[4 * i + 3], 2.0);
                }

                for (int j = 0; j < neigbs[4 * i + 1].Count; j++)
                {
                    int ind = neigbs[4 * i + 1][j];
                    // List 4i+1 mirrors this, with ind on the smaller-x side.
                    energ += Math.Pow(variables[4 * i] - variables[4 * ind] - 0.5 * variables[4 * ind + 3] - 0.5 * variables[4 * i + 3], 2.0);
                    neigbV += AutoDiff.TermBuilder.Power(auvariables[4 * i] - auvariables[4 * ind] - 0.5 * auvariables[4 * ind + 3]
                        - 0.5 * auvariables[4 * i + 3], 2.0);
                }

                for (int j = 0; j < neigbs[4 * i + 2].Count; j++)
                {
                    int ind = neigbs[4 * i + 2][j];
                    // Lists 4i+2 and 4i+3 do the same along y, using positions at offset 1 and
                    // extents at offset 2. List 4i+2 expects ind on the larger-y side.
                    energ += Math.Pow(variables[4 * ind + 1] - variables[4 * i + 1] - 0.5 * variables[4 * ind + 2] - 0.5 * variables[4 * i + 2], 2.0);
                    neigbV += AutoDiff.TermBuilder.Power(auvariables[4 * ind + 1] - auvariables[4 * i + 1] - 0.5 * auvariables[4 * ind + 2]
                        - 0.5 * auvariables[4 * i + 2], 2.0);
                }

                for (int j = 0; j < neigbs[4 * i + 3].Count; j++)
                {
                    int ind = neigbs[4 * i + 3][j];
                    // Here ind is expected on the smaller-y side.
                    energ += Math.Pow(variables[4 * i + 1] - variables[4 * ind + 1] - 0.5 * variables[4 * ind + 2] - 0.5 * variables[4 * i + 2], 2.0);
                    neigbV += AutoDiff.TermBuilder.Power(auvariables[4 * i + 1] - auvariables[4 * ind + 1] - 0.5 * auvariables[4 * ind + 2]
                        - 0.5 * auvariables[4 * i + 2], 2.0);
                }


            }

            func += (neigb) * energ;
            funcVal += (neigb) * neigbV;

            //third
            for (int i = 0; i < bounds[currentFloor].Count; i++)
            {
                tempV = 0;
                AutoDiff.Term tempVar = 0.0;
                // Boundary term, one pass per edge from boundary vertex i to i+1. The modulo
                // closes the polygon by pairing the last vertex with the first. v0 is the edge's
                // target length.
                v0 = (bounds[currentFloor][i]-bounds[currentFloor][(i+1)%bounds[currentFloor].Count]).Length();

                // An edge whose endpoints share x within the thresh field counts as vertical (v1 =
                // 0) and is measured along y. Every other edge counts as horizontal and is
                // measured along x.
                if (Math.Abs(bounds[currentFloor][i].x - bounds[currentFloor][(i + 1) % bounds[currentFloor].Count].x) < thresh)
                {
                    v1 = 0;
                }
                else
                {
                    v1 = 1;
                }

                // The position differences of consecutive rooms in bdOptInds[i] telescope to last
                // minus first. The list must therefore run in increasing coordinate order, or the
                // span comes out negative.
                for (int j = 1; j < bdOptInds[i].Count; j++)
                {
                    v2 = bdOptInds[i][j];
                    v3 = bdOptInds[i][j - 1];

                    if (v1 == 0)
                    {
                        tempV += variables[4 * v2 + 1] - variables[4 * v3 + 1];
                        tempVar += auvariables[4 * v2 + 1] - auvariables[4 * v3 + 1];
                    }
                    else
                    {
                        tempV += variables[4 * v2] - variables[4 * v3];
                        tempVar += auvariables[4 * v2] - auvariables[4 * v3];
                    }
                }

                // Half the extents of the first and last rooms extend the span to their outer
                // sides. Example: a vertical edge of length 10 with rooms at y 2 and 7 and
                // offset-2 extents 4 and 6 gives 5 + 2 + 3 = 10, so the term is zero. bdOptInds[i]
                // must not be empty, or index 0 throws.
                v2 = bdOptInds[i][0];
                v3 = bdOptInds[i][bdOptInds[i].Count - 1];

                if (v1 == 0)
                {
                    tempV += 0.5 * variables[4 * v2 + 2] + 0.5 * variables[4 * v3 + 2];
                    tempVar +=  0.5 * auvariables[4 * v2 + 2] + 0.5 * auvariables[4 * v3 + 2];
                }
                else
                {
                    tempV += 0.5 * variables[4 * v2 + 3] + 0.5 * variables[4 * v3 + 3];
                    tempVar += 0.5 *auvariables[4 * v2 + 3] + 0.5 * auvariables[4 * v3 + 3];
                }

                // Squared mismatch between the span covered by the rooms and the edge length,
                // weighted by ratio.
                func += (ratio) * Math.Pow(tempV - v0, 2.0);
                funcVal += ratio * AutoDiff.TermBuilder.Power(tempVar - v0, 2.0);
            }
            // Evaluates the gradient of the whole AutoDiff expression with each auvariables entry
            // set to the matching entry of variables.
            double[] gradient = AutoDiff.TermUtils.Differentiate(funcVal, auvariables, variables);
            // The gradient is always computed, but the copy happens only when grad is given, and
            // its length is clamped to the shorter of the two arrays.
            if (grad != null)
                Array.Copy(gradient, grad, Math.Min(gradient.Length, grad.Length));
        }

        /// <summary>
        /// Same energy as GlobalFunction, with the same weights and terms, in plain doubles only,
        /// for callers that need just the value. Each term is collected unweighted here, and the
        /// weights are applied once in the final sum.
        /// </summary>
        public double GlobalFuncValue(double[] variables)
        {
            double v0, tempV, energ = 0, ellipse = 0, area = 0, border = 0, areaDiff = 0;
            int v1, v2, v3;
            double residual, func = 0;
            double start = 0.2;
            double ratio = 0.1;
            double neigb = 0.0;
            double ar = 0.6;
            //first term
            for (int i = 0; i < recRooms[currentFloor].Count; i++)
            {
                areaDiff += Math.Pow(variables[4 * i + 2] * variables[4 * i + 3] - recRooms[currentFloor][i].area, 2.0);
                area += variables[4 * i + 2] * variables[4 * i + 3];
                // As in GlobalFunction, the aspect ratio's direction comes from initialv, not from
                // the current extents.
                if (initialv[4 * i + 2] < initialv[4 * i + 3])
                    ellipse += Math.Pow(variables[4 * i + 2] / variables[4 * i + 3] - 1, 2.0);
                else
                    ellipse += Math.Pow(variables[4 * i + 3] / variables[4 * i + 2] - 1, 2.0);
            }
            double totalarea = PolygonArea(bounds[currentFloor]);
            residual = Math.Pow(area - totalarea, 2.0);

            // Same neighbour lists and contact conditions as in GlobalFunction, again skipping the
            // last room's own lists.
            for (int i = 0; i < recRooms[currentFloor].Count - 1; i++)
            {
                for (int j = 0; j < neigbs[4 * i].Count; j++)
                {
                    int ind = neigbs[4 * i][j];
                    energ += Math.Pow(variables[4 * ind] - variables[4 * i] - 0.5 * variables[4 * ind + 3] - 0.5 * variables[4 * i + 3], 2.0);
                }

                for (int j = 0; j < neigbs[4 * i + 1].Count; j++)
                {
                    int ind = neigbs[4 * i + 1][j];
                    energ += Math.Pow(variables[4 * i] - variables[4 * ind] - 0.5 * variables[4 * ind + 3] - 0.5 * variables[4 * i + 3], 2.0);
                }

                for (int j = 0; j < neigbs[4 * i + 2].Count; j++)
                {
                    int ind = neigbs[4 * i + 2][j];
                    energ += Math.Pow(variables[4 * ind + 1] - variables[4 * i + 1] - 0.5 * variables[4 * ind + 2] - 0.5 * variables[4 * i + 2], 2.0);
                }

                for (int j = 0; j < neigbs[4 * i + 3].Count; j++)
                {
                    int ind = neigbs[4 * i + 3][j];
                    energ += Math.Pow(variables[4 * i + 1] - variables[4 * ind + 1] - 0.5 * variables[4 * ind + 2] - 0.5 * variables[4 * i + 2], 2.0);
                }

            }

            // Boundary spans, computed as in GlobalFunction. Vertical edges sum y offsets plus
            // half the offset-2 extents of the end rooms; other edges sum x offsets plus half the
            // offset-3 extents.
            for (int i = 0; i < bounds[currentFloor].Count; i++)
            {
                tempV = 0.0;
                v0 = (bounds[currentFloor][i]-bounds[currentFloor][(i+1)%bounds[currentFloor].Count]).Length();

                if (Math.Abs(bounds[currentFloor][i].x - bounds[currentFloor][(i + 1) % bounds[currentFloor].Count].x) < thresh)
                {
                    v1 = 0;
                }
                else
                {
                    v1 = 1;
                }

                for (int j = 1; j < bdOptInds[i].Count; j++)
                {
                    v2 = bdOptInds[i][j];
                    v3 = bdOptInds[i][j - 1];

                    if (v1 == 0)
                    {
                        tempV += variables[4 * v2 + 1] - variables[4 * v3 + 1];
                    }
                    else
                    {
                        tempV += variables[4 * v2] - variables[4 * v3];
                    }
                }

                v2 = bdOptInds[i][0];
                v3 = bdOptInds[i][bdOptInds[i].Count - 1];

                if (v1 == 0)
                {
                    tempV += 0.5 * variables[4 * v2 + 2] + 0.5 * variables[4 * v3 + 2];
                }
                else
                {
                    tempV += 0.5 * variables[4 * v2 + 3] + 0.5 * variables[4 * v3 + 3];
                }

                border += Math.Pow(tempV - v0, 2.0);
            }
            func += ( start) * areaDiff + (ratio) * border + (neigb) * energ 
                + (ar) * ellipse;

            return func;
        }
        #endregion

        /////////////////////////////////////////////////////////
        /*********** Optimization to fix gap branch *******/
        /// <summary>
        ///  find gap branch on specific floor and eliminate it
        /// </summary>
        /// <param name="floor"></param>
        public void FindGapOnBound(int floor)
        {
            //boundary
            double thresh = 1e-6;
            double minx = double.MaxValue,miny = double.MaxValue,maxx = double.MinValue,maxy = double.MinValue;
            for (int i = 0; i < bounds[floor].Count; i++)
            {
                if (bounds[floor][i].x < minx)
                    minx = bounds[floor][i].x;
                if (bounds[floor][i].y < miny)
                    miny = bounds[floor][i].y;
                if (bounds[floor][i].x > maxx)
                    maxx = bounds[floor][i].x;
                if (bounds[floor][i].y > maxy)
                    maxy = bounds[floor][i].y;
            }
            //find a stair on boundary (gap branch)
            //translate
            int dir;
            double diff;
            Vector2d vec = new Vector2d();
            bool stop = false;
            // Finds the first room named "Stair" on any boundary edge, scanning edges in order and
            // rooms in list order, and measures how far its side facing that edge is from the edge
            // line. Judging by the later centre and size updates, vertices 0 and 1 share the
            // larger x, and vertices 1 and 2 share the larger y.
            for (int i = 0; i < bdInds.Length; i++)
            {
                // Edge i runs from boundary vertex i to i+1. bounds is indexed by i up to
                // bdInds.Length, so bdInds must not have more entries than the boundary has
                // vertices.
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh)
                    dir = 0;//xdir
                else
                    dir = 1;//ydir
                for(int j = 0; j < bdInds[i].Count();j++)
                {
                    int recind = bdInds[i][j];
                    if (recRooms[floor][recind].name == "Stair")
                    {
                        if (dir == 0)
                        {
                            // Comparing the edge's x with the room's x in initialv decides which
                            // side faces the edge: vertex 0 if the edge lies on the larger-x side,
                            // otherwise vertex 3. Example: an edge at x 10 with the room side at
                            // 9.5 gives diff 0.5, a shift of +0.5 along x.
                            if (bounds[floor][i].x > initialv[recind * 4])
                            {
                                diff = bounds[floor][i].x - recRooms[floor][recind].vertex[0].x;
                            }
                            else
                                diff = bounds[floor][i].x - recRooms[floor][recind].vertex[3].x;
                            vec = diff * (new Vector2d(1.0,0.0));
                        }
                        else
                        {
                            // Same choice along y: vertex 1 when the edge lies above the room's y
                            // in initialv, otherwise vertex 0.
                            if (bounds[floor][i].y > initialv[recind * 4 + 1])
                                diff = bounds[floor][i].y - recRooms[floor][recind].vertex[1].y;
                            else
                                diff = bounds[floor][i].y - recRooms[floor][recind].vertex[0].y;
                            vec = diff * (new Vector2d(0.0, 1.0));
                        }
                        // stop ends both loops, so only the first stair found sets the shift.
                        stop = true;
                        //break loops
                        break;
                    }
                }
                if (stop)
                    break;
            }
            int ind;
            if (stop)
            {
                // Every room on the floor moves by the same vector, not just the stair, so
                // relative placement is kept. Each centre is first rebuilt as the midpoint of
                // vertices 0 and 3 in x and of vertices 0 and 1 in y, then moved along with the
                // vertices.
                for (int i = 0; i < recRooms[floor].Count; i++)
                {
                    recRooms[floor][i].center = new Vector2d((recRooms[floor][i].vertex[0].x + recRooms[floor][i].vertex[3].x) / 2,
                        (recRooms[floor][i].vertex[0].y + recRooms[floor][i].vertex[1].y) / 2);
                    for (int j = 0; j < recRooms[floor][i].vertex.Count; j++)
                    {
                       recRooms[floor][i].vertex[j] += vec;
                    }
                    recRooms[floor][i].center += vec;
                }
            }

            //alignment
            for (int i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh)
                    dir = 0;//xdir
                else
                    dir = 1;//ydir

                for (int j = 0; j < bdInds[i].Count(); j++)
                {
                    int recind = bdInds[i][j];
                    if (dir == 0)
                    {
                        if (bounds[floor][i].x > initialv[recind * 4])
                        {
                            ind = 1;
                        }
                        else
                            ind = 0;

                        if (ind == 1)
                        {
                            diff = bounds[floor][i].x - recRooms[floor][recind].vertex[0].x;
                        }
                        else
                        {
                            diff = recRooms[floor][recind].vertex[3].x - bounds[floor][i].x;
                        }                       
                    }
                    else
                    {
                        if (bounds[floor][i].y > initialv[recind * 4 + 1])
                        {
                            ind = 1;
                        }
                        else
                            ind = 0;

                        if (ind == 1)
                        {
                            diff = bounds[floor][i].y - recRooms[floor][recind].vertex[1].y;
                        }
                        else
                        {
                            diff = recRooms[floor][recind].vertex[0].y - bounds[floor][i].y;
                        }
                    }
                }
            }

            // ResetVertex runs for every room before the pass below compares vertex positions.
            for (int i = 0; i < recRooms[floor].Count; i++)
                ResetVertex(floor, i);

            // Moves each room listed on an edge so its facing side lands on the edge line,
            // changing only the centre. Offsets within the local thresh of 1e-6 are left alone.
            for (int i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh)
                    dir = 0;//xdir
                else
                    dir = 1;//ydir

                for (int j = 0; j < bdInds[i].Count(); j++)
                {
                    int recind = bdInds[i][j];
                    if (dir == 0)
                    {
                        if (bounds[floor][i].x > initialv[recind * 4])
                        {
                            ind = 1;
                        }
                        else
                            ind = 0;

                        if (ind == 1)
                        {
                            diff = bounds[floor][i].x - recRooms[floor][recind].vertex[0].x;
                            if (Math.Abs(diff) > thresh)
                                recRooms[floor][recind].center.x += diff;
                        }
                        else
                        {
                            // On the smaller-x side, diff is measured the other way round, hence
                            // the subtraction. Example: an edge at x 0 with the room's side at 0.3
                            // gives diff 0.3, and the centre moves 0.3 toward smaller x.
                            diff = recRooms[floor][recind].vertex[3].x - bounds[floor][i].x;
                            if (Math.Abs(diff) > thresh)
                                recRooms[floor][recind].center.x -= diff;
                        }
                    }
                    else
                    {
                        if (bounds[floor][i].y > initialv[recind * 4 + 1])
                        {
                            ind = 1;
                        }
                        else
                            ind = 0;

                        if (ind == 1)
                        {
                            diff = bounds[floor][i].y - recRooms[floor][recind].vertex[1].y;
                            if (Math.Abs(diff) > thresh)
                                recRooms[floor][recind].center.y += diff;
                        }
                        else
                        {
                            diff = recRooms[floor][recind].vertex[0].y - bounds[floor][i].y;
                            if (Math.Abs(diff) > thresh)
                                recRooms[floor][recind].center.y -= diff;
                        }

                    }
                }
            }

            // The pass above changed only centres, so ResetVertex runs again before the gap pass
            // reads vertices.
            for (int i = 0; i < recRooms[floor].Count; i++)
                ResetVertex(floor, i);

            //alignment
            for (int i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh)
                    dir = 0;//xdir
                else
                    dir = 1;//ydir

                // Closes gaps between consecutive rooms along each edge. j stops one short of the
                // end, so the modulo never wraps and each pair is (j, j+1). This pass compares
                // against the class thresh field, not the local 1e-6.
                for (int j = 0; j < bdInds[i].Count() - 1; j++)
                {
                    int recind = bdInds[i][j];
                    int recind2 = bdInds[i][(j + 1) % bdInds[i].Count];
                    if (dir == 0)
                    {
                        // Along a vertical edge, the gap checked is between the first room's top
                        // (vertex 1) and the second room's bottom (vertex 0). It is closed only
                        // when the first room lies below the second.
                        if (Math.Abs(recRooms[floor][recind].vertex[1].y - recRooms[floor][recind2].vertex[0].y) < this.thresh)
                            continue;

                        if (recRooms[floor][recind].vertex[1].y < recRooms[floor][recind2].vertex[0].y)
                        {
                            diff = recRooms[floor][recind2].vertex[0].y - recRooms[floor][recind].vertex[1].y;
                            // Whichever room's target area exceeds its length times width by more
                            // is stretched across the whole gap. Example: targets 20 and 12 with
                            // sizes 4x4 and 3x4 give shortfalls 4 and 0, so the first room grows.
                            if (recRooms[floor][recind].area - recRooms[floor][recind].length * recRooms[floor][recind].width > recRooms[floor][recind2].area - recRooms[floor][recind2].length * recRooms[floor][recind2].width)
                            {
                                //reset center
                                recRooms[floor][recind].center.y += 0.5 * diff;
                                // Growing length by diff while moving the centre by half of it
                                // keeps the opposite side in place.
                                recRooms[floor][recind].length += diff;
                                //reset vertex
                                recRooms[floor][recind].vertex[1] = new Vector2d(recRooms[floor][recind].vertex[1].x, recRooms[floor][recind2].vertex[0].y);
                                recRooms[floor][recind].vertex[2] = new Vector2d(recRooms[floor][recind].vertex[2].x, recRooms[floor][recind2].vertex[0].y);
                            }
                            else
                            {
                                // Otherwise the second room's bottom drops to the first room's
                                // top.
                                recRooms[floor][recind2].center.y -= 0.5 * diff;
                                recRooms[floor][recind2].length += diff;
                                //reset vertex
                                recRooms[floor][recind2].vertex[0] = new Vector2d(recRooms[floor][recind2].vertex[0].x, recRooms[floor][recind].vertex[1].y);
                                recRooms[floor][recind2].vertex[3] = new Vector2d(recRooms[floor][recind2].vertex[3].x, recRooms[floor][recind].vertex[1].y);
                            }
                        }
                    }
                    else
                    {
                        // Along a horizontal edge, the gap checked is between the first room's
                        // larger-x side (vertex 0) and the second room's smaller-x side (vertex
                        // 3). It is closed only when the first room lies on the smaller-x side of
                        // the second.
                        if (Math.Abs(recRooms[floor][recind].vertex[0].x - recRooms[floor][recind2].vertex[3].x) < this.thresh)
                            continue;

                        if (recRooms[floor][recind].vertex[0].x < recRooms[floor][recind2].vertex[3].x)
                        {
                            diff = recRooms[floor][recind2].vertex[3].x - recRooms[floor][recind].vertex[0].x;
                            if (recRooms[floor][recind].area - recRooms[floor][recind].length * recRooms[floor][recind].width > recRooms[floor][recind2].area - recRooms[floor][recind2].length * recRooms[floor][recind2].width)
                            {
                                recRooms[floor][recind].center.x += 0.5 * diff;
                                recRooms[floor][recind].width += diff;
                                //reset vertex
                                recRooms[floor][recind].vertex[0] = new Vector2d(recRooms[floor][recind2].vertex[3].x, recRooms[floor][recind].vertex[0].y);
                                recRooms[floor][recind].vertex[1] = new Vector2d(recRooms[floor][recind2].vertex[3].x, recRooms[floor][recind].vertex[1].y);
                            }
                            else
                            {
                                // Otherwise the second room's smaller-x side moves across to the
                                // first room's larger-x side.
                                recRooms[floor][recind2].center.x -= 0.5 * diff;
                                recRooms[floor][recind2].width += diff;
                                //reset vertex
                                recRooms[floor][recind2].vertex[2] = new Vector2d(recRooms[floor][recind].vertex[0].x, recRooms[floor][recind2].vertex[2].y);
                                recRooms[floor][recind2].vertex[3] = new Vector2d(recRooms[floor][recind].vertex[0].x, recRooms[floor][recind2].vertex[3].y);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every room that bdInds lists on an edge, snaps each vertex lying within 1e-3 of that
        /// edge's line onto it, then adjusts the centre and size to match.
        /// </summary>
        public void FixBound(int floor)
        {
            //boundary
            double thresh = 1e-3;
            int dir;
            double diff = 0.0;

            //adjusting x
            for (int i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh)
                    dir = 0;//xdir
                else
                    dir = 1;//ydir

                for (int j = 0; j < bdInds[i].Count(); j++)
                {
                    int recind = bdInds[i][j];
                    bool changeflag = false;
                    if (dir == 0)
                    {
                        for (int k = 0; k < recRooms[floor][recind].vertex.Count; k++)
                        {
                            // Every vertex within 1e-3 of the vertical edge's x is moved onto it.
                            // diff keeps the offset of the last vertex moved, and that offset is
                            // what the centre and width receive. Example: an edge at x 5 with a
                            // vertex at 4.9996 gives diff 0.0004, and the centre moves 0.0002.
                            if (Math.Abs(recRooms[floor][recind].vertex[k].x - bounds[floor][i].x) < thresh)
                            {
                                diff = bounds[floor][i].x - recRooms[floor][recind].vertex[k].x;
                                recRooms[floor][recind].vertex[k] = new Vector2d(bounds[floor][i].x, recRooms[floor][recind].vertex[k].y);
                                changeflag = true;
                            }
                        }
                        if (changeflag)
                        {
                            recRooms[floor][recind].center += diff / 2.0 * new Vector2d(1.0, 0.0);
                            recRooms[floor][recind].width += diff;
                        }
                    }
                    else
                    {
                        for (int k = 0; k < recRooms[floor][recind].vertex.Count; k++)
                        {
                            // Horizontal edges do the same with y, changing length instead of
                            // width.
                            if (Math.Abs(recRooms[floor][recind].vertex[k].y - bounds[floor][i].y) < thresh)
                            {
                                diff = bounds[floor][i].y - recRooms[floor][recind].vertex[k].y;
                                recRooms[floor][recind].vertex[k] = new Vector2d(recRooms[floor][recind].vertex[k].x, bounds[floor][i].y);
                                changeflag = true;
                            }
                        }
                        if (changeflag)
                        {
                            recRooms[floor][recind].center += diff / 2.0 * new Vector2d(0.0, 1.0);
                            recRooms[floor][recind].length += diff;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Snaps the coordinates of later rooms onto nearly equal coordinates of earlier rooms,
        /// within 0.04. Room i's values are the reference for every room k after it. Room 0
        /// therefore never moves, while a room can be moved several times as i advances.
        /// </summary>
        public void FixRounding(int floor)
        {
            double thresh = 0.04;
            //all rooms should be in same x alignment and same y
            for (int i = 0; i < recRooms[floor].Count - 1; i++)
            {
                // j takes 0 and 2, so both of room i's x values are used: vertex 0 for one
                // vertical side and vertex 2 for the other.
                for (int j = 0; j < 4; j += 2)
                {
                    double orix = recRooms[floor][i].vertex[j].x;
                    //use orix as primary
                    for (int k = i + 1; k < recRooms[floor].Count; k++)
                    {                       
                        // Room k's side through vertices 0 and 1 snaps when close. Example: orix
                        // 3.00 with vertex 0 at 2.98 gives diff 0.02, so the side moves to 3.00,
                        // width grows by 0.02 and the centre moves 0.01.
                        double diff = orix - recRooms[floor][k].vertex[0].x;
                        Vector2d posiy = new Vector2d(1.0, 0.0);
                        if (Math.Abs(diff) < thresh)
                        {
                            recRooms[floor][k].vertex[0] = new Vector2d(orix, recRooms[floor][k].vertex[0].y);
                            recRooms[floor][k].vertex[1] = new Vector2d(orix, recRooms[floor][k].vertex[1].y);
                            // width changes by the full diff and the centre by half of it, which
                            // keeps the opposite side still. For the left side the width takes
                            // the opposite sign.
                            recRooms[floor][k].width += diff;
                            recRooms[floor][k].center += diff / 2.0 * posiy;
                        }
                        // The side through vertices 2 and 3 is checked on its own, so both of room
                        // k's sides can snap in the same pass.
                        diff = orix - recRooms[floor][k].vertex[2].x;
                        if (Math.Abs(diff) < thresh)
                        {
                            recRooms[floor][k].vertex[2] = new Vector2d(orix, recRooms[floor][k].vertex[2].y);
                            recRooms[floor][k].vertex[3] = new Vector2d(orix, recRooms[floor][k].vertex[3].y);
                            recRooms[floor][k].width -= diff;
                            recRooms[floor][k].center += diff / 2.0 * posiy;
                        }
                        
                    }
                }

                // j takes 0 and 1, the y values of room i's vertex 0 and vertex 1.
                for (int j = 0; j < 2; j++)
                {
                    double oriy = recRooms[floor][i].vertex[j].y;
                    for (int k = i + 1; k < recRooms[floor].Count; k++)
                    {
                        Vector2d posiy = new Vector2d(0.0, 1.0);
                        // Raising the side through vertices 0 and 3 by diff shrinks length, while
                        // raising the side through vertices 1 and 2 grows it. The centre moves by
                        // half of diff in both cases.
                        double diff = oriy - recRooms[floor][k].vertex[0].y;
                        if (Math.Abs(diff) < thresh)
                        {
                            recRooms[floor][k].vertex[0] = new Vector2d(recRooms[floor][k].vertex[0].x, oriy);
                            recRooms[floor][k].vertex[3] = new Vector2d(recRooms[floor][k].vertex[3].x, oriy);
                            recRooms[floor][k].length -= diff;
                            recRooms[floor][k].center += diff / 2.0 * posiy;
                        }
                        diff = oriy - recRooms[floor][k].vertex[1].y;
                        if (Math.Abs(diff) < thresh)
                        {
                            recRooms[floor][k].vertex[1] = new Vector2d(recRooms[floor][k].vertex[1].x, oriy);
                            recRooms[floor][k].vertex[2] = new Vector2d(recRooms[floor][k].vertex[2].x, oriy);
                            recRooms[floor][k].length += diff;
                            recRooms[floor][k].center += diff / 2.0 * posiy;
                        }
                    }
                }
            }
        }
    }
}
