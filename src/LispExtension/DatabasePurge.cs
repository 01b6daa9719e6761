/*
 * Exposes gc-purge, which reads one integer argument, casts it to PurgeOption flags and returns
 * the result of PurgeAll on the working database.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace LispExtension
{
    public partial class DatabasePurge
    {
        [LispFunction("gc-purge")]
        public int LispPurge(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply(resbuf, rb =>
            {
                var args = LispFunctionHelpers.GetAsArray(rb, 1);

                var opt = LispFunctionHelpers.GetAsInteger(args[0]);
                return PurgeAll(HostApplicationServices.WorkingDatabase, (PurgeOption)opt);
            });
        }
    }
}
