/*
 * Checks through the shared program that page calls reach the program's methods, and that the XML
 * documents held by DomDataBase round-trip. A document is edited in memory, saved to its file and
 * to the user archive, reloaded from disk, and restored from a zipped backup.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    [Collection("program")]
    public class SylenexCoreTests
    {
        private readonly ProgramFixture program;
        public SylenexCoreTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// Fetched on each use, so after DeleteDom, LoadXml or Restore it returns the newly loaded
        /// document.
        /// </summary>
        private static XmlDocument Class { get { return DomDataBase.instance().GetDom("Class"); } }

        private static void SetClasses(string innerXml)
        {
            // Replaces everything under the first FK element, which holds the class records.
            Class.SelectSingleNode("//FK").InnerXml = innerXml;
        }

        [Fact]
        public void PageCallReachesSylenexMethodsThroughTheAppFrameBridge()
        {
            SetClasses("<KI ID='Ub1' NA='Sunflowers' /><KI ID='Ub2' NA='Left' EXCE='1' />");
            // Only Ub1 is listed: Ub2 carries EXCE='1' and is left out, and the third field reads
            // 'checked'.
            string[] scripts = ProgramFixture.PassRuleParams("GetClassArrayFromXml");
            Assert.Equal(new[] { "[['Ub1','Sunflowers','checked']]" }, scripts);

            // the energy factors load the standards when they are not loaded yet
            DomDataBase.instance().domDB.Remove("Standard");
            string global = ProgramFixture.PassRuleParams("initGlobal").Single();
            Assert.Contains("Global.Skins.arrSkin=[", global);
            // arrClass leaves out the EXCE='1' class while arrClassFull keeps it, and both list
            // name before ID, the reverse of GetClassArrayFromXml.
            Assert.Contains("Global.arrClass = [['Sunflowers','Ub1']]", global);
            Assert.Contains("Global.arrClassFull = [['Sunflowers','Ub1'],['Left','Ub2']]", global);
        }

        [Fact]
        public void DocumentsLoadedAtStartAreReadyForTreeCalls()
        {
            System.Xml.XmlNode crowds = DomDataBase.instance().GetDom("crowd").SelectSingleNode("//FK");
            string before = crowds.InnerXml;
            crowds.InnerXml = "<FO ID='Cr9' NA='Toddlers' TYPE='所有成员' />";
            // The call joins the method and its arguments with $#$ and @#@, and the attribute
            // names with Sp.s3; the reply is joined with Sp.s4, here 0, the ID, an empty field,
            // the name and the type.
            Assert.StartsWith(string.Join(Sp.s4, "0", "Cr9", "", "Toddlers", "所有成员"), ProgramFixture.PassRuleParams("GetItemDetails$#$crowd@#@Cr9@#@@#@null@#@ID" + Sp.s3 + "NA" + Sp.s3 + "TYPE").Single());
            // Puts the original crowd content back for the later tests that share the fixture.
            crowds.InnerXml = before;
        }

        [Fact]
        public void SavedDocumentReadsBackFromItsFileAndTheUserArchive()
        {
            SetClasses("<KI ID='Ub7' NA='Roses' />");
            // SaveOne writes Class both to its file under file2 and into the archive at zip2Path,
            // and each copy is checked below.
            DomDataBase.instance().SaveOne("Class");

            DomDataBase.instance().DeleteDom("Class");
            DomDataBase.instance().LoadXml("Class", DomDataBase.file2 + "Class.xml");
            Assert.NotNull(Class.SelectSingleNode("//KI[@ID='Ub7' and @NA='Roses']"));

            string unpacked = Path.Combine(Path.GetTempPath(), "sylenex-archive-test");
            Zip.UnzipFiles(DomDataBase.instance().zip2Path, unpacked, true);
            Assert.Contains("Roses", File.ReadAllText(Path.Combine(unpacked, "Class.xml")));
            Directory.Delete(unpacked, true);
        }

        [Fact]
        public void RestoreFromAUserArchiveReloadsTheDocuments()
        {
            SetClasses("<KI ID='Ub1' NA='Before' />");
            string dir = Path.Combine(Path.GetTempPath(), "sylenex-backup-test");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Class.xml"), "<CF><FK ID='Ubbanji'><KI ID='Ub9' NA='FromBackup' /></FK></CF>");
            string backup = dir + ".db";
            Zip.ZipFile(dir, backup);

            // Restore returns "1" and replaces the whole Class document, so 'Before' is gone; a
            // missing archive gives "0".
            Assert.Equal("1", DomDataBase.instance().Restore(backup, true));
            Assert.NotNull(Class.SelectSingleNode("//KI[@ID='Ub9' and @NA='FromBackup']"));
            Assert.Null(Class.SelectSingleNode("//KI[@NA='Before']"));

            Assert.Equal("0", DomDataBase.instance().Restore(dir + ".missing.db", true));
            Directory.Delete(dir, true);
            File.Delete(backup);
        }
    }
}
