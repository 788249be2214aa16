/*
 * Tests ZipUtility.Unzip against small archives that ZipFile builds in fresh temporary
 * directories, checking extracted contents, argument rejection, the message for a non-archive, the
 * stop on a time-out and the message when the extractor folder is gone. NewArchive uses
 * NewDirectory both for its source tree and for the folder holding the archive, so each test works
 * in its own directories. Two tests change process-wide state, the current directory and the 7zip
 * folder beside the assembly, and restore it in finally blocks.
 */
namespace SevenZip
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using Xunit;

    /// <summary>
    /// One class, so that the tests that change the current directory or the extractor folder
    /// never run beside the others.
    /// </summary>
    public class ZipUtilityTests
    {
        private static string NewDirectory()
        {
            // Each call makes a new, uniquely named directory under the temp path, so no two tests
            // share files.
            return Directory.CreateTempSubdirectory("unzip").FullName;
        }

        /// <summary>
        /// Makes an archive of a.txt and sub/b.txt.
        /// </summary>
        private static string NewArchive()
        {
            string source = NewDirectory();
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "second");
            // The archive is written outside source, so CreateFromDirectory never packs the file
            // it is writing.
            string zipFilePath = Path.Combine(NewDirectory(), "archive.zip");
            ZipFile.CreateFromDirectory(source, zipFilePath);
            return zipFilePath;
        }

        [Fact]
        public void ExtractsIntoOutputDirectoryWithSpace()
        {
            // The leaf does not exist yet and holds a space, so Unzip must cope with both.
            string outputDirectory = Path.Combine(NewDirectory(), "out dir");
            ZipUtility.Unzip(NewArchive(), outputDirectory);
            Assert.Equal("first", File.ReadAllText(Path.Combine(outputDirectory, "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(outputDirectory, "sub", "b.txt")));
        }

        [Fact]
        public void ExtractsIntoCurrentDirectoryWithoutOutputDirectory()
        {
            string zipFilePath = NewArchive();
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = NewDirectory();
            try
            {
                ZipUtility.Unzip(zipFilePath);
                // This relative path resolves against the temporary current directory, proving
                // extraction landed there.
                Assert.Equal("second", File.ReadAllText(Path.Combine("sub", "b.txt")));
            }
            finally
            {
                // The current directory is process-wide, so it is put back even when the assertion
                // fails.
                Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public void RejectsBadArguments()
        {
            Assert.Throws<ArgumentNullException>(() => ZipUtility.Unzip(null));
            Assert.Throws<ArgumentException>(() => ZipUtility.Unzip(""));
            Assert.Throws<FileNotFoundException>(() => ZipUtility.Unzip(Path.Combine(NewDirectory(), "none.zip")));
            // An empty output directory is rejected, unlike an omitted one, which means the
            // current directory.
            Assert.Throws<ArgumentException>(() => ZipUtility.Unzip(NewArchive(), ""));
        }

        [Fact]
        public void ReportsErrorCodeForNoArchive()
        {
            string zipFilePath = Path.Combine(NewDirectory(), "bad.zip");
            File.WriteAllText(zipFilePath, "no archive");
            var e = Assert.Throws<SevenZipException>(() => ZipUtility.Unzip(zipFilePath, NewDirectory()));
            Assert.Contains("Error code: 2", e.Message);
        }

        [Fact]
        public void StopsExtractorOnTimeOut()
        {
            // Nothing writes to this pipe, so the extractor waits on it past the time-out.
            string zipFilePath = Path.Combine(NewDirectory(), "slow.zip");
            Process.Start("mkfifo", new[] { zipFilePath }).WaitForExit();
            var e = Assert.Throws<SevenZipException>(() => ZipUtility.Unzip(zipFilePath, NewDirectory()));
            Assert.Contains("took too long", e.Message);
            // No 7za process may remain, so the time-out must end the extractor, not just stop
            // waiting.
            Assert.Empty(Process.GetProcessesByName("7za"));
        }

        [Fact]
        public void ReportsMissingExtractorBeforeArguments()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(ZipUtility).Assembly.Location), "7zip");
            Directory.Move(folder, folder + ".away");
            try
            {
                // Even with a null argument the missing-binary error comes first, and Throws
                // requires exactly Exception, not a subclass.
                var e = Assert.Throws<Exception>(() => ZipUtility.Unzip(null));
                Assert.Contains("Can not find 7-zip binary", e.Message);
                Assert.Contains(Path.Combine(folder, "7za.exe"), e.Message);
            }
            finally
            {
                Directory.Move(folder + ".away", folder);
            }
        }
    }
}
