/*
 * Acts as a static front for an ILoggerService: each method forwards to the Service property,
 * which must be assigned before the first log call, or the call throws NullReferenceException.
 * Overloads with args hand the format arguments for placeholders such as "{0}" on to the service.
 * Exception overloads pass the exception along with the text.
 */
using System;
using garderen.Interfaces;

namespace garderen.Helpers
{
    /// <summary>
    /// Logger service: lets access a ILoggerService
    /// </summary>
    public static class Logger
    {
        public static ILoggerService Service { get; set; }

        /// <summary>
        /// Calls with no format arguments bind to this overload, so no empty args array is created.
        /// </summary>
        public static void Debug(string message)
        {
            Service.Debug(message);
        }

        public static void Debug(string message, params object[] args)
        {
            Service.Debug(message, args);
        }

        public static void Debug(Exception exception, string message)
        {
            Service.Debug(exception, message);
        }

        public static void Info(string message)
        {
            Service.Info(message);
        }

        public static void Info(string message, params object[] args)
        {
            Service.Info(message, args);
        }

        public static void Info(Exception exception, string message)
        {
            Service.Info(exception, message);
        }

        public static void Error(string message)
        {
            Service.Error(message);
        }

        public static void Error(string message, params object[] args)
        {
            Service.Error(message, args);
        }

        public static void Error(Exception exception, string message)
        {
            Service.Error(exception, message);
        }

        /// <summary>
        /// Uses the exception's Message as the log text.
        /// </summary>
        public static void Error(Exception exception)
        {
            Error(exception, exception.Message);
        }

        public static void Fatal(string message)
        {
            Service.Fatal(message);
        }

        public static void Fatal(string message, params object[] args)
        {
            Service.Fatal(message, args);
        }

        public static void Fatal(Exception exception, string message)
        {
            Service.Error(exception, message);
        }

        public static void Warn(string message)
        {
            Service.Warn(message);
        }

        public static void Warn(string message, params object[] args)
        {
            Service.Fatal(message, args);
        }

        public static void Warn(Exception exception, string message)
        {
            Service.Error(exception, message);
        }

        /// <summary>
        /// Uses the exception's Message as the log text.
        /// </summary>
        public static void Warn(Exception exception)
        {
            Warn(exception, exception.Message);
        }
    }
}
