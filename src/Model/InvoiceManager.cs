/*
 * Prints a sales document to a PDF file in a temporary folder and uploads that file through
 * APIClient. UploadInvoice calls PrintInvoice, reads the file back as bytes and waits
 * synchronously on the upload. It returns true only when a file was produced and the upload
 * reported success. PrintInvoice empties the temporary folder first, then builds a fresh context
 * holding the print parameters and the document, and has the report service render the configured
 * template as PDF.
 */
using System;
using System.IO;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using Soneta.Handel.Reports;
using Microsoft.Extensions.DependencyInjection;
using PriveTec.ZK.StronaInternetowa.Config;
using Soneta.Types;

namespace PriveTec.ZK.StronaInternetowa.Model
{
    public class InvoiceManager
    {
        private readonly string PrintTemplateName;
        private readonly EnovaConfig config;

        /// <summary>
        /// Folder under the TEMP environment variable; it is emptied before every print, so earlier
        /// PDFs do not pile up there.
        /// </summary>
        private readonly string extractTMP = Path.Combine(Environment.GetEnvironmentVariable("Temp"), "ZKStronaInt");

        public InvoiceManager(Session Session)
        {
            config = new EnovaConfig(Session);
            PrintTemplateName = config.FilePathName;
        }

        public bool UploadInvoice(DokumentHandlowy Invoice)
        {
            // Slashes in the number become underscores, so FV/12/A gives FV_12_A.pdf, the same
            // name PrintInvoice writes.
            string fileName = $"{Invoice.NumerPelnyZapisany.Replace('/', '_')}.pdf";
            APIClient APIClient = new APIClient(Invoice.Session);

            string invoicePath = PrintInvoice(Invoice);
            // An empty path means the document was buffered or cancelled, so the method returns
            // false without calling the API.
            if (!string.IsNullOrEmpty(invoicePath))
            {
                byte[] invoicePdf = File.ReadAllBytes(invoicePath);

                // .Result blocks the caller until the upload finishes.
                bool result = APIClient.UploadInvoiceAsync(Invoice, invoicePdf, fileName).Result;
                if (result)
                {
                    return true;
                }
            }
            return false;
        }

        public string PrintInvoice(DokumentHandlowy Invoice)
        {
            // The folder is cleared here, before the state check, so it is emptied even for a
            // document that is then not printed.
            string documentFileName = CreateTmpDirectory(Invoice.NumerPelnyZapisany.Replace('/', '_'));

            // Documents in the buffer or cancelled are not printed; the empty string tells
            // UploadInvoice to stop.
            if (Invoice.Stan == StanDokumentuHandlowego.Bufor || Invoice.Stan == StanDokumentuHandlowego.Anulowany)
                return "";

            // A fresh context on the invoice's session keeps these print settings out of any
            // caller's context.
            Context context = Context.Empty.Clone(Invoice.Session);
            SprzedazSnippet.MyParametryWydruku myParametryWydruku = new SprzedazSnippet.MyParametryWydruku(context)
            {
                Duplikat = false,
                Rabat = Invoice.Definicja.DrukowanieCenyIRabatu,
                WgCen = false,
                DrukujZmianyNabywcyOdbiorcy = false
            };
            context.Set(myParametryWydruku);

            ParametryWydrukuDokumentu drukuDokumentu = new ParametryWydrukuDokumentu(context)
            {
                Oryginał = true,
                Duplikat = false,
                IloscKopii = 0
            };
            context.Set(drukuDokumentu);

            ReportResult reportResult = new ReportResult()
            {
                OutputFormat = ReportFormats.Pdf,
                DataType = typeof(DokumentHandlowy),
                TemplateFileName = PrintTemplateName
            };
            context.Set(Invoice);

            reportResult.Context = context;
            IReportService requiredService = reportResult.Context.Session.GetRequiredService<IReportService>();

            // The generated stream is copied into a newly created file, which replaces any file
            // with the same name.
            using (Stream stream = requiredService.GenerateReport(reportResult))
            using (FileStream fileStream = File.Create(documentFileName))
            {
                Soneta.Tools.CoreTools.StreamCopy(stream, fileStream);
                fileStream.Flush();
            }
            return documentFileName;
        }

        private string CreateTmpDirectory(string InvoiceName)
        {
            string invoiceFileName = $"{InvoiceName}.pdf";
            try
            {
                Directory.CreateDirectory(extractTMP);
                DirectoryInfo info = new DirectoryInfo(extractTMP);
                foreach (FileInfo file in info.GetFiles())
                {
                    // Read-only files are unlocked first so that Delete does not fail on them.
                    file.IsReadOnly = false;
                    file.Delete();
                }
            }
            catch (Exception)
            {

                throw;
            }

            return Path.Combine(extractTMP, invoiceFileName);
        }
    }
}
