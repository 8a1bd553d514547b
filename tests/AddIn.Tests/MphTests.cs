/*
 * Writes a small .mph zip of deflated and stored entries with TestZip, then checks MphFile and
 * CsMphModels against it. MphFile is given the owswdata prefix and must list and extract only that
 * folder's files. CsMphModels must read model.xml into version, geometry and feature data, or give
 * null when it cannot.
 */
using System.IO;
using Rennetor.ComAddIn.AddIn;
using Xunit;

namespace AddIn.Tests
{
    public class MphTests
    {
        /// <summary>
        /// Holds one of each item the reader is checked for: a prefixed version, a geometry with a
        /// CAD-link and a Block feature, a 3D space dimension and two model nodes.
        /// </summary>
        private const string ModelXml =
            "<model rennetorVersion=\"Version4.2a.150\">" +
            "<geom><geoms tag=\"geom1\"><features operationID=\"LiveLinkCAD\"><properties tag=\"cadconnection\" value=\"LiveLinkSolidWorks\"/></features>" +
            "<features operationID=\"Block\"/><geomnative spaceDim=\"3\"/></geoms></geom>" +
            "<modelNode><modelNodes/><modelNodes/></modelNode></model>";

        private static string MakeMph(string dir)
        {
            Directory.CreateDirectory(dir);
            string mph = Path.Combine(dir, "linked.mph");
            // The flag marks the folder entry and info.xml as stored and the rest as deflated, so
            // extraction is checked for both methods; model.xml and readme.txt lie outside
            // owswdata and must not be listed.
            TestZip.Write(mph,
                ("model.xml", ModelXml, false),
                ("owswdata/", "", true),
                ("owswdata/info.xml", "<Root><OWSWMODEL/></Root>", true),
                ("owswdata/RENNETOR Model.sldprt", "part data part data part data", false),
                ("other/readme.txt", "not save data", false));
            return mph;
        }

        [Fact]
        public void MphFileListsAndExtractsStoredAndDeflatedSaveData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mphtest_" + Path.GetRandomFileName());
            string mph = MakeMph(dir);
            var file = new MphFile(mph, "owswdata");
            Assert.Equal(new[] { "owswdata/info.xml", "owswdata/RENNETOR Model.sldprt" }, file.GetStoredFileNames());

            string extract = Path.Combine(dir, "extract");
            // A bare name and a full entry name both resolve. The unknown name writes nothing and
            // throws nothing, which the count of two files below confirms.
            file.ExtractFile("info.xml", extract);
            file.ExtractFile("owswdata/RENNETOR Model.sldprt", extract);
            file.ExtractFile("missing.xml", extract);
            Assert.Equal("<Root><OWSWMODEL/></Root>", File.ReadAllText(Path.Combine(extract, "info.xml")));
            Assert.Equal("part data part data part data", File.ReadAllText(Path.Combine(extract, "RENNETOR Model.sldprt")));
            Assert.Equal(2, Directory.GetFiles(extract).Length);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ModelInfoReadsVersionGeometriesAndFeatures()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mphtest_" + Path.GetRandomFileName());
            var info = CsMphModels.ReadMphModelInfo(new FileInfo(MakeMph(dir)));
            // Only the part between the prefix and the build number is kept: "Version4.2a.150"
            // gives "4.2a".
            Assert.Equal("4.2a", info.RennetorVersion);
            Assert.Equal(2, info.ModelNodesCount);
            var geom = Assert.Single(info.GeomsNodes);
            Assert.Equal("geom1", geom.Key);
            Assert.Equal(3, geom.SpaceDim);
            Assert.Equal("LiveLinkSolidWorks", geom.FeatureNodes[0].CadConnection);
            Assert.Equal("Block", geom.FeatureNodes[1].GeometryOperationId);
            Assert.True(CsMphModels.HasModelLiveLinkForSolidWorksFeature(info));

            string broken = Path.Combine(dir, "broken.mph");
            TestZip.Write(broken, ("model.xml", "<model><geom>", false));
            Assert.Null(CsMphModels.ReadMphModelInfo(new FileInfo(broken)));
            Directory.Delete(dir, true);
        }
    }
}
