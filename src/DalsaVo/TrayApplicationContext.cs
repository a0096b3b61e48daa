/*
 * Runs the program as a notification-area icon that hosts a local print server and lets the user
 * choose a printer, a characters-per-line width and whether it starts with Windows. The
 * constructor loads settings, fills in the system default printer when none is stored, starts the
 * server and builds the right-click menu. Each menu action writes to the one shared settings
 * object, saves it, and rebuilds the whole menu so labels and check marks show the new state. The
 * server is given the same settings and printer service instances.
 */
namespace DalsaVo;

internal sealed class TrayApplicationContext : ApplicationContext
{
    /// <summary>
    /// Widths offered in the menu; a value without a case in GetCharactersLabel would show as the
    /// bare number.
    /// </summary>
    public static readonly int[] CommonCharactersPerLine = [32, 40, 42, 48, 64];

    private readonly NotifyIcon _notifyIcon;
    private readonly LocalPrintServer _server;
    private readonly AppSettings _settings = AppSettings.Load();
    private readonly PrinterService _printerService = new();

    public TrayApplicationContext()
    {
        _server = new LocalPrintServer(_settings, _printerService);

        // Only an empty or whitespace stored printer is replaced, and the replacement is saved so
        // later runs keep it.
        if (string.IsNullOrWhiteSpace(_settings.SelectedPrinter))
        {
            _settings.SelectedPrinter = _printerService.GetDefaultPrinter();
            _settings.Save();
        }

        // Falls back to the generic application icon when the executable has no associated icon.
        _notifyIcon = new NotifyIcon
        {
            Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath)
                ?? System.Drawing.SystemIcons.Application,
            Text = "DalsaVo",
            Visible = true
        };
        _notifyIcon.DoubleClick += (_, _) => ShowStatus();

        // A failed start does not stop the app: the icon stays, an error balloon shows the
        // exception message, and the menu reports the state through IsRunning.
        try
        {
            _server.Start();
            ShowBalloon("DalsaVo", $"Servidor local activo en {_server.BaseUrl}");
        }
        catch (Exception ex)
        {
            ShowBalloon("No se pudo iniciar el servidor", ex.Message, ToolTipIcon.Error);
        }

        // The menu is built after the start attempt so its first line reflects whether the server
        // is running.
        RefreshMenu();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _server.Dispose();
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a fresh menu each time instead of patching items, so every caller that changes state
    /// just calls this afterwards.
    /// </summary>
    private void RefreshMenu()
    {
        var menu = new ContextMenuStrip();

        var serverItem = new ToolStripMenuItem(_server.IsRunning
            ? $"Servidor: {_server.BaseUrl}"
            : "Servidor detenido")
        {
            Enabled = false
        };
        menu.Items.Add(serverItem);
        menu.Items.Add(new ToolStripMenuItem($"Impresora: {_settings.SelectedPrinter ?? "(ninguna)"}")
        {
            Enabled = false
        });
        menu.Items.Add(new ToolStripSeparator());

        var printerMenu = new ToolStripMenuItem("Seleccionar impresora");
        foreach (var printer in _printerService.GetPrinters())
        {
            var item = new ToolStripMenuItem(printer)
            {
                Checked = string.Equals(printer, _settings.SelectedPrinter, StringComparison.OrdinalIgnoreCase)
            };
            // Each loop iteration has its own printer variable, so each item selects its own
            // printer.
            item.Click += (_, _) => SelectPrinter(printer);
            printerMenu.DropDownItems.Add(item);
        }
        if (printerMenu.DropDownItems.Count == 0)
        {
            printerMenu.DropDownItems.Add(new ToolStripMenuItem("No hay impresoras instaladas")
            {
                Enabled = false
            });
        }
        menu.Items.Add(printerMenu);
        menu.Items.Add(new ToolStripMenuItem("Refrescar impresoras", null, (_, _) => RefreshMenu()));
        menu.Items.Add(new ToolStripSeparator());

        var charactersMenu = new ToolStripMenuItem("Caracteres por linea");
        foreach (var chars in CommonCharactersPerLine)
        {
            var item = new ToolStripMenuItem(GetCharactersLabel(chars))
            {
                Checked = chars == _settings.CharactersPerLine
            };
            item.Click += (_, _) => SelectCharactersPerLine(chars);
            charactersMenu.DropDownItems.Add(item);
        }
        menu.Items.Add(charactersMenu);
        menu.Items.Add(new ToolStripSeparator());

        menu.Items.Add(new ToolStripMenuItem("Iniciar con Windows", null, (_, _) => ToggleStartup())
        {
            Checked = StartupManager.IsEnabled()
        });
        menu.Items.Add(new ToolStripMenuItem("Abrir prueba HTML", null, (_, _) => OpenTestPage()));
        menu.Items.Add(new ToolStripMenuItem("Estado", null, (_, _) => ShowStatus()));
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(new ToolStripMenuItem("Salir", null, (_, _) => ExitThread()));

        // The new strip is attached before the old one is disposed, so the icon never holds a
        // disposed menu.
        var previous = _notifyIcon.ContextMenuStrip;
        _notifyIcon.ContextMenuStrip = menu;
        previous?.Dispose();
    }

    private void SelectPrinter(string printer)
    {
        _settings.SelectedPrinter = printer;
        _settings.Save();
        RefreshMenu();
        ShowBalloon("Impresora seleccionada", printer);
    }

    private void SelectCharactersPerLine(int charactersPerLine)
    {
        _settings.CharactersPerLine = charactersPerLine;
        _settings.Save();
        RefreshMenu();
        ShowBalloon("Caracteres por linea", GetCharactersLabel(charactersPerLine));
    }

    private void ToggleStartup()
    {
        try
        {
            // Inverts the current state; if SetEnabled throws, the menu is not refreshed and the
            // error goes to a message box.
            var enabled = !StartupManager.IsEnabled();
            StartupManager.SetEnabled(enabled);
            RefreshMenu();
            ShowBalloon("Inicio con Windows", enabled ? "Activado." : "Desactivado.");
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "No se pudo cambiar el inicio con Windows", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void OpenTestPage()
    {
        try
        {
            var path = TestPageWriter.WriteToToolDirectory();
            // UseShellExecute lets the shell open the HTML file with its associated program
            // instead of trying to run it as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path)
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "No se pudo abrir la prueba HTML", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ShowStatus()
    {
        var status =
            $"Servidor: {(_server.IsRunning ? _server.BaseUrl : "detenido")}\n" +
            $"Impresora: {_settings.SelectedPrinter ?? "(ninguna)"}\n" +
            $"Caracteres por linea: {_settings.CharactersPerLine}\n" +
            $"Iniciar con Windows: {(StartupManager.IsEnabled() ? "si" : "no")}\n\n" +
            $"Configuracion:\n{AppSettings.SettingsPath}";
        MessageBox.Show(status, "DalsaVo", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void ShowBalloon(string title, string text, ToolTipIcon icon = ToolTipIcon.Info)
    {
        _notifyIcon.BalloonTipTitle = title;
        _notifyIcon.BalloonTipText = text;
        _notifyIcon.BalloonTipIcon = icon;
        // Timeout is in milliseconds; the title, text and icon set just above apply to this
        // balloon.
        _notifyIcon.ShowBalloonTip(3500);
    }

    private static string GetCharactersLabel(int charactersPerLine)
    {
        // Maps widths to paper and font hints, for example 42 gives "42 - 80mm comun"; any other
        // value, such as 50, gives just "50".
        return charactersPerLine switch
        {
            32 => "32 - 58mm fuente normal",
            40 => "40 - 80mm fuente grande",
            42 => "42 - 80mm comun",
            48 => "48 - 80mm fuente normal",
            64 => "64 - 80mm fuente pequena",
            _ => charactersPerLine.ToString()
        };
    }
}
