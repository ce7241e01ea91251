namespace Utility
{
    
    // The LPT record by id: 0, 2, 3 the execution state's, test id's and test result's index; 1 the row's length;
    // 3 also the written bytes' count; 4 the record's offset in its memory bank; 5 the memory bank.
    public static class BitmaskHelper
    {
        
        private static readonly int[] values = new int[] { 0, 3, 1, 2, 16, 3 };
        
        /// <summary>
        /// An id outside 0 to 5 throws IndexOutOfRangeException.
        /// </summary>
        public static int bp(int id)
        {
            return values[id];
        }
    }
}
