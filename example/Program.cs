namespace SevenZip
{
    using System;

    /// <summary>
    /// Extracts the archive named by the first argument into the directory named by the second,
    /// or into the current directory when there is none.
    /// </summary>
    public class Program
    {
        static int Main(string[] args)
        {
            string zipFilePath = args.Length > 0 ? args[0] : null;
            string outputDirectory = args.Length > 1 ? args[1] : null;
            try
            {
                ZipUtility.Unzip(zipFilePath, outputDirectory);
                Console.WriteLine("Extracted " + zipFilePath + " into " + (outputDirectory ?? Environment.CurrentDirectory));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
