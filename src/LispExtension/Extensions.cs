/*
 * Adds a flag test for PurgeOption values.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace LispExtension
{
    internal static class Extensions
    {
        public static bool Has(this PurgeOption options, PurgeOption flag)
        {
            // None is rejected because masking with zero would make every test true.
            if (flag == PurgeOption.None)
            {
                throw new System.ArgumentNullException("flag");
            }
            return (options & flag) == flag;
        }
    }
}
