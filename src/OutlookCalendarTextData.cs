/*
 * Holds a list of OutlookCalendar entries and an optional categories flag as a serializable
 * object, with no validation, so either may be null.
 */
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Lets formatters that require this attribute persist instances through their private fields.
    /// </summary>
    [System.Serializable()]
    public class OutlookCalendarTextData
    {
        private List<OutlookCalendar> _outlookCalendars;
        public List<OutlookCalendar> OutlookCalendars
        {
            get
            {
                return this._outlookCalendars;
            }
            set
            {
                this._outlookCalendars = value;
            }
        }

        private bool? _useCategories;
        /// <summary>
        /// Nullable, so readers must handle null as well as true and false.
        /// </summary>
        public bool? UseCategories
        {
            get
            {
                return this._useCategories;
            }
            set
            {
                this._useCategories = value;
            }
        }

    }



}
