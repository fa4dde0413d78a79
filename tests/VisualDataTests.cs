/*
 * Tests the VisualData library directly, without the monitor program. PerfData loads a data file,
 * polls a loopback server, maps readings onto a Graph and flushes new readings to the file;
 * PerfItem parses one record; Graph and GraphBlock draw and zoom; and Tools.TrimFile trims data
 * files. Server tests use Serve, which answers requests in order from fixed blocks and keeps every
 * query, so a test can check both what PerfData asked and what it made of the answer. Readings are
 * built from T0 in one-minute steps, so record n is stamped T0 plus n - 1 minutes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SydaRel.API.Forms;
using SydaRel.API.Web;
using SydaRel.API.Web.Server;
using VisualData;
using VisualData.ServerPerformance;
using Xunit;

public class VisualDataTests
{
    /// <summary>
    /// A fixed time keeps drawn positions the same on every run; 6.5 hours earlier is 23:30, which
    /// the drawing test uses.
    /// </summary>
    static readonly DateTime T0 = new DateTime(2026, 1, 1, 6, 0, 0);
    static readonly TimeSpan Minute = TimeSpan.FromMinutes(1);

    /// <summary>
    /// A loopback URL whose handler answers each request with the next given block and keeps
    /// the query it was asked with.
    /// </summary>
    static string Serve(List<string> queries, params byte[][] answers)
    {
        int port = Helpers.FreePort();
        new FileSystemServer(new WebBinding("127.0.0.1", port, null), null, new[] { "/perf" }, (req, resp) =>
        {
            lock (queries)
            {
                // Request i gets answers[i], and any later request gets the last block again: with
                // two blocks, the first request gets block 0 and every later one gets block 1. The
                // query is added after the block is chosen, so the count is the request's index.
                resp.OutputStream = new MemoryStream(answers[Math.Min(queries.Count, answers.Length - 1)]);
                queries.Add(req.URI.Query);
            }
            return ProcessingStatus.Complete;
        });
        return "http://127.0.0.1:" + port + "/perf";
    }

    [Fact]
    public void PerfDataLoadsItsFileFetchesNewReadingsAndFlushesThem()
    {
        string file = Path.Combine(Helpers.NewFolder(), "perf.log");
        // The file holds records 1 to 10, and the server answers with records 11 to 15, which
        // continue the file's timeline.
        File.WriteAllBytes(file, Helpers.Readings(1, 10, T0, Minute));
        List<string> queries = new List<string>();
        string url = Serve(queries, Helpers.Readings(11, 5, T0.AddMinutes(10), Minute, 1));

        PerfData data = new PerfData(file, false, 0);
        Graph graph = new Graph();
        data.AssignGraph(graph);
        Assert.Equal(10, graph.BaseLine.BaseObjects.Count);
        // The extra "&k=pw" is appended to the query as given. The five new readings follow the
        // ten loaded ones, so point 14 is record 15 at T0 + 14 minutes.
        Assert.Equal(5, data.AddNewReadings(url, "&k=pw"));

        Assert.Equal("?q=get&maxN=1000&lastKnownID=10&k=pw", queries[0]);
        Assert.Equal(T0.AddMinutes(14), graph.BaseLine.BaseObjects[14]);
        Assert.Equal(255, graph.Sequences[0].Values[14]);
        // Flush writes only the readings not yet in the file and returns their byte count, leaving
        // 15 records in the file.
        Assert.Equal(5 * PerfItem.SizeOf, data.Flush());
        Assert.Equal(15 * PerfItem.SizeOf, new FileInfo(file).Length);
    }

    [Fact]
    public void PerfItemReadsOneRecordAndStopsAtTheEnd()
    {
        BinaryReader r = new BinaryReader(new MemoryStream(Helpers.Readings(7, 1, T0, Minute)));
        PerfItem item = new PerfItem();
        Assert.True(item.Read(r));
        Assert.Equal(7, item.RecordID);
        Assert.Equal(T0, item.DateTime);
        Assert.Equal(new float[] { 1024, 512, 0, 25 }, item.DiskQueueMax);
        Assert.Equal(new float[] { 2097152, 0 }, item.NetBytesReceived);
        // Once the stream's single record has been consumed, Read returns false.
        Assert.False(new PerfItem().Read(r));
    }

    [Fact]
    public void PerfDataMapsEveryReadingToTwelveSequences()
    {
        PerfData data = new PerfData(null, false, 0);
        Graph graph = new Graph();
        data.AssignGraph(graph);
        // There is no file and no password, so the reading comes from the server with an empty
        // extra query.
        data.AddNewReadings(Serve(new List<string>(), Helpers.Readings(1, 1, T0, Minute)), "");
        // CPU, kernel, disks 1..4, network in / out (both cards), in / out (second card),
        // memory used, disk space used (512 MB free of the 2 GB scale)
        Assert.Equal(new byte[] { 127, 63, 127, 255, 0, 0, 63, 63, 0, 31, 191, 192 },
            graph.Sequences.Select(s => s.Values[0]).ToArray());
    }

    [Fact]
    public void PerfDataAsksForTheLatestReadingsWithoutFileOrOnResync()
    {
        List<string> queries = new List<string>();
        string url = Serve(queries, Helpers.Readings(1, 3, T0, Minute));
        PerfData data = new PerfData(null, false, 0);
        data.AssignGraph(new Graph());
        // A URL that already has a query gets the parameters after '&'. Without a file, the first
        // poll asks for the latest 4000; the next continues from RecordID 3.
        data.AddNewReadings(url + "?server=a", "");
        data.AddNewReadings(url, "");
        data.ForceResync = true;
        data.AddNewReadings(url, "");
        Assert.Equal(new[] { "?server=a&q=get&maxN=4000", "?q=get&maxN=1000&lastKnownID=3", "?q=get&maxN=4000" }, queries);
        // ForceResync is cleared by the poll it affects, and Flush returns -1 when there is no
        // file.
        Assert.False(data.ForceResync);
        Assert.Equal(-1, data.Flush());
    }

    [Fact]
    public void PerfDataLoadsOnlyTheLastKilobytesWhenAsked()
    {
        string file = Path.Combine(Helpers.NewFolder(), "perf.log");
        File.WriteAllBytes(file, Helpers.Readings(1, 100, T0, Minute));
        Graph graph = new Graph();
        // Eight records of 124 bytes (992) fit in 1 KB, and nine (1116) do not, so the newest
        // eight, records 93 to 100, are loaded.
        new PerfData(file, false, 1).AssignGraph(graph);
        // 1 KB holds 8 whole records: the newest, 93 to 100
        Assert.Equal(new[] { T0.AddMinutes(92), T0.AddMinutes(99) }, new[] { graph.BaseLine.BaseObjects.First(), graph.BaseLine.BaseObjects.Last() });
        Assert.Equal(8, graph.BaseLine.BaseObjects.Count);
        // A kilobyte limit combined with the second argument true throws.
        Assert.Throws<ApplicationException>(() => new PerfData(file, true, 1));
        // With the whole file loaded and nothing fetched, Flush has nothing to write and returns
        // 0.
        Assert.Equal(0, new PerfData(file, false, 0).Flush());
    }

    [Fact]
    public void PerfDataMarksTheGraphWhileTheServerDeniesAccess()
    {
        List<string> queries = new List<string>();
        // The first answer is the denial text: no readings and the graph is marked. The second
        // answer holds readings, which clear the mark.
        string url = Serve(queries, System.Text.Encoding.ASCII.GetBytes("Access Denied."), Helpers.Readings(1, 2, T0, Minute));
        PerfData data = new PerfData(null, false, 0);
        Graph graph = new Graph();
        data.AssignGraph(graph);
        Assert.Equal(0, data.AddNewReadings(url, "&k=bad"));
        Assert.True(graph.AccessDeniedReading);
        Assert.Equal(2, data.AddNewReadings(url, "&k=good"));
        Assert.False(graph.AccessDeniedReading);
    }

    static HashSet<Color> Colours(Bitmap b)
    {
        HashSet<Color> seen = new HashSet<Color>();
        // Every third column is sampled to keep pixel reads down. Rebuilding each colour from its
        // ARGB value makes colours compare equal to Color.FromArgb values.
        for (int x = 0; x < b.Width; x += 3)
            for (int y = 0; y < b.Height; y++)
                seen.Add(Color.FromArgb(b.GetPixel(x, y).ToArgb()));
        return seen;
    }

    /// <summary>
    /// Readings from 23:30 to 02:19 with a gap from 00:29 to 00:40: the night (after midnight) is
    /// shaded, the gap gets a red line across the whole plot, labels and the reference line are
    /// drawn, and the background shows the data is out of date.
    /// </summary>
    [Fact]
    public void GraphDrawsSequencesNightGapsLabelsAndReferenceLine()
    {
        string file = Path.Combine(Helpers.NewFolder(), "perf.log");
        DateTime start = T0.AddHours(-6.5);
        // Records 1 to 60 run from 23:30 and records 61 to 160 from 70 minutes after the start,
        // leaving the gap named above.
        File.WriteAllBytes(file, Helpers.Readings(1, 60, start, Minute).Concat(Helpers.Readings(61, 100, start.AddMinutes(70), Minute)).ToArray());
        Helpers.Sta(() =>
        {
            Form form = new Form { Width = 900, Height = 300 };
            GraphBlock block = new GraphBlock { Dock = DockStyle.Fill, ShowControls = false };
            form.Controls.Add(block);
            new PerfData(file, false, 0).AssignGraph(block.GraphObject);
            form.Show();
            Graph g = block.GraphObject;
            // The parameters are applied and the view scrolled to the newest readings before
            // DoEvents lets the form paint.
            g.ApplyControlParameters();
            g.ScrollToRight();
            Application.DoEvents();
            // ShowControls is false, so the status label stays hidden.
            Assert.False(block.LabelStatus.Visible);
            Bitmap cache = Helpers.Cache(g);
            HashSet<Color> seen = Colours(cache);
            Assert.Contains(Color.FromArgb(170, 170, 170), seen);
            Assert.Contains(Color.FromArgb(197, 193, 186), seen);
            Assert.Contains(Color.FromArgb(128, 128, 128), seen);
            Assert.Contains(Color.FromArgb(0, 0, 0), seen);
            int red = Color.Red.ToArgb();
            // At least one column must hold red on more than 80 percent of Area.Y pixels: this is
            // the gap line drawn across the plot.
            Assert.Contains(Enumerable.Range(0, cache.Width), x => Enumerable.Range(0, cache.Height).Count(y => cache.GetPixel(x, y).ToArgb() == red) > g.Area.Y * 0.8);
            // The cache holds the view one client size right and down, so the plot's top line is at top.
            int night = Color.FromArgb(197, 193, 186).ToArgb(), top = g.Area.Y + 1 - g.View.Y;
            Assert.All(Enumerable.Range(0, cache.Width).Where(x => cache.GetPixel(x, top + 2).ToArgb() == night), x => Assert.Equal(Color.Black.ToArgb(), cache.GetPixel(x, top + g.Area.Y - 19).ToArgb()));

            g.AccessDeniedReading = true;
            g.InvalidateAreaCache(Rectangle.Empty, false);
            Assert.DoesNotContain(Color.Red, Colours(Helpers.Cache(g)));
            form.Close();
        });
    }

    [Fact]
    public void GraphBlockWithControlsZoomsByItsOwnSlider()
    {
        Helpers.Sta(() =>
        {
            Form form = new Form();
            GraphBlock block = new GraphBlock { Dock = DockStyle.Fill };
            form.Controls.Add(block);
            new PerfData(null, false, 0).AssignGraph(block.GraphObject);
            form.Show();
            block.GraphObject.ApplyControlParameters();
            Assert.True(block.LabelStatus.Visible && block.CheckBoxLive.Visible && block.trackBarZoom.Visible);
            // With its controls shown, the block's own slider sets the merge ratio: a value of 3
            // gives 9.
            block.trackBarZoom.Value = 3;
            Assert.Equal(9, block.GraphObject.MergeRatio);
            form.Close();
        });
    }

    [Fact]
    public void TrimFileKeepsTheNewestWholeRecords()
    {
        string file = Path.Combine(Helpers.NewFolder(), "perf.log");
        // 1 MB beside the file: 8456 whole records
        byte[] big = Helpers.Readings(1, 9000, T0, Minute);
        File.WriteAllBytes(file, big);
        // Without the in-place flag, the trimmed copy goes to a ".trim" file beside the original,
        // and the original stays unchanged.
        Assert.True(VisualData.Tools.TrimFile(file, 1));
        Assert.Equal(big.Skip(544 * PerfItem.SizeOf), File.ReadAllBytes(file + ".trim"));
        Assert.Equal(big, File.ReadAllBytes(file));

        // 1 KB in place
        byte[] all = Helpers.Readings(1, 20, T0, Minute);
        File.WriteAllBytes(file, all);
        // In place, 1 KB keeps the newest 8 of 20 records, dropping 12, and leaves no ".trim" file
        // behind.
        Assert.True(VisualData.Tools.TrimFile(file, 1, true));
        Assert.Equal(all.Skip(12 * PerfItem.SizeOf), File.ReadAllBytes(file));
        Assert.False(File.Exists(file + ".trim"));
        File.WriteAllBytes(file, all.Take(7 * PerfItem.SizeOf).ToArray());
        // Seven records (868 bytes) already fit in 1 KB, so there is nothing to trim and TrimFile
        // returns false.
        Assert.False(VisualData.Tools.TrimFile(file, 1, true));
    }
}
