/*
 * Drives the CAD host through SwHost with typed commands and checks saving to, and opening from,
 * .mph files. The helpers make the inputs: a part whose base64 storage line lists linked .mph
 * paths, a zip .mph that can be flagged as encrypted, and a reader of an archive's entry names.
 * Dialogs are answered by answer and form file lines typed before the command that raises them.
 * Each reply is then cut out of the output with SwHost.Answer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace ZalviTia.Tests
{
    /// <summary>
    /// The simulation model file (.mph): saving the model with its CAD files, opening a model linked in
    /// a CAD document, the File dialog entries and the service's document operations, run from the host.
    /// </summary>
    public class ModelFileTests
    {
        /// <summary>
        /// Three lines of part text with one solid body and no storage line, so no model is linked.
        /// </summary>
        const string Part = "solidworks-standin part\nunits mm\nbody Body1 solid faces=6 edges=12 vertices=8";

        /// <summary>A part whose storage links the given .mph files, as the add-in writes it.</summary>
        static string LinkedPart(SwHost sw, string name, params string[] mphFiles)
        {
            // Each path becomes a Model element with a fixed timestamp and the path, in the given
            // order; the opening dialog lists them as rows in that same order.
            string xml = "<Root><FileType>Original</FileType>" + string.Concat(mphFiles.Select(m => "<Model><DateTime>1/2/2026 10:00:00</DateTime><MphFile>" + m + "</MphFile></Model>")) + "</Root>";
            // The XML goes in as base64 of its ASCII bytes, as the last word of the storage line.
            return sw.File(name, Part, "storage SolidWorksDocPath OriginalSolidWorksFileStream " + Convert.ToBase64String(Encoding.ASCII.GetBytes(xml)));
        }

        /// <summary>A .mph (zip) holding the files; "encrypted" marks its first entry as encrypted, as a password does.</summary>
        static string Mph(SwHost sw, string name, bool encrypted, params string[] entries)
        {
            string path = sw.Dir + name;
            // Each entry is created with the default compression and holds the text "content of "
            // followed by its own name.
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (string entry in entries)
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(entry).Open())) w.Write("content of " + entry);
            if (encrypted)
            {
                byte[] bytes = File.ReadAllBytes(path);
                // Offset 6 of the file is the general-purpose flag of the first entry's local
                // header, and bit 0 there marks encryption; the central directory's copy of the
                // flag is left unchanged.
                bytes[6] |= 1;
                File.WriteAllBytes(path, bytes);
            }
            return path;
        }

        static string[] Entries(string mph)
        {
            // Full names with their folder prefixes, in archive order.
            using (ZipArchive zip = ZipFile.OpenRead(mph)) return zip.Entries.Select(e => e.FullName).ToArray();
        }

        [Fact]
        public void TheModelIsSavedToTheMphWithItsCadFilesFromTheDesktopAndBySavingTheModelDocument()
        {
            using (SwHost sw = new SwHost())
            {
                string part = sw.File("p.sldprt", Part);
                string mph = sw.Dir + "m.mph";
                // With the options dialog switched off, the storage prompt shows no dialog, so
                // SAVECHANGES writes m.mph directly. The last two commands then save again from
                // the model document.
                string output = sw.Run("open " + part, "desktop PREFERENCECHANGED save.optionsdialog.showwhensave off", "desktop SETUPCOMSOLDOC",
                    "desktop PROMPTFORSTORAGE " + mph, "desktop SAVECHANGES", "activate \"RENNETOR Model.sldprt\"", "save");
                Assert.Contains("result: True\n", SwHost.Answer(output, "desktop SAVECHANGES"));
                // Ordinal order puts the capitalised model part before info.xml, since 'R' (0x52)
                // sorts before 'i' (0x69) and 'p' (0x70).
                Assert.Equal(new[] { "model.xml", "owswdata/RENNETOR Model.sldprt", "owswdata/info.xml", "owswdata/p.sldprt" }, Entries(mph).OrderBy(e => e, StringComparer.Ordinal).ToArray());
                using (ZipArchive zip = ZipFile.OpenRead(mph))
                using (StreamReader r = new StreamReader(zip.GetEntry("owswdata/info.xml").Open()))
                    Assert.Contains("<SolidWorksDocPath>" + part + "</SolidWorksDocPath>", r.ReadToEnd());
                // The part (saved, as the settings say) records the .mph; the lock is taken.
                string storage = File.ReadAllLines(part).Single(l => l.StartsWith("storage SolidWorksDocPath"));
                // The storage line's last space-separated word is the base64 XML; decoded, it must
                // name the .mph.
                Assert.Contains("<MphFile>" + mph + "</MphFile>", Encoding.ASCII.GetString(Convert.FromBase64String(storage.Split(' ').Last())));
                // The lock file beside the model holds the current user's name.
                Assert.Equal(Environment.UserName, File.ReadAllText(mph + ".lock"));
                // Saving the model document in SolidWorks saves the model again.
                Assert.Contains("java <- SAVEMPHCMD desktop1 save " + mph, SwHost.Answer(output, "save"));
            }
        }

        [Fact]
        public void SaveAsWritesTheModelToTheFileChosenInTheDialog()
        {
            using (SwHost sw = new SwHost())
            {
                // The queued file name answers the save-as dialog that SAVECHANGES true opens.
                string output = sw.Run("open " + sw.File("p.sldprt", Part), "desktop PREFERENCECHANGED save.optionsdialog.showwhensave off",
                    "desktop SETUPCOMSOLDOC", "form file " + sw.Dir + "as.mph", "desktop SAVECHANGES true");
                Assert.Contains("java <- SAVEMPHCMD desktop1 save " + sw.Dir + "as.mph\n", SwHost.Answer(output, "desktop SAVECHANGES true"));
                Assert.Contains("owswdata/p.sldprt", Entries(sw.Dir + "as.mph"));
            }
        }

        [Fact]
        public void TheSaveOptionsFollowThePreferencesAndTheOptionsDialog()
        {
            using (SwHost sw = new SwHost())
            {
                string part = sw.File("p.sldprt", Part);
                // Three save preferences are turned off but the options dialog is not, so the
                // storage prompt shows it and the queued OK accepts it.
                string output = sw.Run("open " + part, "desktop SETUPCOMSOLDOC",
                    "desktop PREFERENCECHANGED save.swfile.saveswfile off", "desktop PREFERENCECHANGED save.swfile.savemphpath off",
                    "desktop PREFERENCECHANGED save.mphfile.embedswfile off", "answer OK", "desktop PROMPTFORSTORAGE " + sw.Dir + "m.mph");
                string prompt = SwHost.Answer(output, "desktop PROMPTFORSTORAGE " + sw.Dir + "m.mph");
                // Each check box mirrors its preference: the three switched off are empty, and the
                // dialog's own box is still ticked.
                Assert.Contains("dialog SaveOptionsDialog \"RENNETOR\" [ ] Save_the_SolidWorks_file [ ] Store_the_model_path_in_the_SolidWorks_file"
                    + " [ ] Store_the_SolidWorks_file_in_the_model_file [x] Show_this_dialog_when_saving\n", prompt);
                // Accepting the dialog sends all four boxes back as boolean preferences.
                Assert.Contains("java <- SETPREF save.swfile.saveswfile BooleanProp False\n", prompt);
                Assert.Contains("java <- SETPREF save.swfile.savemphpath BooleanProp False\n", prompt);
                Assert.Contains("java <- SETPREF save.mphfile.embedswfile BooleanProp False\n", prompt);
                Assert.Contains("java <- SETPREF save.optionsdialog.showwhensave BooleanProp True\n", prompt);
                // With saving of the CAD file off, the part is not rewritten with a storage line.
                Assert.DoesNotContain("storage SolidWorksDocPath", File.ReadAllText(part));
            }
        }

        [Fact]
        public void AModelLinkedInTheCadDocumentIsChosenAndItsStoredFilesAreExtracted()
        {
            using (SwHost sw = new SwHost())
            {
                string mph = Mph(sw, "m.mph", false, "model.xml", "owswdata/info.xml", "owswdata/RENNETOR Model.sldprt");
                // The part links two files; other.mph is never created, and m.mph is listed
                // second.
                string part = LinkedPart(sw, "p.sldprt", sw.Dir + "other.mph", mph);
                // row=1 picks the second row, counting from 0, which is m.mph, as the result line
                // below shows.
                string output = sw.Run("open " + part, "answer OK row=1", "desktop SETUPCOMSOLDOC MphFromSolidWorksDoc");
                string answer = SwHost.Answer(output, "desktop SETUPCOMSOLDOC MphFromSolidWorksDoc");
                // Each row is the timestamp, the path and an empty field, separated by semicolons.
                Assert.Contains("dialog OpenSavedModelForm \"RENNETOR\" row \"1/2/2026 10:00:00;" + sw.Dir + "other.mph;\" row \"1/2/2026 10:00:00;" + mph + ";\"", answer);
                Assert.Contains("result: " + mph + "\n", answer);
                // Extracted files are searched for in every folder under the host folder whose
                // path holds the stored-files marker, and compared by file name only; model.xml is
                // not among them.
                string[] extracted = Directory.GetFiles(sw.Dir, "*", SearchOption.AllDirectories).Where(f => f.Contains("RENNETOR_Model_stored_files")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
                Assert.Equal(new[] { "RENNETOR Model.sldprt", "info.xml" }, extracted);
            }
        }

        [Fact]
        public void ALockedModelIsNotOpenedAndSavingOverItAsksToResetTheLockAndAProtectedModelAsksForThePassword()
        {
            using (SwHost sw = new SwHost())
            {
                // A lock file naming someone else makes locked.mph count as locked; secret.mph
                // gets the encryption flag that makes opening it ask for a password.
                string locked = Mph(sw, "locked.mph", false, "model.xml");
                File.WriteAllText(locked + ".lock", "someone");
                string secret = Mph(sw, "secret.mph", true, "model.xml");
                string lockedPart = LinkedPart(sw, "l.sldprt", locked);
                string secretPart = LinkedPart(sw, "s.sldprt", secret);
                // Answers are queued in the order their dialogs come up. For the locked part there
                // is the list choice and then the lock message. Cancel declines resetting the lock
                // on the first save, and OK accepts it on the second. For the secret part there is
                // the list choice and a password, then the list choice and a cancelled password.
                string output = sw.Run("open " + lockedPart, "answer OK", "answer OK", "desktop SETUPCOMSOLDOC MphFromSolidWorksDoc",
                    "desktop PREFERENCECHANGED save.optionsdialog.showwhensave off", "desktop SETUPCOMSOLDOC", "desktop PROMPTFORSTORAGE " + locked,
                    "answer Cancel", "desktop SAVECHANGES", "answer OK", "desktop SAVECHANGES false",
                    "open " + secretPart, "answer OK", "answer OK text=pw", "desktop SETUPCOMSOLDOC MphFromSolidWorksDoc",
                    "answer OK", "answer Cancel", "desktop SETUPCOMSOLDOC MphFromSolidWorksDoc");
                // The first SETUPCOMSOLDOC reply belongs to the locked part: the model is refused
                // and the result is Cancel.
                string open = SwHost.Answer(output, "desktop SETUPCOMSOLDOC MphFromSolidWorksDoc");
                Assert.Contains(": You_cannot_open_a_model_that_is_locked_by_another_process", open);
                Assert.Contains("result: Cancel\n", open);
                string keep = SwHost.Answer(output, "desktop SAVECHANGES");
                Assert.Contains("\"Reset_lock_and_save\": The_file_was_locked_by_user_user_at_time", keep);
                Assert.Contains("result: False\n", keep);
                Assert.Contains("result: True\n", SwHost.Answer(output, "desktop SAVECHANGES false"));
                // After the accepted reset, the lock holds the current user instead of "someone".
                Assert.Equal(Environment.UserName, File.ReadAllText(locked + ".lock"));
                // Cutting the output at the secret part's open makes Answer find the second
                // SETUPCOMSOLDOC; cutting again past that reply finds the third.
                string secretRuns = output.Substring(output.IndexOf("> open " + secretPart));
                string withPassword = SwHost.Answer(secretRuns, "desktop SETUPCOMSOLDOC MphFromSolidWorksDoc");
                Assert.Contains("dialog EnterPasswordDialog \"RENNETOR\" [Password:]", withPassword);
                Assert.Contains("result: " + secret + "\n", withPassword);
                string cancelled = SwHost.Answer(secretRuns.Substring(secretRuns.IndexOf(withPassword) + withPassword.Length), "desktop SETUPCOMSOLDOC MphFromSolidWorksDoc");
                Assert.Contains("dialog EnterPasswordDialog", cancelled);
                Assert.Contains("result: Cancel\n", cancelled);
            }
        }

        [Fact]
        public void TheFileOpenAndSaveAsMphEntriesReachTheAddInsCallbacks()
        {
            using (SwHost sw = new SwHost())
            {
                string part = sw.File("p.sldprt", Part);
                // The entries belong to the chosen One-Window version, from the next start on.
                string first = sw.Run("click SetOneWindowToUse_4_3");
                // The second run starts the host again so the chosen version's entries appear;
                // Substring drops the first run's length of text so only the second run's replies
                // are searched.
                string output = sw.Run("menus", "open " + part, "save-as " + sw.Dir + "x.mph", "open " + sw.Dir + "m.mph").Substring(first.Length);
                string menus = SwHost.Answer(output, "menus");
                Assert.Contains("file-open doc0 \"RENNETOR_Multiphysics_model_file (*.mph)\" callback=OpenOneWindowFileCallback", menus);
                Assert.Contains("file-save-as doc1 \"RENNETOR_Multiphysics_model_file (*.mph)\" callback=SaveOneWindowFileCallback", menus);
                // Save-as is handed to the One-Window companion once it runs; it does not yet.
                Assert.Contains("add-in save-as SaveOneWindowFileCallback: null", SwHost.Answer(output, "save-as " + sw.Dir + "x.mph"));
                // Open starts the companion and hands it the file.
                Assert.Contains("onewindow <- OpenOneWindowFile " + sw.Dir + "m.mph", SwHost.Answer(output, "open " + sw.Dir + "m.mph"));
            }
        }

        [Fact]
        public void OpenModelSaveModelCloseAndQuitAsTheSimulationProgramCallsThem()
        {
            using (SwHost sw = new SwHost())
            {
                string part = sw.File("p.sldprt", Part);
                // The calls run in order on one document. Open and save succeed, and close leaves
                // nothing open, so the next save fails. Failures give 0, and getLastError names
                // the last failure.
                string output = sw.Run("service openModel " + part, "service saveModel " + sw.Dir + "copy.sldprt", "service close", "service saveModel " + sw.Dir + "none.sldprt",
                    "service getLastError", "service openModel " + sw.Dir + "missing.sldprt", "service getLastError", "service quit", "state");
                Assert.Contains("result: 1\n", SwHost.Answer(output, "service openModel " + part));
                Assert.Contains("result: 1\n", SwHost.Answer(output, "service saveModel " + sw.Dir + "copy.sldprt"));
                Assert.StartsWith("solidworks-standin part", File.ReadAllText(sw.Dir + "copy.sldprt"));
                Assert.Contains("result: 1\n", SwHost.Answer(output, "service close"));
                Assert.Contains("result: 0\n", SwHost.Answer(output, "service saveModel " + sw.Dir + "none.sldprt"));
                // getLastError is typed twice, so each of its messages is looked for in the whole
                // output.
                Assert.Contains("result: Save_model_failed\n", output);
                Assert.Contains("result: 0\n", SwHost.Answer(output, "service openModel " + sw.Dir + "missing.sldprt"));
                Assert.Contains("result: Open_model_failed\n", output);
                // Quit ends SolidWorks: the next command is not run.
                Assert.Contains("SolidWorks exits", SwHost.Answer(output, "service quit"));
                // The host echoes each command it reads as "> command"; no echo of state shows it
                // stopped after quit.
                Assert.DoesNotContain("> state", output);
            }
        }
    }
}
