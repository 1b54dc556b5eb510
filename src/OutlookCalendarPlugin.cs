/*
 * Defines the pieces of an Outlook calendar timeline plugin: a marked plugin class holding
 * type-name constants, a configurator that registers two loader and fetcher services, a
 * serializable record of calendar name, integer colour and id, and a timeline type. The timeline
 * keeps its settings in its inherited Properties dictionary rather than in fields.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        private const string PluginNameKey = "ManicTime.Plugin.OutlookCalendar.Name";

        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";
    }

    public class OutlookCalendarPluginServiceConfigurator : ManicTime.IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // Registered as singletons, so each container resolves one shared instance of each
            // service.
            services.AddSingleton<OutlookCalendarDayViewLoader>();
            services.AddSingleton<OutlookCalendarActivityFetcher>();
        }
    }

    [System.Serializable()]
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public int Color { get; set; }
        public string OutlookCalendarId { get; set; }
    }

    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            // When no list is stored yet, the assignment stores a new empty list and also yields
            // it, so callers get that same stored instance and items they add stay in Properties.
            get { return GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars") ?? (OutlookCalendars = new List<OutlookCalendar>()); }
            set { Properties["OutlookCalendars"] = value; }
        }

        public bool UseCategories
        {
            // Reading as bool? separates a missing entry from a stored false; on a first read,
            // false is written back so the setting becomes explicitly stored.
            get { return GetPropertyValueOrDefault<bool?>("UseCategories") ?? (UseCategories = false); }
            set { Properties["UseCategories"] = value; }
        }

        public OutlookCalendarTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName) :
                base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
