/*
 * Extracts an archive by running the bundled 7za.exe command-line tool as a child process, found
 * in a 7zip folder beside the executing assembly. Unzip checks that the binary exists, validates
 * its arguments, and builds a command line with the extract and assume-yes switches. It then waits
 * up to 30 seconds. A timeout kills the process tree, and a nonzero exit code becomes a
 * SevenZipException.
 */
namespace SevenZip
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    public static class ZipUtility
    {
        private const int TimeOutMilliseconds = 30000;

        private static string AssemblyDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        private static string SevenZipPath
        {
            get
            {
                return Path.Combine(AssemblyDirectory, "7zip", "7za.exe");
            }
        }

        /// <summary>
        /// A null outputDirectory leaves out the -o switch, so 7-Zip extracts into the child's
        /// working directory, which it inherits from this process.
        /// </summary>
        public static void Unzip(string zipFilePath, string outputDirectory = null)
        {
            if (!File.Exists(SevenZipPath))
            {
                throw new Exception("Can not find 7-zip binary, please reinstall SPOT.ON. Expected 7-zip path: " + SevenZipPath);
            }

            UnzipArgumentsCheck(zipFilePath, outputDirectory);

            // For outputDirectory "out" and zipFilePath "a.zip" this builds ' x -y -o"out"
            // "a.zip"', with the -o value attached directly to the switch.
            string arguments = "";
            arguments += " x";
            arguments += " -y"; // answer "Yes" to all
            if (outputDirectory != null)
            {
                arguments += " -o" + QuoteFileName(outputDirectory);
            }
            arguments += " " + QuoteFileName(zipFilePath);

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                FileName = SevenZipPath,
                Arguments = arguments
            };

            using var process = new Process
            {
                StartInfo = startInfo
            };

            process.Start();
            // Reads the redirected output asynchronously so the child cannot stall on a full pipe
            // buffer while WaitForExit blocks.
            process.BeginOutputReadLine();

            if (!process.WaitForExit(TimeOutMilliseconds))
            {
                // Kills the whole process tree and waits for it to end before the timeout is
                // reported.
                process.Kill(true);
                process.WaitForExit();
                throw new SevenZipException("The unzip took too long for " + zipFilePath);
            }
            if (process.ExitCode != 0)
            {
                throw new SevenZipException("7-Zip failed to uncompress " + zipFilePath + ".\nError code: " + process.ExitCode);
            }
        }

        /// <summary>
        /// Wrapping the path in double quotes keeps a path with spaces as one argument.
        /// </summary>
        private static string QuoteFileName(string fileName)
        {
            return "\""+fileName+"\"";
        }
        /// <summary>
        /// Checks run in order: null, empty, missing file, then an empty output directory; a null
        /// outputDirectory passes.
        /// </summary>
        private static void UnzipArgumentsCheck(string zipFilePath, string outputDirectory)
        {
            if (zipFilePath == null)
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (zipFilePath == string.Empty)
            {
                throw new ArgumentException("zipFilePath should not be empty string");
            }
            if (!File.Exists(zipFilePath))
            {
                throw new FileNotFoundException("Could not find zip file:" + zipFilePath);
            }
            if (outputDirectory != null && outputDirectory == string.Empty)
            {
                throw new ArgumentException("outputDirectory canot not be empty string");
            }
        }
    }
}
