/*
 * Contracts for producing PDF files. A builder makes a PDF either from image paths or from page
 * references. A simple page record names a file and a page number counted from 1. A generator
 * produces hotkey cards. Each operation reports through an execution status.
 */
using System.Collections.Generic;
using OblaRo.Threading;

namespace OblaRo.Services
{
    public interface IPdfBuilder
    {
        void Generate(IEnumerable<string> inputImagePaths, string outputPdfPath, IExecutionStatus status);

        void Generate(IReadOnlyList<IPdfPage> pages, string outputPdfPath, IExecutionStatus status);
    }

    /// <summary>A page of a PDF file.</summary>
    public interface IPdfPage
    {
        string Path { get; }

        /// <summary>The page's number, from 1.</summary>
        int PageNumber { get; }
    }

    public class PdfPage : IPdfPage
    {
        public PdfPage(string path, int pageNumber)
        {
            Path = path;
            PageNumber = pageNumber;
        }

        public string Path { get; }

        public int PageNumber { get; }
    }

    public interface IHotkeyCardGenerator
    {
        void Generate(string outputPdfPath, IExecutionStatus status);
    }
}
