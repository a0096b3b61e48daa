using System.Drawing.Printing;

namespace DalsaVo;

internal sealed class PrinterService
{
    public IEnumerable<string> GetPrinters()
    {
        return PrinterSettings.InstalledPrinters.Cast<string>();
    }

    public string? GetDefaultPrinter()
    {
        var settings = new PrinterSettings();
        return settings.IsValid ? settings.PrinterName : null;
    }

    public void Print(string printer, string text, int charactersPerLine)
    {
        var ticket = string.Join("\n", WrapLines(text, charactersPerLine));
        using var document = new PrintDocument();
        document.PrinterSettings.PrinterName = printer;
        document.PrintPage += (_, e) =>
        {
            var graphics = e.Graphics!;
            if (Type.GetType("Mono.Runtime") is not null)
            {
                graphics.ScaleTransform(0.72f, 0.72f); // Mono draws a printed page in points, not in hundredths of an inch
            }
            var format = StringFormat.GenericTypographic;
            using var probe = new Font(FontFamily.GenericMonospace, 10f);
            var width = graphics.MeasureString(new string('M', charactersPerLine), probe, int.MaxValue, format).Width;
            using var font = new Font(FontFamily.GenericMonospace, 10f * (e.PageBounds.Width - 2 * e.PageSettings.HardMarginX) / width);
            graphics.DrawString(ticket, font, Brushes.Black, 0, 0, format);
        };
        document.Print();
    }

    internal static List<string> WrapLines(string text, int charactersPerLine)
    {
        var lines = new List<string>();
        foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
        {
            var rest = line;
            while (rest.Length > charactersPerLine)
            {
                lines.Add(rest.Substring(0, charactersPerLine));
                rest = rest.Substring(charactersPerLine);
            }
            lines.Add(rest);
        }
        return lines;
    }
}
