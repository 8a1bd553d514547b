/*
 * Runs inside AutoCAD as an extension application and serves remote requests: construction starts
 * a named-pipe bidirectional service, and the override methods near the end turn each request into
 * a call on the status-returning public methods. Those methods marshal the real work onto the
 * thread that created syncCtrl in Initialize, and results come back through the static fields
 * m_iStatus, m_strFilenames and m_strUnit, so Initialize must have run before any request arrives.
 * Geometry export selects every entity in the active drawing and gives each solid's or surface's
 * faces and edges distinct colors. It then writes a .sat file and a text file that maps subentity
 * indices to those colors. Other requests set named associative variables, report the length unit,
 * and open, save, close or quit drawings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Cad;
using Rennetor.Bidirectional.Interfaces;
using Rennetor.Bidirectional.Base;
using Autodesk.AutoCAD.DatabaseServices.Filters;

[assembly: ExtensionApplication(null)]
namespace AcadCOM
{
    /// <summary>
    /// COM-visible class; with ClassInterfaceType.None, COM clients reach it only through the
    /// interfaces it implements, such as iAcadInProc, while AutoCAD drives it through
    /// IExtensionApplication.
    /// </summary>
    [Guid("FFF71384-320E-4d7b-809A-D0F3C406872D")]
    [ClassInterface(ClassInterfaceType.None)]
    
    public class AcadInProc : BidirectionalBase, IExtensionApplication, iAcadInProc
    {
	
	
	/// <summary>
	/// High byte that marks a true-color value in the data file; unchecked keeps the bit pattern,
	/// so the int is negative, and adding red*65536+green*256+blue fills the low three bytes, e.g.
	/// RGB (0,1,44) gives 0xbb00012c.
	/// </summary>
	private const int m_iTrueColorBase = unchecked((int)0xbb000000);

        /// <summary>
        /// Created in Initialize on the thread AutoCAD loads the extension on; every public request
        /// method tests InvokeRequired against it and uses Invoke to run the work on that thread,
        /// so a request that arrives before Initialize finds it null.
        /// </summary>
        static private System.Windows.Forms.Control syncCtrl;

	/// <summary>
	/// Status of the last marshalled operation, 0 for success and 1 for failure; the worker sets it
	/// and the caller reads it after Invoke returns, because the delegates return nothing.
	/// </summary>
	static private int m_iStatus;
	/// <summary>
	/// §-separated list filled by acisout, alternating .sat and .txt paths, or empty when nothing
	/// was selected.
	/// </summary>
	static private string m_strFilenames;
	/// <summary>
	/// Set by exportUnits and also written into every data file as LengthUnit, so the unit from the
	/// last getGeomunit call is the one an export records.
	/// </summary>
	static private string m_strUnit;
	
        /// <summary>
        /// Reads the link timestamp of the calling assembly and starts the pipe service during
        /// construction, so each new instance opens its own service host.
        /// </summary>
        public AcadInProc()
        {
	    RetrieveLinkerTimestamp();
            m_bSetup = false;
	    Setup();
        }
        
        /// <summary>
        /// Called by AutoCAD when the assembly loads; creating the control here ties its handle to
        /// that thread, which is the thread Invoke later targets.
        /// </summary>
        public void Initialize()
        {
            syncCtrl = new System.Windows.Forms.Control();
            syncCtrl.CreateControl();
        }

        public void Terminate()
        {
	}
	    
	private bool m_bSetup;
	/// <summary>
	/// The m_bSetup guard makes every call after the first on the same instance return at once.
	/// </summary>
	private void Setup(){
            if (!m_bSetup)
                m_bSetup = true;
            else
                return;

            // Registers callback_BeginQuit so the service host is closed when AutoCAD begins to
            // quit; a failure to subscribe is ignored and setup continues.
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Application.BeginQuit +=
                    new EventHandler(callback_BeginQuit);
            }
            catch (System.Exception)
            {
            }

            // The pipe host is localhost on Unix platforms and pipe elsewhere; the third argument
            // is passed as false.
            StartBidirectionalService(
                "net.pipe://" + (Environment.OSVersion.Platform == PlatformID.Unix ? "localhost" : "pipe") + "/" + "com.rennetor.bidirectional.llacad.42a",
                "llacad",
                false);
        }

        /// <summary>
        /// Closes the service host as AutoCAD quits; AutoCAD runtime exceptions from closing are
        /// swallowed so they do not interrupt the quit.
        /// </summary>
        private void callback_BeginQuit(object sender, EventArgs e)
        {
            try
            {
                this.CloseServiceHost();
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            { }
        }
	
        public void Execute(string param)
        {}

        /// <summary>
        /// Runs acisout on the control's thread and returns its § list; status and the return value
        /// are always 0, so an empty filename string is the only sign that nothing was exported.
        /// </summary>
        public long AnalyzeGeometry(out string filenamestr, out int status)
        {
            // Cleared first so that a run which returns early cannot hand back the previous list.
            m_strFilenames = "";
            if (syncCtrl.InvokeRequired)
            {
                syncCtrl.Invoke(new acisoutDelegate(acisout));
            }
            else
            {
                acisout();
            }
            filenamestr = m_strFilenames;
            status = 0;
            return 0;
        }

        /// <summary>
        /// Splits both arguments on § and applies the pairs in order, e.g. names a§b with values
        /// 1§2 set a to 1 and then b to 2. Processing stops at the first pair whose update fails,
        /// and earlier pairs stay applied; the result and status are 1 on failure and 0 otherwise.
        /// Pairs are matched by position, so both strings need the same number of parts.
        /// </summary>
        public long UpdateEquation(string name, string value, out int status)
        {
            long returnValue = 0;
            status = 0;
            char[] cc = "§".ToCharArray();
            string[] arrName = null;
            string[] arrValue = null;
            arrName = name.Split(cc);
            arrValue = value.Split(cc);
            try
            {
                for (int i = 0; i < arrName.GetLength(0); i++)
                {
                    // Reset for each pair because AddOrModifyVariable only ever sets it to 1, on
                    // failure.
                    m_iStatus = 0;
                    if (syncCtrl.InvokeRequired)
                    {
                        syncCtrl.Invoke(new AddOrModifyVariableDelegate(AddOrModifyVariable), new object[] { arrName[i], arrValue[i] });
                    }
                    else
                    {
                        AddOrModifyVariable(arrName[i], arrValue[i]);
                    }
                    status = m_iStatus;
                    if (returnValue == 1 || status == 1)
                        break;
                }
            }
            finally
            {
                // returnValue stays 0 inside the loop, so a failed pair becomes a return value of
                // 1 here.
                if (returnValue == 1 || status == 1)
                    returnValue = 1;
            }
            // Status is 1 when setting a variable failed; a variable that cannot be found is not a
            // failure.
            status = (int)returnValue;
            return returnValue;
        }

	/// <summary>
	/// Runs exportUnits on the control's thread and returns the unit through the shared field;
	/// status is always 0, and an unknown type yields an empty string.
	/// </summary>
	public long getGeomunit(int type, out string unit, out int status)
        {
            m_strUnit = "";
            if (syncCtrl.InvokeRequired)
            {
                syncCtrl.Invoke(new exportUnitsDelegate(exportUnits), new object[] { type });
            }
            else
            {
                exportUnits(type);
            }
            unit = m_strUnit;
            status = 0;
            return 0;
        }

        /// <summary>
        /// status is whatever OpenDwg left in m_iStatus; the return value is always 0.
        /// </summary>
        public long OpenModel(string modelname, int DocType, out int status)
        {
            if (syncCtrl.InvokeRequired)
            {
                syncCtrl.Invoke(new OpenDwgDelegate(OpenDwg), new object[] { modelname });
            }
            else
            {
                OpenDwg(modelname); 
            }
            status = m_iStatus;

            return 0;
        }

        /// <summary>
        /// Saves the active drawing under filename via SaveDwg; status is 1 on failure, including
        /// an empty name, and the return value is always 0.
        /// </summary>
        public long SaveModel(string filename, out int status)
        {
            if (syncCtrl.InvokeRequired)
            {
                syncCtrl.Invoke(new SaveDwgDelegate(SaveDwg), new object[] { filename });
            }
            else
            {
                SaveDwg(filename);
            }
            status = m_iStatus;

            return 0;
        }

        /// <summary>
        /// Closes every open drawing through CloseAllDwgs, discarding unsaved changes; status
        /// reports a failure as 1.
        /// </summary>
        public long Close(out int status)
        {
            if (syncCtrl.InvokeRequired)
            {
                syncCtrl.Invoke(new CloseAllDwgsDelegate(CloseAllDwgs));
            }
            else
            {
                CloseAllDwgs();
            }
            status = m_iStatus;

            return 0;
        }

        /// <summary>
        /// Asks AutoCAD to quit via QuitAcad on the control's thread; the return value is always 0.
        /// </summary>
        public long Quit(out int status)
        {
            if (syncCtrl.InvokeRequired)
            {
                syncCtrl.Invoke(new QuitAcadDelegate(QuitAcad));
            }
            else
            {
                QuitAcad();
            }
            status = m_iStatus;

            return 0;
        }

	/*automation sendcommand won't output .sat files. So using following test function to export geometry */
	[CommandMethod("testacisout")]
	public void testacisout()
	{
            // Runs on AutoCAD's own thread as a command, so it calls acisout directly without
            // marshalling.
            acisout();
	}


        /// <summary>
        /// Exports every entity that SelectAll returns in the active drawing, recursing into block
        /// references, and leaves the resulting file list in m_strFilenames. Files go to the temp
        /// directory, named with a fixed prefix plus a running counter.
        /// </summary>
        public void acisout()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // An empty drawing, or a selection that does not succeed, ends the export with an
            // empty list.
            PromptSelectionResult sel = ed.SelectAll();
            if (sel.Status != PromptStatus.OK)
            {
                m_strFilenames = "";
                return;
            }
            //Create a filepath for all of the acis files we are going to generate
            string filepath = System.IO.Path.GetTempPath() + "rennetor_autocad";
            doc.LockMode();
            int bodycounter = 0;
            List<string> filenames = new List<string>();
            // Holding the document lock across the whole traversal lets the color writes in
            // ColorSolidEdges succeed when this runs outside a command, as it does when marshalled
            // from a request.
            using (DocumentLock LockedDoc = doc.LockDocument())
            {
                doc.LockMode();
                ObjectId[] selectedObjects = sel.Value.GetObjectIds();
                foreach (ObjectId oidBody in selectedObjects)
                {
                    // Each top-level entity starts at nesting level 0 with the identity transform
                    // and an empty handle prefix; bodycounter is passed by reference so file
                    // numbers keep rising across entities and nested blocks.
                    ExportBody(db, ed, filepath, ref bodycounter, filenames, oidBody, 0, Matrix3d.Identity, "");
                }
            }

            // Files are listed pair by pair in export order, .sat then .txt.
            m_strFilenames = String.Join("§", filenames.ToArray());

            // If this fixed directory exists, every exported file is also copied into it,
            // overwriting files of the same name; otherwise the copy step is skipped.
            string destdir = "c:\\comsoltemp";
            if (System.IO.Directory.Exists(destdir))
            {
                try
                {
                    foreach (string fname in filenames)
                    {
                        string fn = System.IO.Path.GetFileName(fname);
                        System.IO.File.Copy(fname, System.IO.Path.Combine(destdir, fn), true);
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                }
            }
            // Queues UNDO with a count of 1 on the command line; it runs after acisout has
            // returned, not before the list is handed back.
            doc.SendStringToExecute("UNDO\n1\n", false, false, false);
        }
	
	/// <summary>
	/// Exports one entity, or, for a block reference, each entity in its block definition.
	/// objTransform is the placement accumulated from the top-level drawing, and strHandle is the
	/// chain of enclosing block reference handles. Entities of any other type are skipped without
	/// using a counter value.
	/// </summary>
	private void ExportBody(
				Database db,
				Editor ed,
				string filepath,
				ref int bodycounter,
				System.Collections.Generic.List<string> filenames,
				ObjectId oidBody,
                                int iBRefLevel,
                                Matrix3d objTransform,
                                string strHandle)
	{
            DBObject oEnt = null;
            string acisfilename;
            // Named from the counter before anything is exported; if an exception follows, the
            // counter does not advance and the next body reuses and overwrites this file.
            string datafilename = filepath + "_" + bodycounter + ".txt";
            using (Transaction tBody = db.TransactionManager.StartTransaction())
            {
                try
                {
                    try
                    {
                        oEnt = tBody.GetObject(oidBody, OpenMode.ForRead);

                        Solid3d temp_solid = null;
                        Surface temp_surf = null;
                        if (oEnt is Solid3d)
                        {
                            temp_solid = (oEnt as Solid3d);
                            // Coloring comes before exportTxtFile, which reads the colors back,
                            // and before AcisOut, so both outputs see the same per-face and
                            // per-edge colors.
                            ColorSolidEdges(temp_solid);
                            exportTxtFile(strHandle + oEnt.Handle.ToString(), datafilename, temp_solid, objTransform);
                        }
                        else if (oEnt is Region)
                        {
                            // temp_solid is still null for a Region, so the data file gets only
                            // its header lines, with no face or edge entries.
                            exportTxtFile(strHandle + oEnt.Handle.ToString(), datafilename, temp_solid, objTransform);
                        }
                        else if (oEnt is Body)
                        {
                            // As for Region, a null solid means only the header is written.
                            exportTxtFile(strHandle + oEnt.Handle.ToString(), datafilename, temp_solid, objTransform);
                        }
                        else if (oEnt is Surface)
                        {
                            temp_surf = (oEnt as Surface);
                            // Surfaces get indexed colors instead of true colors, and their data
                            // file lists ColorIndex values.
                            ColorSolidEdges(temp_surf);
                            exportTxtFile(strHandle + oEnt.Handle.ToString(), datafilename, temp_surf, objTransform);
                        }
                        else if (oEnt is BlockReference)
                        {
                            Handle thisHandle = oEnt.Handle;
                            // Each level appends its handle and an underscore, so a solid 1A0
                            // inside block reference 3C inside block reference 2F gets the
                            // instance ID 2F_3C_1A0.
                            string newHandle = thisHandle.ToString() + "_";
                            BlockReference blockref = (oEnt as BlockReference);
                            ObjectId id = blockref.BlockTableRecord;
                            Matrix3d newTransform = blockref.BlockTransform;
                            // PreMultiplyBy gives objTransform × BlockTransform, so the block's
                            // own placement applies first and the placements of the enclosing
                            // references follow.
                            newTransform = newTransform.PreMultiplyBy(objTransform); 
                            BlockTableRecord acBlkTblRec =
                                 tBody.GetObject(id, OpenMode.ForRead) as BlockTableRecord;
                            foreach (ObjectId blockSubentId in acBlkTblRec)
                            {
                                // Recurses with the same counter and file list, so nested bodies
                                // are numbered in traversal order alongside top-level ones.
                                ExportBody(db, ed, filepath, ref bodycounter, filenames, blockSubentId, iBRefLevel + 1, newTransform, strHandle + newHandle);

                            }
                            // A block reference writes no files itself and returns without
                            // committing; only its contents are exported.
                            return;
                        }
                        else
                            return;
                        // The .sat file is written while the transaction is still open; the .sat
                        // and .txt files with the same counter form a pair and are listed in
                        // that order.
                        DBObjectCollection ents = new DBObjectCollection();
                        ents.Add(oEnt);
                        // For counter 3, the files are <temp>rennetor_autocad_3.sat and _3.txt; they are
                        // overwritten on each export.
                        acisfilename = filepath + "_" + bodycounter + ".sat";
                        // AcisOut is given only this one entity, so each .sat file holds a single
                        // body.
                        Body.AcisOut(acisfilename, ents);
                        filenames.Add(acisfilename);
                        filenames.Add(datafilename);
                        bodycounter++;
                        // commit the transaction

                        tBody.Commit();
                    }
                    catch (System.Exception ex1)
                    {
                        // Any exception prints its message on the command line and skips this
                        // entity; the caller goes on with the remaining entities.
                        ed.WriteMessage("\nException in traversal: {0}", ex1.Message);
                        tBody.Abort();
                        return;
                    }
                }
                finally
                {
                    tBody.Dispose();
                }
         }
	}

        /// <summary>
        /// Writes all 16 matrix elements in row order after the prefix "Transform: ",
        /// comma-separated; e.g. the identity gives Transform: 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1. The
        /// loop covers elements 0 to 11, and the last row is appended separately.
        /// </summary>
        private string TransformToString(Matrix3d objTransform)
        {
            string strFile;
            double[] newmatrix = new double[16];
            newmatrix = objTransform.ToArray();
            strFile = "Transform: ";
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    strFile += newmatrix[row * 4 + col];
                    strFile += (",");
                }
            }
            strFile += newmatrix[12];
            strFile += (",");
            strFile += newmatrix[13];
            strFile += (",");
            strFile += newmatrix[14];
            strFile += (",");
            strFile += newmatrix[15];
            return strFile;
   
        }
	/// <summary>
	/// Gives each face and each edge of the solid a true color that encodes its 1-based position in
	/// the subentity list, so the data file can map colors back to subentities. Faces and edges are
	/// numbered separately, so face 1 and edge 1 get the same color.
	/// </summary>
	private static void ColorSolidEdges(Solid3d objSolid)
	{
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tSolid = db.TransactionManager.StartTransaction())
            {
                // Without the persistent subentity protocol extension the solid stays uncolored;
                // exportTxtFile makes the same check and then writes no face or edge lines.
                IntPtr o =
                    objSolid.QueryX(RXObject.GetClass(typeof(AssocPersSubentityIdPE)));
                if (o == IntPtr.Zero)
                {
                    return;
                }
                AssocPersSubentityIdPE pe =
                    RXObject.Create(o, false) as AssocPersSubentityIdPE;

                // The solid was opened for read by ExportBody's transaction, and it must be
                // write-enabled before SetSubentityColor.
                if (!objSolid.IsWriteEnabled)
                    objSolid.UpgradeOpen();
                try
                {
                    int faceCount = 0;
                    SubentityId[] faces = pe.GetAllSubentities(objSolid, SubentityType.Face);
                    // Counting starts at 1 and the count is split into RGB bytes, e.g. the 70000th
                    // face gets red 1, green 17, blue 112, since 70000 = 65536 + 17×256 + 112.
                    foreach (SubentityId faceId in faces)
                    {
                        // Count our subentities
                        faceCount = faceCount + 1;

                        //0xbb000000+red*65536+green*256+blue: 
                        byte red = (byte)(faceCount / 65536);
                        byte green = (byte)((faceCount % 65536) / 256);
                        byte blue = (byte)(faceCount % 256);
                        Color color = Color.FromRgb(red, green, blue);
                        objSolid.SetSubentityColor(faceId, color);
                    }
                }
                catch (System.Exception)
                {
                }

               
                    // Edges are colored even if face coloring threw, because that exception is
                    // swallowed; the transaction is committed either way.
                    try
                    {
                        int edgeCount = 0;
                        SubentityId[] edges = pe.GetAllSubentities(objSolid, SubentityType.Edge);
                        foreach (SubentityId edgeId in edges)
                        {
                            // Count our subentities
                            edgeCount = edgeCount + 1;

                            //0xbb000000+red*65536+green*256+blue: 
                            byte red = (byte)(edgeCount / 65536);
                            byte green = (byte)((edgeCount % 65536) / 256);
                            byte blue = (byte)(edgeCount % 256);
                            Color color = Color.FromRgb(red, green, blue);
                            objSolid.SetSubentityColor(edgeId, color);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    tSolid.Commit();
            }
	    
	}

	
	/// <summary>
	/// Writes the data file for a solid: five header lines, then one FaceId line per face and one
	/// EdgeId line per edge. Each line gives the subentity index twice, then its color as the
	/// true-color base plus RGB. With the colors from ColorSolidEdges, face 300 has RGB (0,1,44)
	/// and is written as the int value of 0xbb00012c, a negative number.
	/// </summary>
	private void exportTxtFile(string strHandle, string datafilename, Solid3d objSolid, Matrix3d objTransform)
	{
		using(System.IO.StreamWriter w = new System.IO.StreamWriter(datafilename))
		{
                    w.WriteLine("Version: 1");
                    w.WriteLine("LengthUnit: {0}", m_strUnit);
                    w.WriteLine("ColorAttribName: truecolor");
                    w.WriteLine(TransformToString(objTransform));
                    w.WriteLine("InstanceID: {0}", strHandle);
                    // A null solid, as passed for regions and bodies, leaves the file with its
                    // header only.
                    if (objSolid != null)
                    {
                        IntPtr o =
                            objSolid.QueryX(RXObject.GetClass(typeof(AssocPersSubentityIdPE)));
                        if (o == IntPtr.Zero)
                        {
                            return;
                        }
                        AssocPersSubentityIdPE pe =
                            RXObject.Create(o, false) as AssocPersSubentityIdPE;
                        SubentityId[] faces = pe.GetAllSubentities(objSolid, SubentityType.Face);
                        foreach (SubentityId faceId in faces)
                        {
                            Color faceColor = objSolid.GetSubentityColor(faceId);
                            int iRGB = m_iTrueColorBase + faceColor.Red * 0x10000 + faceColor.Green * 0x100 + faceColor.Blue;
                            // Argument {1} appears twice and {0} once, so the line reads index,
                            // index, color.
                            w.WriteLine("FaceId: {1}, {1}, {0}", iRGB, faceId.IndexPtr.ToString());
                        }
                        SubentityId[] edges = pe.GetAllSubentities(objSolid, SubentityType.Edge);
                        foreach (SubentityId edgeId in edges)
                        {
                            Color edgeColor = objSolid.GetSubentityColor(edgeId);
                            int iRGB = m_iTrueColorBase + edgeColor.Red * 0x10000 + edgeColor.Green * 0x100 + edgeColor.Blue;
                            w.WriteLine("EdgeId: {1}, {1}, {0}", iRGB, edgeId.IndexPtr.ToString());
                        }
                    }
		}
	}
	
	/// <summary>
	/// Surface counterpart of the solid overload: faces and edges get AutoCAD color indices
	/// counting up from 1, with each list restarting at 1, instead of true colors.
	/// </summary>
	private static void ColorSolidEdges(Surface objSurf)
	{
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tSurf = db.TransactionManager.StartTransaction())
            {
                IntPtr o =
                    objSurf.QueryX(RXObject.GetClass(typeof(AssocPersSubentityIdPE)));
                if (o == IntPtr.Zero)
                {
                    return;
                }
                AssocPersSubentityIdPE pe =
                    RXObject.Create(o, false) as AssocPersSubentityIdPE;

                // Write access is needed for SetSubentityColor, as it is for solids.
                if (!objSurf.IsWriteEnabled)
                    objSurf.UpgradeOpen();

                short faceCount = 1;
                SubentityId[] faces = pe.GetAllSubentities(objSurf, SubentityType.Face);
                foreach (SubentityId faceId in faces)
                {
                    // The index is used and then incremented, so the first face gets color index
                    // 1.
                    Color color = Color.FromColorIndex(ColorMethod.ByColor, faceCount++);
                    objSurf.SetSubentityColor(faceId, color);
                }

                faceCount = 1;
                SubentityId[] edges = pe.GetAllSubentities(objSurf, SubentityType.Edge);
                foreach (SubentityId edgeId in edges)
                {
                    Color color = Color.FromColorIndex(ColorMethod.ByColor, faceCount++);
                    objSurf.SetSubentityColor(edgeId, color);
		}
                tSurf.Commit();
            }
	}

        /// <summary>
        /// Surface counterpart of the solid data file: ColorAttribName is color rather than
        /// truecolor, and each line carries the subentity's ColorIndex as set by the surface
        /// overload of ColorSolidEdges.
        /// </summary>
        private void exportTxtFile(string strHandle, string datafilename, Surface objSurf, Matrix3d objTransform)
        {
            using (System.IO.StreamWriter w = new System.IO.StreamWriter(datafilename))
            {
                w.WriteLine("Version: 1");
                w.WriteLine("LengthUnit: {0}", m_strUnit); 
                w.WriteLine("ColorAttribName: color");
                w.WriteLine(TransformToString(objTransform));
                w.WriteLine("InstanceID: {0}", strHandle);
                if (objSurf != null)
                {
                    IntPtr o =
                        objSurf.QueryX(RXObject.GetClass(typeof(AssocPersSubentityIdPE)));
                    if (o == IntPtr.Zero)
                    {
                        return;
                    }
                    AssocPersSubentityIdPE pe =
                        RXObject.Create(o, false) as AssocPersSubentityIdPE;
                    SubentityId[] faces = pe.GetAllSubentities(objSurf, SubentityType.Face);
                    foreach (SubentityId faceId in faces)
                    {
                        Color faceColor = objSurf.GetSubentityColor(faceId);
                        w.WriteLine("FaceId: {1}, {1}, {0}", faceColor.ColorIndex, faceId.IndexPtr.ToString());
                    }
                    SubentityId[] edges = pe.GetAllSubentities(objSurf, SubentityType.Edge);
                    foreach (SubentityId edgeId in edges)
                    {
                        Color edgeColor = objSurf.GetSubentityColor(edgeId);
                        w.WriteLine("EdgeId: {1}, {1}, {0}", edgeColor.ColorIndex, edgeId.IndexPtr.ToString());
                    }
                }
            }
        }      
	/// <summary>
	/// Sets m_strUnit from the active drawing when type is 1: in for English measurement and mm
	/// otherwise. Any other type, or an AutoCAD runtime exception, leaves it empty.
	/// </summary>
	public void exportUnits(int type)
        { 
            m_strUnit = "";
	    try
            {
		switch(type)
		{
		    case 1:
			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			if (db.Measurement == MeasurementValue.English)
			    m_strUnit = "in";
			else
			    m_strUnit = "mm";
			break;
		    default:
			m_strUnit = "";
			break;
		}
	    }
	    catch(Autodesk.AutoCAD.Runtime.Exception)
	    {
	    }
        }
        /// <summary>
        /// Finds the associative variable named varName in the current space's network, gives it
        /// the new expression, evaluates it and stores the result as its value. Only the first
        /// match is changed, and the transaction is committed only in that case; if no variable
        /// matches, nothing is committed and m_iStatus is left as it was. Any exception sets
        /// m_iStatus to 1.
        /// </summary>
        public void AddOrModifyVariable(string varName, string varExpression)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            
	    using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
		try
		{
                    ObjectId idAssocNetwork =
                                AssocNetwork.GetInstanceFromObject(
                                        db.CurrentSpaceId,
                                        true,
                                        true,
                                        "ACAD_ASSOCNETWORK");
                    doc.LockMode();
                    // Write access to the network and its variables needs the document lock when
                    // this runs outside a command.
                    using (DocumentLock lk = doc.LockDocument())
                    {
                        doc.LockMode();
                        AssocNetwork assocNetwork =
                            acTrans.GetObject(idAssocNetwork, OpenMode.ForWrite) as AssocNetwork;
                        string sError = "";

                        foreach (ObjectId oidAction in assocNetwork.GetActions)
                        {
                            // Actions that are not variables are skipped by their class before
                            // they are opened.
                            if (oidAction.ObjectClass != RXObject.GetClass(typeof(AssocVariable))) continue;
                            AssocVariable assocVariable = acTrans.GetObject(oidAction, OpenMode.ForWrite) as AssocVariable;
                            if (assocVariable.Name == varName)
                            {
                                // Only exceptions mark failure here; messages placed in sError do
                                // not change m_iStatus.
                                assocVariable.ValidateNameAndExpression(varName, varExpression, ref sError);
                                assocVariable.SetExpression(varExpression, "", true, true, ref sError, false);
                                ResultBuffer value = new ResultBuffer();
                                
                                // The evaluated value fills the ResultBuffer, which is then
                                // assigned, so the variable holds the new value as well as the new
                                // expression.
                                sError = assocVariable.EvaluateExpression(ref value);
                                assocVariable.Value = value;

                                acTrans.Commit();
                                return;
                            }
                        }
                    }
                }
	   	
                catch
                {
                    m_iStatus = 1;
                    return;
		}
            }
            
        }

        /// <summary>
        /// Opens the drawing with read-only set to false; m_iStatus becomes 1 only for an AutoCAD
        /// runtime exception.
        /// </summary>
        private static void OpenDwg(string modelname) 
        {
            m_iStatus = 0;
            try
            {
                DocumentCollection acDocMgr = Autodesk.AutoCAD.ApplicationServices.
                        Application.DocumentManager;
                acDocMgr.Open(modelname, false);
	        
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                m_iStatus = 1;
            }
        }

        private static void SaveDwg(string filename) 
        {
            m_iStatus = 0;
            try
            {
                // A null or empty name is turned into an exception so it reaches the same catch
                // and reports status 1.
                if (filename == null || filename.Length == 0)
                {
                    throw new System.Exception("filename must not be empty");
                }

                DocumentCollection acDocMgr = Autodesk.AutoCAD.ApplicationServices
                        .Application.DocumentManager;
                Document acDoc = acDocMgr.MdiActiveDocument;
                // Saves the active drawing's database under the given name; any exception, not
                // only AutoCAD's, gives status 1.
                acDoc.Database.SaveAs(filename, null);
            }
            catch (System.Exception)
            {
                m_iStatus = 1;
            }
        }
        private static void CloseAllDwgs()
        {
            m_iStatus = 0;
            try
            {
                DocumentCollection acDocMgr = Autodesk.AutoCAD.ApplicationServices
                        .Application.DocumentManager;

                // Each open drawing is closed without saving; an AutoCAD runtime exception ends
                // the loop with status 1, and later drawings stay open.
                foreach (Document doc in acDocMgr)
                {
                    doc.CloseAndDiscard();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                m_iStatus = 1;
            }
        }
        /// <summary>
        /// m_iStatus is 1 only if Application.Quit throws an AutoCAD runtime exception.
        /// </summary>
        private static void QuitAcad()
        {
            m_iStatus = 0;
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Application.Quit();
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                m_iStatus = 1;
            }
        }

        /// <summary>
        /// Runs the same export as exportModel2.
        /// </summary>
        public override List<string> exportModel3(string cadIdsFile, int needAllBodies)
        {
            return exportModel2(cadIdsFile);
        }

        /// <summary>
        /// Runs the full export and returns the file paths in pairs, .sat then .txt for each body;
        /// an empty result sets _lastError and returns an empty list.
        /// </summary>
        public override List<string> exportModel2(string assoocFilename)
        {
            List<string> arr = new List<string>();
            string filenames;
            int status;

            AnalyzeGeometry(out filenames, out status);
             
            if (filenames == "")
            {
                _lastError = "No_valid_current_file_is_open_in_AutoCAD";
                return arr;
            }

            char[] delimiter = { '§' };
            string[] fileArr = filenames.Split(delimiter);
            foreach (string filename in fileArr)
                arr.Add(filename);

            return arr;
        }

        /// <summary>
        /// Joins the first nEquations names and values with § and applies them in one
        /// UpdateEquation call, e.g. names a, b, c become a§b§c. Returns 1 on success or when
        /// nEquations is 0, and 0 with _lastError set when an update fails.
        /// </summary>
        public override int setEquations(int nEquations, string[] names, string[] values)
        {
            int status;
            string str1 = "";
            string str2 = "";

            if (nEquations == 0)
            {
                return 1;
            }

            for (int i = 0; i < (nEquations - 1); i++)
            {
                str1 = str1 + names[i] + "§";
                str2 = str2 + values[i] + "§";
            }

            str1 += names[nEquations - 1];
            str2 += values[nEquations - 1];

            UpdateEquation(str1, str2, out status);

            if (status != 0)
            {
                _lastError = "Updating_parameters_failed";
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Returns the unit from getGeomunit, which reports status 0 in every case, so an unknown
        /// type comes back as an empty string.
        /// </summary>
        public override string getGeomUnit(int type)
        {
            string unit;
            int status;
            getGeomunit(type, out unit, out status);
            if (status != 0)
            {
                _lastError = "Getting_geometry_unit_failed";
                return "";
            }

            return unit;
        }
         
        /// <summary>
        /// Converts OpenModel's status into 1 for success, or 0 with _lastError set; the document
        /// type passed is 0.
        /// </summary>
        public override int openModel(string model)
        {
            int status;
            OpenModel(model, 0, out status);
            if (status != 0)
            {
                _lastError = "Open_model_failed";
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Converts SaveModel's status into 1 for success, or 0 with _lastError set.
        /// </summary>
        public override int saveModel(string filename)
        {
            int status;
            SaveModel(filename, out status);
            if (status != 0)
            {
                _lastError = "Save_model_failed";
                return 0;
            }

            return 1;
        }
        
        /// <summary>
        /// Converts Close's status into 1 for success, or 0 with _lastError set.
        /// </summary>
        public override int close()
        {
            int status;
            Close(out status);
            if (status != 0)
            {
                _lastError = "Close_failed";
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Returns nothing, so a failure shows only through _lastError.
        /// </summary>
        public override void quit()
        {
            int status;
            Quit(out status);
            if (status != 0)
            {
                _lastError = "Application.Quit()_failed";
            }
        }

        /// <summary>
        /// Delegate types that match the worker methods, used with syncCtrl.Invoke to run them on
        /// the control's thread.
        /// </summary>
        private delegate void AddOrModifyVariableDelegate(string varName, string varExpression);

        private delegate void exportUnitsDelegate(int type);

        private delegate void acisoutDelegate();

        private delegate void CloseAllDwgsDelegate();

        private delegate void OpenDwgDelegate(string modelname);

        private delegate void QuitAcadDelegate();

        private delegate void SaveDwgDelegate(string filename);

        /// <summary>
        /// Reads the first 2048 bytes of the calling assembly's file and takes the PE header offset
        /// stored at byte 60, then the 32-bit link time stored 8 bytes into that header, as seconds
        /// since 1970. The result is shifted by the whole hours of the local UTC offset, so with an
        /// offset of +2h it comes back two hours later than UTC.
        /// </summary>
        private System.DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }
            int i = System.BitConverter.ToInt32(b, c_PeHeaderOffset);
            int secondsSince1970 = System.BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.AddHours(System.TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }

    }


}
