// Stand-in for the host's shared helpers: app settings with the day start, day numbers, colours,
// descriptions, logging, the worker thread and the COM lookup. The host cannot be had here, so
// only the members that the plug-in calls are held.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettings
    {
        private readonly TimeSpan _dayStartShift;

        /// <param name="dayStartShift">When the host's day starts, e.g. 06:00.</param>
        public GlobalAppSettings(TimeSpan dayStartShift)
        {
            _dayStartShift = dayStartShift;
        }

        public AppSettingsSnapshot GetSnapshot()
        {
            return new AppSettingsSnapshot(_dayStartShift);
        }
    }

    public class AppSettingsSnapshot
    {
        public AppSettingsSnapshot(TimeSpan dayStartShift)
        {
            DayStartShift = dayStartShift;
        }

        public TimeSpan DayStartShift { get; }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    public struct DayStartShift
    {
        private readonly TimeSpan _shift;

        public DayStartShift(TimeSpan shift)
        {
            _shift = shift;
        }

        public static explicit operator TimeSpan(DayStartShift dayStartShift)
        {
            return dayStartShift._shift;
        }
    }

    public static class DayStartShiftAppSettingsExtensions
    {
        public static DayStartShift GetDayStartShift(this AppSettingsSnapshot settings)
        {
            return new DayStartShift(settings.DayStartShift);
        }

        /// <summary>
        /// The day that a moment belongs to when days start at dayStartShift.
        /// </summary>
        public static DateTime AsStartDate(DateTime moment, TimeSpan dayStartShift)
        {
            return (moment - dayStartShift).Date;
        }
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    /// <summary>
    /// A day number counts days from 0001-01-01; its day runs from that midnight plus the shift to
    /// the next midnight plus the shift.
    /// </summary>
    public static class DayNumberExtensions
    {
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift)
        {
            return DateTime.MinValue.AddDays(day) + dayStartShift;
        }

        public static DateTime AsEndDateTime(this int day, TimeSpan dayStartShift)
        {
            return (day + 1).AsStartDateTime(dayStartShift);
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The plain calendar date of a moment, with no day start shift applied.
        /// </summary>
        public static DateTime FromUnshiftedDateTime(DateTime moment)
        {
            return moment.Date;
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        public static int RgbValuesToColor(int r, int g, int b)
        {
            return (r << 16) | (g << 8) | b;
        }
    }

    public static class RandomColorGenerator
    {
        /// <summary>
        /// The same colour for the same text in every run: an FNV-1a hash of the text, not
        /// string.GetHashCode, which changes from run to run.
        /// </summary>
        public static int GetRandomColor(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text)
            {
                hash = (hash ^ c) * 16777619;
            }
            return ColorHelper.RgbValuesToColor((int) (hash >> 16) & 0xFF, (int) (hash >> 8) & 0xFF, (int) hash & 0xFF);
        }
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class ActivityReportActivityDisplayExtensions
    {
        public static string GetPluginDetailsDescription(string name, string details)
        {
            return string.IsNullOrEmpty(details) ? name : name + Environment.NewLine + details;
        }

        public static string GetPluginTooltipDescription(string name, string details)
        {
            return GetPluginDetailsDescription(name, details);
        }
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }
}

namespace Finkit.ManicTime.Common
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ => action());
        }
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        /// <summary>
        /// The host looks the ProgID up in the running-object table; this stand-in has none, so it
        /// answers as when no instance is running (MK_E_UNAVAILABLE).
        /// </summary>
        public static object GetActiveObject(string progId)
        {
            throw new COMException("No running instance of " + progId + ".", unchecked((int) 0x800401E3));
        }
    }
}
