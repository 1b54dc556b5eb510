/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into plugin
 * activities with groups, and also lists Outlook folders a user can pick as calendars. GetEvents
 * attaches to Outlook and loads the category list once into an OutlookGroups collection. For each
 * requested calendar it then installs that calendar's default group, restricts the folder's items
 * to the date range and converts each matching appointment into an Activity clipped to from..to.
 * GetAllCalendarFolders walks the folder tree through the recursive AddFolders, producing display
 * paths with entry IDs. Every Outlook member is reached through InvokeMember, and folders, item
 * collections, appointments and the application object are released with Marshal.ReleaseComObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using System.Reflection;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Common.Win32.COM;
using System.IO;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns the activities of every listed calendar that fall in from..to, merged into one
        /// array. useCategories picks grouping by an appointment's first Outlook category;
        /// otherwise appointments are grouped by subject. getNewGroup and getNewActivity supply the
        /// blank objects that are filled in here, and dayStartShift only affects the all-day test.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            // Starts as null so the finally block releases the application only when one was
            // actually obtained.
            dynamic app = null;
            try
            {
                try
                {
                    try
                    {
                        app = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException ex)
                    {
                        // Only a FileNotFoundException whose message contains this text is logged
                        // and retried once; any other one propagates to the caller.
                        if (!ex.Message.Contains("No file found for class"))
                        {
                            throw;
                        }
                        ApplicationLog.WriteError(ex);
                        app = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException ex)
                {
                    ApplicationLog.WriteError(ex);
                    // Reached when either attach attempt, including the retry inside the inner
                    // catch, throws a COMException; a new Outlook instance is then created instead
                    // of reusing a running one.
                    app = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }
                // session is used only for GetFolderFromID, while ns serves categories and
                // GetDefaultFolder.
                dynamic session = InvokeMember(app, "Session", BindingFlags.GetProperty);
                List<Activity> activities = new List<Activity>();
                OutlookGroups outlookGroups = new OutlookGroups();
                dynamic ns = InvokeMember(app, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");
                dynamic restrictedItems = null;
                Group defaultGroup;
                // A COMException while reading categories, also one that the reflection helper
                // wraps in TargetInvocationException, leaves an empty category list, so
                // useCategories then sends every activity to the calendar's default group.
                try
                {
                    // Categories are loaded once, before any calendar, and shared by all calendars
                    // through outlookGroups.
                    var outlookCategories = (IEnumerable)InvokeMember(ns, "Categories", BindingFlags.GetProperty);
                    foreach (var category in outlookCategories)
                    {
                        Group categoryGroup = getNewGroup();
                        categoryGroup.DisplayName = InvokeMember(category, "Name", BindingFlags.GetProperty).ToString();
                        categoryGroup.DisplayKey = categoryGroup.DisplayName;
                        // MapOutlookColorToColor throws ArgumentOutOfRangeException for colors
                        // outside 0..25, which the catch clauses below do not handle, so it ends
                        // the whole import.
                        categoryGroup.Color = OutlookGroups.MapOutlookColorToColor((int)InvokeMember(category, "Color", BindingFlags.GetProperty));
                        ((TimelineEntity)categoryGroup).SourceId = categoryGroup.DisplayName;
                        outlookGroups.Add(categoryGroup);
                    }
                    Marshal.ReleaseComObject(outlookCategories);
                }
                catch (COMException) { }
                catch (TargetInvocationException ex) when (ex.InnerException is COMException) { }
                // Keeps items that start before to and end after from. For example, from 09:00 and
                // to 17:00 keep an appointment from 08:00 to 10:00 but drop one from 17:00 to
                // 18:00. Dates use the current culture's short "g" pattern.
                string filter = "[Start] < '" + to.ToString("g") + "' AND [End] > '" + from.ToString("g") + "'";

                foreach (var outlookCalendar in outlookCalendars)
                {
                    dynamic calFolder;
                    // A calendar without an id means the default folder of the MAPI namespace;
                    // otherwise the folder is looked up by its entry id.
                    if (outlookCalendar.OutlookCalendarId == null)
                    {
                        calFolder = InvokeMember(ns, "GetDefaultFolder", BindingFlags.InvokeMethod, 9);
                    }
                    else
                    {
                        calFolder = InvokeMember(session, "GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);
                    }
                    dynamic calItems = InvokeMember(calFolder, "Items", BindingFlags.InvokeMethod);

                    // A fresh default group is built per calendar, carrying the calendar's own
                    // name, color and id.
                    defaultGroup = getNewGroup();
                    defaultGroup.Color = outlookCalendar.Color;
                    defaultGroup.DisplayName = outlookCalendar.Name;
                    defaultGroup.DisplayKey = defaultGroup.DisplayName;
                    ((TimelineEntity)defaultGroup).SourceId = outlookCalendar.OutlookCalendarId;
                    // Replaces the previous calendar's default group in outlookGroups, so GetGroup
                    // falls back to the group of the calendar being read. This must happen before
                    // GetGroup is called, which throws without a default.
                    outlookGroups.SetDefaultGroup(defaultGroup);

                    // Sorting by [Start] comes before IncludeRecurrences and Restrict because
                    // Outlook only expands recurring occurrences in a collection sorted by Start.
                    InvokeMember(calItems, "Sort", BindingFlags.InvokeMethod, "[Start]", false);
                    InvokeMember(calItems, "IncludeRecurrences", BindingFlags.SetProperty, true);
                    restrictedItems = InvokeMember(calItems, "Restrict", BindingFlags.InvokeMethod, filter);

                    dynamic thisAppt = InvokeMember(restrictedItems, "GetFirst", BindingFlags.InvokeMethod);
                    // Created inside the calendar loop, so the same subject in two calendars
                    // yields two separate groups.
                    Dictionary<string, Group> subjectGroups = new Dictionary<string, Group>();
                    // Iteration ends when GetNext returns null.
                    while (thisAppt != null)
                    {
                        DateTime apptStart = (DateTime)InvokeMember(thisAppt, "Start", BindingFlags.GetProperty);
                        DateTime apptEnd = (DateTime)InvokeMember(thisAppt, "End", BindingFlags.GetProperty);
                        var apptAllDayEvent = (bool)InvokeMember(thisAppt, "AllDayEvent", BindingFlags.GetProperty);

                        // Timed appointments must overlap from..to, edges included, and have
                        // positive length. All-day ones pass when their start, converted by
                        // FromUnshiftedDateTime, is not later than from converted by AsStartDate
                        // with dayStartShift.
                        if (!apptAllDayEvent && apptStart <= to && apptEnd >= from && apptStart < apptEnd
                            || apptAllDayEvent && DateTimeHelper.FromUnshiftedDateTime(apptStart) <= DayStartShiftAppSettingsExtensions.AsStartDate(from, dayStartShift))
                        {
                            string apptSubject = InvokeMember(thisAppt, "Subject", BindingFlags.GetProperty).ToString();
                            string apptLocation = InvokeMember(thisAppt, "Location", BindingFlags.GetProperty).ToString();
                            string apptOrganizer = InvokeMember(thisAppt, "Organizer", BindingFlags.GetProperty).ToString();
                            string apptId = InvokeMember(thisAppt, "GlobalAppointmentID", BindingFlags.GetProperty).ToString();
                            string apptDescription = InvokeMember(thisAppt, "Body", BindingFlags.GetProperty).ToString();
                            Activity activity = getNewActivity();
                            ((TimelineEntity)activity).SourceId = apptId;
                            // Subject "Review" with organizer "Team" gives "Review (Team)"; with
                            // an empty organizer it stays "Review".
                            activity.DisplayName = apptSubject + (string.IsNullOrEmpty(apptOrganizer) ? "" : $" ({apptOrganizer})");
                            string apptCategories = InvokeMember(thisAppt, "Categories", BindingFlags.GetProperty).ToString();
                            if (useCategories)
                            {
                                activity.Group = outlookGroups.GetGroup(apptCategories);
                            }
                            else
                            {
                                // Keys are lowercased, so "Standup" and "standup" share the group
                                // created first, which keeps that first casing as its DisplayName.
                                if (!subjectGroups.ContainsKey(apptSubject.ToLower()))
                                {
                                    Group group = getNewGroup();
                                    group.DisplayName = apptSubject;
                                    group.DisplayKey = group.DisplayName;
                                    group.Color = RandomColorGenerator.GetRandomColor(apptSubject);
                                    ((TimelineEntity)group).SourceId = apptSubject;
                                    subjectGroups.Add(apptSubject.ToLower(), group);
                                }
                                activity.Group = subjectGroups[apptSubject.ToLower()];
                            }
                            // Location "Room 1" with an empty body gives "Description: Room 1";
                            // with both filled, the body follows on a new line. An empty location
                            // leaves just the body.
                            string details = string.IsNullOrEmpty(apptLocation) && string.IsNullOrEmpty(apptDescription) ? ""
                                : string.IsNullOrEmpty(apptLocation) ? apptDescription
                                : string.IsNullOrEmpty(apptDescription) ? $"Description: {apptLocation}"
                                : $"Description: {apptLocation}{Environment.NewLine}{apptDescription}";
                            // This value is overwritten below by the formatted tooltip; both
                            // formatted descriptions are built from the same details text.
                            activity.TooltipDescription = details;
                            activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, details);
                            activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, details);

                            if (apptAllDayEvent)
                            {
                                // All-day appointments cover the whole requested range and are
                                // marked inactive.
                                activity.StartTime = from; activity.EndTime = to; activity.IsActive = false;
                            }
                            else
                            {
                                // Clips to the range: from 09:00 and to 17:00 with an appointment
                                // from 08:00 to 10:00 give 09:00 to 10:00.
                                activity.StartTime = from > apptStart ? from : apptStart;
                                activity.EndTime = to < apptEnd ? to : apptEnd;
                            }
                            activities.Add(activity);
                        }
                        // The current appointment is released before GetNext replaces the
                        // reference.
                        Marshal.ReleaseComObject(thisAppt);
                        thisAppt = InvokeMember(restrictedItems, "GetNext", BindingFlags.InvokeMethod);
                    }
                    Marshal.ReleaseComObject(restrictedItems);
                    Marshal.ReleaseComObject(calItems);
                    Marshal.ReleaseComObject(calFolder);
                }
                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(session);
                return activities.ToArray();
            }
            finally
            {
                // Runs even when an exception escapes, so the application object is released on
                // failure too.
                if (app != null)
                    Marshal.ReleaseComObject(app);
            }
        }
        /// <summary>
        /// Unlike GetEvents, this always creates an Outlook instance and throws
        /// InvalidOperationException when the ProgID is not registered. It returns folder paths
        /// with entry ids for GetFolderFromID.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            dynamic app = null;
            try
            {
                Type t = Type.GetTypeFromProgID("Outlook.Application");
                if (t == null)
                    throw new InvalidOperationException("Microsoft Outlook not installed. Skipping import.");
                app = Activator.CreateInstance(t);

                dynamic ns = InvokeMember(app, "Session", BindingFlags.GetProperty);
                dynamic rootFolders = InvokeMember(ns, "Folders", BindingFlags.GetProperty);

                List<OutlookCalendarFolder> list = new List<OutlookCalendarFolder>();
                // Level 0 means the top-level folders of the session; the empty location makes
                // their names the start of each path.
                AddFolders(list, "", rootFolders, 0);

                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(rootFolders);
                return list;
            }
            finally
            {
                if (app != null)
                    Marshal.ReleaseComObject(app);
            }
        }

        /// <summary>
        /// Appends every folder whose DefaultItemType is 1, named by its path joined with " | ".
        /// Folders in the top three levels are searched; below that, recursion continues only under
        /// folders whose DefaultItemType is 1.
        /// </summary>
        private static void AddFolders(List<OutlookCalendarFolder> list, string location, dynamic folders, int level)
        {
            var subFolder = InvokeMember(folders, "GetFirst", BindingFlags.InvokeMethod, null);

            while (subFolder != null)
            {
                dynamic childFolders = null;
                try
                {
                    var defaultItemType = InvokeMember(subFolder, "DefaultItemType", BindingFlags.GetProperty, null);
                    var folderName = InvokeMember(subFolder, "Name", BindingFlags.GetProperty, null);
                    if ((int)defaultItemType == 1)
                    {
                        var entryId = InvokeMember(subFolder, "EntryID", BindingFlags.GetProperty, null);
                        // Location "Mailbox" with folder "Calendar" gives the name "Mailbox |
                        // Calendar".
                        list.Add(new OutlookCalendarFolder
                        {
                            Name = string.IsNullOrEmpty(location) ? folderName.ToString() : (location + " | " + folderName?.ToString()),
                            Id = entryId.ToString()
                        });
                    }
                    childFolders = InvokeMember(subFolder, "Folders", BindingFlags.GetProperty);
                    // Levels 0 and 1 always recurse, so folders at level 2 are visited regardless
                    // of type.
                    if ((int)defaultItemType == 1 || level <= 1)
                    {
                        AddFolders(list, string.IsNullOrEmpty(location) ? folderName.ToString() : (location + " | " + folderName?.ToString()), childFolders, level + 1);
                    }

                    Marshal.ReleaseComObject(childFolders);
                }
                catch (Exception ex)
                {
                    // A failure on one folder is logged and that folder's subtree is skipped; the
                    // finally block still moves on to the next sibling.
                    ApplicationLog.WriteError(ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(subFolder);
                    subFolder = InvokeMember(folders, "GetNext", BindingFlags.InvokeMethod, null);
                }
            }
        }
        /// <summary>
        /// Late-bound call through reflection; errors raised inside the COM member surface wrapped
        /// in TargetInvocationException.
        /// </summary>
        private static object InvokeMember(object o, string name, BindingFlags bindingFlags, params object[] args)
        {
            return o.GetType().InvokeMember(name, bindingFlags, null, o, args);
        }
    }
}
