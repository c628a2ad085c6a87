/*
 * Defines the error type the GACS client reports, a numeric code with text, and the interface
 * through which the client hands out its log lines at each level.
 */
namespace CtxUtils.CLI
{
    public interface ICtxErrorCLI
    {
        int Code { get; }
        string Description { get; }
        string ToJson();
    }

    /// <summary>An error reported by the GACS client: a code and its description.</summary>
    public class CtxErrorCLI : ICtxErrorCLI
    {
        public CtxErrorCLI(int code, string description)
        {
            Code = code;
            Description = description;
        }

        public int Code { get; }
        public string Description { get; }

        public string ToJson()
        {
            // Backslashes are doubled before quotes are escaped; in the other order, the backslash
            // added before each quote would itself be doubled. A null Description becomes an empty
            // string. Code 5 with description a"b gives {"code":5,"description":"a\"b"}.
            return "{\"code\":" + Code + ",\"description\":\"" + (Description ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";
        }

        public override string ToString()
        {
            return Code + ": " + Description;
        }
    }

    /// <summary>Receives the GACS client's log lines.</summary>
    public interface ICtxUtilsLoggerDelegateCLI
    {
        void LogFatal(string fileName, string functionName, string message, uint lineNumber);
        void LogError(string fileName, string functionName, string message, uint lineNumber);
        void LogWarning(string fileName, string functionName, string message, uint lineNumber);
        void LogInfo(string fileName, string functionName, string message, uint lineNumber);
        void LogVerbose(string fileName, string functionName, string message, uint lineNumber);
        void LogAOL(string fileName, string functionName, string message, uint lineNumber);
    }
}
