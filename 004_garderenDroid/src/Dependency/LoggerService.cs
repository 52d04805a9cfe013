/*
 * Implements the logging interface by forwarding every call to one NLog logger. The interface
 * offers four levels, and each level has three overloads: a plain message, a format string with
 * arguments, and an exception with a message.
 */
using NLog;
using System;
using garderen.Interfaces;

namespace garderen.Droid.Dependency
{
    public class LoggerService : ILoggerService
    {
        /// <summary>
        /// The logger is named after the class that creates it, so every entry is logged under this
        /// service's name, whatever code called it.
        /// </summary>
        private readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        public void Debug(string message)
        {
            logger.Debug(message);
        }

        /// <summary>
        /// The arguments are passed to NLog as the values for the placeholders in the message.
        /// </summary>
        public void Debug(string message, params object[] args)
        {
            logger.Debug(message, args);
        }

        /// <summary>
        /// The exception is handed to NLog as a separate object, so its details can be rendered by
        /// the layout.
        /// </summary>
        public void Debug(Exception exception, string message)
        {
            logger.Debug(exception, message);
        }

        public void Error(string message)
        {
            logger.Error(message);
        }

        public void Error(string message, params object[] args)
        {
            logger.Error(message, args);
        }

        public void Error(Exception exception, string message)
        {
            logger.Error(exception, message);
        }

        public void Fatal(string message)
        {
            logger.Fatal(message);
        }

        public void Fatal(string message, params object[] args)
        {
            logger.Fatal(message, args);
        }

        public void Fatal(Exception exception, string message)
        {
            logger.Fatal(exception, message);
        }

        public void Info(string message)
        {
            logger.Info(message);
        }

        public void Info(string message, params object[] args)
        {
            logger.Info(message, args);
        }

        public void Info(Exception exception, string message)
        {
            logger.Info(exception, message);
        }

        public void Warn(string message)
        {
            logger.Warn(message);
        }

        public void Warn(string message, params object[] args)
        {
            logger.Warn(message, args);
        }

        public void Warn(Exception exception, string message)
        {
            logger.Warn(exception, message);
        }
    }
}
