/*
 * Wraps one trace string for the NewCallTrace event; the text is fixed at construction and can
 * only be read afterwards.
 */
namespace PowerPhoneCti
{
    using System;

    public class NewCallTraceEventArgs : EventArgs
    {
        private string _Text;

        public NewCallTraceEventArgs(string text)
        {
            _Text = text;
        }

        public string Text
        {
            get { return _Text; }
        }
    }
}
