// Plain stand-in for the ERP host: what Soneta.Business.UI gives a screen (forms, messages,
// grids) and the report service, whose stand-in renders a minimal PDF.
using System;
using System.IO;
using System.Text;
using Soneta.Handel;

namespace Soneta.Business.UI
{
    /// <summary>Asks the host to show a form of type ParamsType and hand it to AcceptHandler when accepted.</summary>
    public class QueryContextInformation
    {
        private QueryContextInformation(Type paramsType, Func<object, object> accept) { ParamsType = paramsType; AcceptHandler = accept; }
        public Type ParamsType { get; }
        public Func<object, object> AcceptHandler { get; }
        public static QueryContextInformation Create<T>(Func<T, object> accept) => new QueryContextInformation(typeof(T), p => accept((T)p));
    }

    /// <summary>A message; with a YesHandler it is a question.</summary>
    public class MessageBoxInformation
    {
        public MessageBoxInformation(string caption) { Caption = caption; }
        public MessageBoxInformation(string caption, string text) : this(caption) { Text = text; }
        public string Caption { get; }
        public string Text { get; set; }
        public Func<object> YesHandler { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class NewRowAttribute : Attribute
    {
        public NewRowAttribute(string name, Type rowType) { Name = name; RowType = rowType; }
        public string Name { get; }
        public Type RowType { get; }
    }

    public class ContextEventArgs : EventArgs
    {
        public ContextEventArgs(Context context) { Context = context; }
        public Context Context { get; }
    }

    public class CreateViewEventArgs : ContextEventArgs
    {
        public CreateViewEventArgs(Context context) : base(context) { }
        public object DataSource { get; set; }
    }

    public class ActionEventArgs : ContextEventArgs
    {
        public enum Actions { New, Delete }
        public ActionEventArgs(Context context, Actions action, object focusedData) : base(context) { Action = action; FocusedData = focusedData; }
        public Actions Action { get; }
        public object FocusedData { get; set; }
    }

    public delegate void ContextEventHandler(object sender, ContextEventArgs args);
    public delegate void CreateViewEventHandler(object sender, CreateViewEventArgs args);

    /// <summary>A grid; the host raises its events through the On… methods.</summary>
    public class ViewInfo
    {
        public event ContextEventHandler InitContext;
        public event CreateViewEventHandler CreateView;
        public event EventHandler<ActionEventArgs> Action;
        public NewRowAttribute[] NewRows { get; set; }

        public void OnInitContext(Context context) => InitContext?.Invoke(this, new ContextEventArgs(context));
        public object OnCreateView(Context context)
        {
            var args = new CreateViewEventArgs(context);
            CreateView?.Invoke(this, args);
            return args.DataSource;
        }
        public object OnAction(Context context, ActionEventArgs.Actions action, object focusedData)
        {
            var args = new ActionEventArgs(context, action, focusedData);
            Action?.Invoke(this, args);
            return args.FocusedData;
        }
    }

    public enum ReportFormats { Pdf }

    public class ReportResult
    {
        public ReportFormats OutputFormat { get; set; }
        public Type DataType { get; set; }
        public string TemplateFileName { get; set; }
        public Context Context { get; set; }
    }

    public interface IReportService
    {
        Stream GenerateReport(ReportResult report);
    }

    /// <summary>Renderer stand-in: a one-page PDF that shows the document number and the template name.</summary>
    internal class ReportService : IReportService
    {
        /// <summary>
        /// The stub ignores OutputFormat and DataType and never reads the template file, using its
        /// name only as text on the page; the ERP renders the named template into the requested
        /// format.
        /// </summary>
        public Stream GenerateReport(ReportResult report)
        {
            report.Context.Get<DokumentHandlowy>(out var document);
            string text = $"{document?.NumerPelnyZapisany} ({report.TemplateFileName})".Replace("\\", "").Replace("(", "[").Replace(")", "]");
            string content = $"BT /F1 14 Tf 50 780 Td ({text}) Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                offsets[i] = Encoding.ASCII.GetByteCount(pdf.ToString());
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return new MemoryStream(Encoding.ASCII.GetBytes(pdf.ToString()));
        }
    }
}
