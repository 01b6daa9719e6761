/*
 * Purges unused objects of the kinds chosen by PurgeOption flags: symbol table records, entries of
 * named-object dictionaries, empty groups, xrefs, and empty texts or zero-length curves. PurgeAll
 * runs every chosen kind in one transaction per round and repeats rounds until one finds nothing,
 * summing the counts. Table and dictionary candidates are first gathered, by Records or from the
 * dictionary. Erase then narrows them with Database.Purge, which takes out what must stay, before
 * erasing each survivor. Groups and entities are judged by their own content instead of through
 * Database.Purge.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace LispExtension
{
    public partial class DatabasePurge
    {
        // The dictionaries of the named objects dictionary that each kind is kept in.
        private static readonly Dictionary<PurgeOption, string> dictionaries = new Dictionary<PurgeOption, string>
        {
            { PurgeOption.Material, "ACAD_MATERIAL" },
            { PurgeOption.MLeaderStyle, "ACAD_MLEADERSTYLE" },
            { PurgeOption.MlineStyle, "ACAD_MLINESTYLE" },
            { PurgeOption.TableStyle, "ACAD_TABLESTYLE" },
            { PurgeOption.PlotStyle, "ACAD_PLOTSTYLENAME" },
            { PurgeOption.VisualStyle, "ACAD_VISUALSTYLE" },
            { PurgeOption.Scale, "ACAD_SCALELIST" },
            { PurgeOption.Raster, "ACAD_IMAGE_DICT" },
            { PurgeOption.DWF, "ACAD_DWFDEFINITIONS" },
            { PurgeOption.PDF, "ACAD_PDFDEFINITIONS" },
            { PurgeOption.DGN, "ACAD_DGNDEFINITIONS" }
        };

        /// <summary>
        /// Purges each kind whose flag is set and returns how many objects were purged. It goes
        /// round again until a round purges nothing, since a purged block can free the layers and
        /// styles that its entities used.
        /// </summary>
        public static int PurgeAll(Database db, PurgeOption options)
        {
            // The sum over all rounds: rounds purging 3, then 1, then 0 return 4.
            int total = 0;
            int count;
            do
            {
                count = 0;
                // One transaction per round, committed at its end, so the next round sees this
                // round's erasures.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    if (options.Has(PurgeOption.Block))
                    {
                        // Layout blocks are never candidates. Xref blocks and dependent blocks are
                        // left out here, and xrefs are handled by PurgeXrefs.
                        count += PurgeTable(tr, db, db.BlockTableId, r =>
                        {
                            var btr = (BlockTableRecord)r;
                            return !btr.IsLayout && !btr.IsFromExternalReference && !btr.IsDependent;
                        });
                    }
                    if (options.Has(PurgeOption.Layer))
                    {
                        count += PurgeTable(tr, db, db.LayerTableId, r => true);
                    }
                    if (options.Has(PurgeOption.LineType))
                    {
                        count += PurgeTable(tr, db, db.LinetypeTableId, r => true);
                    }
                    if (options.Has(PurgeOption.TextStyle))
                    {
                        // The text style table holds both kinds. TextStyle takes the records that
                        // are not shape files and Form takes the shape files, so with both flags
                        // the table is swept in two passes.
                        count += PurgeTable(tr, db, db.TextStyleTableId, r => !((TextStyleTableRecord)r).IsShapeFile);
                    }
                    if (options.Has(PurgeOption.Form))
                    {
                        count += PurgeTable(tr, db, db.TextStyleTableId, r => ((TextStyleTableRecord)r).IsShapeFile);
                    }
                    if (options.Has(PurgeOption.DimStyle))
                    {
                        count += PurgeTable(tr, db, db.DimStyleTableId, r => true);
                    }
                    if (options.Has(PurgeOption.RegApp))
                    {
                        count += PurgeTable(tr, db, db.RegAppTableId, r => true);
                    }
                    // Each flagged kind empties its named-object dictionary of whatever
                    // Database.Purge lets go.
                    foreach (var dictionary in dictionaries)
                    {
                        if (options.Has(dictionary.Key))
                        {
                            count += PurgeDictionary(tr, db, dictionary.Value);
                        }
                    }
                    if (options.Has(PurgeOption.Group))
                    {
                        count += PurgeGroups(tr, db);
                    }
                    if (options.Has(PurgeOption.Xref))
                    {
                        count += PurgeXrefs(tr, db);
                    }
                    // One walk over the blocks serves both flags.
                    if (options.Has(PurgeOption.EmptyText) || options.Has(PurgeOption.ZeroLength))
                    {
                        count += PurgeEntities(tr, db, options);
                    }
                    tr.Commit();
                }
                total += count;
            }
            while (count > 0);
            return total;
        }

        private static int PurgeTable(Transaction tr, Database db, ObjectId tableId, Func<SymbolTableRecord, bool> filter)
        {
            return Erase(tr, db, Records(tr, tableId, filter));
        }

        /// <summary>The records of a symbol table that the filter takes.</summary>
        private static ObjectIdCollection Records(Transaction tr, ObjectId tableId, Func<SymbolTableRecord, bool> filter)
        {
            // Every record is opened for read to run the filter, and the ids come out in table
            // order.
            var table = (SymbolTable)tr.GetObject(tableId, OpenMode.ForRead);
            var ids = new ObjectIdCollection();
            foreach (ObjectId id in table)
            {
                if (filter((SymbolTableRecord)tr.GetObject(id, OpenMode.ForRead)))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        private static int PurgeDictionary(Transaction tr, Database db, string name)
        {
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            // A drawing without that dictionary purges nothing of that kind.
            if (!nod.Contains(name))
            {
                return 0;
            }
            var dictionary = (DBDictionary)tr.GetObject(nod.GetAt(name), OpenMode.ForRead);
            // Every entry is a candidate; the narrowing is left to Erase.
            var ids = new ObjectIdCollection();
            foreach (DBDictionaryEntry entry in dictionary)
            {
                ids.Add(entry.Value);
            }
            return Erase(tr, db, ids);
        }

        /// <summary>Erases what the database does not keep out of ids.</summary>
        private static int Erase(Transaction tr, Database db, ObjectIdCollection ids)
        {
            // Removes from ids, in place, what must stay. It has to run before the loop, and it
            // makes the returned count that of the objects actually erased.
            db.Purge(ids);
            foreach (ObjectId id in ids)
            {
                tr.GetObject(id, OpenMode.ForWrite).Erase();
            }
            return ids.Count;
        }

        private static int PurgeGroups(Transaction tr, Database db)
        {
            int count = 0;
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            var groups = (DBDictionary)tr.GetObject(nod.GetAt("ACAD_GROUP"), OpenMode.ForRead);
            foreach (DBDictionaryEntry entry in groups)
            {
                var group = (Group)tr.GetObject(entry.Value, OpenMode.ForRead);
                // Only a group with no entities is erased; it is opened for read first and
                // upgraded only when it goes.
                if (group.NumEntities == 0)
                {
                    group.UpgradeOpen();
                    group.Erase();
                    count++;
                }
            }
            return count;
        }

        private static int PurgeXrefs(Transaction tr, Database db)
        {
            // Any xref block is a candidate. Purge keeps those still referenced, and the rest are
            // detached rather than erased.
            var ids = Records(tr, db.BlockTableId, r => ((BlockTableRecord)r).IsFromExternalReference);
            db.Purge(ids);
            foreach (ObjectId id in ids)
            {
                db.DetachXref(id);
            }
            return ids.Count;
        }

        /// <summary>Erases the empty texts and the zero-length curves of every block.</summary>
        private static int PurgeEntities(Transaction tr, Database db, PurgeOption options)
        {
            int count = 0;
            var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            foreach (ObjectId btrId in blocks)
            {
                var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                foreach (ObjectId id in btr)
                {
                    var entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    // MText is judged by its Text, so content made only of formatting codes also
                    // counts as empty. Other entities give null and are never taken as text.
                    var text = entity is DBText ? ((DBText)entity).TextString : entity is MText ? ((MText)entity).Text : null;
                    var curve = entity as Curve;
                    // && binds tighter than ||, so each flag pairs only with its own test. A curve
                    // counts only when its length is exactly 0.0: a line with identical ends goes,
                    // but one 1e-12 long stays.
                    if (options.Has(PurgeOption.EmptyText) && text != null && string.IsNullOrWhiteSpace(text)
                        || options.Has(PurgeOption.ZeroLength) && curve != null
                        && curve.GetDistanceAtParameter(curve.EndParam) - curve.GetDistanceAtParameter(curve.StartParam) == 0.0)
                    {
                        entity.UpgradeOpen();
                        entity.Erase();
                        count++;
                    }
                }
            }
            return count;
        }
    }
}
