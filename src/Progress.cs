/*
 * Relays progress reports to subscribers of two static events, one for single items and one for
 * chapter and category steps, each carrying a read-only argument object. Both events are raised
 * with a null sender, so handlers must take everything from the arguments.
 */
using System;

namespace ZalriLix
{
    class Progress
    {
        public static event EventHandler ProgressEvent;
        public static void SetProgress(ProgressParams e)
        {
            // Invoking an event with no handlers attached would throw NullReferenceException, so
            // the call is skipped when nothing subscribes.
            if (Progress.ProgressEvent != null)
            {
                Progress.ProgressEvent(null, e);
            }
        }
        public class ProgressParams : EventArgs
        {
            public ProgressParams(string name, int done, int total)
            {
                this.ItemName = name;
                this.Done = done;
                this.Total = total;
            }
            public string ItemName { get; private set; }
            public int Done { get; private set; }
            public int Total { get; private set; }
        }


        public static event EventHandler CategoryProgressEvent;

        public static void SetCategoryProgress(CategoryProgressParams e)
        {
            if (Progress.CategoryProgressEvent != null)
            {
                Progress.CategoryProgressEvent(null, e);
            }
        }
        public class CategoryProgressParams : EventArgs
        {
            /// <summary>
            /// Values are stored as given, with no check that Current lies within Total.
            /// </summary>
            public CategoryProgressParams(string chapter, string category, int current, int total)
            {
                this.Chapter = chapter;
                this.Category = category;
                this.Current = current;
                this.Total = total;
            }
            public string Chapter { get; private set; }
            public string Category { get; private set; }
            public int Current { get; private set; }
            public int Total { get; private set; }
        }
    }
}
