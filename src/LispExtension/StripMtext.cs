/*
 * Returns the plain text of an MText entity named by a Lisp entity name, without its formatting
 * codes, by reading the entity in a short transaction.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace LispExtension
{
    public class StripMtext
    {
        [LispFunction("gc-GetStrippedMtextString")]
        public string GetStrippedMtextString(ResultBuffer resbuf)
        {
            return resbuf.CatchApply((rb) =>
                {
                    TypedValue[] args = rb.GetAsArray(1);
                    var objId = args[0].GetAsObjectId();
                    // The class check uses the ObjectId alone, so a non-MText entity is rejected
                    // before anything is opened.
                    if (!objId.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(MText))))
                    {
                        throw new ArgumentTypeException("L'objet n'est pas un mtext", args[0]);
                    }
                    // An open/close transaction opens the object only to read its Text property,
                    // and the using block disposes it once the value is returned.
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartOpenCloseTransaction())
                    {
                        var mtext = (MText)trans.GetObject(objId, OpenMode.ForRead);
                        return mtext.Text;
                    }
                }
            );
        }
    }
}
