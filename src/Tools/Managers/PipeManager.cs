/*
 * Keeps one launcher instance per machine: the first process to create the named mutex owns it and
 * listens on a named pipe, while a later process writes SHOW to that pipe and gets false back.
 */
using EVLAREL.ZenneVel.Tools.Helpers.UI;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System.IO.Pipes;

namespace EVLAREL.ZenneVel.Tools.Managers;

public static class PipeManager
{
    private const string MUTEX_NAME = @"Global\Advance Launcher";
    private const string PIPE_NAME = "Advance Launcher Pipe";

    /// <summary>
    /// Static, so the owned mutex stays referenced for the whole process.
    /// </summary>
    private static Mutex? _mutex;

    public static bool EnsureSingleInstance()
    {
        // The Global\ prefix puts the name in the machine-wide namespace, so instances in other
        // user sessions also see it.
        _mutex = new Mutex(true, MUTEX_NAME, out var createdNew);

        if (!createdNew)
        {
            // Если мьютекс уже существует, значит приложение уже запущено
            // Отправляем сигнал существующему приложению
            try
            {
                using var client = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.Out);
                client.Connect(1000); // Таймаут 1 секунда
                using var writer = new StreamWriter(client);
                writer.AutoFlush = true;
                writer.WriteLine("SHOW");
            }
            catch
            {
                // Не удалось подключиться к существующему приложению
            }

            // False is returned even if the signal was not delivered, for example when no server
            // accepts within the one-second connect.
            return false;
        }

        // Если мьютекс создан, запускаем слушатель pipe
        Task.Run(ListenForActivationSignal);

        return true;
    }

    private static void ListenForActivationSignal()
    {
        while (true)
        {
            try
            {
                // A new server for each connection means clients are served one at a time, one
                // line each; any error is swallowed and the loop starts over.
                using var server = new NamedPipeServerStream(PIPE_NAME, PipeDirection.In);
                server.WaitForConnection();

                using var reader = new StreamReader(server);
                // Only the first line is read, and lines other than SHOW and CLOSE are ignored.
                switch (reader.ReadLine())
                {
                    case "SHOW":
                        Dispatcher.UIThread.Post(() =>
                        {
                            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop &&
                                desktop.MainWindow is { } win)
                            {
                                if (!win.IsVisible)
                                {
                                    win.Show();
                                }

                                WindowFocusHelper.BringToFront(win);
                            }
                        });
                        break;
                    case "CLOSE":
                        Environment.Exit(0);
                        break;
                }
            }
            catch
            {
            }
        }
    }
}
