using System;
using System.IO;
using static System.AppContext;

namespace iIDservice.Helpers
{
    /// <summary>
        /// Handles the logging of a file to collect infos about the behaviour when starting or running the Back End Server.
        /// </summary>
    public class Tracer
    {
        /// <summary>
        /// Created lazily under s_padlock. After the first access, Instance never returns null
        /// despite the nullable type.
        /// </summary>
        private static Tracer? _instance = null;

        private static readonly object s_padlock = new object();

        /// <summary>
        /// What kind of log message the current LogMessage is? 
        /// </summary>
        public enum Log_Type
        {
            /// <summary>
            /// Informations about the current Back End Server
            /// </summary>
            INFORMATION,

            /// <summary>
            /// Unexpected behaviour that can probably be ignored
            /// </summary>
            WARNING,

            /// <summary>
            /// Error that may have cause issues
            /// </summary>
            ERROR,

            /// <summary>
            /// Critical error that has crashed the Back End Server
            /// </summary>
            CRITICAL,
        }

        /// <summary>
        /// Tracer Instance
        /// </summary>
        public static Tracer? Instance
        {
            get
            {
                lock (s_padlock)
                {
                    if (_instance == null)
                        _instance = new Tracer();

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Log a message to the log directory file
        /// </summary>
        /// <param name="log_Type">The type of message</param>
        /// <param name="_toLog">The message we need to save in the log directory file</param>
        public void LogMessage(Log_Type log_Type, string _toLog)
        {
            // BaseDirectory normally ends with a separator, giving
            // <base>config/iIDserviceLogging.log. The config folder must already exist; otherwise
            // the write throws to the caller.
            string filename = BaseDirectory + Path.Combine("config", "iIDserviceLogging.log"); //Get the filename and base path of the current assembly
            // Lines look like "<local time> WARNING - text".
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + log_Type.ToString() + " - " + _toLog;
            // Serializes writers within this process, using the same padlock as Instance.
            lock (s_padlock)
            {
                if (!File.Exists(filename))
                {
                    using StreamWriter sw = File.CreateText(filename);
                    sw.WriteLine(line);
                }
                else
                {
                    using StreamWriter sw = File.AppendText(filename);
                    sw.WriteLine(line);
                }
            }
        }
    }
}
