/*
 * Runs the monitor program's user-visible jobs as scenarios on the driver thread of MonitorRun,
 * inside the program's own AppDomain: each [Fact] only passes a scenario name to Run, which finds
 * it by reflection as a private static method of this class. A scenario first sets up the readings
 * server (AddReadings, Password, SecondServerDown). It then answers the mode dialog through Start
 * or With, and touches the overview only through Ui, Post or WaitUi, so every read or change
 * happens on the UI thread. It checks what the server was asked through Queries and what the
 * graphs hold through Readings. Most scenarios end with Close, and assertions placed after Close
 * or WaitEnded look at what the ended program left behind.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SydaRel.API;
using SydaRel.API.Forms;
using VisualData;
using VisualDataServerMonitor;
using Xunit;
using static MonitorRun;

/// <summary>
/// The monitor program's jobs, each run through its Main (see MonitorRun); the scenarios below run
/// inside the program's AppDomain.
/// </summary>
public class MonitorTests
{
    /// <summary>
    /// The first tracker in the overview's panel. It is looked up again on each use, on the UI
    /// thread, so it always reflects the current panel.
    /// </summary>
    static ServerTracker A { get { return Trackers[0]; } }

    /// <summary>
    /// Counts the points on a tracker's base line. Taking the graph's DrawSyncRoot keeps the count
    /// from being read while a poll is adding readings, and Ui runs the count on the UI thread.
    /// </summary>
    static int Readings(ServerTracker t)
    {
        return Ui(f => { lock (t.Graph.GraphObject.DrawSyncRoot) return t.Graph.GraphObject.BaseLine.BaseObjects.Count; });
    }

    [Fact]
    public void StartOpensOneGraphPerCheckedServer() { Run(nameof(StartWithServers)); }

    static void StartWithServers()
    {
        // keepServers is true, so the list read from servers.xml stays and can be checked before
        // the extra entries are added.
        Start(ms =>
        {
            // as read from the shipped servers.xml
            Assert.Equal(new[] { "Local", null }, ms.listView1.Items.Cast<ListViewItem>().Select(i => (string)i.Tag));
            Assert.All(ms.listView1.Items.Cast<ListViewItem>(), i => Assert.True(i.Checked));
            Assert.True(ms.radioButtonFull.Checked);
            // An unchecked entry must not get a tracker, so the check below expects three
            // trackers, not four.
            ms.listView1.Items.Add(new ListViewItem(Url) { Checked = false });
            // no name, no '=' and no dot: captioned by the host name
            ms.listView1.Items.Add(new ListViewItem(Url.Replace("127.0.0.1", "localhost")) { Checked = true });
        }, true);
        // Three trackers come from the two checked shipped entries plus the checked localhost one.
        // The shipped entry without a name is also captioned "localhost".
        Assert.Equal(new[] { "Local", "localhost", "localhost" }, Trackers.Select(t => Ui(f => t.labelRight.Text)));
        Close();
    }

    [Fact]
    public void CancelClosesTheProgram() { Run(nameof(CancelAtStart)); }

    static void CancelAtStart()
    {
        // Cancel must end Main before any tracker exists.
        With<ModeSelector>(ms => ms.DialogResult = DialogResult.Cancel);
        WaitEnded();
        Assert.Equal(LibraryStatus.Closed, Library.Status);
        // Only requests to /perf are recorded in Queries, so an empty list means no tracker
        // polled, and a null Feedback means nothing reached /feedback.
        Assert.Empty(Queries);
        Assert.Null(Feedback);
    }

    [Fact]
    public void OkWithoutServersShowsAMessageAndCloses() { Run(nameof(StartWithoutServers)); }

    static void StartWithoutServers()
    {
        With<ModeSelector>(ms =>
        {
            // With no server checked, OK leads to a message box instead of the overview.
            foreach (ListViewItem i in ms.listView1.Items) i.Checked = false;
            ms.DialogResult = DialogResult.OK;
        });
        // The message box is matched by its type name; closing it is what lets Main return.
        With<Form>(box => box.Close(), f => f.GetType().Name == "MessageBoxForm");
        WaitEnded();
        Assert.Empty(Queries);
    }

    [Fact]
    public void TrackersPollTheirServersEveryTenSeconds() { Run(nameof(Poll)); }

    static void Poll()
    {
        // Five readings exist before the start. The data file is new, so the first poll of each
        // tracker asks for the latest 4000 and gets all five, with an empty k because Password is
        // not set.
        AddReadings(5);
        Start();
        WaitUi(f => Readings(A) == 5 && Readings(Trackers[1]) == 5, "the first readings");
        Assert.Contains("?q=get&maxN=4000&k=", Queries);
        Assert.Contains("?server=b&q=get&maxN=4000&k=", Queries);
        AddReadings(3);
        DateTime asked = DateTime.Now;
        WaitUi(f => Readings(A) == 8, "the next poll", 15);
        // The three new readings arrive only at a tracker's next timer tick; the bounds allow for
        // a ten-second period whose phase relative to the AddReadings call is unknown.
        Assert.InRange((DateTime.Now - asked).TotalSeconds, 3, 12);
        // Later polls ask only for what follows RecordID 5, at most 1000 at a time; Answer skips
        // five stored records and returns the three new ones.
        Assert.Contains("?q=get&maxN=1000&lastKnownID=5&k=", Queries);
        // Each graph carries twelve sequences, one per mapped value of a reading.
        Assert.Equal(12, Ui(f => A.Graph.GraphObject.Sequences.Count));
        Close();
    }

    [Fact]
    public void FullSyncLoadsTheDataFileAndAppendsToIt() { Run(nameof(DataFile)); }

    static void DataFile()
    {
        AddReadings(13);
        // The data file goes where the program looks for it, under the XDG_DATA_HOME folder set by
        // Execute, and holds the first 10 of the 13 stored readings.
        Directory.CreateDirectory(Path.GetDirectoryName(MonitorRun.DataFile(Url)));
        File.WriteAllBytes(MonitorRun.DataFile(Url), Store.Take(10).SelectMany(r => r).ToArray());
        // Removing the second entry leaves only the tracker for the plain URL, so Queries[0] is
        // its first poll.
        Start(ms => ms.listView1.Items.RemoveAt(1));
        WaitUi(f => Readings(A) == 13, "the file and the new readings");
        // The first poll already continues after RecordID 10, the file's last record, so the
        // file's readings are not fetched again.
        Assert.Equal("?q=get&maxN=1000&lastKnownID=10&k=", Queries[0]);
        Close();
        // After closing, the file holds all 13 readings byte for byte: the three that were fetched
        // were appended in order.
        Assert.Equal(Store.SelectMany(r => r), File.ReadAllBytes(MonitorRun.DataFile(Url)));
    }

    [Fact]
    public void FullSyncNotAllLoadsOnlyTheLastKilobytes() { Run(nameof(DataFileLastKB)); }

    static void DataFileLastKB()
    {
        AddReadings(20);
        Directory.CreateDirectory(Path.GetDirectoryName(MonitorRun.DataFile(Url)));
        File.WriteAllBytes(MonitorRun.DataFile(Url), Store.SelectMany(r => r).ToArray());
        // With a 1 KB limit and the "full, not all" mode, only the tail of the 20-record file is
        // loaded.
        ModeSelector.PerServerKB = 1;
        Start(ms => { ms.listView1.Items.RemoveAt(1); ms.radioButtonFullNotAll.Checked = true; });
        WaitUi(f => QueryCount == 1, "the first poll");
        // 1 KB holds the last 8 readings
        Assert.Equal(8, Readings(A));
        // Although only 8 readings were loaded, polling continues from RecordID 20, the last one
        // in the file.
        Assert.Equal("?q=get&maxN=1000&lastKnownID=20&k=", Queries[0]);
        Close();
    }

    [Fact]
    public void AnOversizedDataFileIsTrimmedBeforeLoading() { Run(nameof(DataFileTrim)); }

    static void DataFileTrim()
    {
        Type config = typeof(OverviewForm).Assembly.GetType("VisualDataServerMonitor.Config");
        config.GetField("DataFileSizeMaxKb").SetValue(null, 1);
        config.GetField("DataFileSizeTrimToKb").SetValue(null, 1);
        AddReadings(10);
        Directory.CreateDirectory(Path.GetDirectoryName(MonitorRun.DataFile(Url)));
        File.WriteAllBytes(MonitorRun.DataFile(Url), Store.SelectMany(r => r).ToArray());
        Start(ms => ms.listView1.Items.RemoveAt(1));
        WaitUi(f => QueryCount == 1, "the first poll");
        Assert.Equal(8, Readings(A));
        Assert.Equal(Store.Skip(2).SelectMany(r => r), File.ReadAllBytes(MonitorRun.DataFile(Url)));
        Close();
    }

    [Fact]
    public void LastSixtyUsesNoDataFile() { Run(nameof(Last60)); }

    static void Last60()
    {
        AddReadings(5);
        Start(ms => ms.radioButtonLast60.Checked = true);
        WaitUi(f => Readings(A) == 5, "the last hour");
        Assert.Equal("?q=get&maxN=4000&k=", Queries.First(q => !q.Contains("server=b")));
        Close();
        Assert.False(Directory.Exists(Path.Combine(DataFolder, "VisualData")) && Directory.GetFiles(Path.Combine(DataFolder, "VisualData")).Any());
    }

    [Fact]
    public void TheDialogsPasswordGoesToTheServerWhichMayDenyAccess() { Run(nameof(WrongPassword)); }

    static void WrongPassword()
    {
        // With Password set, Answer denies every query whose k differs. The dialog's " wrong " is
        // sent as "wrong", so the graph is marked as denied and receives no readings.
        Password = "secret";
        AddReadings(5);
        Start(ms => ms.textBoxPassword.Text = " wrong ");
        WaitUi(f => A.Graph.GraphObject.AccessDeniedReading, "access denied");
        Assert.Contains("?q=get&maxN=4000&k=wrong", Queries);
        Assert.Equal(0, Readings(A));
        Close();
    }

    [Fact]
    public void ReSyncAsksForTheLatestReadingsAtTheNextPoll() { Run(nameof(ReSync)); }

    static void ReSync()
    {
        AddReadings(5);
        Start(ms => ms.listView1.Items.RemoveAt(1));
        WaitUi(f => Readings(A) == 5, "the first poll");
        ToolStripItemCollection menu = A.labelRight.ContextMenuStrip.Items;
        // A refresh after the first poll continues from RecordID 5.
        PollNow(f => menu["refreshToolStripMenuItem"].PerformClick(), 1, "a refresh");
        Assert.Equal("?q=get&maxN=1000&lastKnownID=5&k=", Queries.Last());
        // Re-sync opens a modal confirmation, so it is posted rather than run through Ui, which
        // would block until the box closed.
        Post(f => menu["reSyncDataFileToolStripMenuItem"].PerformClick());
        With<Form>(box => box.DialogResult = DialogResult.OK, f => f.GetType().Name == "MessageBoxForm");
        Helpers.WaitFor(() => A.Data.ForceResync, "the confirmed re-sync");
        PollNow(f => menu["refreshToolStripMenuItem"].PerformClick(), 1, "the re-sync");
        // After the confirmed re-sync, the next poll asks for the latest 4000 again, as a tracker
        // without a data file does.
        Assert.Equal("?q=get&maxN=4000&k=", Queries.Last());
        Close();
    }

    [Fact]
    public void RefreshPollsAtOnce() { Run(nameof(Refresh)); }

    static void Refresh()
    {
        Start();
        Helpers.WaitFor(() => QueryCount == 2, "the first polls");
        // The tracker's own menu polls only its server (one query), while the Refresh link, F5 and
        // Ctrl+R poll both servers (two). Raise calls the protected On... handlers because no real
        // input is sent.
        PollNow(f => A.labelRight.ContextMenuStrip.Items["refreshToolStripMenuItem"].PerformClick(), 1, "the tracker's refresh");
        PollNow(f => Raise(Find<LinkLabel>("linkLabelRefresh"), "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null)), 2, "the Refresh link");
        PollNow(f => Raise(f, "OnKeyDown", new KeyEventArgs(Keys.F5)), 2, "F5");
        PollNow(f => Raise(f, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.R)), 2, "Ctrl+R");
        Close();
    }

    [Fact]
    public void MaximizeThisShowsOnlyTheFlaggedTrackerTaller() { Run(nameof(MaximizeThis)); }

    static void MaximizeThis()
    {
        Start();
        ServerTracker b = Trackers[1];
        // Maximize this hides every other tracker and makes the flagged one 130 pixels tall; a
        // double-click on its label shows both again at the height of 70 they had after the start.
        Ui(f => b.labelRight.ContextMenuStrip.Items["maximizeThisToolStripMenuItem"].PerformClick());
        Assert.Equal(new[] { false, true }, Trackers.Select(t => Ui(f => t.Visible)));
        Assert.Equal(130, Ui(f => b.Height));
        Ui(f => Raise(b.labelRight, "OnDoubleClick", EventArgs.Empty));
        Assert.Equal(new[] { true, true }, Trackers.Select(t => Ui(f => t.Visible)));
        Assert.Equal(70, Ui(f => b.Height));
        Close();
    }

    [Fact]
    public void TimeZoomMergesReadingsAndStopsLiveDrawingAboveFive() { Run(nameof(TimeZoom)); }

    static void TimeZoom()
    {
        Start();
        TrackBar zoom = Find<TrackBar>("trackBarHorizontalZoom");
        // In these cases the merge ratio is the square of the slider value: 6 gives 36 and 5 gives
        // 25. Only above 5 are live display updates turned off.
        Ui(f => { zoom.Value = 6; Raise(zoom, "OnScroll", EventArgs.Empty); });
        WaitUi(f => A.Graph.GraphObject.MergeRatio == 36, "the zoom", 5);
        Assert.False(A.EnableDisplayUpdate);
        Ui(f => { zoom.Value = 5; Raise(zoom, "OnScroll", EventArgs.Empty); });
        WaitUi(f => A.Graph.GraphObject.MergeRatio == 25, "the zoom", 5);
        Assert.True(A.EnableDisplayUpdate);
        Close();
    }

    [Fact]
    public void HeightSliderAndColumnsLayTheGraphsOut() { Run(nameof(Layout)); }

    static void Layout()
    {
        Start();
        TrackBar height = Find<TrackBar>("trackBarVerticalZoom");
        // A height slider value of 40 gives each tracker a height of 90 pixels.
        Ui(f => { height.Value = 40; Raise(height, "OnScroll", EventArgs.Empty); });
        Assert.All(Trackers, t => Assert.Equal(90, Ui(f => t.Height)));
        int width = Ui(f => f.Controls["panel1"].ClientRectangle.Width);
        Ui(f => Find<TextBox>("textBoxCols").Text = "2");
        WaitUi(f => A.Width == width / 2, "two columns", 5);
        // With 11 columns and only two trackers, each tracker takes the panel's full width, the
        // same as automatic columns; with 2 columns each takes half.
        Ui(f => Find<TextBox>("textBoxCols").Text = "11");
        WaitUi(f => A.Width == width, "automatic columns", 5);
        Close();
    }

    [Fact]
    public void FiltersHideTheirSequencesInEveryGraph() { Run(nameof(Filters)); }

    static void Filters()
    {
        AddReadings(30);
        Start();
        WaitUi(f => Readings(A) == 30 && Readings(Trackers[1]) == 30, "the readings");
        Func<bool> red = () => Ui(f =>
        {
            // The area cache is rebuilt first, so the pixel scan sees the filters as they are now.
            A.Graph.GraphObject.InvalidateAreaCache(Rectangle.Empty, false);
            Bitmap cache = Helpers.Cache(A.Graph.GraphObject);
            for (int x = 0; x < cache.Width; x++)
                for (int y = 0; y < cache.Height; y++)
                    if (cache.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) return true;
            return false;
        });
        Assert.True(red());
        // Clearing these four filters blocks sequences 0 to 9 in both graphs, leaving only
        // sequences 10 and 11; turning Disk1 back on unblocks 2 and 3.
        foreach (string box in new[] { "checkBoxFilterCPU", "checkBoxFilterDisk1", "checkBoxFilterDisk2", "checkBoxFilterNetwork" })
            Ui(f => Find<CheckBox>(box).Checked = false);
        Assert.All(Trackers, t => Assert.Equal(Enumerable.Range(0, 10), Ui(f => t.Graph.GraphObject.SequencesBlock)));
        Assert.False(red());
        Ui(f => Find<CheckBox>("checkBoxFilterDisk1").Checked = true);
        Assert.Equal(new[] { 0, 1, 4, 5, 6, 7, 8, 9 }, Ui(f => A.Graph.GraphObject.SequencesBlock));
        Close();
    }

    [Fact]
    public void SharedScrollbarScrollsEveryGraphAndLockSnapsBack() { Run(nameof(SharedScrollbar)); }

    static void SharedScrollbar()
    {
        Start();
        HScrollBar shared = Ui(f => f.Controls.OfType<HScrollBar>().Single());
        CheckBox lockOn = Find<CheckBox>("checkBoxLockOnCurrent");
        // Moving the shared bar by hand turns lock-on off. A value of 1000 is half of the 2000
        // that lock-on sets, so each graph's bar goes to half of its Maximum - LargeChange,
        // truncated.
        Ui(f => shared.Value = 1000);
        Assert.False(Ui(f => lockOn.Checked));
        Assert.All(Trackers, t => Assert.Equal(Ui(f => (int)(0.5 * (t.Graph.GraphObject.hScrollBar1.Maximum - t.Graph.GraphObject.hScrollBar1.LargeChange))),
            Ui(f => t.Graph.GraphObject.hScrollBar1.Value)));
        Ui(f => lockOn.Checked = true);
        Assert.Equal(2000, Ui(f => shared.Value));
        // Maximum - LargeChange + 1 is the furthest value a WinForms scroll bar reaches by user
        // scrolling, so every graph snaps to its newest readings.
        Assert.All(Trackers, t => Assert.Equal(Ui(f => t.Graph.GraphObject.hScrollBar1.Maximum - t.Graph.GraphObject.hScrollBar1.LargeChange + 1),
            Ui(f => t.Graph.GraphObject.hScrollBar1.Value)));
        Close();
    }

    [Fact]
    public void BorderOffMaximizesWithoutFrame() { Run(nameof(Border)); }

    static void Border()
    {
        Start();
        // The border check box switches the form between no border and a sizable frame.
        Ui(f => Find<CheckBox>("checkBoxShowBorder").Checked = false);
        Assert.Equal(FormBorderStyle.None, Ui(f => f.FormBorderStyle));
        Ui(f => Find<CheckBox>("checkBoxShowBorder").Checked = true);
        Assert.Equal(FormBorderStyle.Sizable, Ui(f => f.FormBorderStyle));
        Close();
    }

    [Fact]
    public void OfflinePollsOnlyOnRefresh() { Run(nameof(Offline)); }

    static void Offline()
    {
        // Offline mode prefixes the title and stops the timer polls; the Sleep gives each timer
        // time to tick, and F5 must still poll both servers.
        Start(ms => ms.checkBoxOffline.Checked = true);
        WaitUi(f => f.Text == "OFFLINE - Performance Overview (2 servers)", "the offline title", 15);
        int polls = QueryCount;
        // each tracker's 10 s timer ticks at least once meanwhile
        System.Threading.Thread.Sleep(10500);
        Assert.Equal(polls, QueryCount);
        PollNow(f => Raise(f, "OnKeyDown", new KeyEventArgs(Keys.F5)), 2, "the manual refresh");
        Close();
    }

    [Fact]
    public void TitleTellsActiveOrAlertAndSilentTrackersTurnBlue() { Run(nameof(Title)); }

    static void Title()
    {
        // While SecondServerDown is set, Answer returns 503 to every "server=b" poll, so the title
        // shows ALERT until the server answers again.
        SecondServerDown = true;
        AddReadings(5);
        Start();
        WaitUi(f => f.Text == "ALERT - Performance Overview (2 servers)", "the alert", 15);
        SecondServerDown = false;
        WaitUi(f => f.Text == "ACTIVE - Performance Overview (2 servers)", "the active title", 15);

        // no new readings: 61 empty polls of A, by its own timer or its Refresh menu
        Assert.NotEqual(Color.FromArgb(100, 100, 190), Ui(f => A.labelRight.BackColor));
        // Answer adds to Queries under the Store lock on the server's threads, so the count takes
        // the same lock. Polls of A are the queries without "server=b".
        Func<int> polls = () => { lock (Store) return Queries.Count(q => !q.Contains("server=b")); };
        // Timer polls count too, so the loop stops as soon as 61 of A's polls have happened since
        // the start value, however they were caused.
        for (int start = polls(); polls() - start < 61; )
            PollNow(f => A.labelRight.ContextMenuStrip.Items["refreshToolStripMenuItem"].PerformClick(), 1, "an empty poll");
        WaitUi(f => A.labelRight.BackColor == Color.FromArgb(100, 100, 190), "the blue mark", 5);
        Close();
    }

    [Fact]
    public void LegendAndAboutOpenTheirDialogs() { Run(nameof(LegendAndAbout)); }

    static void LegendAndAbout()
    {
        Start();
        // The links open modal dialogs, so they are posted; With reads the dialog and closes it,
        // which lets the posted action return before Close.
        Post(f => Raise(Find<LinkLabel>("linkLabelShowColorLegend"), "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null)));
        string legend = null;
        With<MemoDialog>(d => { legend = d.ContentBox.Text; d.Close(); });
        Assert.Contains("max = 8 MB", legend);
        string about = null;
        Post(f => Raise(Find<LinkLabel>("linkLabelAbout"), "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null)));
        With<AboutDialog>(d => { about = string.Join("|", d.Text, d.Controls["labelAssembly"].Text); d.Close(); });
        Assert.Equal("VisualData Client|VisualDataServerMonitor " + typeof(OverviewForm).Assembly.GetName().Version, about);
        Close();
    }

    [Fact]
    public void ClosingSavesEveryTrackersDataReportsAndEnds() { Run(nameof(Closing)); }

    static void Closing()
    {
        AddReadings(7);
        Start();
        WaitUi(f => Readings(A) == 7 && Readings(Trackers[1]) == 7, "the readings");
        bool savingShown = false;
        Ui(f =>
        {
            // The saving wait form shows only while Close saves the data, so a 1 ms timer on the
            // UI thread keeps checking for it while the close runs.
            Timer watch = new Timer { Interval = 1 };
            watch.Tick += (s, e) => savingShown |= Application.OpenForms.OfType<WaitForm>().Any(w => w.GetWaitControl().Message == "Saving Data");
            watch.Start();
        });
        Close();
        Assert.True(savingShown);
        // Each tracker's file holds exactly the seven readings of 124 bytes each.
        Assert.Equal(7 * 124, new FileInfo(MonitorRun.DataFile(Url)).Length);
        Assert.Equal(7 * 124, new FileInfo(MonitorRun.DataFile(Url + "?server=b")).Length);
        // The report reaches /feedback through the URL set in Execute; Answer stores the id and
        // the report joined by ": ".
        Assert.StartsWith("FEEDBACK_APP_ID: Startup: ", Feedback);
        Assert.Contains("VisualDataServerMonitor  1.0.0.0", Feedback);
        Assert.Equal(LibraryStatus.Closed, Library.Status);
    }
}
