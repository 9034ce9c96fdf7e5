/*
 * Builds text with deferred pieces: appends go straight into the buffer, AddAction records the
 * current length with a callback, and ToString runs the callbacks in the order added, inserting
 * each result at its recorded spot.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ServerData.CodeGenerator
{
    internal class StringBuilderWithActions
    {
        StringBuilder _sb = new StringBuilder();
        internal List<Action> Actions = new List<Action>();
        int OffsetAccum;

        public override string ToString()
        {
            foreach (var action in Actions) action();
            return _sb.ToString();
        }

        public StringBuilderWithActions Append(string text)
        {
            _sb.Append(text);
            return this;
        }

        public StringBuilderWithActions AppendLine()
        {
            _sb.AppendLine();
            return this;
        }

        public StringBuilderWithActions AppendLine(string text)
        {
            _sb.AppendLine(text);
            return this;
        }

        public void AddAction(Func<string> action)
        {
            var pos = _sb.Length;

            Actions.Add(() =>
            {
                var text = action();
                // OffsetAccum shifts each insert past the text of earlier inserts: after "ab", an
                // action giving X, then "cd" and an action giving Y, the result is "abXcdY".
                _sb.Insert(pos + OffsetAccum, text);
                OffsetAccum += text.Length;
            });
        }
    }
}
