/*
 * Lets only the first started process run the window. Make must be called early at start-up: it
 * takes a named mutex, and a process that finds the name already taken writes its first
 * command-line argument into a named pipe of the same name and exits. The first process keeps its
 * own argument in the application resources. It then starts a background listener that accepts one
 * pipe connection at a time and forwards each received line to MainWindow.ProcessArg on the UI
 * thread.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// Keeps one running copy of the program. A later start hands its first argument to the
    /// running copy through a named pipe and exits; the running copy passes it to
    /// MainWindow.ProcessArg.
    /// </summary>
    public static class WpfSingleInstance
    {
        public const string StartArgKey = "StartArg";
        /// <summary>
        /// Held in a static field so that the mutex, owned from creation, stays referenced for the
        /// life of the process.
        /// </summary>
        private static Mutex instanceMutex;

        public static void Make(string name, Application app)
        {
            string[] args = Environment.GetCommandLineArgs();
            // Only the first argument is passed on; with none, an empty string is sent.
            string arg = args.Length > 1 ? args[1] : string.Empty;
            bool isFirst;
            // initiallyOwned is true, so the first process owns the mutex, and isFirst is false
            // when another process has already created the name.
            instanceMutex = new Mutex(true, name, out isFirst);
            if (!isFirst)
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    // Waits up to 3000 ms for the listener; on timeout, TimeoutException is thrown
                    // out of Make.
                    client.Connect(3000);
                    using (StreamWriter writer = new StreamWriter(client))
                    {
                        writer.WriteLine(arg);
                    }
                }
                // Ends this process at once with exit code 0.
                Environment.Exit(0);
            }
            // The first process reads its own start argument from this resource rather than from
            // the pipe.
            app.Resources[StartArgKey] = arg;
            // As a background thread, the listener does not keep the process alive after the
            // window closes.
            Thread listener = new Thread(() => Listen(name, app)) { IsBackground = true };
            listener.Start();
        }

        private static void Listen(string name, Application app)
        {
            while (true)
            {
                // A new server is made for each client. A client that arrives while the previous
                // one is being handled waits in Connect, within its 3000 ms.
                using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.In))
                {
                    server.WaitForConnection();
                    // Only the first line is read, and a client that sends nothing yields an empty
                    // string.
                    string arg = new StreamReader(server).ReadLine() ?? string.Empty;
                    // ProcessArg is invoked on the UI thread through the dispatcher; if it is null
                    // at that time, the argument is dropped.
                    app.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (MainWindow.ProcessArg != null)
                            MainWindow.ProcessArg(arg);
                    }));
                }
            }
        }
    }
}
