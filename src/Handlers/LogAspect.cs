/*
 * Writes a timestamped log line for each stage of a decorated method's call: Init, Enter, Exit and
 * Exception. The MethodDecorator.Fody weaver calls Init first with the method and its arguments.
 * Init stores them in fields so the later hooks can reuse them. Each stage builds a private
 * LogEntry, formats it and passes the text to LogHandler.Log without Telegram.
 */
using MethodDecorator.Fody.Interfaces;
using System;
using System.Reflection;

namespace RalveRel.Handlers
{
    public class LogAspect : Attribute, IMethodDecorator
    {
        /// <summary>
        /// Set only by Init. GetQualifiedMethodName reads _method, so any hook called before Init
        /// would throw.
        /// </summary>
        private MethodBase _method;
        private object[] _arguments;

        public void OnEntry()
        {
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Enter", _arguments);
            LogHandler.Log(logEntry.ToString());
        }

        public void OnExit()
        {
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exit", _arguments);
            LogHandler.Log(logEntry.ToString());
        }

        public void OnException(Exception ex)
        {
            // Exception entries carry only the exception's message in place of the call's
            // arguments.
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exception", new object[] { ex.Message });
            LogHandler.Log(logEntry.ToString());
        }

        public void Init(object instance, MethodBase method, object[] args)
        {
            _method = method;
            _arguments = args;
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Init", args);
            LogHandler.Log(logEntry.ToString());
        }

        private string GetQualifiedMethodName()
        {
            // A method Bar declared on RalveRel.Foo gives "RalveRel.Foo.Bar". A method with no
            // declaring type gives just "Bar".
            var name = _method.DeclaringType != null ? _method.DeclaringType.FullName + "." : string.Empty;
            return name + _method.Name;
        }

        private class LogEntry
        {
            public DateTime Timestamp { get; set; }
            public string MethodName { get; set; }
            public string Type { get; set; }
            public object[] Parameters { get; set; }

            public LogEntry(DateTime timestamp, string methodName, string type, object[] parameters)
            {
                this.Timestamp = timestamp;
                this.MethodName = methodName;
                this.Type = type;
                this.Parameters = parameters;
            }

            public override string ToString()
            {
                // A null or empty array prints "No parameters". Otherwise each item's ToString is
                // joined, e.g. "Enter: RalveRel.Foo.Bar | Params: 3, abc".
                string parametersString = Parameters != null && Parameters.Length > 0 ? string.Join(", ", Parameters) : "No parameters";
                // The millisecond timestamp keeps apart entries written within the same second.
                return $"[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}] {Type}: {MethodName} | Params: {parametersString}";
            }
        }
    }
}
