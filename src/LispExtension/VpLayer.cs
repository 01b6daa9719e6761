/*
 * Defines AutoLISP functions that change layer state inside a paper-space viewport. They freeze or
 * thaw named layers, thaw every layer, set per-viewport color, linetype, lineweight and plot style
 * overrides on one layer, or remove those overrides. Each public method passes a lambda to
 * LispFunctionHelpers.CatchApply. The lambda turns the argument buffer into a TypedValue array,
 * checks that the first argument is a Viewport id, edits objects in one transaction and commits.
 * VpFreeze and VpThaw share vpFreezeOrThaw and differ only in its flag. The override and removal
 * functions refuse to run below application version 17.1.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace LispExtension
{
    /// <summary>
    /// Holds no fields, so each call works only from its arguments and the active document's
    /// database.
    /// </summary>
    public class VpLayer
    {
        
        /// <summary>
        /// Équivalent à: (command "_-layer" "vp" "f" "nom du calque" "")
        /// (command "_-layer" "vp" "f" '("calque1" "calque2") "")
        /// (command "_-layer" "vp" "f" "calque1,calque2" "")
        /// (command "_-layer" "vp" "f" (strcat "calque1" "," "calque2" "") "")
        /// </summary>
        [LispFunction("gc-VpFreeze")]
        public TypedValue VpFreeze(ResultBuffer resbuf)
        {
            // Passing true makes the shared helper freeze the listed layers.
            return vpFreezeOrThaw(resbuf, true);
        }

        /// <summary>
        /// Équivalent à: (command "_-layer" "vp" "t" "nom du calque" "")
        /// (command "_-layer" "vp" "t" '("calque1" "calque2") "")
        /// (command "_-layer" "vp" "t" "calque1,calque2" "")
        /// (command "_-layer" "vp" "t" (strcat "calque1" "," "calque2" "") "")
        /// </summary>
        [LispFunction("gc-VpThaw")]
        public TypedValue VpThaw(ResultBuffer resbuf)
        {
            // Passing false makes the shared helper thaw the listed layers instead of freezing
            // them.
            return vpFreezeOrThaw(resbuf, false);
        }

        /// <summary>
        /// Équivalent à: (command "_-layer" "vp" "t" "*" "")
        /// </summary>
        [LispFunction("gc-VpThawAll")]
        public TypedValue VpThawAll(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply<TypedValue>(resbuf, (ResultBuffer innerResbuf) =>
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                // GetAsArray is called with 1, and only the first element, the viewport id, is
                // read.
                TypedValue[] array = LispFunctionHelpers.GetAsArray(innerResbuf, 1);
                ObjectId id = LispFunctionHelpers.GetAsObjectId(array[0]);
                // The class is checked on the ObjectId itself, so a non-viewport id is rejected
                // before any transaction is started.
                if (id.ObjectClass != RXObject.GetClass(typeof(Viewport)))
                {
                    throw new LispException("type d'entité incorrect");
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Viewport vp = (Viewport)tr.GetObject(id, OpenMode.ForRead);
                    LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(lt[vp.Layer], OpenMode.ForRead);
                    // The viewport sits on this layer, and AutoCAD refuses to open an entity for
                    // write on a locked layer, so the lock is lifted first and its earlier state
                    // remembered.
                    Boolean needToRestoreLayerLockedState = ltr.IsLocked;
                    if (needToRestoreLayerLockedState)
                    {
                        ltr.UpgradeOpen();
                        ltr.IsLocked = false;
                    }
                    // This must follow the unlock above, or opening the viewport for write fails
                    // on a locked layer.
                    vp.UpgradeOpen();
                    vp.ThawAllLayersInViewport();
                    if (needToRestoreLayerLockedState)
                    {
                        // The lock is restored before Commit so the layer ends as it began; if
                        // anything throws earlier, disposing the uncommitted transaction rolls
                        // back the unlock too.
                        ltr.IsLocked = true;
                    }
                    tr.Commit();
                }
                // Returns T on success, whereas the other functions here return nil.
                return new TypedValue((Int32)LispDataType.T_atom);

            });
        }

        /// <summary>
        /// Équivalent à: (command "_-layer" "vp" "c" "4" "calque" "" "" "" "" "")
        /// (command "_-layer" "vp" "c" '(255 0 0) "calque" "" "" "" "" "")
        /// (command "_-layer" "vp" "c" '("byblock" "byblock") "calque" "" "" "" "" "")
        /// </summary>
        [LispFunction("gc-VpLayerOverride")]
        public TypedValue VpLayerOverride(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply<TypedValue>(resbuf, (ResultBuffer innerResbuf) =>
            {
                // i is a cursor into the argument array; each branch advances it past what it
                // consumed, so the optional arguments after the color are found relative to it.
                Int32 i = 0;
                if (Application.Version < new Version(17, 1))
                {
                    throw new LispException("fonction uniquement accessible à partir de AutoCAD 2008");
                }
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                // Allows 3 to 9 elements: id, layer name, color, then optional linetype,
                // lineweight and plot style; a color list takes four elements (ListBegin, book,
                // name, ListEnd), so the longest call is 2 + 4 + 3 = 9.
                TypedValue[] array = LispFunctionHelpers.GetAsArray(innerResbuf, 3, 9);
                ObjectId id = LispFunctionHelpers.GetAsObjectId(array[i++]);
                String layerName = LispFunctionHelpers.GetAsString(array[i++]);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    if (id.ObjectClass != RXObject.GetClass(typeof(Viewport)))
                    {
                        throw new LispException("type d'entité incorrect");
                    }
                    Viewport vp = (Viewport)tr.GetObject(id, OpenMode.ForRead);
                    LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    if (!lt.Has(layerName))
                    {
                        throw new LispException("calque introuvable");
                    }
                    // Opened for write because the LayerViewportProperties taken from this record
                    // are edited in place and saved with it.
                    LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(lt[layerName], OpenMode.ForWrite);
                    LayerViewportProperties lvpp = ltr.GetViewportOverrides(id);
                    // A nil color leaves the color override unchanged; the else branch only steps
                    // the cursor past it.
                    if (array[i].TypeCode != (Int32)LispDataType.Nil)
                    {
                        if (array[i].TypeCode == (Int32)LispDataType.Int16)
                        {
                            Int16 colorIndex = LispFunctionHelpers.GetAsShort(array[i++]);
                            // Only true ACI colors 1 to 255 are accepted, so 0 and 256 are
                            // rejected here.
                            if (colorIndex < 1 || colorIndex > 255)
                            {
                                throw new LispException("index de couleur incorrect");
                            }
                            lvpp.Color = Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
                        }
                        else if (array[i].TypeCode == (Int32)LispDataType.Point3d)
                        {
                            // A point is read as RGB; each checked cast truncates toward zero, so
                            // 12.7 becomes 12, while a component such as 256.0 or -1.0 overflows
                            // and is reported as bad RGB values.
                            Point3d rgb = LispFunctionHelpers.GetAsPoint3d(array[i++]);
                            try
                            {
                                Byte r = checked((Byte)(rgb.X));
                                Byte g = checked((Byte)(rgb.Y));
                                Byte b = checked((Byte)(rgb.Z));
                                lvpp.Color = Color.FromRgb(r, g, b);
                            }
                            catch
                            {
                                throw new LispException("valeurs RGB incorrectes");
                            }
                        }
                        else if (array[i].TypeCode == (Int32)LispDataType.ListBegin)
                        {
                            // The list form must begin with a string. With ListBegin at index 2,
                            // the book is read at 3 and the name at 4, and i += 2 then moves to 6,
                            // past the name and ListEnd.
                            if (array[i + 1].TypeCode == (Int32)LispDataType.Text)
                            {
                                String colorBook = LispFunctionHelpers.GetAsString(array[++i]);
                                String colorName = LispFunctionHelpers.GetAsString(array[++i]);
                                try
                                {
                                    // FromNames takes the name first and the book second, the
                                    // reverse of their order in the Lisp list.
                                    lvpp.Color = Color.FromNames(colorName, colorBook);
                                    i += 2;
                                }
                                catch
                                {
                                    throw new LispException("nom de couleur incorrect");
                                }
                            }
                            else
                            {
                                throw new ArgumentTypeException("fixnump or stringp", array[i + 1]);
                            }
                        }
                        else
                        {
                            throw new ArgumentTypeException("fixnump or consp", array[i]);
                        }
                    }
                    else
                    {
                        i++;
                    }
                    // After the color, at most three arguments may remain: linetype, lineweight
                    // and plot style; for example, i = 3 with 7 elements gives 7 > 6 and raises
                    // TooManyArgs.
                    if (array.Length > i + 3)
                    {
                        throw new TooManyArgsException();
                    }
                    // Each remaining argument is optional and may be nil, which skips it and keeps
                    // the existing override.
                    if (array.Length > i)
                    {
                        if (array[i].TypeCode != (Int32)LispDataType.Nil)
                        {
                            String lineType = LispFunctionHelpers.GetAsString(array[i++]);
                            LinetypeTable lyt = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
                            // The linetype must already be loaded in the drawing's linetype table;
                            // its name is not loaded on demand.
                            if (!lyt.Has(lineType))
                            {
                                throw new LispException("type de ligne incorrect");
                            }
                            lvpp.LinetypeObjectId = lyt[lineType];
                        }
                        else
                        {
                            i++;
                        }
                        if (array.Length > i)
                        {
                            if (array[i].TypeCode != (Int32)LispDataType.Nil)
                            {
                                Int16 lineWeight = LispFunctionHelpers.GetAsShort(array[i++]);
                                try
                                {
                                    // The short is cast straight to LineWeight; any exception from
                                    // the assignment is reported as an incorrect lineweight.
                                    lvpp.LineWeight = (LineWeight)lineWeight;
                                }
                                catch
                                {
                                    throw new LispException("épaisseur de ligne incorrecte");
                                }
                            }
                            else
                            {
                                i++;
                            }
                            if (array.Length > i)
                            {
                                if (array[i].TypeCode != (Int32)LispDataType.Nil)
                                {
                                    // PSTYLEMODE 0 means the drawing uses named plot styles, so
                                    // only then is the name applied; in color-dependent mode a
                                    // given plot style is ignored without error.
                                    if ((Int16)Application.GetSystemVariable("pstylemode") == 0)
                                    {
                                        // This is the last slot, so the cursor is not advanced.
                                        String plotStyleName = LispFunctionHelpers.GetAsString(array[i]);
                                        try
                                        {
                                            lvpp.PlotStyleName = plotStyleName;
                                        }
                                        catch
                                        {
                                            throw new LispException("style de tracé incorrect");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
                // Returns nil on success, like VpLayerRemoveAll.
                return new TypedValue((Int32)LispDataType.Nil);

            });
        }

        /// <summary>
        /// Équivalent à: (vlax-invoke fenID 'removeOverrides)
        /// </summary>
        [LispFunction("gc-VpLayerRemoveAll")]
        public TypedValue VpLayerRemoveAll(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply<TypedValue>(resbuf, (ResultBuffer innerResbuf) =>
            {
                if (Application.Version < new Version(17, 1))
                {
                    throw new LispException("fonction uniquement accessible à partir de AutoCAD 2008");
                }
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                // Expects exactly two arguments: the viewport id and the layer name.
                TypedValue[] array = LispFunctionHelpers.GetAsArray(innerResbuf, 2);
                ObjectId id = LispFunctionHelpers.GetAsObjectId(array[0]);
                String layerName = LispFunctionHelpers.GetAsString(array[1]);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    if (id.ObjectClass != RXObject.GetClass(typeof(Viewport)))
                    {
                        throw new LispException("type d'entité incorrect");
                    }
                    Viewport vp = (Viewport)tr.GetObject(id, OpenMode.ForRead);
                    LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    if (!lt.Has(layerName))
                    {
                        throw new LispException("calque introuvable");
                    }
                    // Opened for write because removing overrides changes this layer record.
                    LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(lt[layerName], OpenMode.ForWrite);
                    LayerViewportProperties lvpp = ltr.GetViewportOverrides(id);
                    // Clears every override this layer carries for this one viewport; other
                    // viewports keep theirs.
                    lvpp.RemoveOverrides();
                    tr.Commit();
                }

                return new TypedValue((Int32)LispDataType.Nil);

            });
        }

        #region Private Methods
        /// <summary>
        /// gc-VpFreeze ou gc-VpThaw
        /// </summary>
        private TypedValue vpFreezeOrThaw(ResultBuffer resbuf, Boolean frz)
        {
            return LispFunctionHelpers.CatchApply<TypedValue>(resbuf, (ResultBuffer innerResbuf) =>
            {
                // Works on the active document's database, so the viewport id must belong to that
                // drawing.
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                // At least the viewport id and one layer argument are required, with no upper
                // limit, to allow a Lisp list of any length.
                TypedValue[] array = LispFunctionHelpers.GetAsArray(innerResbuf, 2, Int32.MaxValue);
                ObjectId id = LispFunctionHelpers.GetAsObjectId(array[0]);
                if (id.ObjectClass != RXObject.GetClass(typeof(Viewport)))
                {
                    throw new LispException("type d'entité incorrect");
                }
                List<String> list = new List<String>();
                // Two elements mean a single string. It is split on commas, so "calque1,calque2"
                // gives two names; spaces are not trimmed, so "a, b" gives " b".
                if (array.Length == 2)
                {
                    list.AddRange(LispFunctionHelpers.GetAsString(array[1]).Split(','));
                }
                else if (array[1].TypeCode == (Int32)LispDataType.ListBegin)
                {
                    for (Int32 i = 2; i < array.Length - 1; i++)
                    {
                        list.Add(LispFunctionHelpers.GetAsString(array[i]));
                    }
                }
                else
                {
                    // Three or more elements without a ListBegin at index 1 are not a valid layer
                    // list.
                    throw new ArgumentTypeException("listp", array[1]);
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Viewport vp = (Viewport)tr.GetObject(id, OpenMode.ForRead);
                    LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(lt[vp.Layer], OpenMode.ForRead);
                    // Same unlock-and-restore pattern as VpThawAll, because the viewport on this
                    // layer must be opened for write.
                    Boolean needToRestoreLayerLockedState = ltr.IsLocked;
                    if (needToRestoreLayerLockedState)
                    {
                        ltr.UpgradeOpen();
                        ltr.IsLocked = false;
                    }
                    vp.UpgradeOpen();
                    ObjectIdCollection col = new ObjectIdCollection();
                    foreach (String layerName in list)
                    {
                        // Names not found in the layer table are skipped silently rather than
                        // raising an error.
                        if (lt.Has(layerName))
                        {
                            col.Add(lt[layerName]);
                        }
                    }
                    // The frz flag picks the operation; the same id collection serves both calls.
                    if (frz)
                    {
                        vp.FreezeLayersInViewport(col.GetEnumerator());
                    }
                    else
                    {
                        vp.ThawLayersInViewport(col.GetEnumerator());
                    }
                    if (needToRestoreLayerLockedState)
                    {
                        ltr.IsLocked = true;
                    }
                    // Committing after the relock keeps the layer's lock state unchanged in the
                    // saved result.
                    tr.Commit();
                }
                // Returns nil even when no listed layer was found.
                return new TypedValue((Int32)LispDataType.Nil);

            });
        }
        #endregion
    }
}
