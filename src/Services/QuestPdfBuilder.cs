/*
 * Builds PDF files in two ways. One overload lays out one page per image file with QuestPDF,
 * sizing each page to the image's proportions. The other assembles pages taken from existing PDFs
 * into a new file with iTextSharp's PdfCopy, keeping the caller's page order. The constructor sets
 * QuestPDF's process-wide settings, and the image overload reports progress through the supplied
 * status.
 */
using iTextSharp.text.pdf;
using QuestPDF;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;
using OblaRo.Media;
using OblaRo.Spatial;
using OblaRo.Threading;

namespace OblaRo.Services;

[ServiceRegistration( ServiceInstanceScope.SharedInstance, typeof( IPdfBuilder) )]
public class QuestPdfBuilder : ServiceBase, IPdfBuilder {

	public QuestPdfBuilder(Lazy<IOblaRoContext> oblaRoContext) : base(oblaRoContext) {
		// These settings are static, so they apply to every QuestPDF document generated in the
		// process, not just this builder's.
		QuestPDF.Settings.DocumentLayoutExceptionThreshold = 100000;
		QuestPDF.Settings.EnableCaching = true;
		QuestPDF.Settings.EnableDebugging = false;
	}

	/// <summary>
	/// Generates a PDF containing a list of images
	/// </summary>
	/// <param name="inputImagePaths">The list of image paths</param>
	/// <param name="outputPdfPath">The output path of the PDF</param>
	/// <param name="status">Receives progress and status messages</param>
	public void Generate( IEnumerable<string> inputImagePaths, string outputPdfPath,
		IExecutionStatus status ) {

		// The output always gets a .pdf extension, whatever extension the caller passed.
		var outputPath = Path.ChangeExtension( outputPdfPath, ".pdf" );
		var docRange = status.ToRange( 0.5f );

		var progressEach = 1f / inputImagePaths.Count();
		status.Message = $"Generating '{Path.GetFileName( outputPath )}'";
		Document.Create(container => {

			foreach(var imagePath in inputImagePaths) { 
				container.Page(page => {

					// The image is decoded only to read its pixel size; QuestPDF loads the file
					// again by path when the page content is drawn.
					using var fs = new FileStream( imagePath, FileMode.Open, FileAccess.Read );
					using var img = SKImage.FromEncodedData( fs ) ?? throw new FileFormatException( "Failed to decode image stream." );

					// Page height is fixed at 792 points and the width is aspect.Ratio times that
					// height.
					var scale = 792f;
					var aspect = new Aspect( img.Width, img.Height );
					page.Size( new PageSize( aspect.Ratio * scale, scale ) );
					page.Content().Row( r => { r.RelativeItem().Image( imagePath, ImageScaling.FitArea ); } );
				} );

				docRange.PercentComplete += progressEach;
			}
		} ).GeneratePdf( outputPath );
		docRange.PercentComplete = 1f;
	}

	public void Generate(IReadOnlyList<IPdfPage> pages, string outputPdfPath, IExecutionStatus status) {
		using var stream = new FileStream( outputPdfPath, FileMode.Create, FileAccess.Write, FileShare.None );

		var doc = new iTextSharp.text.Document();
		var copy = new PdfCopy( doc, stream ) { CloseStream = true };
		var destPages = new PdfImportedPage[pages.Count];
		// Maps each requested page to its position in the output; ToDictionary throws if the same
		// page object appears twice.
		var pageIndices = pages.Select( (p,i) => new { p, i } ).ToDictionary( x => x.p, x => x.i );
		try {
			doc.Open();
			// Grouping by source path opens each source file once, while destPages keeps results
			// in the caller's order rather than group order.
			foreach (var srcPages in pages.GroupBy( p => p.Path )) {
				var reader = new PdfReader( srcPages.Key );
				try {
					foreach (var srcPage in srcPages) {
						if (!pageIndices.TryGetValue(srcPage, out var destPageIndex))
							Guard.ThrowUnexpected();
						var pageNumber = srcPage.PageNumber;
						var destPage = copy.GetImportedPage( reader, pageNumber );
						destPages[destPageIndex] = destPage;
					}
				}
				finally {
					reader.Close();
				}
			}

			// Pages are appended only after every import finishes, so the output follows the input
			// list exactly.
			foreach (var destPage in destPages) {
				if (destPage == null)
					Guard.ThrowUnexpected( "Page is null in new pages collection." );
				copy.AddPage( destPage );
			}
		} 
		finally {
			copy.Close();
			doc.Close();
		}
	}
}
