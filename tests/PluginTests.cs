/*
 * Checks the plug-in through a container built like the host's. The tests cover registration, the
 * timeline's settings and their serialization, and the day-view loader's callbacks. They also
 * cover the fetcher's day range and timeline type, category groups and colours, the folder listing
 * failure, and the wizard's save and change notification. Each container is disposed at the end of
 * its test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClientPlugins.Timelines.OutlookCalendar.Tests
{
    public class PluginTests
    {
        // The host's part: its entity factory and app settings, then the plug-in's registration.
        private static ServiceProvider HostContainer()
        {
            var services = new ServiceCollection();
            services.AddSingleton<ITimelineEntityFactory, TimelineEntityFactory>();
            // The 6-hour day start matches the example program; the settings are registered as one
            // instance shared by every resolve.
            services.AddSingleton(new GlobalAppSettings(TimeSpan.FromHours(6)));
            new OutlookCalendarPluginServiceConfigurator().ConfigureServices(services);
            return services.BuildServiceProvider();
        }

        private static OutlookCalendarTimeline NewCalendarTimeline()
        {
            return new OutlookCalendarTimeline(new TimelineType(), OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName, t => "Calendar");
        }

        private static Timeline NewOtherTimeline()
        {
            // A plain Timeline, not an OutlookCalendarTimeline, for checking how the loader and
            // fetcher treat a foreign timeline.
            return new Timeline(new TimelineType(), "Other", "Other", t => "Other");
        }

        [Fact]
        public void Registration_GivesOneLoaderAndOneFetcher()
        {
            using var container = HostContainer();
            // Two resolves must return the same instance, so both types need singleton lifetime.
            Assert.Same(container.GetRequiredService<OutlookCalendarDayViewLoader>(), container.GetRequiredService<OutlookCalendarDayViewLoader>());
            Assert.Same(container.GetRequiredService<OutlookCalendarActivityFetcher>(), container.GetRequiredService<OutlookCalendarActivityFetcher>());
        }

        [Fact]
        public void Settings_DefaultsAreWrittenBackAndKept()
        {
            var timeline = NewCalendarTimeline();
            // A new timeline starts with an empty list; the item added to the returned list must
            // still be there, so the getter hands back a kept list, not a fresh one.
            Assert.Empty(timeline.OutlookCalendars);
            timeline.OutlookCalendars.Add(new OutlookCalendar { Name = "Work" });
            Assert.Equal("Work", Assert.Single(timeline.OutlookCalendars).Name);
            Assert.False(timeline.UseCategories);
            // Reading UseCategories is expected to write its default back into Properties, which
            // start empty on a new Timeline.
            Assert.Equal(false, timeline.Properties["UseCategories"]);

            // Saving the calendars through the serializable settings class and reading them back.
            var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
            // BinaryFormatter is obsolete, hence SYSLIB0011 is silenced; it needs
            // OutlookCalendarTextData and OutlookCalendar to be marked serializable.
            var formatter = new BinaryFormatter();
            formatter.Serialize(stream, new OutlookCalendarTextData { OutlookCalendars = timeline.OutlookCalendars, UseCategories = timeline.UseCategories });
            // Rewinds the stream, else Deserialize would start reading at its end.
            stream.Position = 0;
            Assert.Equal("Work", Assert.Single(((OutlookCalendarTextData)formatter.Deserialize(stream)).OutlookCalendars).Name);
#pragma warning restore SYSLIB0011
        }

        [Fact]
        public void DayView_CallsBackOncePerTimelineFromAWorkerThread()
        {
            using var container = HostContainer();
            var calendar = NewCalendarTimeline();
            var other = NewOtherTimeline();
            var calls = new ConcurrentQueue<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error, int ThreadId)>();
            // Two timelines give two callbacks, one per timeline. The 10-second wait turns a
            // missing callback into a failure instead of a hang.
            using var done = new CountdownEvent(2);
            container.GetRequiredService<OutlookCalendarDayViewLoader>().BeginLoad(
                new Dictionary<Timeline, object> { [calendar] = null, [other] = null },
                new DateTime(2026, 12, 14, 6, 0, 0), new DateTime(2026, 12, 15, 6, 0, 0),
                (results, error) => { calls.Enqueue((results, error, Environment.CurrentManagedThreadId)); done.Signal(); });

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            // No callback may run on the test thread.
            Assert.All(calls, c => Assert.NotEqual(Environment.CurrentManagedThreadId, c.ThreadId));
            // The queue keeps enqueue order, so the calendar's callback must come first, and each
            // result dictionary holds only its own timeline.
            Assert.Equal(new[] { calendar, other }, calls.Select(c => Assert.Single(c.Results).Key));
            var otherCall = calls.Single(c => c.Results.ContainsKey(other));
            Assert.Null(otherCall.Results[other]);
            // The foreign timeline gets a null result and an InvalidCastException, which is the
            // case the example program's null check prints.
            Assert.IsType<InvalidCastException>(otherCall.Error);
        }

        [Fact]
        public void Fetcher_WalksNoDayWhenStartIsAfterEndAndNeedsACalendarTimeline()
        {
            using var container = HostContainer();
            var fetcher = container.GetRequiredService<OutlookCalendarActivityFetcher>();
            // A start day one after the end day walks no day and yields nothing.
            Assert.Empty(fetcher.Enumerate(NewCalendarTimeline(), 739600, 739599, null, default));
            // ToList runs the sequence inside the lambda, so a cast error raised during
            // enumeration is caught as well as one raised at the call.
            Assert.Throws<InvalidCastException>(() => fetcher.Enumerate(NewOtherTimeline(), 739599, 739599, null, default).ToList());
        }

        [Fact]
        public void Groups_FirstCategoryElseTheCalendarsDefault()
        {
            var groups = new OutlookGroups();
            // With no default group, an unknown category throws; Assert.Throws needs exactly
            // Exception, not a subtype.
            Assert.Throws<Exception>(() => groups.GetGroup("Work"));
            var work = new Group { DisplayName = "Work" };
            var firstDefault = new Group { DisplayName = "Calendar" };
            var secondDefault = new Group { DisplayName = "Team" };
            groups.Add(work);
            groups.SetDefaultGroup(firstDefault);
            // The second default replaces the first, so the collection lists only work and the
            // last default.
            groups.SetDefaultGroup(secondDefault);

            Assert.Equal(new[] { work, secondDefault }, groups);
            // Only the first category of a comma-separated list is looked up: in "Travel, Work"
            // Travel is unknown, so the default wins although Work follows; empty text also gets
            // the default.
            Assert.Same(work, groups.GetGroup("Work, Travel"));
            Assert.Same(secondDefault, groups.GetGroup("Travel, Work"));
            Assert.Same(secondDefault, groups.GetGroup(""));
        }

        [Fact]
        public void Groups_MapCategoryColoursZeroToTwentyFive()
        {
            // Outlook colour 25 maps to yellow, 255 << 16 | 255 << 8 | 0 = 16776960; 26 lies past
            // the 0 to 25 range.
            Assert.Equal(ColorHelper.RgbValuesToColor(255, 255, 0), OutlookGroups.MapOutlookColorToColor(25));
            Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
        }

        [Fact]
        public void FolderList_FailsWhenTheMailClientIsNotRegistered()
        {
            // Listing the folders is expected to fail with InvalidOperationException here.
            Assert.Throws<InvalidOperationException>(() => OutlookCalendarImporter.GetAllCalendarFolders());
        }

        [Fact]
        public void Wizard_SavesTheCheckedCalendarsAndTheCategoriesChoice()
        {
            var model = new AddOutlookCalendarSourceTimelineViewModel(new[]
            {
                new OutlookCalendarFolder { Name = "Mailbox | Calendar", Id = "A1" },
                new OutlookCalendarFolder { Name = "Mailbox | Calendar | Team", Id = "B2" }
            });
            // Only the second folder is checked, so Save must store that one alone with its name
            // and id.
            model.Items[1].IsChecked = true;
            model.UseCategories = true;
            var timeline = NewCalendarTimeline();
            model.Save(timeline);

            var calendar = Assert.Single(timeline.OutlookCalendars);
            Assert.Equal(("Mailbox | Calendar | Team", "B2"), (calendar.Name, calendar.OutlookCalendarId));
            Assert.True(timeline.UseCategories);
        }

        [Fact]
        public void Wizard_ItemRaisesPropertyChangedOnlyForAChange()
        {
            var item = new OutlookCalendarModelItem();
            var changes = new List<string>();
            item.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            item.IsChecked = true;
            // Setting the same value again must raise nothing, so exactly one change is recorded.
            item.IsChecked = true;
            Assert.Equal(new[] { "IsChecked" }, changes);
        }
    }
}
