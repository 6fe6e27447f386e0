/*
 * Provides fixed caption/value lists for selection controls in the work-time module.
 * CaptionValueItem pairs a display caption with a typed value and exposes both read-only.
 * WorkHourList, MonthList and YearList each derive from a List of such items and fill themselves
 * in a private constructor. Each hands out one shared instance through Content, which is built on
 * first access and reused afterwards. MonthList and YearList start with a value 0 entry captioned
 * "Alle"; 0 is also the value the report filter skips.
 */
using System;
using System.Collections.Generic;

namespace RENRAFEN.Modules.WorkTime.Helper
{
    public class CaptionValueItem<Type>
    {
        private string caption;
        private Type value;

        public CaptionValueItem(string _caption, Type _value)
        {
            this.caption = _caption;
            this.value = _value;
        }

        public string Caption { get { return this.caption; } }
        public Type Value { get { return this.value; } }
    }


    public class WorkHourList
        : List<CaptionValueItem<int>>
    {
        private WorkHourList()
        {
            // Adds 744 entries with captions "1" to "744", each value equal to its caption's
            // number.
            for (int i = 1; i <= 744; i++)
            {
                this.Add(new CaptionValueItem<int>(i.ToString(), i));
            }
        }

        /// <summary>
        /// Content creates the list on the first read and returns that same instance on every later
        /// read, so all callers share one list and see each other's changes.
        /// </summary>
        private static WorkHourList me;
        public static WorkHourList Content
        {
            get
            {
                if (me == null)
                {
                    me = new WorkHourList();
                }
                return me;
            }
        }
    }


    public class MonthList
        : List<CaptionValueItem<byte>>
    {
        private MonthList()
        {
            // Index 0 holds value 0, so month n sits at index n with value n.
            this.Add(new CaptionValueItem<byte>("Alle", 0));
            this.Add(new CaptionValueItem<byte>("Januar", 1));
            this.Add(new CaptionValueItem<byte>("Februar", 2));
            this.Add(new CaptionValueItem<byte>("März", 3));
            this.Add(new CaptionValueItem<byte>("April", 4));
            this.Add(new CaptionValueItem<byte>("Mai", 5));
            this.Add(new CaptionValueItem<byte>("Juni", 6));
            this.Add(new CaptionValueItem<byte>("Juli", 7));
            this.Add(new CaptionValueItem<byte>("August", 8));
            this.Add(new CaptionValueItem<byte>("September", 9));
            this.Add(new CaptionValueItem<byte>("Oktober", 10));
            this.Add(new CaptionValueItem<byte>("November", 11));
            this.Add(new CaptionValueItem<byte>("Dezember", 12));
        }

        private static MonthList me;
        public static MonthList Content
        {
            get
            {
                if (me == null)
                {
                    me = new MonthList();
                }
                return me;
            }
        }
    }

    public class YearList
        : List<CaptionValueItem<int>>
    {
        private YearList()
        {
            this.Add(new CaptionValueItem<int>("Alle", 0));
            const int StartYear = 2014;
            // The upper bound is read once, when the first Content access runs this constructor.
            // The list then spans StartYear to five years past that year and does not grow while
            // the instance lives.
            for (int y = StartYear; y <= DateTime.Now.Year + 5; y++)
            {
                this.Add(new CaptionValueItem<int>(y.ToString(), y));
            }
        }

        private static YearList me;
        public static YearList Content
        {
            get
            {
                if (me == null)
                {
                    me = new YearList();
                }
                return me;
            }
        }
    }
}
