/*
 * Decides whether a reported exception should be suppressed everywhere, working either on a live
 * Exception or on an ExceptionInfo record. Both overloads match NullReferenceException and
 * ArgumentException whose stack trace contains the "XDMessaging" marker. The ExceptionInfo
 * overload also suppresses one InvalidOperationException trace pattern. It additionally suppresses
 * an immediate repeat of the last record it let through, which is shared static state.
 */
using AlbeLix.BugReports;
using System;

namespace AlbeLix
{
    public class GloballyIgnoreExceptions
    {
        private const String IGNORE_CODEKING_STACKTRACEPART = "XDMessaging";

        /// <summary>
        /// Holds the most recent ExceptionInfo that was not ignored; it is only assigned on the
        /// final not-ignored path, so ignored records never replace it.
        /// </summary>
        private static ExceptionInfo lastExceptionInfo;
        /// <summary>
        /// Type matching uses exact type equality, so subclasses of NullReferenceException or
        /// ArgumentException are not caught by these checks.
        /// </summary>
        public static Boolean ShouldExceptionBeIgnoredGlobally(Exception ex)
        {
            if (ex.GetType() == typeof(NullReferenceException))
                if (ex.StackTrace != null && !String.IsNullOrEmpty(ex.StackTrace.ToString()) && ex.StackTrace.ToString().Contains(IGNORE_CODEKING_STACKTRACEPART))
                    return true;

            if (ex.GetType() == typeof(ArgumentException))
                if (ex.StackTrace != null && !String.IsNullOrEmpty(ex.StackTrace.ToString()) && ex.StackTrace.ToString().Contains(IGNORE_CODEKING_STACKTRACEPART))
                    return true;

            return false;
        }

        public static Boolean ShouldExceptionBeIgnoredGlobally(ExceptionInfo ex)
        {
            // Relies on ExceptionInfo.Equals; two identical reports in a row yield false then
            // true.
            if (ex.Equals(lastExceptionInfo))
                return true;

            if (ex.Type == "NullReferenceException")
                if (ex.StackTrace != null && !String.IsNullOrEmpty(ex.StackTrace) && ex.StackTrace.Contains(IGNORE_CODEKING_STACKTRACEPART))
                    return true;

            if (ex.Type == "ArgumentException")
                if (ex.StackTrace != null && !String.IsNullOrEmpty(ex.StackTrace) && ex.StackTrace.Contains(IGNORE_CODEKING_STACKTRACEPART))
                    return true;

            // Type names here are compared as plain strings, so they must match exactly what
            // ExceptionInfo.Type holds.
            if (ex.StackTrace != null && ex.Type == "InvalidOperationException")
                if (ex.StackTrace.Contains("WpfSingleInstance.waitOrTimerCallback"))
                    return true;

            lastExceptionInfo = ex;
            return false;
        }
    }

}
