using System.Net;
using System.Text;

namespace DalsaVo;

internal sealed class LocalPrintServer(AppSettings settings, PrinterService printerService) : IDisposable
{
    private readonly HttpListener _listener = new();

    public string BaseUrl => $"http://localhost:{settings.Port}/";

    public bool IsRunning => _listener.IsListening;

    public void Start()
    {
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        Task.Run(() =>
        {
            while (_listener.IsListening)
            {
                try
                {
                    Answer(_listener.GetContext());
                }
                catch (Exception)
                {
                    // a client gone, or the listener closed
                }
            }
        });
    }

    public void Dispose()
    {
        _listener.Close();
    }

    private void Answer(HttpListenerContext context)
    {
        var origin = context.Request.Headers["Origin"];
        var allowed = origin is null || settings.AllowedOrigins.Contains(origin);
        var (status, message) = allowed ? Handle(context.Request) : (403, "Origen no permitido");
        var response = context.Response;
        response.StatusCode = status;
        response.ContentType = "text/plain; charset=utf-8";
        if (allowed)
        {
            response.AddHeader("Access-Control-Allow-Origin", "*");
        }
        var body = Encoding.UTF8.GetBytes(message);
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }

    private (int Status, string Message) Handle(HttpListenerRequest request)
    {
        if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/print")
        {
            return (404, "No encontrado");
        }

        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var ticket = reader.ReadToEnd();
        if (ticket.Length == 0)
        {
            return (400, "El ticket esta vacio");
        }

        var printer = settings.SelectedPrinter;
        if (string.IsNullOrWhiteSpace(printer))
        {
            return (409, "No hay impresora seleccionada");
        }

        try
        {
            printerService.Print(printer!, ticket, settings.CharactersPerLine);
            return (200, "Impreso");
        }
        catch (Exception ex)
        {
            return (500, ex.Message);
        }
    }
}
