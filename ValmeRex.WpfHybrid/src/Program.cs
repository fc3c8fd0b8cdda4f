/*
 * Runs Velopack's startup hook first, then creates and runs the WPF application.
 */
using System;
using Velopack;

namespace ValmeRex.WpfHybrid;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        VelopackApp.Build().Run();

        App app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
