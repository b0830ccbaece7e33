using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper;
using ToolsHelper.KeygenKey;
using ToolsHelper.Plist;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using Xunit;

namespace Tests
{
    public class ToolsHelperTests
    {
        static ToolsHelperTests()
        {
            SoftwareInfo.ProgramAppName = "TransPhone";
        }

        [Fact]
        public void TrialCountersOfADeviceReadBackAfterTheyAreWritten()
        {
            DeviceRegInfo reg = DeviceRegInfo.getInstence();
            string serial = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Assert.Equal(-1, reg.CheckIniUsedTime(serial, RegKeyEnum.ImportNum));

            reg.GetDeviceRegIniInfoByKey(serial, true);
            int imported = reg.CheckIniUsedTime(serial, RegKeyEnum.ImportNum);
            int exported = reg.CheckIniUsedTime(serial, RegKeyEnum.ExportNum);
            Assert.True(reg.WriteIniImportNumByKey(serial, 3));
            Assert.True(reg.WriteIniExportNumByKey(serial, 2));

            Assert.Equal(imported + 3, reg.CheckIniUsedTime(serial, RegKeyEnum.ImportNum));
            Assert.Equal(exported + 2, reg.CheckIniUsedTime(serial, RegKeyEnum.ExportNum));
            Assert.Contains("SerialNumber=" + serial, File.ReadAllText(SoftwareInfo.getInstence().GetRegIniFilePath()));
        }

        [Fact]
        public void SoftwareStartsUnregisteredWithItsTrialQuotas()
        {
            SoftwareInfo software = SoftwareInfo.getInstence();
            Assert.True(software.IsNeedRegister);
            Assert.False(software.IsRegister);
            Assert.Equal(50, software.ProgramBaseInfo.ImportNum);
            Assert.Equal(50, software.ProgramBaseInfo.ExportNum);
            Assert.True(File.Exists(software.GetRegIniFilePath()));
        }

        [Fact]
        public void EveryLicenceKeyIsRefused()
        {
            string main = new string(SecretKey.main);
            string key = string.Join("-", Enumerable.Range(0, 4).Select(i => main.Substring(i * 5, 5)));
            Exception ex = Assert.Throws<Exception>(() => RegisterClass.getInstence().WriteRegIniLicence(key));
            Assert.Equal("ITIP022", ex.Message);
            Assert.False(ActivateManager.CreateInstence().RegisterActivateSoftware(key, 'A', 'B'));

            SoftwareInfo software = SoftwareInfo.getInstence();
            Win32API.WritePrivateProfileString(software.ProgramBaseInfo.AppName.ToString(), "RegCode", key, software.GetRegIniFilePath());
            software.GetRegisterInfo();
            Assert.False(software.IsRegister);
            Assert.Null(AnalyzeLincense.getInstence().GetLicenseInfo());
            Assert.Equal(50, software.ProgramBaseInfo.ImportNum);
        }

        [Fact]
        public void APlistIsWrittenAndReadBack()
        {
            string path = Path.GetTempFileName();
            DateTime date = new DateTime(2014, 4, 17, 8, 30, 0, DateTimeKind.Utc);
            var plist = new Dictionary<string, object>
            {
                { "Name", "iPhone" }, { "Size", 5000000000L }, { "Wifi", true }, { "Ratio", 0.5 },
                { "Date", date }, { "Data", new byte[] { 1, 2, 3 } },
                { "List", new List<object> { "a", 1L, new Dictionary<string, object> { { "k", "v" } } } },
            };
            PListReadWrite.writeBinary(plist, path);
            foreach (Dictionary<string, object> read in new[] { PListReadWrite.readPlist(path), PListReadWrite.readPlist(System.Text.Encoding.UTF8.GetBytes(PListReadWrite.writeXml(plist))) })
            {
                Assert.Equal("iPhone", read["Name"]);
                Assert.Equal(5000000000L, (long)read["Size"]);
                Assert.Equal(true, read["Wifi"]);
                Assert.Equal(0.5, read["Ratio"]);
                Assert.Equal(date, ((DateTime)read["Date"]).ToUniversalTime());
                Assert.Equal(new byte[] { 1, 2, 3 }, read["Data"]);
                List<object> list = (List<object>)read["List"];
                Assert.Equal("v", ((Dictionary<string, object>)list[2])["k"]);
            }
        }

        [Fact]
        public void AZipIsMadeAndUnzipped()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string book = Path.Combine(root, "book");
            Directory.CreateDirectory(Path.Combine(book, "META-INF"));
            File.WriteAllText(Path.Combine(book, "mimetype"), "application/epub+zip");
            File.WriteAllText(Path.Combine(book, "META-INF", "container.xml"), "<container/>");
            string zip = Path.Combine(root, "book.epub");

            ZipClass.MakeZipFile(ZipClass.GetFiles(book), zip, 6, null, "");

            Assert.Equal(0, ZipClass.UnMakeZipFile(zip, Path.Combine(root, "all"), null));
            Assert.Equal("<container/>", File.ReadAllText(Path.Combine(root, "all", "META-INF", "container.xml")));
            Assert.Equal(0, ZipClass.UnMakeZipSingleFile(zip, "container.xml", Path.Combine(root, "one"), ""));
            Assert.Equal(new[] { "container.xml" }, Directory.GetFiles(Path.Combine(root, "one")).Select(Path.GetFileName));
            Assert.Equal(0, ZipClass.UnMakeZipFolder(zip, "META-INF", Path.Combine(root, "dir"), ""));
            Assert.True(File.Exists(Path.Combine(root, "dir", "META-INF", "container.xml")));
            Assert.Equal(-1, ZipClass.UnMakeZipSingleFile(zip, "missing.plist", root, ""));
        }
    }
}
