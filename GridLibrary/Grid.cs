/*
 * Stores two integer indices, a number and a list of integer node numbers.
 */
using System.Collections.Generic;

namespace GridLibrary
{
    public class Grid
    {

        public int I { get; set; }

        public int J { get; set; }

        public int NO { get; set; }

        public List<int> NodeNOs { get; private set; }

        public Grid()
        {
            I = -1;
            J = -1;
            NodeNOs = new List<int>();
        }
    }
}
