using System;

namespace AlbeLix.BugReports
{
    /// <summary>
    /// What a bug report keeps of an exception. Two infos are equal when type, message and stack trace are.
    /// </summary>
    public class ExceptionInfo
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ExceptionInfo;
            return other != null && Type == other.Type && Message == other.Message && StackTrace == other.StackTrace;
        }

        public override int GetHashCode()
        {
            return (Type + "|" + Message + "|" + StackTrace).GetHashCode();
        }
    }
}
