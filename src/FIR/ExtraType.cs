/*
 * Lists the extra kinds, draws a random kind and builds the per-player starting counts, one
 * counter per kind indexed by its enum value.
 */
using System.Collections.Generic;

namespace FIR
{
    public static class ExtraType
    {
        public enum Type
        {
            Invalid            = -1,
            CubePlus1          = 0,
            Repaint            = 1,
            RemoveCube         = 2,
        }

        const int STARTCOUNT = 0; // extras count at game start for each player
        static int Count { get { return 3; } }

        public static int GetRandom(EX.IRandom _rand)
        {
            // A draw of 7 gives 7 % 3 = 1, which is Repaint.
            return _rand.Next() % Count;
        }

        public static List<int> CreateStartList()
        {
            List<int> extras = new List<int>(2);

            for (int i = 0; i < Count; ++i)
                extras.Add(STARTCOUNT);
            
            return extras;
        }
    }
}
