/*
 * Loads one of six preset room programs, numbered 1 to 6, into the view's layout state and builds
 * a square outline for each floor. Input picks the preset by ind. For each floor it fills parallel
 * lists of room names, neighbour indices, connection codes and size pairs, scales them down, and
 * turns each entry into a Room placed at the centre of that floor's outline in recRooms.
 * InitBoundary must run while totalArea still holds its unscaled preset value, and room centres
 * are averaged from the outlines it makes. Once every floor is filled, ConnectGraph(ind) runs on
 * the result.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace SmartLayout
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// Rebuilds the preset layout numbered ind with nfloor floor outlines. An ind outside 1 to
        /// 6 creates no rooms and no outlines, but ConnectGraph(ind) is still called. Cases 2 and 5
        /// read bounds[1], and case 5 also reads bounds[2], so nfloor must be at least 2 or 3 for
        /// them or List indexing throws ArgumentOutOfRangeException. Every other case needs nfloor
        /// of at least 1.
        /// </summary>
        public void Input(int ind, int nfloor)
        {
            // Accumulates the outline corners of the floor being filled; each per-floor block
            // divides this sum by the corner count to get the outline's centre.
            Vector2d center = default(Vector2d);
            // names, sizes, adjacency and connectTypes run in parallel on each floor. Room i is
            // names[i], its two size values are sizes[2i] and sizes[2i+1], its neighbours are the
            // room indices in adjacency[i], and connectTypes[i][k] is the code for the link to
            // adjacency[i][k].
            List<string> names = new List<string>();
            List<double> sizes = new List<double>();
            List<List<int>> adjacency = new List<List<int>>();
            List<List<int>> connectTypes = new List<List<int>>();
            // walls, cuboids and doors are replaced with empty lists on every call, even when ind
            // matches no case; none of the three is filled here.
            walls = new List<List<Wall>>();
            cuboids = new List<List<Cuboid>>();
            doors = new List<List<Door>>();
            LayoutInd = ind;
            InitParams();

            // Each case fills floor 0 first and then, for multi-floor presets, floors 1 and 2 in
            // turn. Because recRooms.Add is followed by recRooms[n], floor n lands at index n only
            // if recRooms held no lists on entry.
            switch (ind)
            {
                // Preset 1 is one floor of 14 rooms on a 120-unit square, with rooms 5 and 8 as
                // hubs that have six and five neighbours.
                case 1:
                    names = new List<string> { "Laundry", "Closet", "Bed_1", "Bath_1", "Utility", "Hall_1", "Bath_2", "Entry", "Hall_2", "Living", "Bed_2", "Foyer", "Dining", "Kitchen" };
                    // Each list holds indices into names. For example, entry 5 (Hall_1) links
                    // Laundry, Closet, Bed_1, Bath_2, Living and Bed_2.
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 5 },
                        new List<int> { 5 },
                        new List<int> { 5 },
                        new List<int> { 8 },
                        new List<int> { 8 },
                        new List<int> { 0, 1, 2, 6, 9, 10 },
                        new List<int> { 5 },
                        new List<int> { 11 },
                        new List<int> { 3, 4, 9, 11, 12 },
                        new List<int> { 5, 8 },
                        new List<int> { 5 },
                        new List<int> { 7, 8 },
                        new List<int> { 8, 13 },
                        new List<int> { 12 }
                    };
                    // Codes pair with adjacency by position, and the inner list lengths match
                    // here. For example, Hall_1's fifth neighbour, Living (9), gets code 2, while
                    // its other five links get 1.
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1, 1, 1, 1, 2, 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1, 1, 2, 2, 2 },
                        new List<int> { 2, 2 },
                        new List<int> { 1 },
                        new List<int> { 1, 2 },
                        new List<int> { 2, 1 },
                        new List<int> { 1 }
                    };
                    // There are two values per room, so 14 rooms need 28 values. Bed_1 (i = 2)
                    // reads sizes[4] and sizes[5], 4 and 5, which become 0.4 and 0.5 after the
                    // division below.
                    sizes = new List<double> { 2, 1, 3, 2, 4, 5, 3, 2, 1, 2, 1, 4, 3, 3, 2, 2, 4, 1, 5, 5, 4, 5, 2, 2, 3, 3, 3, 3 };
                    // Set in unscaled units because InitBoundary divides by 100 itself.
                    totalArea = 120;
                    // Must come before totalArea is divided below. InitBoundary takes the square
                    // root of totalArea / 100, so 120 gives a half side of sqrt(1.2) / 2 ≈ 0.548;
                    // calling it after the division would give sqrt(0.012) / 2 ≈ 0.055.
                    InitBoundary(ind, nfloor);
                    // Dividing sizes by 10 and the area by 100 applies one linear scale of 1/10 to
                    // both, so the rooms stay in the same units as the outline.
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    // After this, totalArea equals the outline's area, 1.2, which is the square's
                    // side squared.
                    totalArea /= 100;
                    // Mean of the four corners. For floor 0 they sit at (±half, ±half), so center
                    // comes out as (0, 0).
                    for (int i = 0; i < bounds[0].Count; i++)
                        center += bounds[0][i];
                    center /= (double)bounds[0].Count;
                    // Every room on the floor receives the same center value; only the name, size
                    // pair, neighbour list and codes differ between them.
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[0].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));
                    break;

                // Preset 2 has two floors on 140-unit squares: floor 0 holds 13 rooms and floor 1
                // holds 7. Stair appears on both floors, at index 9 on the first and index 0 on
                // the second.
                case 2:
                    names = new List<string> { "Closet", "Porch", "Entry", "Foyer", "Garage", "Laundry", "Study", "Living", "Bath", "Stair", "Kitchen", "Dining", "Nook" };
                    // Foyer (3) links Closet, Porch, Garage, Study and Living, while Stair (9)
                    // links only Dining (11).
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 3 },
                        new List<int> { 2, 3 },
                        new List<int> { 1 },
                        new List<int> { 0, 1, 4, 6, 7 },
                        new List<int> { 3 },
                        new List<int> { 7 },
                        new List<int> { 3 },
                        new List<int> { 3, 5, 8, 10 },
                        new List<int> { 7 },
                        new List<int> { 11 },
                        new List<int> { 11, 12 },
                        new List<int> { 9, 10, 12 },
                        new List<int> { 10, 11 }
                    };
                    // Living's four links carry codes 2, 1, 1 and 3, so this preset also uses a
                    // code value besides 1 and 2.
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 1 },
                        new List<int> { 2, 1 },
                        new List<int> { 2 },
                        new List<int> { 1, 1, 1, 1, 2 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 2, 1, 1, 3 },
                        new List<int> { 1 },
                        new List<int> { 2 },
                        new List<int> { 2, 2 },
                        new List<int> { 2, 2, 2 },
                        new List<int> { 2, 2 }
                    };
                    // 26 values for 13 rooms. Fractional entries scale the same way, so 1.5
                    // becomes 0.15. Living (i = 7) reads sizes[14] and sizes[15], which are 6 and
                    // 4.
                    sizes = new List<double> { 1.5, 2, 3, 4, 3, 2, 3, 1.5, 8, 4.5, 3, 2, 4, 4, 6, 4, 3, 2, 4, 1, 5, 2, 4, 4, 2, 3 };
                    totalArea = 140;
                    // Builds every floor's outline from the value 140, so floor 1 gets a square
                    // the same size as floor 0, with a half side of sqrt(1.4) / 2 ≈ 0.592.
                    InitBoundary(ind, nfloor);
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    totalArea /= 100;
                    for (int i = 0; i < bounds[0].Count; i++)
                        center += bounds[0][i];
                    center /= (double)bounds[0].Count;
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[0].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));

                    // Second floor: the locals are rebound to this floor's lists, so indices
                    // restart at 0 and refer only to these 7 rooms.
                    names = new List<string> { "Stair", "Hall", "Living", "Bed_1", "Bed_2", "Closet", "Bath" };
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 1 },
                        new List<int> { 0, 2, 3, 4 },
                        new List<int> { 1 },
                        new List<int> { 1, 5 },
                        new List<int> { 1, 6 },
                        new List<int> { 3 },
                        new List<int> { 4, 5 }
                    };
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 2 },
                        new List<int> { 2, 2, 1, 1 },
                        new List<int> { 2 },
                        new List<int> { 1, 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 1 },
                        new List<int> { 1, 1 }
                    };
                    // 14 values for 7 rooms. totalArea is neither set nor scaled again, because
                    // InitBoundary has already built the outlines for all floors.
                    sizes = new List<double> { 4, 1, 4, 1, 3, 4, 6, 5, 5, 6, 4, 3, 4, 2 };
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    // Reset so the sum starts from zero rather than from floor 0's centre. Floor
                    // 1's corners are shifted 1.2 in x, so the mean becomes (1.2, 0).
                    center = default(Vector2d);
                    for (int i = 0; i < bounds[1].Count; i++)
                        center += bounds[1][i];
                    center /= (double)bounds[1].Count;
                    // Appended second, so it becomes recRooms[1], which matches the bounds[1] used
                    // for its centre.
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[1].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));
                    break;

                // Preset 3 is one floor of 10 rooms on a 120-unit square, the same size as preset
                // 1.
                case 3:
                    names = new List<string> { "Entry", "Book", "Bath", "Hall", "Bed_1", "Dining", "Living", "Bed_2", "Kitchen", "Balcony" };
                    // Hall (3) and Living (6) are the hubs, and Balcony (9) is reached only
                    // through Book (1).
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 3 },
                        new List<int> { 6, 9 },
                        new List<int> { 3 },
                        new List<int> { 0, 2, 4, 6 },
                        new List<int> { 3 },
                        new List<int> { 6, 8 },
                        new List<int> { 3, 5, 7 },
                        new List<int> { 6 },
                        new List<int> { 5 },
                        new List<int> { 1 }
                    };
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 1 },
                        new List<int> { 1, 1, 1, 2 },
                        new List<int> { 1 },
                        new List<int> { 2, 1 },
                        new List<int> { 2, 2, 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1 }
                    };
                    // 20 values for 10 rooms. Living (i = 6) reads sizes[12] and sizes[13], which
                    // are 6 and 5.
                    sizes = new List<double> { 1, 4, 2, 2, 3, 4, 3, 1, 5, 4, 3, 4, 6, 5, 5, 4, 2, 4, 2, 2 };
                    totalArea = 120;
                    InitBoundary(ind, nfloor);
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    totalArea /= 100;
                    for (int i = 0; i < bounds[0].Count; i++)
                        center += bounds[0][i];
                    center /= (double)bounds[0].Count;
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[0].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));
                    break;

                // Preset 4 is one floor of 11 rooms on a 160-unit square. Some names contain '#',
                // an apostrophe or a space and are passed to Room as written.
                case 4:
                    names = new List<string> { "Open area", "Hall_1", "Office#1", "Conference", "Office#2", "Hall_2", "Office#3", "Men's Room", "Women'sRoom", "TeaRoom", "Entry" };
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 1, 2, 3, 5, 6 },
                        new List<int> { 0, 2, 6, 7, 9, 10 },
                        new List<int> { 0, 1 },
                        new List<int> { 0, 4 },
                        new List<int> { 3 },
                        new List<int> { 0, 4, 6, 8 },
                        new List<int> { 0, 1, 5, 10 },
                        new List<int> { 1 },
                        new List<int> { 5 },
                        new List<int> { 1 },
                        new List<int> { 1, 6 }
                    };
                    // Code 3 appears on several links here. For example, Conference (3) and
                    // Office#2 (4) list each other with code 3.
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 2, 1, 1, 2, 2 },
                        new List<int> { 2, 1, 2, 1, 1, 2 },
                        new List<int> { 1, 1 },
                        new List<int> { 1, 3 },
                        new List<int> { 3 },
                        new List<int> { 2, 3, 2, 1 },
                        new List<int> { 2, 2, 2, 3 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 2, 3 }
                    };
                    // Some rooms are long and thin. Hall_1 (i = 1) reads 1 and 15, giving 0.1 by
                    // 1.5 after scaling, and Hall_2 (i = 5) reads 0.5 and 16, giving 0.05 by 1.6.
                    // The outline side is sqrt(1.6) ≈ 1.265.
                    sizes = new List<double> { 3, 3, 1, 15, 4, 3, 2, 4, 3, 15, 0.5, 16, 3, 15, 3, 5, 3, 5, 2, 2, 3, 2 };
                    totalArea = 160;
                    InitBoundary(ind, nfloor);
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    totalArea /= 100;
                    for (int i = 0; i < bounds[0].Count; i++)
                        center += bounds[0][i];
                    center /= (double)bounds[0].Count;
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[0].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));
                    break;

                // Preset 5 has three floors on 195-unit squares, with 14, 15 and 15 rooms. Stair
                // is the last room on each floor and has empty neighbour and code lists. No other
                // room on any of the three floors lists Stair's index, so it enters with no links.
                case 5:
                    names = new List<string> { "Dining", "Bath_1", "Bed_1", "Bed_2", "Bed_3", "Hall_1", "Bath_2", "Kitchen", "Hall_2", "Bath_3", "Living", "Entry", "Porch", "Stair" };
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 3, 5, 7, 8, 10, 11 },
                        new List<int> { 2 },
                        new List<int> { 1 },
                        new List<int> { 0, 5, 6 },
                        new List<int> { 5, 9 },
                        new List<int> { 0, 3, 4, 6 },
                        new List<int> { 3, 5 },
                        new List<int> { 0 },
                        new List<int> { 0, 9 },
                        new List<int> { 4, 8 },
                        new List<int> { 0 },
                        new List<int> { 0, 12 },
                        new List<int> { 11 },
                        new List<int>()
                    };
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 1, 2, 1, 2, 3, 2 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1, 1, 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 2, 1, 1, 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 1 },
                        new List<int> { 2, 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 2 },
                        new List<int> { 2, 1 },
                        new List<int> { 1 },
                        new List<int>()
                    };
                    // 28 values for 14 rooms. Stair (i = 13) takes the last pair, 5 and 2.
                    sizes = new List<double> { 4, 5, 2, 5, 5, 5, 4, 5, 4, 5, 3, 2, 3, 3, 3, 4, 4, 1, 2, 5, 5, 5, 2, 3, 2, 2, 5, 2 };
                    totalArea = 195;
                    // With 195, the half side is sqrt(1.95) / 2 ≈ 0.698, and all three outlines
                    // get that size.
                    InitBoundary(ind, nfloor);
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    totalArea /= 100;
                    for (int i = 0; i < bounds[0].Count; i++)
                        center += bounds[0][i];
                    center /= (double)bounds[0].Count;
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[0].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));

                    // Floor 1 has 15 rooms, with Hall_1 (0) and Hall_2 (6) as hubs. Rebinding the
                    // locals restarts the indices at 0.
                    names = new List<string> { "Hall_1", "Closet", "Bath_1", "Bed_1", "Laundry", "Bed_2", "Hall_2", "Kitchen", "Dining", "Living", "Balcony", "Bath_2", "Study", "Bed_3", "Stair" };
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 3, 6, 7, 8, 9, 11 },
                        new List<int> { 3 },
                        new List<int> { 3 },
                        new List<int> { 0, 1, 2 },
                        new List<int> { 6 },
                        new List<int> { 6 },
                        new List<int> { 0, 4, 5, 10, 12 },
                        new List<int> { 0 },
                        new List<int> { 0 },
                        new List<int> { 0, 10 },
                        new List<int> { 6, 9 },
                        new List<int> { 0 },
                        new List<int> { 6, 13 },
                        new List<int> { 12 },
                        new List<int>()
                    };
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 1, 2, 2, 2, 2, 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1, 1, 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 2, 1, 1, 2, 1 },
                        new List<int> { 1 },
                        new List<int> { 2 },
                        new List<int> { 2, 2 },
                        new List<int> { 2, 2 },
                        new List<int> { 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 1 },
                        new List<int>()
                    };
                    // 30 values for 15 rooms, scaled below the same way as floor 0's.
                    sizes = new List<double> { 5, 1, 2, 2, 2, 2, 4, 3, 1, 2, 3, 4, 2, 2, 3, 2, 4, 3, 4, 5, 4, 2, 3, 2, 3, 2, 5, 4, 5, 2 };
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    center = default(Vector2d);
                    // Averages floor 1's corners, giving (1.2, 0).
                    for (int i = 0; i < bounds[1].Count; i++)
                        center += bounds[1][i];
                    center /= (double)bounds[1].Count;
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[1].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));

                    // Floor 2 is built the same way, goes into recRooms[2], and is centred on
                    // bounds[2].
                    names = new List<string> { "Bath_1", "Bed_1", "Closet", "Bed_2", "Hall_1", "Utils", "Hall_2", "Dining", "Kitchen", "Laundry", "Hall_3", "Nook", "Living", "Bath_2", "Stair" };
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 4 },
                        new List<int> { 4 },
                        new List<int> { 3 },
                        new List<int> { 2, 4 },
                        new List<int> { 0, 1, 3, 6 },
                        new List<int> { 6 },
                        new List<int> { 4, 5, 7, 10 },
                        new List<int> { 6, 8, 11 },
                        new List<int> { 7 },
                        new List<int> { 10 },
                        new List<int> { 6, 9, 12, 13 },
                        new List<int> { 7 },
                        new List<int> { 10 },
                        new List<int> { 10 },
                        new List<int>()
                    };
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 1, 1, 1, 2 },
                        new List<int> { 1 },
                        new List<int> { 2, 1, 2, 2 },
                        new List<int> { 2, 2, 2 },
                        new List<int> { 2 },
                        new List<int> { 1 },
                        new List<int> { 2, 1, 2, 1 },
                        new List<int> { 1 },
                        new List<int> { 2 },
                        new List<int> { 1 },
                        new List<int>()
                    };
                    // 30 values for 15 rooms. Living (i = 12) reads sizes[24] and sizes[25], which
                    // are 5 and 4.
                    sizes = new List<double> { 3, 2, 3, 5, 3, 2, 4, 5, 3, 2, 3, 2, 5, 1, 3, 5, 3, 4, 4, 2, 4, 1, 3, 3, 5, 4, 2, 3, 5, 2 };
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    center = default(Vector2d);
                    // Floor 2's corners are shifted 2.4 in x, so center becomes (2.4, 0).
                    for (int i = 0; i < bounds[2].Count; i++)
                        center += bounds[2][i];
                    center /= (double)bounds[2].Count;
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[2].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));
                    break;

                // Preset 6 is preset 5's floor-0 data without the Stair entry, laid out as a
                // single floor on the same 195-unit square. Its names, neighbour lists and codes
                // match the first 13 entries there, and its 26 sizes are the first 26 of preset
                // 5's 28.
                case 6:
                    names = new List<string> { "Dining", "Bath_1", "Bed_1", "Bed_2", "Bed_3", "Hall_1", "Bath_2", "Kitchen", "Hall_2", "Bath_3", "Living", "Entry", "Porch" };
                    adjacency = new List<List<int>>
                    {
                        new List<int> { 3, 5, 7, 8, 10, 11 },
                        new List<int> { 2 },
                        new List<int> { 1 },
                        new List<int> { 0, 5, 6 },
                        new List<int> { 5, 9 },
                        new List<int> { 0, 3, 4, 6 },
                        new List<int> { 3, 5 },
                        new List<int> { 0 },
                        new List<int> { 0, 9 },
                        new List<int> { 4, 8 },
                        new List<int> { 0 },
                        new List<int> { 0, 12 },
                        new List<int> { 11 }
                    };
                    connectTypes = new List<List<int>>
                    {
                        new List<int> { 1, 2, 1, 2, 3, 2 },
                        new List<int> { 1 },
                        new List<int> { 1 },
                        new List<int> { 1, 1, 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 2, 1, 1, 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 1 },
                        new List<int> { 2, 1 },
                        new List<int> { 1, 1 },
                        new List<int> { 2 },
                        new List<int> { 2, 1 },
                        new List<int> { 1 }
                    };
                    // Same values and order as the first 26 of preset 5's floor-0 sizes, so each
                    // room keeps its size pair.
                    sizes = new List<double> { 4, 5, 2, 5, 5, 5, 4, 5, 4, 5, 3, 2, 3, 3, 3, 4, 4, 1, 2, 5, 5, 5, 2, 3, 2, 2 };
                    totalArea = 195;
                    InitBoundary(ind, nfloor);
                    for (int i = 0; i < sizes.Count; i++)
                        sizes[i] /= 10;
                    totalArea /= 100;
                    for (int i = 0; i < bounds[0].Count; i++)
                        center += bounds[0][i];
                    center /= (double)bounds[0].Count;
                    recRooms.Add(new List<Room>());
                    for (int i = 0; i < names.Count; i++)
                        recRooms[0].Add(new Room(names[i], center, sizes[i * 2], sizes[i * 2 + 1], adjacency[i], connectTypes[i]));
                    break;
            }
            // Runs once after the switch for every ind, after every floor of the preset has been
            // added to recRooms and bounds.
            ConnectGraph(ind);
        }

        /// <summary>
        /// Makes one square outline per floor whose area is totalArea / 100 (the scale Input
        /// applies to totalArea afterwards). Floor 0 is centred on the origin that the 2D view
        /// looks at, and each further floor 1.2 to the right, the spacing ConnectGraph leaves
        /// between floors. The corners run (max x, min y), (max x, max y), (min x, max y),
        /// (min x, min y), so edge 0-1 and edge 0-3 are the sides, and blimits[f, 0..3] holds
        /// min x, min y, max x, max y. drawBounds keeps a copy for drawing while RoomLayout edits
        /// bounds. Every preset gets the same squares, so ind is not read.
        /// </summary>
        public void InitBoundary(int ind, int nfloor)
        {
            // With totalArea 120 the side is sqrt(1.2) ≈ 1.095 and half ≈ 0.548. A negative
            // totalArea makes Math.Sqrt return NaN, which then fills every corner and limit.
            double half = Math.Sqrt(totalArea / 100) / 2;
            // bounds and drawBounds are replaced rather than cleared, so any list taken from an
            // earlier call keeps its old outlines.
            bounds = new List<List<Vector2d>>();
            drawBounds = new List<List<Vector2d>>();
            // Sized by nfloor, so an nfloor of 0 leaves bounds and drawBounds empty and gives
            // blimits no rows.
            blimits = new double[nfloor, 4];
            for (int f = 0; f < nfloor; f++)
            {
                // Floor f's centre sits at (1.2 f, 0), so floors 0, 1 and 2 are at x = 0, 1.2 and
                // 2.4. With a half side of 0.548 (area 120), neighbouring squares leave a gap of
                // about 0.105.
                double x = f * 1.2;
                bounds.Add(new List<Vector2d> { new Vector2d(x + half, -half), new Vector2d(x + half, half), new Vector2d(x - half, half), new Vector2d(x - half, -half) });
                // The List constructor puts the four entries into a separate list, so later Add,
                // Remove or index assignments on bounds[f] do not change drawBounds[f].
                drawBounds.Add(new List<Vector2d>(bounds[f]));
                // For floor 1 at area 120, this gives blimits[1, 0..3] = 0.652, -0.548, 1.748 and
                // 0.548.
                blimits[f, 0] = x - half;
                blimits[f, 1] = -half;
                blimits[f, 2] = x + half;
                blimits[f, 3] = half;
            }
        }
    }
}
