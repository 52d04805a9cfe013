using System;
using garderen.Helpers;
using garderen.Interfaces;

namespace garderen.Tests
{
    /// <summary>Lets core code log when a test runs it without the app's own logger.</summary>
    internal sealed class TestLogger : ILoggerService
    {
        public static void Install() => Logger.Service ??= new TestLogger();

        public void Debug(string message) { }
        public void Debug(string message, params object[] args) { }
        public void Debug(Exception exception, string message) { }
        public void Info(string message) { }
        public void Info(string message, params object[] args) { }
        public void Info(Exception exception, string message) { }
        public void Warn(string message) { }
        public void Warn(string message, params object[] args) { }
        public void Warn(Exception exception, string message) { }
        public void Error(string message) { }
        public void Error(string message, params object[] args) { }
        public void Error(Exception exception, string message) { }
        public void Fatal(string message) { }
        public void Fatal(string message, params object[] args) { }
        public void Fatal(Exception exception, string message) { }
    }
}
