/*
 * Wraps a parsed script as a COM dispatch object and calls its functions by name through
 * late-bound reflection. It also defines the exception type for script errors. When a call fails,
 * the exception recorded on the engine's site is rethrown in preference to the reflection error.
 * Disposing releases the COM object once; after that, calls throw InvalidOperationException.
 */
using System;
using System.Runtime.InteropServices;

namespace RalmeNex.Reporting.Helper
{
    public sealed class ParsedScript : IDisposable
    {
        private object _dispatch;
        private readonly ScriptEngine _engine;

        internal ParsedScript(ScriptEngine engine, IntPtr dispatch)
        {
            _engine = engine;
            // Turns the raw interface pointer into a runtime-callable wrapper that this object
            // owns until Dispose.
            _dispatch = Marshal.GetObjectForIUnknown(dispatch);
        }

        public object CallMethod(string methodName, params object[] arguments)
        {
            if (_dispatch == null)
            {
                throw new InvalidOperationException();
            }
            if (methodName == null)
            {
                throw new ArgumentNullException("methodName");
            }
            try
            {
                return _dispatch.GetType().InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, _dispatch, arguments);
            }
            catch
            {
                // Prefers the exception recorded on the engine's site over the one raised by the
                // reflection call; without one, the original is rethrown with its stack intact.
                if (_engine.Site.LastException != null)
                {
                    throw _engine.Site.LastException;
                }
                throw;
            }
        }

        void IDisposable.Dispose()
        {
            if (_dispatch != null)
            {
                Marshal.ReleaseComObject(_dispatch);
                // Nulling the field makes a repeated Dispose do nothing and makes later CallMethod
                // calls throw.
                _dispatch = null;
            }
        }
    }

    [Serializable]
    public class ScriptException : Exception
    {
        public ScriptException() : base("Script Exception")
        {
        }

        public ScriptException(string message) : base(message)
        {
        }

        public ScriptException(Exception innerException) : base(null, innerException)
        {
        }

        public ScriptException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ScriptException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// These details have internal setters, so only code in this assembly fills them in.
        /// </summary>
        public string Description { get; internal set; }

        public int Line { get; internal set; }

        public int Column { get; internal set; }

        public int Number { get; internal set; }

        public string Text { get; internal set; }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
