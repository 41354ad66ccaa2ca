using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Joins PDF files that were saved apart (one per scanned stream) into one PDF.
    /// </summary>
    public static class PDFEncodeManager
    {
        /// <summary>
        /// Copies the pages of the files, in order, into one PDF named outFileBasename plus the
        /// extension of the save format, and reports the progress after each file.
        /// </summary>
        /// <param name="setting">The save setting of the job</param>
        /// <param name="files">The PDF files to join</param>
        /// <param name="outFileBasename">The output path without extension</param>
        /// <param name="progressChanged">Told the percentage done; may be null</param>
        public static void Merge(SaveSetting setting, IReadOnlyList<string> files, string outFileBasename, ProgressChangedEventHandler progressChanged)
        {
            string outFile = outFileBasename + SaveSetting.GetFileExtension(setting.Format);
            string folder = Path.GetDirectoryName(outFile);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (var output = new PdfDocument())
            {
                for (int i = 0; i < files.Count; i++)
                {
                    using (var input = PdfReader.Open(files[i], PdfDocumentOpenMode.Import))
                    {
                        foreach (PdfPage page in input.Pages)
                        {
                            output.AddPage(page);
                        }
                    }
                    progressChanged?.Invoke(null, new ProgressChangedEventArgs((i + 1) * 100 / files.Count, null));
                }
                output.Save(outFile);
            }
        }
    }
}
