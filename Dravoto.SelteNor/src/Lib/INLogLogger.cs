namespace Dravoto.SelteNor.Lib
{
    /// <summary>
    /// A logger handed out by ILogManager.GetLog; the platform implements it over NLog.
    /// </summary>
    public interface INLogLogger
    {
        void Debug(string text, params object[] args);
        void Error(string text, params object[] args);
        void Fatal(string text, params object[] args);
        void Info(string text, params object[] args);
        void Trace(string text, params object[] args);
        void Warn(string text, params object[] args);
    }
}
