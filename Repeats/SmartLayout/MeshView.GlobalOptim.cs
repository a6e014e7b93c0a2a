/*
 * Fits a floor's rectangular rooms to its boundary outline in two stages. GlobalOptim packs the
 * rooms into a vector of four values each: center x, center y, length (the y extent) and width
 * (the x extent). It turns the neighbor lists in neigbs into paired linear inequalities that keep
 * adjacent rooms touching within thresh, and passes them to the alglib BLEIC optimizer with
 * GlobalFunction as the callback that returns the objective and its AutoDiff gradient.
 * GlobalFuncValue reports nearly the same objective without a gradient, before and after the run.
 * FindGapOnBound reads the initialv values GlobalOptim leaves behind, so it must follow
 * GlobalOptim on the same floor; it then shifts, stretches and joins rooms so those listed in
 * bdInds sit flush on the boundary edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Tao.Platform.Windows;
using Tao.OpenGl;
using MyGeometry;
using MyMesh;
using ClipperLib;
using AutoDiff;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Optimizes the positions and sizes of all rooms on the given floor. When tag is true, the
        /// room named Stair is also held within thresh of its starting center and size. Needs
        /// recRooms, neigbs, bounds and bdOptInds already filled for this floor.
        /// </summary>
        public void GlobalOptim(int floor, bool tag)//0表示不用固定stair，1表示固定
        {
            #region initialization,定义变量和初始化变量

            int i, j, ind, m0;
            int stairInd = -1;
            double boundLenX, boundLenY;
            double[] midpt = new double[2];
            double[] vertex = new double[2];
            List<double[]> constrs = new List<double[]>();
            List<int> ct_le = new List<int>();
            // GlobalFunction and GlobalFuncValue receive only the variable vector, so currentFloor
            // tells them which floor's rooms and outline to read.
            currentFloor = floor;
            // Room i owns slots i*4 to i*4+3: center x, center y, length and width. Three rooms
            // give m0 = 12. Each constraint row has m0+1 entries, and the last entry is the
            // right-hand side.
            m0 = recRooms[floor].Count * 4;
            // initialv keeps the values from before the optimization. GlobalFunction and
            // GlobalFuncValue use it to pick the aspect ratio, and FindGapOnBound uses it to pick
            // which side of a room faces an edge.
            initialv = new double[m0];

            List<int>[] neigb;
            double[,] matrix;
            int[] ct;
            double[] bndl;
            double[] bndu;

            double wX, wY, wZ;
            double obj_init;
            alglib.minbleicstate state;
            alglib.minbleicreport rep;
            double epsg = 0.000001;
            double epsf = 0.000001;
            double[] X;
            double obj_final;

            Vector2d a;
            a = bounds[floor][0] - bounds[floor][1];
            boundLenX = a.Length();
            a = bounds[floor][0] - bounds[floor][bounds[floor].Count - 1];
            boundLenY = a.Length();

            for (i = 0; i < recRooms[floor].Count; i++)
            {
                // If several rooms carry this exact name, the last one wins.
                if (string.Compare(recRooms[floor][i].name, "Stair") == 0)
                    stairInd = i;
                initialv[i * 4] = recRooms[floor][i].center.x;
                initialv[i * 4 + 1] = recRooms[floor][i].center.y;
                initialv[i * 4 + 2] = recRooms[floor][i].length;
                initialv[i * 4 + 3] = recRooms[floor][i].width;

                neigb = new List<int>[4];
                // neigbs holds four lists per room of this floor, at i*4 to i*4+3, in the order
                // the four loops below read them.
                neigb[0] = neigbs[i * 4];//left_neigbs;
                neigb[1] = neigbs[i * 4 + 1];//right_neigbs;
                neigb[2] = neigbs[i * 4 + 2];//bot_neigbs;
                neigb[3] = neigbs[i * 4 + 3];//up_neigbs;

                #region constraints of room and its neighbors(left,right,bottom,up)

                // Two rows per neighbor n in this list bound x_n - x_i - (w_i + w_n)/2 between
                // -thresh and thresh. This places n's center half the two widths to the right of
                // i, so the facing sides meet. Example: x_i 2, w_i 4, x_n 5, w_n 2 give 5 - 2 - 3
                // = 0, with both sides at x 4.
                for (j = 0; j < neigb[0].Count; j++)//left
                {
                    constrs.Add(new double[m0 + 1]);
                    ind = constrs.Count - 1;
                    constrs[ind][i * 4] = -1;
                    constrs[ind][neigb[0][j] * 4] = 1;
                    constrs[ind][i * 4 + 3] = -0.5;
                    constrs[ind][neigb[0][j] * 4 + 3] = -0.5;
                    constrs[ind][m0] = thresh;
                    // In alglib's convention, a ct of -1 makes the row a less-or-equal bound on
                    // its last entry and +1 a greater-or-equal bound. The pair therefore forms a
                    // band 2*thresh wide.
                    ct_le.Add(-1);

                    constrs.Add(new double[m0 + 1]);
                    ind = constrs.Count - 1;
                    constrs[ind][i * 4] = -1;
                    constrs[ind][neigb[0][j] * 4] = 1;
                    constrs[ind][i * 4 + 3] = -0.5;
                    constrs[ind][neigb[0][j] * 4 + 3] = -0.5;
                    constrs[ind][m0] = -thresh;
                    ct_le.Add(1);
                }
                // Mirror image of the block above: x_i - x_n - (w_i + w_n)/2 is held within plus
                // or minus thresh, which puts the neighbor against i's left side.
                for (j = 0; j < neigb[1].Count; j++)//right
                {
                    constrs.Add(new double[m0 + 1]);
                    ind = constrs.Count - 1;
                    constrs[ind][i * 4] = 1;
                    constrs[ind][neigb[1][j] * 4] = -1;
                    constrs[ind][i * 4 + 3] = -0.5;
                    constrs[ind][neigb[1][j] * 4 + 3] = -0.5;
                    constrs[ind][m0] = thresh;
                    ct_le.Add(-1);

                    constrs.Add(new double[m0 + 1]);
                    ind = constrs.Count - 1;
                    constrs[ind][i * 4] = 1;
                    constrs[ind][neigb[1][j] * 4] = -1;
                    constrs[ind][i * 4 + 3] = -0.5;
                    constrs[ind][neigb[1][j] * 4 + 3] = -0.5;
                    constrs[ind][m0] = -thresh;
                    ct_le.Add(1);
                }
                // Same pattern on the y axis, using lengths. y_n - y_i - (l_i + l_n)/2 within plus
                // or minus thresh puts the neighbor directly above i, touching it.
                for (j = 0; j < neigb[2].Count; j++)//bottom
                {
                    constrs.Add(new double[m0 + 1]);
                    ind = constrs.Count - 1;
                    constrs[ind][i * 4 + 1] = -1;
                    constrs[ind][neigb[2][j] * 4 + 1] = 1;
                    constrs[ind][i * 4 + 2] = -0.5;
                    constrs[ind][neigb[2][j] * 4 + 2] = -0.5;
                    constrs[ind][m0] = thresh;
                    ct_le.Add(-1);

                    constrs.Add(new double[m0 + 1]);
                    ind = constrs.Count - 1;
                    constrs[ind][i * 4 + 1] = -1;
                    constrs[ind][neigb[2][j] * 4 + 1] = 1;
                    constrs[ind][i * 4 + 2] = -0.5;
                    constrs[ind][neigb[2][j] * 4 + 2] = -0.5;
                    constrs[ind][m0] = -thresh;
                    ct_le.Add(1);
                }
                // Mirror of the bottom case: the neighbor is held directly below i, touching it.
                for (j = 0; j < neigb[3].Count; j++)//up
                {
                    constrs.Add(new double[m0 + 1]);
                    ind = constrs.Count - 1;
                    constrs[ind][i * 4 + 1] = 1;
                    constrs[ind][neigb[3][j] * 4 + 1] = -1;
                    constrs[ind][i * 4 + 2] = -0.5;
                    constrs[ind][neigb[3][j] * 4 + 2] = -0.5;
                    constrs[ind][m0] = thresh;
                    ct_le.Add(-1);

                    constrs.Add(new double[m0 + 1]);
                    ind = constrs.Count - 1;
                    constrs[ind][i * 4 + 1] = 1;
                    constrs[ind][neigb[3][j] * 4 + 1] = -1;
                    constrs[ind][i * 4 + 2] = -0.5;
                    constrs[ind][neigb[3][j] * 4 + 2] = -0.5;
                    constrs[ind][m0] = -thresh;
                    ct_le.Add(1);
                }
                #endregion
            }
            // Every room gets the rows length >= minLenOfWall and width >= minLenOfWall. They are
            // part of the linear system passed to minbleicsetlc.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                #region constraints of length and width of room >= minimum length of wall
                constrs.Add(new double [m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][i * 4 + 2] = 1;
                constrs[ind][m0] = minLenOfWall;
                ct_le.Add(1);

                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][i * 4 + 3] = 1;
                constrs[ind][m0] = minLenOfWall;
                ct_le.Add(1);
                #endregion
            }
            // Eight rows box each of the stair's four variables into start minus thresh to start
            // plus thresh. The rows come in mixed order, but each variable gets exactly one upper
            // and one lower bound.
            if (tag == true)//if set to be true, that means retain position variables of stair unchanged
            {
                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][stairInd * 4] = 1;
                constrs[ind][m0] = initialv[stairInd * 4] + thresh;
                ct_le.Add(-1);

                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][stairInd * 4 + 1] = 1;
                constrs[ind][m0] = initialv[stairInd * 4 + 1] - thresh;
                ct_le.Add(1);

                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][stairInd * 4 + 2] = 1;
                constrs[ind][m0] = initialv[stairInd * 4 + 2] + thresh;
                ct_le.Add(-1);

                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][stairInd * 4 + 3] = 1;
                constrs[ind][m0] = initialv[stairInd * 4 + 3] - thresh;
                ct_le.Add(1);

                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][stairInd * 4] = 1;
                constrs[ind][m0] = initialv[stairInd * 4] - thresh;
                ct_le.Add(1);

                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][stairInd * 4 + 1] = 1;
                constrs[ind][m0] = initialv[stairInd * 4 + 1] + thresh;
                ct_le.Add(-1);

                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][stairInd * 4 + 2] = 1;
                constrs[ind][m0] = initialv[stairInd * 4 + 2] - thresh;
                ct_le.Add(1);

                constrs.Add(new double[m0 + 1]);
                ind = constrs.Count - 1;
                constrs[ind][stairInd * 4 + 3] = 1;
                constrs[ind][m0] = initialv[stairInd * 4 + 3] + thresh;
                ct_le.Add(-1);
            }

            // alglib takes the constraints as one dense array of K rows by m0+1 columns, so the
            // jagged rows are copied in. Every row has length m0+1, so each cell is filled.
            ct = ct_le.ToArray();
            matrix = new double[constrs.Count, m0 + 1];
            for (i = 0; i < constrs.Count; i++)
                for (j = 0; j < constrs[i].Length; j++)
                    matrix[i, j] = constrs[i][j];

            bndl = new double[m0];
            bndu = new double[m0];
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                bndl[i * 4 + 2] = Math.Min(minLenOfWall, recRooms[floor][i].length);
                bndl[i * 4 + 3] = Math.Min(minLenOfWall, recRooms[floor][i].width);
                bndu[i * 4 + 2] = Math.Min(boundLenX, boundLenY);
                bndu[i * 4 + 3] = Math.Min(boundLenX, boundLenY);
            }
            // Objective at the starting layout, printed to compare with the value after the run.
            obj_init = GlobalFuncValue(initialv); Console.WriteLine("{0}: {1}", "The objective function values is", obj_init);
            // The inner stopping test receives 1e-9 in its first slot and zero in the other two.
            // The outer test receives 1e-6 in both slots.
            wX = 0.000000001;
            wY = 0;
            wZ = 0;
            X = initialv;
            alglib.minbleiccreate(X, out state);
            alglib.minbleicsetlc(state, matrix, ct);
            alglib.minbleicsetinnercond(state, wX, wY, wZ);
            alglib.minbleicsetoutercond(state, epsg, epsf);
            // The optimizer calls GlobalFunction repeatedly with trial vectors, and each call must
            // fill both func and grad. The two nulls pass no progress callback and no user object.
            alglib.minbleicoptimize(state, GlobalFunction, null, null);
            alglib.minbleicresults(state, out X, out rep);
            Console.WriteLine("{0}", rep.terminationtype);
            Console.WriteLine("{0}", alglib.ap.format(X, 2));
            obj_final = GlobalFuncValue(X); Console.WriteLine("{0}: {1}", "The objective function values is", obj_final);

            // Writes the solution back and rebuilds the corners counterclockwise from the bottom
            // right: vertex 0 (right, bottom), 1 (right, top), 2 (left, top), 3 (left, bottom).
            // Width spans x and length spans y. FindGapOnBound relies on this order. Example:
            // center (2, 3), width 4 and length 2 give corners (4,2), (4,4), (0,4), (0,2).
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                recRooms[floor][i].center.x = X[i * 4];
                recRooms[floor][i].center.y = X[i * 4 + 1];
                recRooms[floor][i].length = X[i * 4 + 2];
                recRooms[floor][i].width = X[i * 4 + 3];
                double halfwidth, halflength;
                halfwidth = recRooms[floor][i].width / 2;
                halflength = recRooms[floor][i].length / 2;
                recRooms[floor][i].vertex = new List<Vector2d>();
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[0] = new Vector2d(recRooms[floor][i].center.x + halfwidth, recRooms[floor][i].center.y - halflength);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[1] = new Vector2d(recRooms[floor][i].center.x + halfwidth, recRooms[floor][i].center.y + halflength);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[2] = new Vector2d(recRooms[floor][i].center.x - halfwidth, recRooms[floor][i].center.y + halflength);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[3] = new Vector2d(recRooms[floor][i].center.x - halfwidth, recRooms[floor][i].center.y - halflength);
            }
            // Unless LayoutInd is 5, the wall, cuboid and door lists are replaced with empty ones,
            // so they have to be built again from the new rooms.
            if (LayoutInd != 5)
            {
                walls = new List<List<Wall>>();
                cuboids = new List<List<Cuboid>>();
                doors = new List<List<Door>>();
            }

            #endregion
        }
        /// <summary>
        /// Gradient callback for minbleicoptimize: it puts the objective at variables into func and
        /// writes its gradient into grad. The value is summed directly in doubles while a matching
        /// AutoDiff term tree, objTd, is built over fresh Variables, and the gradient comes from
        /// differentiating that tree at the same point. Every part added to func therefore needs a
        /// matching part in objTd, or the gradient will disagree with the value.
        /// </summary>
        public void GlobalFunction(double[] variables, ref double func, double[] grad, object obj)
        {
            #region parameters and variables

            int i, j, k, ind, ind0, ind1;
            int extrLenNum = 0;
            double edgeLen, pr;
            double area = 0, obj1 = 0, obj2 = 0;

            #region weights,given a random setting, need to determine the best,and need to investigate how to calculate the weights in advance approximitely
            double w1 = 1;
            double w2 = 1;
            double w3 = 1;
            double w4 = 1;

            AutoDiff.Term objTd = 0;
            AutoDiff.Term temp;
            AutoDiff.Term areaTd = 0;
            AutoDiff.Term obj1Td = 0;
            AutoDiff.Term obj2Td = 0;
            AutoDiff.Term extrLenNumTd = 0;
            AutoDiff.Term vtd;

            // One AutoDiff variable per slot, in the same i*4 layout. They get values only when
            // Differentiate binds them to variables at the end.
            AutoDiff.Variable[] vars = new AutoDiff.Variable[variables.Length];
            for (i = 0; i < variables.Length; i++)
                vars[i] = new AutoDiff.Variable();
            #endregion

            func = 0;

            #endregion
            #region compute objective value

            #region area

            // Area term per room: (length*width*100 - area*100)^2. Scaling by 100 before squaring
            // multiplies this term's weight by 10000. Example: length 3, width 4 and target 10
            // give (1200 - 1000)^2 = 40000.
            for (i = 0; i < recRooms[currentFloor].Count; i++)
            {
                func = func + w1 * Math.Pow(variables[i * 4 + 2]
                    * variables[i * 4 + 3] * 100 - recRooms[currentFloor][i].area * 100, 2);
                objTd += w1 * TermBuilder.Power(vars[i * 4 + 2] * vars[i * 4 + 3] * 100 - recRooms[currentFloor][i].area * 100, 2);

                area = area + variables[i * 4 + 2] * variables[i * 4 + 3] * 100;

                areaTd = vars[i * 4 + 2] * vars[i * 4 + 3] * 100;

                // Aspect term that pulls each room toward a square. The ratio is the dimension
                // that started smaller over the one that started larger; because the choice is
                // fixed by initialv and not by the trial values, the branch never flips during a
                // run. Example: start length 3 and width 5 select length/width, and at 3 and 4 the
                // term adds (0.75 - 1)^2 = 0.0625.
                if (initialv[i * 4 + 2] < initialv[i * 4 + 3])//从长方形变成动态差不多是正方形
                {
                    obj1 = obj1 + Math.Pow(variables[i * 4 + 2] / variables[i * 4 + 3] - 1, 2);
                    obj1Td += TermBuilder.Power(vars[i * 4 + 2] / vars[i * 4 + 3] - 1, 2);
                }

                else
                {
                    obj1 = obj1 + Math.Pow(variables[i * 4 + 3] / variables[i * 4 + 2] - 1, 2);
                    obj1Td += TermBuilder.Power(vars[i * 4 + 3] / vars[i * 4 + 2] - 1, 2);
                }
            }


            pr = PolygonArea(bounds[currentFloor]);
            obj2 = Math.Pow(area - pr, 2);
            temp = TermBuilder.Power(areaTd - pr, 2);
            #endregion

            //area of whole apartment should close to its boundary's area       

            #region blocks number: 100,32,16,8,4,2,1
            func = func + w3 * obj1;
            // The aspect sum enters both the value and the gradient with weight w3.
            objTd += w3 * obj1Td;

            // For each length and width, PutRods splits the value over the sizes in blocks and
            // returns counts that are read from num[1] onward. adjarea rebuilds the dimension from
            // those counts. A dimension whose rebuilt value differs from its true value by more
            // than wallThickness adds one to extrLenNum.
            for (i = 0; i < recRooms[currentFloor].Count; i++)
            {
                for (int l = 2; l < 4; l++)//长宽入墙数尽可能少，相当于长宽尽量取墙厚的整数倍
                {
                    int[] num = PutRods(blocks, variables[i * 4 + l]);

                    double adjarea = 0;
                    AutoDiff.Term adjareaTd = 0;
                    for (j = 0; j < blocks.Length; j++)
                    {
                        adjarea = adjarea + blocks[j] * num[j + 1];
                        adjareaTd = adjareaTd + blocks[j] * num[j + 1];
                    }
                    if (Math.Pow(adjarea - variables[i * 4 + l], 2) > Math.Pow(wallThickness, 2))
                    {
                        extrLenNum++;//the number of length which extra to the wall's thickness,

                        // extrLenNumTd sums only constants, so this count raises func but
                        // contributes nothing to the gradient; the optimizer sees this part as
                        // flat.
                        extrLenNumTd = extrLenNumTd + 1;
                    }
                }
            }

            #endregion

            #region boundary

            func = func + w4 * extrLenNum;
            objTd += w4 * extrLenNumTd;

            // Boundary term per edge k of the floor outline. An edge whose two ends differ in x by
            // less than thresh is treated as vertical, and any other edge as horizontal.
            // bdOptInds[k] lists the rooms laid along that edge and must hold at least one index.
            for (k = 0; k < bounds[currentFloor].Count; k++)
            {
                double sa = 0;
                vtd = 0;
                edgeLen = (bounds[currentFloor][k] - bounds[currentFloor][(k + 1) % bounds[currentFloor].Count]).Length();
                if (Math.Abs(bounds[currentFloor][k].x - bounds[currentFloor][(k + 1) % bounds[currentFloor].Count].x) < thresh)
                    ind1 = 0;//垂直
                else ind1 = 1;//水平

                // The successive center differences telescope to the last listed center minus the
                // first, measured along the edge direction (y for a vertical edge, x for a
                // horizontal one).
                for (j = 1; j < bdOptInds[k].Count; j++)
                {
                    ind = bdOptInds[k][j];
                    ind0 = bdOptInds[k][j - 1];
                    if (ind1 == 0)
                    {
                        sa = sa + variables[ind * 4 + 1] - variables[ind0 * 4 + 1];
                        vtd = vtd + vars[ind * 4 + 1] - vars[ind0 * 4 + 1];
                    }
                    else
                    {
                        sa = sa + variables[ind * 4] - variables[ind0 * 4];
                        vtd = vtd + vars[ind * 4] - vars[ind0 * 4];
                    }
                }


                // Adding half of the first and half of the last room's extent along the edge turns
                // the center-to-center span into the span from outer side to outer side. Example:
                // edge length 10, first room center y 2 with length 4, last room center y 7 with
                // length 6 give 5 + 2 + 3 = 10, so there is no penalty. A single listed room
                // contributes its full extent.
                ind = bdOptInds[k][0];
                ind0 = bdOptInds[k][bdOptInds[k].Count - 1];
                if (ind1 == 0)
                {
                    sa = sa + 1.0 / 2 * variables[ind * 4 + 2] + 1.0 / 2 * variables[ind0 * 4 + 2];//filling up the (edgeLen-sa)
                    vtd = vtd + 1.0 / 2 * vars[ind * 4 + 2] + 1.0 / 2 * vars[ind0 * 4 + 2];
                }

                else
                {
                    sa = sa + 1.0 / 2 * variables[ind * 4 + 3] + 1.0 / 2 * variables[ind0 * 4 + 3];//filling up the (edgeLen-sa)
                    vtd = vtd + 1.0 / 2 * vars[ind * 4 + 3] + 1.0 / 2 * vars[ind0 * 4 + 3];
                }

                // Squared difference between the covered span and the edge length, with weight w2.
                func = func + w2 * Math.Pow(sa - edgeLen, 2);//making boundary solider
                objTd += w2 * TermBuilder.Power(vtd - edgeLen, 2);
            }
            #endregion
            #endregion

            // Differentiate evaluates the gradient of objTd with vars bound to variables. The
            // gradient must be copied into the caller's grad array, because assigning a new array
            // to the parameter would not reach alglib.
            double[] gradient = TermUtils.Differentiate(objTd, vars, variables);
            Array.Copy(gradient, grad, gradient.Length);
        }
        /// <summary>
        /// Evaluates the objective without a gradient; GlobalOptim uses it for the before and after
        /// printouts. With all weights at 1, it adds the same area, aspect, block-count and
        /// boundary parts as GlobalFunction's func, except that counting of a room's dimensions
        /// stops at the first negative one.
        /// </summary>
        public double GlobalFuncValue(double[] variables)
        {
            #region parameters and variables

            int i, j, k, ind, ind0, ind1;
            int extrLenNum = 0;
            double edgeLen, pr;
            double obj, obj1 = 0, obj2 = 0, obj4 = 0;
            double area, areaTd = 0;

            #region weights,given a random setting, need to determine the best,and need to investigate how to calculate the weights in advance approximitely
            double w1 = 1;
            double w2 = 1;
            double w3 = 1;
            double w4 = 1;
            #endregion

            #endregion
            #region compute objective value

            #region area
            area = 0;
            for (i = 0; i < recRooms[currentFloor].Count; i++)
            {
                area = area + Math.Pow(variables[i * 4 + 2] * variables[i * 4 + 3] * 100 - recRooms[currentFloor][i].area * 100, 2);
                areaTd = areaTd + variables[i * 4 + 2] * variables[i * 4 + 3] * 100;
                if (initialv[i * 4 + 2] < initialv[i * 4 + 3])//从长方形变成动态差不多是正方形
                    obj1 = obj1 + Math.Pow(variables[i * 4 + 2] / variables[i * 4 + 3] - 1, 2);
                else
                    obj1 = obj1 + Math.Pow(variables[i * 4 + 3] / variables[i * 4 + 2] - 1, 2);
            }

            pr = PolygonArea(bounds[currentFloor]) * 100;
            obj2 = Math.Pow(areaTd - pr, 2);
            #endregion
            #region blocks number: 100,32,16,8,4,2,1

            for (i = 0; i < recRooms[currentFloor].Count; i++)
            {
                for (int l = 2; l < 4; l++)//长宽入墙数尽可能少，相当于长宽尽量取墙厚的整数倍
                {
                    // A negative dimension is never passed to PutRods. The break skips it and,
                    // when it is the length, skips the width as well.
                    if (variables[i * 4 + l] < 0)
                    {
                        break;
                    }
                    int[] num = PutRods(blocks, variables[i * 4 + l]);

                    double adjarea = 0;
                    AutoDiff.Term adjareaTd = 0;
                    for (j = 0; j < blocks.Length; j++) adjarea = adjarea + blocks[j] * num[j + 1];
                    if (Math.Pow(adjarea - variables[i * 4 + l], 2) > Math.Pow(wallThickness, 2))
                        extrLenNum++;
                }
            }

            #endregion
            #region boundary

            // Same boundary sum as in GlobalFunction: telescoped center span plus half the end
            // rooms' extents, compared with the edge length.
            for (k = 0; k < bounds[currentFloor].Count; k++)
            {
                double sa = 0;
                edgeLen = (bounds[currentFloor][k] - bounds[currentFloor][(k + 1) % bounds[currentFloor].Count]).Length();
                if (Math.Abs(bounds[currentFloor][k].x - bounds[currentFloor][(k + 1) % bounds[currentFloor].Count].x) < thresh)
                    ind1 = 0;//垂直
                else ind1 = 1;//水平

                for (j = 1; j < bdOptInds[k].Count; j++)
                {
                    ind = bdOptInds[k][j];
                    ind0 = bdOptInds[k][j - 1];
                    if (ind1 == 0) sa = sa + variables[ind * 4 + 1] - variables[ind0 * 4 + 1];
                    else sa = sa + variables[ind * 4] - variables[ind0 * 4];
                }

                ind = bdOptInds[k][0];
                ind0 = bdOptInds[k][bdOptInds[k].Count - 1];
                if (ind1 == 0) sa = sa + 1.0 / 2 * variables[ind * 4 + 2] + 1.0 / 2 * variables[ind0 * 4 + 2];//filling up the (edgeLen-sa)
                else sa = sa + 1.0 / 2 * variables[ind * 4 + 3] + 1.0 / 2 * variables[ind0 * 4 + 3];

                obj4 = obj4 + Math.Pow(sa - edgeLen, 2);
            }
            #endregion
            #endregion
            #region objective function
            // Here w3 scales extrLenNum and w4 scales obj1, while GlobalFunction pairs them the
            // other way round, so changing either weight makes the two objectives differ.
            obj = w1 * area + w2 * obj4 + w3 * extrLenNum + w4 * obj1;
            return obj;
            #endregion
        }
        /// <summary>
        /// Snaps the floor's rooms onto the boundary in four passes. The first shifts the whole
        /// layout so the first Stair room found on an edge sits on it; the second moves each listed
        /// room onto its edge; the third moves or stretches rooms that still miss; the fourth
        /// closes gaps between consecutive rooms on an edge. bdInds[i] holds the rooms on the edge
        /// from bounds[floor][i] to the next vertex.
        /// </summary>
        public void FindGapOnBound(int floor)
        {
            #region parameter or variables
            int i, j, floor1, ind, ind0;
            double minx, miny, maxx, maxy;
            // This local thresh hides the field of the same name in the snapping passes. The
            // gap-closing pass uses this.thresh explicitly.
            double thresh = 0.000001;//自己设定阈值，判断写在bounds上的gap的大小,threshhold of gap to the boundary
            double a;
            bool flag = false;
            Vector2d translation = new Vector2d();
            #endregion

            #region finding the point on boundary at which there is gap
            minx = double.MaxValue;
            miny = double.MaxValue;
            maxx = double.MinValue;
            maxy = double.MinValue;
            for (i = 0; i < bounds[floor].Count; i++)
            {
                if (bounds[floor][i].x < minx) minx = bounds[floor][i].x;
                if (bounds[floor][i].y < miny) miny = bounds[floor][i].y;
                if (bounds[floor][i].x > maxx) maxx = bounds[floor][i].x;
                if (bounds[floor][i].y > maxy) maxy = bounds[floor][i].y;
            }

            // Edges are searched in order; at the first room named Stair, flag is set and both
            // loops end.
            for (i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh) floor1 = 0;//垂直的边
                else floor1 = 1;
                for (j = 0; j < bdInds[i].Count(); j++)
                {
                    ind = bdInds[i][j];
                    if (recRooms[floor][ind].name == "Stair")
                    {
                        // For a vertical edge, the edge's x is compared with the stair's starting
                        // center x. An edge to its right is matched against the right side,
                        // vertex[0].x, and any other against the left side, vertex[3].x.
                        // Horizontal edges use y with the top, vertex[1].y, or the bottom,
                        // vertex[0].y. a is the signed move: an edge at x 10 and a right side at
                        // 9.6 give 0.4.
                        if (floor1 == 0)
                        {
                            if (bounds[floor][i].x > initialv[ind * 4]) a = bounds[floor][i].x - recRooms[floor][ind].vertex[0].x;
                            else a = bounds[floor][i].x - recRooms[floor][ind].vertex[3].x;
                            translation = new Vector2d(1, 0) * a;
                        }
                        else
                        {
                            if (bounds[floor][i].y > initialv[ind * 4 + 1]) a = bounds[floor][i].y - recRooms[floor][ind].vertex[1].y;
                            else a = bounds[floor][i].y - recRooms[floor][ind].vertex[0].y;
                            translation = new Vector2d(0, 1) * a;
                        }
                        flag = true;
                        break;
                    }
                }
                if (flag == true)
                {
                    break;
                }
            }

            // Every room moves by the same translation, so the relative placement the optimizer
            // found is kept.
            if (flag == true)
            {
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    // Centers are first recomputed from the corners (the midpoint of vertex 0 and
                    // 3 in x, and of vertex 0 and 1 in y), then corners and center shift together.
                    recRooms[floor][i].center = new Vector2d((recRooms[floor][i].vertex[0].x + recRooms[floor][i].vertex[3].x) / 2,
                        (recRooms[floor][i].vertex[0].y + recRooms[floor][i].vertex[1].y) / 2);
                    for (j = 0; j < recRooms[floor][i].vertex.Count; j++) recRooms[floor][i].vertex[j] += translation;
                    recRooms[floor][i].center += translation;
                }
            }

            // Second pass: each room listed on an edge has its center moved by the signed gap,
            // using the same side rule, so the matching side lands on the edge. Gaps up to thresh
            // are left alone. Only centers change here; the corners are still the old ones.
            for (i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh) floor1 = 0;//垂直的边
                else floor1 = 1;

                for (j = 0; j < bdInds[i].Count(); j++)
                {
                    ind = bdInds[i][j];
                    if (floor1 == 0)//垂直的边
                    {
                        if (bounds[floor][i].x > initialv[ind * 4]) ind0 = 1;
                        else ind0 = 0;
                        if (ind0 == 1)
                        {
                            a = bounds[floor][i].x - recRooms[floor][ind].vertex[0].x;
                            if (Math.Abs(a) > thresh) recRooms[floor][ind].center.x += a;
                        }
                        else
                        {
                            a = recRooms[floor][ind].vertex[3].x - bounds[floor][i].x;
                            if (Math.Abs(a) > thresh) recRooms[floor][ind].center.x -= a;
                        }
                    }
                    else
                    {
                        if (bounds[floor][i].y > initialv[ind * 4 + 1]) ind0 = 1;
                        else ind0 = 0;
                        if (ind0 == 1)
                        {
                            a = bounds[floor][i].y - recRooms[floor][ind].vertex[1].y;
                            if (Math.Abs(a) > thresh) recRooms[floor][ind].center.y += a;
                        }

                        else
                        {
                            a = recRooms[floor][ind].vertex[0].y - bounds[floor][i].y;
                            if (Math.Abs(a) > thresh) recRooms[floor][ind].center.y -= a;
                        }
                    }
                }
            }

            // ResetVertex runs on every room before the next pass reads corners again.
            for (i = 0; i < recRooms[floor].Count; i++) ResetVertex(floor, i);//for execution accuracy

            // Third pass: a room still off its edge by more than thresh is either moved or
            // stretched. It is stretched when the edge lies in the second half of the outline and
            // the room is also listed for the edge half an outline earlier. In that case the
            // center moves by a/2 and the size grows by a, so the opposite side stays put.
            for (i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh) floor1 = 0;//垂直的边
                else floor1 = 1;

                for (j = 0; j < bdInds[i].Count(); j++)
                {
                    ind = bdInds[i][j];
                    if (floor1 == 0)//垂直的边
                    {
                        if (bounds[floor][i].x > initialv[ind * 4]) ind0 = 1;
                        else ind0 = 0;
                        if (ind0 == 1)
                        {
                            a = bounds[floor][i].x - recRooms[floor][ind].vertex[0].x;
                            if (Math.Abs(a) > thresh)
                            {
                                if (i >= bounds[floor].Count / 2 && bdInds[i - bdInds.Length / 2].IndexOf(ind) != -1)
                                {
                                    // Example: a room spanning x 0 to 4 (center 2, width 4) with
                                    // the edge at x 5 gets a = 1 and becomes center 2.5, width 5,
                                    // spanning 0 to 5.
                                    recRooms[floor][ind].center.x += a / 2.0;
                                    recRooms[floor][ind].width += a;
                                }
                                else recRooms[floor][ind].center.x += a;
                            }
                        }
                        else
                        {
                            a = recRooms[floor][ind].vertex[3].x - bounds[floor][i].x;
                            if (Math.Abs(a) > thresh)
                            {
                                if (i >= bounds[floor].Count / 2 && bdInds[i - bdInds.Length / 2].IndexOf(ind) != -1)
                                {
                                    recRooms[floor][ind].center.x -= a / 2.0;
                                    recRooms[floor][ind].width += a;
                                }
                                else recRooms[floor][ind].center.x -= a;
                            }
                        }
                    }
                    else
                    {
                        if (bounds[floor][i].y > initialv[ind * 4 + 1]) ind0 = 1;
                        else ind0 = 0;
                        if (ind0 == 1)
                        {
                            a = bounds[floor][i].y - recRooms[floor][ind].vertex[1].y;
                            if (Math.Abs(a) > thresh)
                            {
                                if (i >= bounds[floor].Count / 2 && bdInds[i - bdInds.Length / 2].IndexOf(ind) != -1)
                                {
                                    recRooms[floor][ind].center.y += a / 2.0;
                                    recRooms[floor][ind].length += a;
                                }
                                else recRooms[floor][ind].center.y += a;
                            }
                        }
                        else
                        {
                            a = recRooms[floor][ind].vertex[0].y - bounds[floor][i].y;
                            if (Math.Abs(a) > thresh)
                            {
                                if (i >= bounds[floor].Count / 2 && bdInds[i - bdInds.Length / 2].IndexOf(ind) != -1)
                                {
                                    recRooms[floor][ind].center.y -= a / 2.0;
                                    recRooms[floor][ind].length += a;
                                }
                                else recRooms[floor][ind].center.y -= a;
                            }
                        }
                    }

                }
            }
            #endregion
            // Corners are refreshed again because the gap-closing pass compares the rooms' corners
            // directly.
            for (i = 0; i < recRooms[floor].Count; i++) ResetVertex(floor, i);//for execution accuracy
            #region fixing the overlaps
            // Closes gaps between consecutive rooms along an edge. A change happens only when the
            // earlier room in the list ends below, or to the left of, where the next one starts;
            // the gap a goes to the room whose target area exceeds its current length*width by
            // more.
            for (i = 0; i < bdInds.Length; i++)//overlaps existing between two rooms should be fixed caused by paralleling the edges of the region.
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < thresh) floor1 = 0;//垂直的边
                else floor1 = 1;

                // Each room is paired with the next in the list. The last room has no successor,
                // so the modulo never wraps.
                for (j = 0; j < bdInds[i].Count() - 1; j++)
                {
                    ind = bdInds[i][j];
                    ind0 = bdInds[i][(j + 1) % bdInds[i].Count];
                    if (floor1 == 0)//垂直的边
                    {
                        // On a vertical edge the rooms are stacked in y. A top and bottom closer
                        // than this.thresh count as joined.
                        if (Math.Abs(recRooms[floor][ind].vertex[1].y - recRooms[floor][ind0].vertex[0].y) < this.thresh) continue;
                        if (recRooms[floor][ind].vertex[1].y < recRooms[floor][ind0].vertex[0].y)
                        {
                            a = recRooms[floor][ind0].vertex[0].y - recRooms[floor][ind].vertex[1].y;
                            // Example: ind top 3.0 and ind0 bottom 3.4 give a = 0.4. ind has
                            // target 12 against 3*3.5 = 10.5, a shortfall of 1.5; ind0 has target
                            // 8 against 2*4, a shortfall of 0. So ind grows upward: length +0.4,
                            // center y +0.2.
                            if (recRooms[floor][ind].area - recRooms[floor][ind].length * recRooms[floor][ind].width
                                > recRooms[floor][ind0].area - recRooms[floor][ind0].length * recRooms[floor][ind0].width)
                            {
                                recRooms[floor][ind].center.y += 0.5 * a;
                                recRooms[floor][ind].length += a;
                                // Corners are edited directly here: ind's top pair (1 and 2) moves
                                // up to ind0's bottom.
                                recRooms[floor][ind].vertex[1] = new Vector2d(recRooms[floor][ind].vertex[1].x, recRooms[floor][ind0].vertex[0].y);
                                recRooms[floor][ind].vertex[2] = new Vector2d(recRooms[floor][ind].vertex[2].x, recRooms[floor][ind0].vertex[0].y);
                            }

                            else
                            {
                                recRooms[floor][ind0].center.y -= 0.5 * a;
                                recRooms[floor][ind0].length += a;
                                // ind0 grows downward instead: its bottom pair (0 and 3) moves
                                // down to ind's top.
                                recRooms[floor][ind0].vertex[0] = new Vector2d(recRooms[floor][ind0].vertex[0].x, recRooms[floor][ind].vertex[1].y);
                                recRooms[floor][ind0].vertex[3] = new Vector2d(recRooms[floor][ind0].vertex[3].x, recRooms[floor][ind].vertex[1].y);
                            }
                        }
                    }
                    else
                    {
                        // On a horizontal edge the rooms sit side by side in x. ind's right side,
                        // vertex[0].x, is compared with ind0's left side, vertex[3].x.
                        if (Math.Abs(recRooms[floor][ind].vertex[0].x - recRooms[floor][ind0].vertex[3].x) < this.thresh) continue;
                        if (recRooms[floor][ind].vertex[0].x < recRooms[floor][ind0].vertex[3].x)
                        {
                            a = recRooms[floor][ind0].vertex[3].x - recRooms[floor][ind].vertex[0].x;
                            // The same shortfall rule picks which room widens by a, with its
                            // center moving by a/2 toward the gap.
                            if (recRooms[floor][ind].area - recRooms[floor][ind].length * recRooms[floor][ind].width
                                > recRooms[floor][ind0].area - recRooms[floor][ind0].length * recRooms[floor][ind0].width)
                            {
                                recRooms[floor][ind].center.x += 0.5 * a;
                                recRooms[floor][ind].width += a;
                                // ind widens rightward: its right corners 0 and 1 move to ind0's
                                // left side.
                                recRooms[floor][ind].vertex[0] = new Vector2d(recRooms[floor][ind0].vertex[3].x, recRooms[floor][ind].vertex[0].y);
                                recRooms[floor][ind].vertex[1] = new Vector2d(recRooms[floor][ind0].vertex[3].x, recRooms[floor][ind].vertex[1].y);
                            }
                            else
                            {
                                recRooms[floor][ind0].center.x -= 0.5 * a;
                                recRooms[floor][ind0].width += a;
                                // ind0 widens leftward: its left corners 2 and 3 move to ind's
                                // right side.
                                recRooms[floor][ind0].vertex[2] = new Vector2d(recRooms[floor][ind].vertex[0].x, recRooms[floor][ind0].vertex[2].y);
                                recRooms[floor][ind0].vertex[3] = new Vector2d(recRooms[floor][ind].vertex[0].x, recRooms[floor][ind0].vertex[3].y);
                            }
                        }
                    }
                }
            }
            #endregion
        }
    }
}
