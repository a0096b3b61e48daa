using System.Net;
using System.Net.Http;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalsaVo.Tests;

public class DalsaVoTests
{
    [Fact]
    public void SavedSettingsSurviveARestart()
    {
        AppSettings.SettingsPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.json");
        Assert.Equal(42, AppSettings.Load().CharactersPerLine);

        new AppSettings { SelectedPrinter = "Recibos", CharactersPerLine = 32 }.Save();

        var loaded = AppSettings.Load();
        Assert.Equal("Recibos", loaded.SelectedPrinter);
        Assert.Equal(32, loaded.CharactersPerLine);
    }

    [Fact]
    public void LongLinesBreakAtCharactersPerLine()
    {
        Assert.Equal(
            new[] { "12345", "678", "", "abcde", "xy" },
            PrinterService.WrapLines("12345678\r\n\nabcde\nxy", 5));
    }

    [Fact]
    public async Task ServerPrintsATicketOnTheSelectedPrinter()
    {
        var printerService = new PrinterService();
        var settings = new AppSettings { Port = 9124, SelectedPrinter = printerService.GetDefaultPrinter() };
        using var server = new LocalPrintServer(settings, printerService);
        server.Start();
        using var client = new HttpClient();

        var response = await client.PostAsync(server.BaseUrl + "print", new StringContent("DalsaVo\nticket de prueba"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Impreso", await response.Content.ReadAsStringAsync());
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
    }

    [Fact]
    public async Task ServerRefusesWhatItCannotPrint()
    {
        var settings = new AppSettings { Port = 9125, SelectedPrinter = "NoExiste" };
        using var server = new LocalPrintServer(settings, new PrinterService());
        server.Start();
        using var client = new HttpClient();
        var print = server.BaseUrl + "print";

        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync(print, new StringContent(""))).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.PostAsync(print, new StringContent("hola"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(print)).StatusCode);
        settings.SelectedPrinter = null;
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsync(print, new StringContent("hola"))).StatusCode);
        client.DefaultRequestHeaders.Add("Origin", "https://example.com");
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsync(print, new StringContent("hola"))).StatusCode);
    }

    [Fact]
    public void StartupCanBeEnabledAndDisabled()
    {
        StartupManager.SetEnabled(true);
        Assert.True(StartupManager.IsEnabled());
        StartupManager.SetEnabled(false);
        Assert.False(StartupManager.IsEnabled());
    }

    [Fact]
    public void TestPageIsWrittenBesideTheProgramAndPostsToTheServer()
    {
        var path = TestPageWriter.WriteToToolDirectory();

        Assert.Equal(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), Path.GetDirectoryName(path));
        Assert.Contains($"'http://localhost:{AppSettings.Load().Port}/print', {{ method: 'POST'", File.ReadAllText(path));
    }
}
