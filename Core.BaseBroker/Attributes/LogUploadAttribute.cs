/*
 * Abstract base for attributes that name the log files to upload. Subclasses supply LogFiles and
 * can use FindLastDaysFiles to keep only recently written files.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Core.BaseBroker.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public abstract class LogUploadAttribute : Attribute
    {
        public abstract IEnumerable<string> LogFiles { get; }
        protected  IEnumerable<string> FindLastDaysFiles(IEnumerable<string> files, int days)
        {
            var currentDate = DateTime.Today;
            foreach (var file in files)
            {
                var lastWriteDate = File.GetLastWriteTime(file).Date;
                // Counts whole calendar days between today and the file's last write date. With
                // days = 2, files from today, yesterday and the day before are kept, and
                // future-dated files (negative span) are skipped.
                var span = (currentDate - lastWriteDate).Days;
                if (span < 0 || span > days) continue;
                yield return file;
            }
        }
    }
}
