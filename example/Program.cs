/*
 * Runs the plug-in as the host would for a range of days. It registers the host's entity factory
 * and a 06:00 day start beside the plug-in's own services, then prints the calendar folders it can
 * list. It fills an Outlook calendar timeline through the add-timeline page, loads each day's view
 * in turn, and finally prints what the fetcher enumerates over the whole range. Errors are printed
 * and the run carries on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;
using Microsoft.Extensions.DependencyInjection;

namespace Example
{
    /// <summary>
    /// Does the host's part and no more: registers the host's services and the plug-in, then runs
    /// the plug-in's jobs for the days given.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Days run from 06:00 to 06:00 the next morning; the same value goes into the app settings
        /// and into each day's start and end times, so both agree.
        /// </summary>
        private static readonly TimeSpan DayStartShift = TimeSpan.FromHours(6);

        public static int Main(string[] args)
        {
            // Both days must parse; on a failure the usage text is printed and 1 returned, so the
            // zero day number left by a failed parse is never used.
            if (args.Length < 2 || !TryParseDay(args[0], out int firstDay) || !TryParseDay(args[1], out int lastDay))
            {
                Console.Error.WriteLine("usage: Example <first day yyyy-MM-dd> <last day yyyy-MM-dd> [--categories] [calendar entry id ...]");
                return 1;
            }
            // --categories may stand anywhere after the two days; every other extra argument is
            // taken as a calendar entry id.
            bool useCategories = args.Skip(2).Contains("--categories");
            List<string> calendarIds = args.Skip(2).Where(a => a != "--categories").ToList();

            var services = new ServiceCollection();
            services.AddSingleton<ITimelineEntityFactory, TimelineEntityFactory>();
            services.AddSingleton(new GlobalAppSettings(DayStartShift));
            new OutlookCalendarPluginServiceConfigurator().ConfigureServices(services);
            using ServiceProvider container = services.BuildServiceProvider();

            Console.WriteLine("Calendar folders:");
            try
            {
                // The listing is only informative; an exception here is printed and the run goes
                // on with the calendars from the arguments.
                foreach (OutlookCalendarModelItem item in new AddOutlookCalendarSourceTimelineViewModel(OutlookCalendarImporter.GetAllCalendarFolders()).Items)
                {
                    Console.WriteLine($"  {item.OutlookCalendarFolder.Name} ({item.OutlookCalendarFolder.Id})");
                }
            }
            catch (Exception ex)
            {
                PrintError(ex);
            }

            // The wizard's choice: every calendar given, or the default calendar, which has no id.
            var timeline = new OutlookCalendarTimeline(new TimelineType(), OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName, t => "Calendar");
            var page = new AddOutlookCalendarSourceTimelineViewModel(calendarIds.Count == 0
                ? new[] { new OutlookCalendarFolder { Name = "Calendar" } }
                : calendarIds.Select(id => new OutlookCalendarFolder { Name = id, Id = id }));
            // Save keeps only checked items, so every item is checked to save them all.
            page.Items.ForEach(i => i.IsChecked = true);
            page.UseCategories = useCategories;
            page.Save(timeline);

            var loader = container.GetRequiredService<OutlookCalendarDayViewLoader>();
            for (int day = firstDay; day <= lastDay; day++)
            {
                Console.WriteLine($"Day view of {DateOnly.FromDayNumber(day):yyyy-MM-dd}:");
                // The load completes through a callback that may run on another thread; the event
                // makes the loop wait, so days print in order. The callback must Set in both
                // branches or Wait blocks for good.
                using var loaded = new ManualResetEventSlim();
                // With a 6-hour shift, day number d runs from d's midnight plus 6 hours to d+1's
                // midnight plus 6 hours.
                loader.BeginLoad(new Dictionary<Timeline, object> { [timeline] = null },
                    day.AsStartDateTime(DayStartShift), day.AsEndDateTime(DayStartShift),
                    (results, error) =>
                    {
                        // A null result for the timeline is treated as a failure, and error is
                        // printed instead.
                        if (results[timeline] == null)
                        {
                            PrintError(error);
                        }
                        else
                        {
                            Array.ForEach(results[timeline].Activities, Print);
                        }
                        loaded.Set();
                    });
                loaded.Wait();
            }

            Console.WriteLine("Activities of all the days, newest first:");
            try
            {
                // The try spans the loop, so errors raised while the sequence is walked are caught
                // too; null and default pass no query and the default node behaviour.
                foreach (Activity activity in container.GetRequiredService<OutlookCalendarActivityFetcher>().Enumerate(timeline, firstDay, lastDay, null, default))
                {
                    Print(activity);
                }
            }
            catch (Exception ex)
            {
                PrintError(ex);
            }
            // Returns 0 even when errors were printed; only bad arguments give 1.
            return 0;
        }

        private static bool TryParseDay(string text, out int day)
        {
            bool parsed = DateOnly.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly date);
            // DayNumber counts from 0001-01-01, the same origin as the DateTime.MinValue that
            // AsStartDateTime adds days to.
            day = date.DayNumber;
            return parsed;
        }

        private static void Print(Activity activity)
        {
            // A missing group prints as empty brackets.
            Console.WriteLine($"  {activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm}  {activity.DisplayName}  [{activity.Group?.DisplayName}]");
        }

        private static void PrintError(Exception ex)
        {
            Console.WriteLine($"  error: {ex.GetType().Name}: {ex.Message}");
        }
    }
}
