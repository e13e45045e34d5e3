using System;
using System.Collections;
using System.IO;

namespace Obbevo.ExceptionHandling.Loggers
{
    /// <summary>
    /// Orders log files newest first by the chosen time, so the first ones taken are the latest.
    /// </summary>
    public class CompareFileAttributes : IComparer
    {
        public enum CompareUsing
        {
            CreationTime,
            LastWriteTime
        }

        private readonly CompareUsing _compareUsing;

        public CompareFileAttributes(CompareUsing compareUsing)
        {
            _compareUsing = compareUsing;
        }

        public int Compare(object x, object y)
        {
            FileInfo first = (FileInfo)x;
            FileInfo second = (FileInfo)y;
            if (_compareUsing == CompareUsing.CreationTime)
            {
                return DateTime.Compare(second.CreationTime, first.CreationTime);
            }
            return DateTime.Compare(second.LastWriteTime, first.LastWriteTime);
        }
    }
}
