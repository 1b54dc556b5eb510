using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// DataContext of the add-timeline page: one item per calendar folder and the categories
    /// choice. The host creates it with OutlookCalendarImporter.GetAllCalendarFolders() and calls
    /// Save on the new timeline when the wizard finishes.
    /// </summary>
    public class AddOutlookCalendarSourceTimelineViewModel
    {
        public AddOutlookCalendarSourceTimelineViewModel(IEnumerable<OutlookCalendarFolder> folders)
        {
            Items = folders.Select(f => new OutlookCalendarModelItem { OutlookCalendarFolder = f }).ToList();
        }

        public List<OutlookCalendarModelItem> Items { get; }

        public bool UseCategories { get; set; }

        /// <summary>
        /// Writes the checked folders, each with a colour of its own name, and the categories
        /// choice into the timeline.
        /// </summary>
        public void Save(OutlookCalendarTimeline timeline)
        {
            timeline.OutlookCalendars = Items.Where(i => i.IsChecked).Select(i => new OutlookCalendar
            {
                Name = i.OutlookCalendarFolder.Name,
                Color = RandomColorGenerator.GetRandomColor(i.OutlookCalendarFolder.Name),
                OutlookCalendarId = i.OutlookCalendarFolder.Id
            }).ToList();
            timeline.UseCategories = UseCategories;
        }
    }
}
