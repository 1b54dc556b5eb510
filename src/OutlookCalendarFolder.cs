/*
 * Plain data holder pairing a calendar folder's name with its identifier, both settable without
 * checks.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarFolder
    {
        private string name;
        private string id;

        public string Name { get => name; set => name = value; }

        public string Id { get => id; set => id = value; }
    }
}
