namespace FeatureGenerics.Utilities
{
    using System;
    
    // The plug-in's strings by id: 36743 names the view model that the checks expect, 36755 is the id of the LPT memory-bank script.
    public static class StringLookup
    {
        
        /// <summary>
        /// Any other id throws ArgumentOutOfRangeException. GetScript matches the host's script id
        /// against the string for 36755 exactly, case included.
        /// </summary>
        public static string bm(int id)
        {
            switch (id)
            {
                case 36743:
                    return "LptViewModelData";
                case 36755:
                    return "LptMemoryBankScript";
                default:
                    throw new ArgumentOutOfRangeException(nameof(id));
            }
        }
    }
}
