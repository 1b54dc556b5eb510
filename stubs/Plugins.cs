// Stand-in for the host's plug-in SDK: the entities, timelines, loader and fetcher contracts and
// the service configurator that the plug-in builds on. The host cannot be had here, so only the
// members that the plug-in calls are held.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    /// <summary>
    /// Called by the host when it loads a plug-in, so the plug-in can register its services.
    /// </summary>
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.ManicTimeGrammar
{
    public enum DefaultNodeBehavior
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    public class TimelineEntity
    {
        public string SourceId { get; set; }
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : TimelineEntity, new();
    }

    /// <summary>
    /// The host's factory, which the host registers for its plug-ins: a new entity for a timeline.
    /// </summary>
    public class TimelineEntityFactory : ITimelineEntityFactory
    {
        public T Create<T>(Timeline timeline) where T : TimelineEntity, new()
        {
            return new T();
        }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity : TimelineEntity
    {
        public string DisplayName { get; set; }
        public Group Group { get; set; }
        public string TooltipDescription { get; set; }
        public string DetailsDescription { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group : TimelineEntity
    {
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
    }

    public class Timeline
    {
        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
        }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public T GetPropertyValueOrDefault<T>(string name)
        {
            return Properties.TryGetValue(name, out object value) ? (T) value : default(T);
        }
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }
}
