/*
 * Supplies calendar activities for a range of day numbers by asking OutlookCalendarImporter for
 * each day's events, newest day first. Each day's window is shifted by the app's day start shift.
 * The timeline entity factory is passed in as callbacks, so the importer creates groups and
 * activities bound to this timeline. Results are yielded lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory _timelineEntityFactory;
        private readonly Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings _globalAppSettings;

        public OutlookCalendarActivityFetcher(Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory,
            Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Runs as an iterator, so nothing is read until the caller enumerates. The timeline must
        /// be an OutlookCalendarTimeline or the casts throw. If startDate is greater than endDate,
        /// nothing is produced.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, Finkit.ManicTime.Shared.ManicTimeGrammar.DefaultNodeBehavior defaultNodeBehavior)
        {
            // Read once when enumeration starts, so every day in the loop uses the same shift.
            DayStartShift dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

            // Counts down, so with startDate 10 and endDate 12 the days visited are 12, 11, then
            // 10.
            for (int day = endDate; day >= startDate; day--)
            {
                // Sorting by descending end time applies within one day's events only.
                foreach (var activity in OutlookCalendarImporter.GetEvents(
                    ((OutlookCalendarTimeline) timeline).OutlookCalendars,
                    ((OutlookCalendarTimeline) timeline).UseCategories,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    day.AsStartDateTime((TimeSpan) dayStartShift),
                    day.AsEndDateTime((TimeSpan) dayStartShift),
                    (TimeSpan) dayStartShift).OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
