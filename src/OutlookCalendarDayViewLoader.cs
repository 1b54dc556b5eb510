/*
 * Loads calendar events for the day view by handing the work to ThreadHelper.QueueUserWorkItem and
 * reporting through onLoadComplete. Each timeline is loaded and reported on its own with a
 * one-entry result dictionary, so the callback is invoked per timeline rather than once for the
 * batch. A failure for one timeline is logged and reported as a null result with its exception,
 * and the remaining timelines still load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory _timelineEntityFactory;
        private readonly Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings _globalAppSettings;

        public OutlookCalendarDayViewLoader(Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory,
            Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Returns right after queuing, so callers receive results only through onLoadComplete.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        // This per-timeline try lets one failing calendar be reported without
                        // stopping the loop. An exception thrown by onLoadComplete on the success
                        // path also lands here and causes a second, null-result call for that
                        // timeline.
                        try
                        {
                            OutlookCalendarTimeline outlookTimeline = (OutlookCalendarTimeline) timeline;

                            // The requested local range goes to the importer as given, unlike the
                            // per-day windows of the activity fetcher. The day start shift is read
                            // again for each timeline. No folders are returned, and the last
                            // result argument is null.
                            onLoadComplete(new[] {timeline}.ToDictionary(a => a, a => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(
                                outlookTimeline.OutlookCalendars,
                                outlookTimeline.UseCategories,
                                () => _timelineEntityFactory.Create<Group>(outlookTimeline),
                                () => _timelineEntityFactory.Create<Activity>(outlookTimeline),
                                fromLocalTime,
                                toLocalTime,
                                (TimeSpan) _globalAppSettings.GetSnapshot().GetDayStartShift()),
                                Array.Empty<Folder>(),
                                null))
                                   , null);
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.WriteError(ex);
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers failures outside one timeline's handling and reports null for every
                    // key, including timelines already reported.
                    ApplicationLog.WriteError(ex);
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
