/*
 * Lays out the rectangular rooms of one floor by numerical optimization, then snaps them onto the
 * floor's boundary. GlobalOptim packs each room's center x, center y, length and width into one
 * vector, adds linear constraints that keep listed neighbours touching and sizes above a floor,
 * and hands the vector to ALGLIB's BLEIC minimizer with GlobalFunction as the value-and-gradient
 * callback. GlobalFuncValue evaluates the same objective without a gradient for logging. Both read
 * the shared fields currentFloor and initialv, which GlobalOptim sets before optimizing.
 * FindGapOnBound also reads initialv and the rebuilt vertices to shift the stair onto its edge,
 * push or stretch boundary rooms onto the edges and close gaps between consecutive rooms along
 * each edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;
using ClipperLib;
using AutoDiff;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {     
        /// <summary>
        /// Block sizes passed to PutRods; its three entries set how many terms the block-fit checks
        /// sum, with rods[k + 1] taken as the multiplier of blocks[k].
        /// </summary>
        public double[] blocks = new double[3];

        /// <summary>
        /// Returns only once a BLEIC pass reports a non-negative termination type, and the result
        /// is always true. Each pass rebuilds every constraint from the rooms' values, which stay
        /// unchanged until the loop ends, so only the tolerance differs between passes. When tag is
        /// set, the floor needs a room named exactly Stair, otherwise stairInd stays -1.
        /// </summary>
        public bool GlobalOptim(int floor, bool tag)
        {
            int i, j, k,stairInd=-1;
            double value, height, width;
            double[] start = new double[2], end = new double[2];
            List<double[]> list_Constraints = new List<double[]>();
            List<int> list_Types = new List<int>();
            List<int>[] neigb=new List<int>[4];
            double[,] arraygrr_constraints;
            int[] arrayui_Types;
            bool res = true;
            double thre = thresh;
            int tn=-3;
            double[] v = new double[1];
            // GlobalFunction and GlobalFuncValue take no floor argument and read currentFloor, so
            // it must be set before the first objective call.
            currentFloor = floor;
            while (tn < 0)
            {
                list_Constraints = new List<double[]>();
                list_Types = new List<int>();
                // Room i owns slots 4i to 4i+3, holding center x, center y, length and width;
                // width pairs with x and length with y in every constraint and in the vertex
                // rebuild. For example, room 2 starts at slot 8.
                k = recRooms[floor].Count * 4;//4 variables for each room
                // initialv is a field because GlobalFunction and GlobalFuncValue read it to pick
                // each room's shape ratio and FindGapOnBound reads its centers.
                initialv = new double[k];

                width = (bounds[floor][0] - bounds[floor][1]).Length();
                height = (bounds[floor][0] - bounds[floor][bounds[floor].Count - 1]).Length();
                //set constraints for neigbor
                for (i = 0; i < recRooms[floor].Count; i++)
                 {
                    if (String.Compare(recRooms[floor][i].name, "Stair") == 0)
                        stairInd = i;
                    initialv[i * 4] = recRooms[floor][i].center.x;
                    initialv[i * 4 + 1] = recRooms[floor][i].center.y;
                    initialv[i * 4 + 2] = recRooms[floor][i].length;
                    initialv[i * 4 + 3] = recRooms[floor][i].width;
                    // neigbs holds four neighbour lists per room at slots 4i to 4i+3, taken here
                    // in the order of the four loops below.
                    neigb[0] = neigbs[i * 4];
                    neigb[1] = neigbs[i * 4 + 1];
                    neigb[2] = neigbs[i * 4 + 2];
                    neigb[3] = neigbs[i * 4 + 3];
                    //left
                    for (j = 0; j < neigb[0].Count; j++)
                    {
                        // Each neighbour adds two rows whose last column is the right-hand side;
                        // type -1 makes a row at most that value and 1 at least. Together they
                        // give |x_n - x_i - (w_i + w_n)/2| <= thre, so the neighbour's center sits
                        // just past room i's larger-x side. Example: x_i = 2, w_i = 4, w_n = 2
                        // puts x_n within 5 ± thre.
                        list_Constraints.Add(new double[k + 1]);
                        value = list_Constraints.Count - 1;
                        list_Constraints[(int)value][i * 4] = -1;
                        list_Constraints[(int)value][neigb[0][j] * 4] = 1;
                        list_Constraints[(int)value][i * 4 + 3] = -0.5;
                        list_Constraints[(int)value][neigb[0][j] * 4 + 3] = -0.5;
                        list_Constraints[(int)value][k] = thre;
                        list_Types.Add(-1);

                        list_Constraints.Add(new double[k + 1]);
                        value = list_Constraints.Count - 1;
                        list_Constraints[(int)value][i * 4] = -1;
                        list_Constraints[(int)value][neigb[0][j] * 4] = 1;
                        list_Constraints[(int)value][i * 4 + 3] = -0.5;
                        list_Constraints[(int)value][neigb[0][j] * 4 + 3] = -0.5;
                        list_Constraints[(int)value][k] = -thre;
                        list_Types.Add(1);
                    }
                     //right
                    for (j = 0; j < neigb[1].Count; j++)
                    {
                        // Same pair with the center signs swapped: |x_i - x_n - (w_i + w_n)/2| <=
                        // thre, putting the neighbour against room i's smaller-x side.
                        list_Constraints.Add(new double[k + 1]);
                        value = list_Constraints.Count - 1;
                        list_Constraints[(int)value][i * 4] = 1;
                        list_Constraints[(int)value][neigb[1][j] * 4] = -1;
                        list_Constraints[(int)value][i * 4 + 3] = -0.5;
                        list_Constraints[(int)value][neigb[1][j] * 4 + 3] = -0.5;
                        list_Constraints[(int)value][k] = thre;
                        list_Types.Add(-1);

                        list_Constraints.Add(new double[k + 1]);
                        value = list_Constraints.Count - 1;
                        list_Constraints[(int)value][i * 4] = 1;
                        list_Constraints[(int)value][neigb[1][j] * 4] = -1;
                        list_Constraints[(int)value][i * 4 + 3] = -0.5;
                        list_Constraints[(int)value][neigb[1][j] * 4 + 3] = -0.5;
                        list_Constraints[(int)value][k] = -thre;
                        list_Types.Add(1);
                    }
                     //up
                    for (j = 0; j < neigb[2].Count; j++)
                    {
                        // The y pair uses center y and length: |y_n - y_i - (l_i + l_n)/2| <=
                        // thre, so the neighbour rests on room i's larger-y side.
                        list_Constraints.Add(new double[k + 1]);
                        value = list_Constraints.Count - 1;
                        list_Constraints[(int)value][i * 4 + 1] = -1;
                        list_Constraints[(int)value][neigb[2][j] * 4 + 1] = 1;
                        list_Constraints[(int)value][i * 4 + 2] = -0.5;
                        list_Constraints[(int)value][neigb[2][j] * 4 + 2] = -0.5;
                        list_Constraints[(int)value][k] = thre;
                        list_Types.Add(-1);

                        list_Constraints.Add(new double[k + 1]);
                        value = list_Constraints.Count - 1;
                        list_Constraints[(int)value][i * 4 + 1] = -1;
                        list_Constraints[(int)value][neigb[2][j] * 4 + 1] = 1;
                        list_Constraints[(int)value][i * 4 + 2] = -0.5;
                        list_Constraints[(int)value][neigb[2][j] * 4 + 2] = -0.5;
                        list_Constraints[(int)value][k] = -thre;
                        list_Types.Add(1);
                    }
                     //down
                    for (j = 0; j < neigb[3].Count; j++)
                    {
                        // Mirror of the previous pair, placing the neighbour against room i's
                        // smaller-y side within thre.
                        list_Constraints.Add(new double[k + 1]);
                        value = list_Constraints.Count - 1;
                        list_Constraints[(int)value][i * 4 + 1] = 1;
                        list_Constraints[(int)value][neigb[3][j] * 4 + 1] = -1;
                        list_Constraints[(int)value][i * 4 + 2] = -0.5;
                        list_Constraints[(int)value][neigb[3][j] * 4 + 2] = -0.5;
                        list_Constraints[(int)value][k] = thre;
                        list_Types.Add(-1);

                        list_Constraints.Add(new double[k + 1]);
                        value = list_Constraints.Count - 1;
                        list_Constraints[(int)value][i * 4 + 1] = 1;
                        list_Constraints[(int)value][neigb[3][j] * 4 + 1] = -1;
                        list_Constraints[(int)value][i * 4 + 2] = -0.5;
                        list_Constraints[(int)value][neigb[3][j] * 4 + 2] = -0.5;
                        list_Constraints[(int)value][k] = -thre;
                        list_Types.Add(1);
                    }
                }
                // Each length and width must stay at least the smaller of minLenOfWall and its
                // starting value, so a room already below minLenOfWall is not forced to grow.
                // Example: minLenOfWall 3 and a starting length 2.5 give length >= 2.5.
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][i * 4 + 2] = 1;
                    value = Math.Min(minLenOfWall, initialv[i * 4 + 2]);
                    list_Constraints[list_Constraints.Count - 1][k] = value;
                    list_Types.Add(1);
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][i * 4 + 3] = 1;
                    value = Math.Min(minLenOfWall, initialv[i * 4 + 3]);
                    list_Constraints[list_Constraints.Count - 1][k] = value;
                    list_Types.Add(1);
                }
                // When tag is set, the stair is held in place: each of x, y, length and width stays
                // within thre of its start value, with one row for each side.
                if (tag)
                {
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][stairInd * 4] = 1;
                    list_Constraints[(int)value][k] = initialv[stairInd * 4] + thre;
                    list_Types.Add(-1);
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][stairInd * 4 + 1] = 1;
                    list_Constraints[(int)value][k] = initialv[stairInd * 4 + 1] - thre;
                    list_Types.Add(1);
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][stairInd * 4 + 2] = 1;
                    list_Constraints[(int)value][k] = initialv[stairInd * 4 + 2] + thre;
                    list_Types.Add(-1);
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][stairInd * 4 + 3] = 1;
                    list_Constraints[(int)value][k] = initialv[stairInd * 4 + 3] - thre;
                    list_Types.Add(1);
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][stairInd * 4] = 1;
                    list_Constraints[(int)value][k] = initialv[stairInd * 4] - thre;
                    list_Types.Add(1);
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][stairInd * 4 + 1] = 1;
                    list_Constraints[(int)value][k] = initialv[stairInd * 4 + 1] + thre;
                    list_Types.Add(-1);
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][stairInd * 4 + 2] = 1;
                    list_Constraints[(int)value][k] = initialv[stairInd * 4 + 2] - thre;
                    list_Types.Add(1);
                    list_Constraints.Add(new double[k + 1]);
                    value = list_Constraints.Count - 1;
                    list_Constraints[(int)value][stairInd * 4 + 3] = 1;
                    list_Constraints[(int)value][k] = initialv[stairInd * 4 + 3] + thre;
                    list_Types.Add(-1);
                }

                // ALGLIB takes a dense matrix whose last of k + 1 columns is the right-hand side,
                // so the rows are copied out of the list; every row was created with k + 1
                // entries, so each cell is filled.
                arrayui_Types = list_Types.ToArray();
                arraygrr_constraints = new double[list_Constraints.Count, k + 1];

                i = 0;

                while (i < list_Constraints.Count)
                {
                    for (j = 0; j < list_Constraints[i].Length; j++)
                        arraygrr_constraints[i, j] = list_Constraints[i][j];
                    i++;
                }
                start = new double[k];
                end = new double[k];
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    start[i * 4 + 2] = Math.Min(minLenOfWall, recRooms[floor][i].length);
                    start[i * 4 + 3] = Math.Min(minLenOfWall, recRooms[floor][i].width);
                    end[i * 4 + 2] = Math.Min(width, height);
                    end[i * 4 + 3] = Math.Min(width, height);
                }

                value = GlobalFuncValue(initialv);
                System.Console.WriteLine("{0}: {1}", "The objective function values is", value);
                double epsg = 0.000000001;
                double epsf = 0;
                double epsx = 0;
                double epsi = 0.000001;
                double epso = 0.000001;
                // The optimizer starts from a copy, so initialv keeps the pre-optimization values
                // while v receives the result.
                v = new double[initialv.Length];
                for (int l = 0; l < initialv.Length; l++)
                    v[l] = initialv[l];
                alglib.minbleicstate state;
                alglib.minbleicreport rep;
                alglib.minbleiccreate(v, out state);
                alglib.minbleicsetlc(state, arraygrr_constraints, arrayui_Types);
                alglib.minbleicsetinnercond(state, epsg, epsf, epsx);
                alglib.minbleicsetoutercond(state, epsi, epso);

                // GlobalFunction matches ALGLIB's callback for a value with gradient and must set
                // func and fill grad at the point it is given; the two nulls are the report
                // callback and the object passed back to it, which GlobalFunction does not read.
                alglib.minbleicoptimize(state, GlobalFunction, null, null);

                alglib.minbleicresults(state, out v, out rep);
                System.Console.WriteLine("{0}", rep.terminationtype);
                System.Console.WriteLine("{0}", alglib.ap.format(v, 2));
                // A negative termination type marks a failed pass, such as inconsistent
                // constraints; the loop then repeats with thre raised by 0.01, so 0.05 becomes
                // 0.06, then 0.07, loosening the contact rows until a pass succeeds.
                tn = rep.terminationtype;
                thre = thre+10.0e-3;
            }
            


            value = GlobalFuncValue(v);
            System.Console.WriteLine("{0}: {1}", "The objective function values is", value);
            // The corners are rebuilt counterclockwise from the center, with width spanning x and
            // length spanning y; the locals height and width hold half the room's width and half
            // its length. Example: center (5, 3), width 4, length 2 give (7, 2), (7, 4), (3, 4),
            // (3, 2), so vertices 0 and 1 form the larger-x side and vertices 0 and 3 the
            // smaller-y side.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                recRooms[floor][i].center.x = v[i * 4];
                recRooms[floor][i].center.y = v[i * 4 + 1];
                recRooms[floor][i].length = v[i * 4 + 2];
                recRooms[floor][i].width = v[i * 4 + 3];
                height = recRooms[floor][i].width / 2;
                width = recRooms[floor][i].length / 2;
                recRooms[floor][i].vertex = new List<Vector2d>();
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[0] = new Vector2d(recRooms[floor][i].center.x + height, recRooms[floor][i].center.y - width);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[1] = new Vector2d(recRooms[floor][i].center.x + height, recRooms[floor][i].center.y + width);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[2] = new Vector2d(recRooms[floor][i].center.x - height, recRooms[floor][i].center.y + width);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[3] = new Vector2d(recRooms[floor][i].center.x - height, recRooms[floor][i].center.y - width);
            }
            // Walls, cuboids and doors are replaced with empty lists once the rooms move; nothing
            // in this method refills them.
            walls = new List<List<Wall>>();
            cuboids = new List<List<Cuboid>>();
            doors = new List<List<Door>>();
            return res;
        }
        /// <summary>
        /// Computes the objective twice in step: as a double into func and as an AutoDiff Term in
        /// func_eval over the Variable array x, which is differentiated at the given point to fill
        /// grad. A change to one form must be made in the other, or the optimizer follows the
        /// gradient of a different function. The sum has four parts: area fit, shape ratio, a count
        /// of sizes the blocks fit poorly, and how well room chains span each boundary edge.
        /// </summary>
        public void GlobalFunction(double[] variables, ref double func, double[] grad, object obj)
        {
            int i,j,k,marc;
            int num_condition=0;
            double len, temp;
            double targ = 0;
            double targ_var = 0;
            double var_sum = 0, area_sum;
            double weig_targ = 1,weig_max=1,weig_cond=1,weig_shape=1;
            Term func_eval = 0;
            Term func_deri;
            Term condition = 0;
            Term shape_ratio = 0;
            Term var_sum_temp=0;
            Term area_temp = 0;
            Term area_sum_temp = 0;
            Term shape_temp = 0;


            Variable[] x = new Variable[variables.Length];
            for(i = 0; i < variables.Length; i++)
             x[i] = new Variable();
            func = 0;
            for (i = 0; i < recRooms[currentFloor].Count; i++)
            {
                // Area fit with areas scaled by 100. Example: length 3, width 4 and target 11 give
                // (1200 - 1100)^2 = 10000.
                func = func + weig_max * Math.Pow((variables[i * 4 + 2]) * (variables[i * 4 + 3])*100.0 - recRooms[currentFloor][i].area*100.0, 2);
                func_eval = func_eval + weig_max * TermBuilder.Power(x[i * 4 + 2] * x[i * 4 + 3] * 100 - recRooms[currentFloor][i].area * 100, 2);
                
                var_sum+=variables[i * 4 + 2] * variables[i * 4 + 3]*100;
                area_temp=x[i * 4 + 2] * x[i * 4 + 3]*100;
                // The ratio of the side that started smaller to the side that started larger is
                // pushed toward 1, pulling rooms toward squares. Choosing by initialv keeps one
                // expression for the whole run instead of switching as sizes change. Example:
                // length 2, width 4 give (0.5 - 1)^2 = 0.25.
                if (initialv[i * 4 + 2] < initialv[i * 4 + 3])
                {
                    targ_var += Math.Pow(variables[i * 4 + 2] / variables[i * 4 + 3] - 1.0, 2);
                    shape_temp += TermBuilder.Power(x[i * 4 + 2] / x[i * 4 + 3]-1, 2);
                }
                else
                {
                    targ_var += Math.Pow(variables[i * 4 + 3] / variables[i * 4 + 2] - 1.0, 2);
                    shape_temp += TermBuilder.Power(x[i * 4 + 3] / x[i * 4 + 2]-1, 2);
                }
            }
            targ = PolygonArea(bounds[currentFloor]);
            var_sum_temp = Math.Pow(var_sum - targ, 2);
            area_sum_temp = TermBuilder.Power(area_temp - targ, 2);
            func = func + weig_shape * targ_var;
            func_eval = func_eval + weig_shape * shape_temp;
            for (i = 0; i < recRooms[currentFloor].Count; i++)
            {
                for (j = 2; j < 4; j++)
                {
                    // PutRods returns integer counts for the current length or width, and rods[k +
                    // 1] multiplies blocks[k]; entry 0 is not read. If the summed blocks miss the
                    // size by more than wallThickness, the count rises by one. That adds a
                    // constant Term to func_eval, so this part changes the value but adds nothing
                    // to the gradient.
                    int[] rods = PutRods(blocks, variables[i*4+j]);
                    double fun_temp = 0;
                    var cond = 0.0;
                    for (k = 0; k < blocks.Length; k++)
                    {
                        fun_temp += blocks[k] * rods[k + 1];
                        cond += blocks[k] * rods[k + 1];
                    }
                    if (Math.Pow(fun_temp - variables[i*4+j], 2) > Math.Pow(wallThickness, 2))
                    {
                        num_condition++;
                        condition = condition + 1;
                    }
                }
            }
            func = func +  weig_cond* num_condition;
            func_eval = func_eval + weig_cond * condition;
            // Edges of the closed bound polygon wrap to corner 0 through %; an edge whose ends
            // differ in x by less than thresh counts as vertical (marc 0) and is measured along y
            // with lengths, any other along x with widths.
            for (i = 0; i < bounds[currentFloor].Count; i++)
            {
                var_sum = 0;
                var_sum_temp = 0;
                len = (bounds[currentFloor][i] - bounds[currentFloor][(i + 1) % bounds[currentFloor].Count]).Length();
                if (Math.Abs(bounds[currentFloor][i].x - bounds[currentFloor][(i + 1) % bounds[currentFloor].Count].x) < thresh)
                    marc = 0;
                else
                    marc = 1;
                // bdOptInds[i] lists the rooms on edge i. The center differences telescope to last
                // minus first, and adding half the first and last extents gives the span from the
                // first room's outer side to the last room's when the list runs in increasing
                // coordinate. Example: centers y 1 and 4 with lengths 2 and 4 give 3 + 1 + 2 = 6,
                // matching an edge of length 6. Entry 0 is read, so each list needs a room.
                for (j = 1; j < bdOptInds[i].Count; j++)
                {
                    int a, b;
                    a = bdOptInds[i][j];
                    b = bdOptInds[i][j - 1];
                    if (marc == 0)
                    {
                        var_sum += variables[a * 4 + 1] - variables[b * 4 + 1];
                        var_sum_temp += x[a * 4 + 1] - x[b * 4 + 1];
                    }
                    else
                    {
                        var_sum += variables[a * 4] - variables[b * 4];
                        var_sum_temp += x[a * 4] - x[b * 4];
                    }
                }
                if (marc == 0)
                {
                    var_sum += 0.5 * variables[bdOptInds[i][0] * 4 + 2] + 0.5 * variables[bdOptInds[i][bdOptInds[i].Count - 1] * 4 + 2];
                    var_sum_temp += 0.5 * x[bdOptInds[i][0] * 4 + 2] + 0.5 * x[bdOptInds[i][bdOptInds[i].Count - 1] * 4 + 2];
                }
                else
                {
                    var_sum += 0.5 * variables[bdOptInds[i][0] * 4 + 3] + 0.5 * variables[bdOptInds[i][bdOptInds[i].Count - 1] * 4 + 3];
                    var_sum_temp += 0.5 * x[bdOptInds[i][0] * 4 + 3] + 0.5 * x[bdOptInds[i][bdOptInds[i].Count - 1] * 4 + 3];
                }
                func += weig_targ * Math.Pow(var_sum - len, 2);
                func_eval += weig_targ * TermBuilder.Power(var_sum_temp - len, 2);
            }
            // The gradient comes back as a new array, so it is copied into grad, because ALGLIB
            // reads the array it passed in and reassigning the parameter would not reach it.
            double[] gradient = TermUtils.Differentiate(func_eval, x, variables);
            Array.Copy(gradient, grad, gradient.Length);
        }


        /// <summary>
        /// Returns the same four-part objective as GlobalFunction with all weights 1 and no
        /// gradient, printed before and after optimizing. It reads currentFloor and initialv, so
        /// both must be set first. In the block-fit loop a negative size ends the checks for that
        /// room, so a negative length also skips its width.
        /// </summary>
        public double GlobalFuncValue(double[] variables)
        {
            int i, j, k, marc;
            int num_condition = 0;
            double len, fun;
            double func = 0;
            double targ = 0,targ_cond=0;
            double targ_var = 0;
            double var_sum,area_sum = 0;
            double weig_targ = 1,weig_max=1,weig_cond=1,weig_shape=1;
            for (i = 0; i < recRooms[currentFloor].Count; i++)
            {
                targ += Math.Pow((variables[i * 4 + 2]) * (variables[i * 4 + 3])*100 - recRooms[currentFloor][i].area*100, 2);
                area_sum+=variables[i * 4 + 2] * variables[i * 4 + 3]*100;
                if (initialv[i * 4 + 2] < initialv[i * 4 + 3])
                    targ_var += Math.Pow(variables[i * 4 + 2] / variables[i * 4 + 3] - 1.0, 2);
                else
                    targ_var += Math.Pow(variables[i * 4 + 3] / variables[i * 4 + 2] - 1.0, 2);
            }
            var_sum = PolygonArea(bounds[currentFloor])*100;
            area_sum = Math.Pow(area_sum - var_sum, 2);
            for (i = 0; i < recRooms[currentFloor].Count; i++)
            {
                for (j = 2; j < 4; j++)
                {
                    if (variables[i * 4 + j] < 0)
                    {
                        break;
                    }
                    int[] rods = PutRods(blocks,variables[i*4+j]);
                    double fun_temp = 0;
                    Term cd = 0;
                    for (k = 0; k < blocks.Length; k++)
                        fun_temp += blocks[k] * rods[k + 1];
                    if (Math.Pow(fun_temp - variables[i*4+j], 2) > Math.Pow(wallThickness,2))
                        num_condition++;
                }
            }
            for (i = 0; i < bounds[currentFloor].Count; i++)
            {
                var_sum = 0;
                len = (bounds[currentFloor][i] - bounds[currentFloor][(i + 1) % bounds[currentFloor].Count]).Length();
                if (Math.Abs(bounds[currentFloor][i].x - bounds[currentFloor][(i + 1) % bounds[currentFloor].Count].x) < thresh)
                    marc = 0;
                else
                    marc = 1;
                for (j = 1; j < bdOptInds[i].Count; j++)
                {
                    int a, b;
                    a = bdOptInds[i][j];
                    b = bdOptInds[i][j - 1];
                    if (marc == 0)
                        var_sum += variables[a * 4 + 1] - variables[b * 4 + 1];
                    else
                        var_sum += variables[a * 4] - variables[b * 4];
                }
                if (marc == 0)
                    var_sum += 0.5 * variables[bdOptInds[i][0] * 4 + 2] + 0.5 * variables[bdOptInds[i][bdOptInds[i].Count - 1] * 4 + 2];
                else
                    var_sum += 0.5 * variables[bdOptInds[i][0] * 4 + 3] + 0.5 * variables[bdOptInds[i][bdOptInds[i].Count - 1] * 4 + 3];
                targ_cond += Math.Pow(var_sum - len, 2);
            }
            func  += weig_max * targ + weig_shape * targ_var + weig_cond*num_condition+weig_targ*targ_cond;
            return func;
        }

        /// <summary>
        /// Snaps a floor's optimized rooms onto its boundary in four passes over bdInds, the rooms
        /// listed for each boundary edge: translate the layout so the stair meets its edge, move
        /// each boundary room flush, stretch rooms listed on opposite edges, and close gaps between
        /// consecutive rooms. initialv, filled by GlobalOptim, decides which side of a room faces
        /// an edge, so it must hold this floor's rooms in the same order. bdInds may have no more
        /// entries than the floor has corners.
        /// </summary>
        public void FindGapOnBound(int floor)
        {
            int i, j, k, marc;
            double value;
            double precision = 0.000001;
            double xmin=Double.MaxValue, ymin=Double.MaxValue, xmax=Double.MinValue, ymax=Double.MinValue;
            bool findStair =false;
            Vector2d temp=new Vector2d();
            for (i = 0; i < bounds[floor].Count; i++)
            {
                 if (bounds[floor][i].x < xmin)
                    xmin = bounds[floor][i].x;
                if (bounds[floor][i].y < ymin)
                    ymin = bounds[floor][i].y;
                if (bounds[floor][i].x > xmax)
                    xmax = bounds[floor][i].x;
                if (bounds[floor][i].y > ymax)
                    ymax = bounds[floor][i].y;
            }
            // Pass 1 finds the first boundary room named Stair in edge order and measures how far
            // its facing side is from the edge; an edge is vertical when its ends differ in x by
            // less than precision.
            for (i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < precision)
                    marc = 0;
                else
                    marc = 1;
                for (j = 0; j < (bdInds[i]).Count(); j++)
                {
                    k = bdInds[i][j];
                    if (recRooms[floor][k].name=="Stair")
                    {
                        if (marc == 0)
                        {
                            // The stair's starting center decides which side faces the edge: an
                            // edge at larger x uses vertex 0, the larger-x side, otherwise vertex
                            // 3; for horizontal edges vertex 1 is the larger-y side and vertex 0
                            // the smaller. Example: edge at x 10 and vertex 0 at x 9.6 give an
                            // offset of 0.4.
                            if (bounds[floor][i].x > initialv[k * 4])
                                value = bounds[floor][i].x - recRooms[floor][k].vertex[0].x;
                            else
                                value = bounds[floor][i].x - recRooms[floor][k].vertex[3].x;
                            temp = new Vector2d(1.0, 0.0) * value;
                        }
                        else
                        {
                            if (bounds[floor][i].y > initialv[k * 4 + 1])
                                value = bounds[floor][i].y - recRooms[floor][k].vertex[1].y;
                            else
                                value = bounds[floor][i].y - recRooms[floor][k].vertex[0].y;
                            temp = new Vector2d(0.0, 1.0) * value;
                        }
                        findStair = true;
                        // Both breaks stop at the first stair found, so temp holds one offset;
                        // with no stair the layout is not translated.
                        break;
                    }
                }
                if(findStair)
                {                
                    break;
                }
            }
            
            int a;
            if (findStair)
            {                
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    // Every room moves by the same offset, keeping the layout's shape; the center
                    // is first recomputed as the middle of the corners so it agrees with them
                    // before both move.
                    recRooms[floor][i].center=new Vector2d((recRooms[floor][i].vertex[0].x+ recRooms[floor][i].vertex[3].x)/2, (recRooms[floor][i].vertex[0].y + recRooms[floor][i].vertex[1].y) / 2);
                    for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                        recRooms[floor][i].vertex[j] += temp;
                    recRooms[floor][i].center = recRooms[floor][i].center + temp;
                }
            }
            // Pass 2 moves each boundary room, without resizing, so its facing side lies on the
            // edge; offsets within precision are ignored. Only centers change, so vertex reads in
            // this pass see positions from before it, and a room listed on several edges moves
            // once per edge. ResetVertex then runs on every room before pass 3 reads vertices.
            for (i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < precision)
                    marc = 0;
                else
                    marc = 1;
                for (j = 0; j < (bdInds[i]).Count(); j++)
                {
                    k = bdInds[i][j];
                    if (marc == 0)
                    {
                        if (bounds[floor][i].x > initialv[k * 4])
                            a = 1;
                        else
                            a = 0;
                        if (a == 1)
                        {
                            value = bounds[floor][i].x - recRooms[floor][k].vertex[0].x;
                            if (Math.Abs(value) > precision)
                                recRooms[floor][k].center.x += value;
                        }
                        else
                        {
                            // value is positive when the smaller-x side stands clear of an edge at
                            // smaller x, and subtracting it slides the room onto that edge.
                            value = recRooms[floor][k].vertex[3].x - bounds[floor][i].x;
                            if (Math.Abs(value) > precision)
                                recRooms[floor][k].center.x -= value;
                        }
                    }
                    else
                    {
                        if (bounds[floor][i].y > initialv[k * 4 + 1])
                            a = 1;
                        else
                            a = 0;
                        if (a == 1)
                        {
                            value = bounds[floor][i].y - recRooms[floor][k].vertex[1].y;
                            if (Math.Abs(value) > precision)
                                recRooms[floor][k].center.y += value;
                        }
                        else
                        {
                            value = recRooms[floor][k].vertex[0].y - bounds[floor][i].y;
                            if (Math.Abs(value) > precision)
                                recRooms[floor][k].center.y -= value;
                        }
                    }                                    
                }
            }
            for (i = 0; i < recRooms[floor].Count; i++)
                ResetVertex(floor,i);
            // Pass 3 repeats the snapping on the refreshed vertices, but a room also listed on
            // edge i - Count/2, the opposite side of a four-corner bound, is stretched instead:
            // the center shifts by half the gap and the size grows by the gap, so the far side
            // stays put. Example: a 0.4 gap at the larger-x side gives center.x + 0.2 and width +
            // 0.4.
            for (i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < precision)
                    marc = 0;
                else
                    marc = 1;
                for (j = 0; j < (bdInds[i]).Count(); j++)
                {
                    k = bdInds[i][j];
                    if (marc == 0)
                    {
                        if (bounds[floor][i].x > initialv[k * 4])
                            a = 1;
                        else
                            a = 0;
                        if (a == 1)
                        {
                            value = bounds[floor][i].x - recRooms[floor][k].vertex[0].x;
                            if (Math.Abs(value) > precision)
                            {
                                // Only edges in the second half look back for the opposite edge,
                                // so an earlier edge moves the room as in pass 2 and the later one
                                // stretches it; horizontal edges stretch length instead of width.
                                if (i >= bounds[floor].Count()/2 && bdInds[i - (bounds[floor].Count()/2)].IndexOf(k) != -1)
                                {
                                    recRooms[floor][k].center.x += value/2;
                                    recRooms[floor][k].width += value;
                                }
                                else
                                    recRooms[floor][k].center.x += value;
                            }

                        }
                        else
                        {
                            value = recRooms[floor][k].vertex[3].x - bounds[floor][i].x;
                            if (Math.Abs(value) > precision)
                            {
                                if (i >= bounds[floor].Count() / 2 && bdInds[i - (bounds[floor].Count() / 2)].IndexOf(k) != -1)
                                {
                                    recRooms[floor][k].center.x -= value/2;
                                    recRooms[floor][k].width += value;
                                }
                                else
                                    recRooms[floor][k].center.x -= value;
                            }
                        }
                    }
                    else
                    {
                        if (bounds[floor][i].y > initialv[k * 4 + 1])
                            a = 1;
                        else
                            a = 0;
                        if (a == 1)
                        {
                            value = bounds[floor][i].y - recRooms[floor][k].vertex[1].y;
                            if (Math.Abs(value) > precision)
                            {
                                if (i >= bounds[floor].Count() / 2 && bdInds[i - (bounds[floor].Count() / 2)].IndexOf(k) != -1)
                                {
                                    recRooms[floor][k].center.y += value/2;
                                    recRooms[floor][k].length += value;
                                }
                                else
                                    recRooms[floor][k].center.y += value;
                            }
                        }
                        else
                        {
                            value = recRooms[floor][k].vertex[0].y - bounds[floor][i].y;
                            if (Math.Abs(value) > precision)
                            {
                                if (i >= bounds[floor].Count() / 2 && bdInds[i - (bounds[floor].Count()/2)].IndexOf(k) != -1)
                                {

                                    recRooms[floor][k].center.y -= value/2;
                                    recRooms[floor][k].length += value;
                                }
                                else
                                    recRooms[floor][k].center.y -= value;
                            }
                        }
                    }
                }
            }
            // Corners are refreshed from the centers and sizes set in pass 3 before gap filling
            // reads them.
            for (i = 0; i < recRooms[floor].Count; i++)
                ResetVertex(floor, i);
            int other;
            // Pass 4 closes gaps between consecutive rooms in each edge's list, which assumes the
            // list runs in increasing coordinate; the loop stops before the last room, so the
            // modulo never wraps. Gaps under thresh and overlaps are left as they are.
            for (i = 0; i < bdInds.Length; i++)
            {
                if (Math.Abs(bounds[floor][i].x - bounds[floor][(i + 1) % bounds[floor].Count].x) < precision)
                    marc = 0;
                else
                    marc = 1;
                for (j = 0; j < (bdInds[i]).Count()-1; j++)
                {
                    k = bdInds[i][j];
                    other =  bdInds[i][(j+1)%(bdInds[i]).Count];
                    if (marc == 0)
                    {
                        // On a vertical edge the gap runs in y, from room k's larger-y side
                        // (vertex 1) to the next room's smaller-y side (vertex 0).
                        if (Math.Abs(recRooms[floor][k].vertex[1].y - recRooms[floor][other].vertex[0].y) < thresh)
                            continue;
                        else if (recRooms[floor][k].vertex[1].y < recRooms[floor][other].vertex[0].y)
                        {
                            value = recRooms[floor][other].vertex[0].y - recRooms[floor][k].vertex[1].y;
                            // The room with the larger shortfall below its target area (area minus
                            // current size) grows over the gap. Otherwise the neighbour grows so
                            // it begins where this room ends.
                            if (recRooms[floor][k].area - recRooms[floor][k].length * recRooms[floor][k].width > recRooms[floor][other].area - recRooms[floor][other].length * recRooms[floor][other].width)
                            {                                
                                // The growing room gains the whole gap in size and half of it in
                                // center, so its other side stays fixed; its corners are set
                                // directly so the next pair in this pass sees the new side.
                                // Example: a gap from y 4.0 to 4.5 grows length by 0.5 and
                                // center.y by 0.25.
                                recRooms[floor][k].center.y += 0.5 * value;
                                recRooms[floor][k].length += value;
                                recRooms[floor][k].vertex[1] = new Vector2d(recRooms[floor][k].vertex[1].x, recRooms[floor][other].vertex[0].y);
                                recRooms[floor][k].vertex[2] = new Vector2d(recRooms[floor][k].vertex[2].x, recRooms[floor][other].vertex[0].y);

                            }
                            else
                            {
                                recRooms[floor][other].center.y -= 0.5 * value;
                                recRooms[floor][other].length += value;
                                recRooms[floor][other].vertex[0] = new Vector2d(recRooms[floor][other].vertex[0].x, recRooms[floor][k].vertex[1].y);
                                recRooms[floor][other].vertex[3] = new Vector2d(recRooms[floor][other].vertex[3].x, recRooms[floor][k].vertex[1].y);
                            }
                        }
                    }
                    else
                    {
                        // On a horizontal edge the gap runs in x, from room k's larger-x side
                        // (vertex 0) to the next room's smaller-x side (vertex 3), and width grows
                        // instead of length.
                        if (Math.Abs(recRooms[floor][k].vertex[0].x - recRooms[floor][other].vertex[3].x) < thresh)
                            continue;
                        else if (recRooms[floor][k].vertex[0].x < recRooms[floor][other].vertex[3].x)
                        {
                            value = recRooms[floor][other].vertex[3].x - recRooms[floor][k].vertex[0].x;
                            if (recRooms[floor][k].area - recRooms[floor][k].length * recRooms[floor][k].width > recRooms[floor][other].area - recRooms[floor][other].length * recRooms[floor][other].width)
                            {
                                recRooms[floor][k].center.x += 0.5 * value;
                                recRooms[floor][k].width += value;
                                recRooms[floor][k].vertex[0] = new Vector2d(recRooms[floor][other].vertex[3].x, recRooms[floor][k].vertex[0].y);
                                recRooms[floor][k].vertex[1] = new Vector2d(recRooms[floor][other].vertex[3].x, recRooms[floor][k].vertex[1].y);
                            }
                            else
                            {
                                recRooms[floor][other].center.x -= 0.5 * value;
                                recRooms[floor][other].width += value;
                                recRooms[floor][other].vertex[2] = new Vector2d(recRooms[floor][k].vertex[0].x, recRooms[floor][other].vertex[2].y);
                                recRooms[floor][other].vertex[3] = new Vector2d(recRooms[floor][k].vertex[0].x, recRooms[floor][other].vertex[3].y);                                
                            }
                        }
                    }                    
                }
            }
        }

    }
}
