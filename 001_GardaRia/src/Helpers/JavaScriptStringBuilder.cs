/*
 * Wraps appended script in an immediately invoked function, assigned to a variable named inject
 * plus a fresh GUID. The first ToString closes the wrapper and freezes the builder: later ToString
 * calls return the same text, and Append throws.
 */
using System;
using System.Text;

namespace GardaRia.Helpers
{
    public sealed class JavaScriptStringBuilder
    {
        private readonly StringBuilder _builder;
        public bool _finished;

        public JavaScriptStringBuilder()
        {
            // The "N" format gives 32 hex digits without hyphens, which are valid inside an
            // identifier.
            _builder = new StringBuilder().Append("var inject").Append(Guid.NewGuid().ToString("N")).Append(" = function(){ ");
        }

        public JavaScriptStringBuilder Append(string value)
        {
            if (_finished)
            {
                throw new InvalidOperationException("Invoking ToString() makes the builder not accessible anymore");
            }
            _builder.Append(value);
            return this;
        }

        public override string ToString()
        {
            if (!_finished)
            {
                _finished = true;
                // ensure we're immutable
                _builder.Append(" }();");
            }
            return _builder.ToString();
        }
    }
}
