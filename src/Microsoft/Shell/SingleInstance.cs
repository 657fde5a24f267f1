using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Lets only the first process started under a key run the application. A later start hands
    /// its command-line arguments over a named pipe of the same key to the first one, where they
    /// reach ISingleInstanceApp.SignalExternalCommandLineArgs on the application's UI thread.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex m_Mutex = null;

        /// <summary>
        /// True for the first process under the key, which then owns the key until Cleanup and
        /// listens for later starts. False for a later one, after its arguments were passed on.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            bool created;
            m_Mutex = new Mutex(true, uniqueName, out created);
            if (created)
            {
                Thread listener = new Thread(() => Listen(uniqueName));
                listener.IsBackground = true;
                listener.Start();
            }
            else
            {
                m_Mutex.Close();
                m_Mutex = null;
                SignalFirstInstance(uniqueName, Environment.GetCommandLineArgs());
            }
            return created;
        }

        /// <summary>
        /// Releases the key, so the next start runs as a first instance again.
        /// </summary>
        public static void Cleanup()
        {
            if (m_Mutex != null)
            {
                m_Mutex.ReleaseMutex();
                m_Mutex.Close();
                m_Mutex = null;
            }
        }

        private static void Listen(string pipeName)
        {
            while (true)
            {
                List<string> args = new List<string>();
                using (NamedPipeServerStream server = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    StreamReader reader = new StreamReader(server);
                    string arg;
                    while ((arg = reader.ReadLine()) != null)
                    {
                        args.Add(arg);
                    }
                }
                Application application = Application.Current;
                if (application != null)
                {
                    application.Dispatcher.BeginInvoke(new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
                }
            }
        }

        private static void SignalFirstInstance(string pipeName, string[] args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(3000);
                    StreamWriter writer = new StreamWriter(client);
                    foreach (string arg in args)
                    {
                        writer.WriteLine(arg);
                    }
                    writer.Flush();
                }
            }
            catch (TimeoutException)
            {
                // The first instance is closing and no longer listens.
            }
        }
    }
}
