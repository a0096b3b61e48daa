namespace DalsaVo;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        using var context = new TrayApplicationContext();
        Application.Run(context);
    }
}
