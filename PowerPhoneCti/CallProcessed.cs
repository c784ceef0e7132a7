/*
 * Pairs an integer ID with a time stamp, both fixed at construction because the properties are
 * read-only.
 */
namespace PowerPhoneCti
{
    using System;

    public class CallProcessed
    {
        private int _Id;
        private DateTime _TimeStamp;

        public CallProcessed(int id, DateTime timeStamp)
        {
            _Id = id;
            _TimeStamp = timeStamp;
        }

        public int Id
        {
            get { return _Id; }
        }

        public DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
        }

        /// <summary>
        /// Renders the ID, one space, then the formatted time stamp.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", _Id, _TimeStamp.ToString(""));
        }
    }
}
