/*
 * Sets up an AutoCAD extension that licenses itself and then lets two commands select an entity
 * nested inside a block reference, an external reference or a dimension. On load, Initialize
 * patches shared assembly loading and builds the license. It then starts XrefOffsetApplication,
 * which subscribes to document and command events. While one of the two watched commands runs,
 * each accepted entity pick is replaced by a copy of the nested entity under the pick point,
 * placed in the current space. Copies are tracked and erased when a document's lock mode next
 * changes, and drawings read from disk are cached by file name until then. Without a valid license
 * or trial, a per-session counter caps how many copies can be made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

using FENROTOR_World;
using LoadSharedAssemblies;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using App.Strings;
using Licensing;

[System.Runtime.InteropServices.ComVisible(true)]
public class StartUp : Autodesk.AutoCAD.Runtime.IExtensionApplication
{
    /// <summary>
    /// Patching shared assembly loading comes first, so the assemblies the licensing code needs can
    /// be resolved before InitializeLicense touches them.
    /// </summary>
    void Autodesk.AutoCAD.Runtime.IExtensionApplication.Initialize()
    {
        LoadSharedDlls.Patch(AppDomain.CurrentDomain, System.Reflection.Assembly.GetExecutingAssembly());

        Licensing.LicenseManager.InitializeLicense();
    }

    void Autodesk.AutoCAD.Runtime.IExtensionApplication.Terminate()
    {
        // Shutdown has an empty body, so unloading releases neither the license nor the event
        // subscriptions made at start-up.
        Licensing.LicenseManager.Shutdown();
    }
}

namespace Licensing
{
    internal class LicenseManager
    {
        /// <summary>
        /// Null until InitializeLicense runs. XrefOffsetApplication.InitializeApplication
        /// dereferences it, so the license must be created before that call.
        /// </summary>
        internal static License CurrentLicense;

        internal static void InitializeLicense()
        {
            // A second call returns at once, so the license and every event subscription are set
            // up only once per session.
            if (!ReferenceEquals(CurrentLicense, null)) return;

            LicenseOptions options = new LicenseOptions();

            options.iCode = StringTable.LookupString0();

            options.ProductName = GetAssemblyInfo().ProductName;
            options.ProductVersion = GetAssemblyInfo().Version;
            options.AcadAppCOM = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;

            options.SpecialKey = StringTable.LookupString1();
            // A trial limit of 15 together with the timer trial mode are passed to the licensing
            // library. The per-session copy cap further down is a separate counter.
            options.TrialLimit = 15;
            options.TrialMode = License.TrialMode.TrialTimer;

            string fRef = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The directory of the loaded assembly, not the process's working directory.
            options.AppPath = System.IO.Path.GetDirectoryName(fRef);

            CurrentLicense = License.NewLicense(options, StringTable.LookupString2());

            // Called only after CurrentLicense is assigned, because InitializeApplication checks
            // the license straight away.
            XrefOffset.XrefOffsetApplication.InitializeApplication();
        }

        private static Microsoft.VisualBasic.ApplicationServices.AssemblyInfo GetAssemblyInfo()
        {
            return new Microsoft.VisualBasic.ApplicationServices.AssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly());
        }

        internal static void Shutdown()
        {
        }

        /// <summary>
        /// A static field initializer, so it is set before any static member of LicenseManager is
        /// first used. License check results count as passing only when they equal this value.
        /// </summary>
        internal static string ProtectionKey = StringTable.LookupString3();
    }
}

namespace XrefOffset
{
    public class XrefOffsetApplication
    {
        /// <summary>
        /// Ids of the copies made by OnPromptForEntityEnding. EraseCreatedObjects erases them and
        /// empties the collection.
        /// </summary>
        private static ObjectIdCollection createdObjectIds = new ObjectIdCollection();

        /// <summary>
        /// Databases keyed by their original file name, shared by CloneNestedEntity and CopyLayer
        /// so that each drawing is read at most once between two clean-ups.
        /// </summary>
        private static Dictionary<string, Database> openDatabases = new Dictionary<string, Database>();

        /// <summary>
        /// True only while ReplaceSelectedObject runs, so that if the replacement raises the event
        /// again, the handler does not clone a second time.
        /// </summary>
        private static bool replacingSelection;
        /// <summary>
        /// -1 means licensed or in a valid trial, and then nothing is counted. 0 and up counts the
        /// copies made in this session.
        /// </summary>
        public static long TTcounter = 0;
        private const int TrialUseLimit = 5;

        /// <summary>
        /// Looks in three places in turn: the cache, then the drawings open in the editor (matched
        /// on OriginalFileName), and finally a new side database read from disk. The result is
        /// cached in all but the first case, so later calls with the same name return the same
        /// database.
        /// </summary>
        private static Database GetDatabase(string fileName)
        {
            if (openDatabases.ContainsKey(fileName))
            {
                return openDatabases[fileName];
            }

            // Check for the Xref to be already open
            foreach (Document dwg in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
            {
                if (dwg.Database.OriginalFileName == fileName)
                {
                    openDatabases.Add(fileName, dwg.Database);
                    return dwg.Database;
                }
            }

            // Load the Xref
            Database xrefDb = new Database(false, true);
            // FileShare.ReadWrite lets the file be read while another process has it open. A
            // missing or unreadable file throws to the caller.
            xrefDb.ReadDwgFile(fileName, FileShare.ReadWrite, true, null);
            openDatabases.Add(fileName, xrefDb);

            return xrefDb;
        }

        /// <summary>
        /// Runs when any document's lock mode is about to change, so copies last only until then.
        /// An empty collection skips everything, including clearing the database cache.
        /// </summary>
        private static void EraseCreatedObjects(Document doc)
        {
            if (createdObjectIds != null && createdObjectIds.Count > 0)
            {
                try
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        foreach (ObjectId id in createdObjectIds)
                        {
                            // The third argument opens the object even if it is already erased, so
                            // an id erased by undo does not throw here, and it is not erased again.
                            DBObject created = tr.GetObject(id, OpenMode.ForWrite, true);
                            if (!created.IsErased)
                            {
                                created.Erase();
                            }
                        }
                        tr.Commit();
                    }

                    // Only side databases read from disk are disposed. Databases that belong to
                    // open documents stay in the editor's ownership.
                    foreach (Database xrefDb in openDatabases.Values)
                    {
                        bool isOpen = false;
                        foreach (Document dwg in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
                        {
                            if (dwg.Database == xrefDb)
                            {
                                isOpen = true;
                                break;
                            }
                        }
                        if (!isOpen)
                        {
                            xrefDb.Dispose();
                        }
                    }
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    createdObjectIds.Clear();
                    openDatabases.Clear();
                }
            }
        }

        /// <summary>
        /// Parses the handle as hexadecimal, so "2F" becomes 47. Text that is not hex throws
        /// FormatException. The id is looked up without creating a missing one.
        /// </summary>
        private static ObjectId GetObjectIdFromHandle(string handleText, Database db)
        {
            long value = Convert.ToInt64(handleText, 16);
            Handle handle = new Handle(value);
            return db.GetObjectId(false, handle, 0);
        }

        /// <summary>
        /// Chooses whether copies go on the current layer. The choice is kept in the static field
        /// and in the user's registry hive, so later sessions read it back.
        /// </summary>
        [CommandMethod("JTBPLUGINS", "XOFFSETLAYER", CommandFlags.Modal)]
        public static void XrefOffsetLayer()
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            Editor ed = dwg.Editor;

            PromptKeywordOptions pKeyOpts = new PromptKeywordOptions(StringTable.LookupString4());
            pKeyOpts.AllowNone = true;
            pKeyOpts.Keywords.Add(StringTable.LookupString5());
            pKeyOpts.Keywords.Add(StringTable.LookupString6());
            // The default keyword shows the current choice, so pressing Enter keeps it.
            pKeyOpts.Keywords.Default = useCurrentLayer ? StringTable.LookupString5() : StringTable.LookupString6();

            PromptResult pKeyRes = ed.GetKeywords(pKeyOpts);

            // Any status other than OK, such as a cancel, leaves both the field and the registry
            // unchanged.
            if (pKeyRes.Status == PromptStatus.OK)
            {
                useCurrentLayer = pKeyRes.StringResult == StringTable.LookupString5();

                using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(StringTable.LookupString7()))
                {
                    regKey.SetValue(StringTable.LookupString8(), useCurrentLayer ? 1 : 0, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Returns true only when the version text parses and is at most maxversion. A null, empty
        /// or unparsable value returns false. With the caller's 25.1, "25.0" passes and "26.0"
        /// fails.
        /// </summary>
        public static bool ValidCadVersion(double maxversion)
        {
            bool valid = false;
            string version = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(StringTable.LookupString9()) as string;

            double number;
            if (!string.IsNullOrEmpty(version))
            {
                // Only the first four characters are parsed, such as "25.0" from a longer version
                // string, with a point as the decimal separator whatever the user's culture. A
                // version string shorter than four characters would throw here.
                if (double.TryParse(version.Substring(0, 4), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    if (number <= maxversion)
                    {
                        valid = true;
                    }
                }
            }

            return valid;
        }

        internal static void InitializeApplication()
        {
            // On an unsupported version the method returns after the message, so no events are
            // hooked and the commands never swap any picks.
            if (!ValidCadVersion(25.1))
            {
                MessageBox.Show(StringTable.LookupString10(), StringTable.LookupString11(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(StringTable.LookupString7());
            if (regKey != null)
            {
                try
                {
                    // If the key exists but the value does not, the default of 1 gives true. If
                    // the key is missing, the field keeps its initial false. A value of another
                    // type makes the cast throw, and the catch keeps the current setting.
                    useCurrentLayer = (int)regKey.GetValue(StringTable.LookupString8(), 1) == 1; // default value = 1 (True)
                }
                catch
                {
                }
                regKey.Close();
            }

            Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            int days = 0;

            // The days count comes back through ref and is used only in the trial message.
            if (LicenseManager.CurrentLicense.CheckLicenseOrTrial(false, ref days, false) == LicenseManager.ProtectionKey)
            {
                // A passing check turns the counter off. The second check then separates a full
                // license from a running trial when choosing the message.
                TTcounter = -1;
                if (LicenseManager.CurrentLicense.Licensed(false, false, true) == LicenseManager.ProtectionKey)
                {
                    editor.WriteMessage(StringTable.LookupString12());
                }
                else
                {
                    editor.WriteMessage(StringTable.LookupString13() + days.ToString() + StringTable.LookupString14());
                }
            }
            else
            {
                editor.WriteMessage(StringTable.LookupString15());
                // Turns the counter on from zero, so CloneNestedEntity caps this session's copies.
                TTcounter = 0;
            }

            PrepareDocumentHandlers();

            DocumentCollection dwgs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            // These handlers are lambdas that are not stored, so they stay attached for the life
            // of the session.
            dwgs.DocumentLockModeWillChange += (sender, e) => EraseCreatedObjects(e.Document);
            dwgs.DocumentCreated += (sender, e) => AttachDocument(e.Document);
            // Documents opened before start-up are attached here. Later ones are attached through
            // DocumentCreated.
            foreach (Document dwg in dwgs)
            {
                AttachDocument(dwg);
            }
        }

        private static void PrepareDocumentHandlers()
        {
        }

        private static void AttachDocument(Document doc)
        {
            PrepareDocumentHandlers();

            // Ended, cancelled and failed all go to one handler, so the pick hook is removed
            // however the command finishes.
            doc.CommandWillStart += OnCommandWillStart;
            doc.CommandEnded += OnCommandFinished;
            doc.CommandCancelled += OnCommandFinished;
            doc.CommandFailed += OnCommandFinished;
        }

        private static void DetachDocument(Document doc)
        {
            doc.CommandWillStart -= OnCommandWillStart;
            doc.CommandEnded -= OnCommandFinished;
            doc.CommandCancelled -= OnCommandFinished;
            doc.CommandFailed -= OnCommandFinished;
        }

        private static void OnCommandWillStart(object sender, CommandEventArgs e)
        {
            // The pick hook is added only for the two command names from the string table, so
            // other commands see their picks unchanged.
            if (e.GlobalCommandName == StringTable.LookupString16() || e.GlobalCommandName == StringTable.LookupString17())
            {
                ((Document)sender).Editor.PromptForEntityEnding += OnPromptForEntityEnding;
            }
        }

        private static void OnCommandFinished(object sender, CommandEventArgs e)
        {
            if (e.GlobalCommandName == StringTable.LookupString16() || e.GlobalCommandName == StringTable.LookupString17())
            {
                ((Document)sender).Editor.PromptForEntityEnding -= OnPromptForEntityEnding;
            }
        }

        // Replace the picked reference with a copy of the nested entity under the picked point
        private static void OnPromptForEntityEnding(object sender, PromptForEntityEndingEventArgs e)
        {
            // Only successful picks are swapped. Cancelled or failed prompts pass through
            // untouched.
            if (!replacingSelection && e.Result.Status == PromptStatus.OK)
            {
                if (createdObjectIds == null)
                {
                    createdObjectIds = new ObjectIdCollection();
                }
                Editor ed = sender as Editor;
                ObjectId cloneId = CloneNestedEntity(e.Result.ObjectId, ed, e.Result.PickedPoint);
                // A null id leaves the original pick in place. This covers refusals, unsupported
                // entities and errors.
                if (cloneId != ObjectId.Null)
                {
                    replacingSelection = true;
                    SelectedObject selected = new SelectedObject(cloneId, SelectionMethod.NonGraphical, new IntPtr(-1));
                    e.ReplaceSelectedObject(selected);
                    replacingSelection = false;
                }
            }
        }

        /// <summary>
        /// Returns the id of a new entity in the current space, or ObjectId.Null. Only block
        /// references and dimensions are handled. For these, the nested entity under the same point
        /// is found with a non-interactive nested pick, copied, given a layer and moved by each
        /// container's transform. A return before Commit disposes the transaction, which discards
        /// its changes.
        /// </summary>
        private static ObjectId CloneNestedEntity(ObjectId pickedId, Editor ed, Point3d pickedPoint)
        {
            Database db = pickedId.Database;
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBObject picked = tr.GetObject(pickedId, OpenMode.ForRead);
                    BlockReference blockRef = picked as BlockReference;

                    bool isDimension = picked is AlignedDimension ||
                                      picked is ArcDimension ||
                                      picked is DiametricDimension ||
                                      picked is Dimension ||
                                      picked is LineAngularDimension2 ||
                                      picked is OrdinateDimension ||
                                      picked is Point3AngularDimension ||
                                      picked is RadialDimension ||
                                      picked is RadialDimensionLarge ||
                                      picked is RotatedDimension;

                    // The block path and the dimension path share one branch. A dimension has no
                    // BlockTableRecord loaded here, so blockDef stays null for it.
                    if (blockRef != null || isDimension)
                    {
                        BlockTableRecord blockDef = null;
                        if (blockRef != null)
                        {
                            ObjectId blockDefId = blockRef.BlockTableRecord;
                            blockDef = tr.GetObject(blockDefId, OpenMode.ForRead) as BlockTableRecord;
                        }
                        // For a dimension, blockDef is still null, and isDimension alone lets the
                        // nested pick go ahead.
                        if (blockDef != null || isDimension)
                        {
                            PromptNestedEntityOptions nestedOpts = new PromptNestedEntityOptions(StringTable.LookupString18());
                            nestedOpts.NonInteractivePickPoint = pickedPoint;
                            nestedOpts.UseNonInteractivePickPoint = true;
                            PromptNestedEntityResult nestedRes = ed.GetNestedEntity(nestedOpts);
                            if (nestedRes.Status == PromptStatus.OK)
                            {
                                // The check comes before the increment. Starting from 0, the picks
                                // at counts 0 through 5 go ahead, so six copies succeed and the
                                // seventh is refused.
                                if (TTcounter > 5)
                                {
                                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(StringTable.LookupString19());
                                    tr.Commit();
                                    return ObjectId.Null;
                                }

                                // The counter is raised before the entity type is checked, so a
                                // refused text pick still uses up one count.
                                if (TTcounter > -1)
                                {
                                    TTcounter += 1;
                                }
                                ObjectId nestedId = nestedRes.ObjectId;
                                ObjectId[] containers = nestedRes.GetContainers();
                                DBObject nested = tr.GetObject(nestedId, OpenMode.ForRead);
                                // A picked vertex is replaced by the polyline that owns it, so the
                                // whole polyline is copied.
                                if (nested is PolylineVertex3d || nested is Vertex2d)
                                {
                                    nestedId = nested.OwnerId;
                                    nested = tr.GetObject(nestedId, OpenMode.ForRead);
                                }
                                if (nested is MText || nested is DBText || !(nested is Entity))
                                {
                                    return ObjectId.Null;
                                }
                                Entity source = (Entity)nested;
                                Entity clone = null;
                                ObjectId cloneId;
                                BlockTableRecord currentSpace = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                                // An entity from the drawing itself is cloned in memory. An entity
                                // from another drawing is located in that drawing's database by
                                // handle and then wblock-cloned into the current space.
                                if (source.Database == db)
                                {
                                    clone = source.Clone() as Entity;
                                    currentSpace.AppendEntity(clone);

                                    tr.AddNewlyCreatedDBObject(clone, true);
                                }
                                else
                                {
                                    Database xrefDb = GetDatabase(source.Database.OriginalFileName);
                                    ObjectId xrefId = GetObjectIdFromHandle(source.Handle.ToString(), xrefDb);
                                    IdMapping mapping = new IdMapping();
                                    ObjectIdCollection ids = new ObjectIdCollection();
                                    ids.Add(xrefId);
                                    // DuplicateRecordCloning.Ignore keeps existing records of the
                                    // same name in the target. The mapping then gives the id of
                                    // the new copy.
                                    xrefDb.WblockCloneObjects(ids, currentSpace.ObjectId, mapping, DuplicateRecordCloning.Ignore, false);

                                    cloneId = mapping.Lookup(xrefId).Value;
                                    clone = tr.GetObject(cloneId, OpenMode.ForWrite) as Entity;
                                }
                                if (clone == null)
                                {
                                    return ObjectId.Null;
                                }
                                try
                                {
                                    // A layer copy that fails is only reported. The copy keeps the
                                    // layer it was cloned with.
                                    CopyLayer(source, clone, containers, tr, tr);
                                }
                                catch (System.Exception ex)
                                {
                                    ed.WriteMessage(StringTable.LookupString20() + ex.Message);
                                }
                                cloneId = clone.ObjectId;
                                // Recorded before the layer override and the transform, so the
                                // copy is erased later even if those steps fail.
                                createdObjectIds.Add(cloneId);

                                try
                                {
                                    // The current-layer option wins. Otherwise, for a copy taken
                                    // from an external reference definition, its extended data
                                    // values are stripped. The empty catch means any failure here
                                    // still returns the copy.
                                    if (useCurrentLayer)
                                    {
                                        clone.LayerId = db.Clayer;
                                    }
                                    else if (blockDef.IsFromExternalReference)
                                    {
                                        StripXDataValues(clone);
                                    }
                                }
                                catch
                                {
                                }

                                // Each container's BlockTransform is applied in turn. This moves
                                // the copy from the coordinates of the nested definition into the
                                // space where the picked reference sits.
                                foreach (ObjectId containerId in containers)
                                {
                                    BlockReference container = tr.GetObject(containerId, OpenMode.ForRead) as BlockReference;
                                    if (container != null)
                                    {
                                        clone.TransformBy(container.BlockTransform);
                                    }
                                }
                                tr.TransactionManager.QueueForGraphicsFlush();
                                tr.Commit();
                                return cloneId;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string productName = versionInfo.ProductName;
                ed.WriteMessage(StringTable.LookupString21() + ex.Message + StringTable.LookupString22() + productName + StringTable.LookupString23());

                return ObjectId.Null;
            }
            // Reached when the pick is neither a block reference nor a dimension, or when the
            // nested pick is not OK. No changes are committed.
            return ObjectId.Null;
        }

        /// <summary>
        /// Copies the layer of the entity chosen by GetLayerEntity. If that entity is on the same
        /// layer as the source, the copy keeps its cloned layer.
        /// </summary>
        private static void CopyLayer(Entity source, Entity clone, ObjectId[] containers, Transaction tr, Transaction secondTransaction)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Entity layerSource = GetLayerEntity(source, containers, tr);
            if (layerSource.LayerId == source.LayerId)
            {
                return;
            }

            ed.WriteMessage(StringTable.LookupString24() + layerSource.Layer);

            if (clone.Database == layerSource.Database)
            {
                clone.LayerId = layerSource.LayerId;
            }
            else
            {
                Database xrefDb = GetDatabase(layerSource.Database.OriginalFileName);
                string layerName = layerSource.Layer;

                // Only the text after the first occurrence of the separator string is kept. The +1
                // skips exactly one character past the match.
                if (layerName.Contains(StringTable.LookupString25()))
                {
                    layerName = layerName.Substring(layerName.IndexOf(StringTable.LookupString25()) + 1);
                }

                ObjectId layerId;
                using (Transaction xrefTr = xrefDb.TransactionManager.StartTransaction())
                {
                    LayerTable layers = (LayerTable)xrefTr.GetObject(xrefDb.LayerTableId, OpenMode.ForRead);
                    // The LayerTable indexer throws if the name is missing. The caller catches
                    // this and reports it.
                    layerId = layers[layerName];
                }
                IdMapping mapping = new IdMapping();
                ObjectIdCollection ids = new ObjectIdCollection();
                ids.Add(layerId);
                // DuplicateRecordCloning.Ignore reuses a layer of the same name already in the
                // target, and the mapping points to that existing layer.
                xrefDb.WblockCloneObjects(ids, clone.Database.LayerTableId, mapping, DuplicateRecordCloning.Ignore, false);

                clone.LayerId = mapping.Lookup(layerId).Value;
            }
        }

        /// <summary>
        /// If the source is on the layer named in the string table, the first container on any
        /// other layer supplies the layer instead. With no containers, or with all of them on that
        /// layer, the source is returned. The cast throws if a container is not an entity.
        /// </summary>
        private static Entity GetLayerEntity(Entity source, ObjectId[] containers, Transaction tr)
        {
            if (source.Layer != StringTable.LookupString26())
            {
                return source;
            }

            if (containers == null)
            {
                return source;
            }

            for (int i = 0; i < containers.Length; i++)
            {
                ObjectId containerId = containers[i];
                Entity container = (Entity)tr.GetObject(containerId, OpenMode.ForRead);
                if (container.Layer != StringTable.LookupString26())
                {
                    return container;
                }
            }

            return source;
        }

        /// <summary>
        /// Performs the same lookup as GetLayerEntity.
        /// </summary>
        private static Entity FindLayerEntity(Entity source, ObjectId[] containers, Transaction tr)
        {
            if (source.Layer != StringTable.LookupString26())
            {
                return source;
            }

            if (containers == null)
            {
                return source;
            }

            for (int i = 0; i < containers.Length; i++)
            {
                ObjectId containerId = containers[i];
                Entity container = (Entity)tr.GetObject(containerId, OpenMode.ForRead);

                if (container.Layer != StringTable.LookupString26())
                {
                    return container;
                }
            }

            return source;
        }

        /// <summary>
        /// Only registered-application name entries are kept. For example, [app name, text, real]
        /// becomes [app name], which drops every value while keeping the registrations.
        /// </summary>
        private static void StripXDataValues(DBObject obj)
        {
            ResultBuffer xdata = obj.XData;
            if (xdata == null) return;
            ResultBuffer kept = new ResultBuffer();
            foreach (TypedValue value in xdata)
            {
                if (value.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                {
                    kept.Add(value);
                }
            }
            obj.XData = kept;
        }

        /// <summary>
        /// Starts false. InitializeApplication sets it from the registry, and XOFFSETLAYER sets it
        /// from the user's choice.
        /// </summary>
        private static bool useCurrentLayer = false;
    }
}
