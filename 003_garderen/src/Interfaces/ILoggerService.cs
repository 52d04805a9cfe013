/*
 * Declares five severity levels, Debug through Fatal, each with three overloads: a plain message,
 * a message with format arguments, and an exception with a message. Implementations decide how
 * entries are formatted and where they are written.
 */
namespace garderen.Interfaces
{
    public interface ILoggerService
    {
        void Debug(string message);

        void Debug(string message, params object[] args);

        void Debug(System.Exception exception, string message);

        void Info(string message);

        void Info(string message, params object[] args);

        void Info(System.Exception exception, string message);

        void Warn(string message);

        void Warn(string message, params object[] args);

        void Warn(System.Exception exception, string message);

        void Error(string message);
        
        void Error(string message, params object[] args);
        
        void Error(System.Exception exception, string message);

        void Fatal(string message);

        void Fatal(string message, params object[] args);

        void Fatal(System.Exception exception, string message);
    }
}
