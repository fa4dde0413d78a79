using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SydaRel.API.Web;
using SydaRel.API.Web.Server;
using VisualDataServerMonitor;

/// <summary>
/// One run of the monitor program in an AppDomain of its own, as a new process would be: its Main
/// runs beside a loopback readings server (the library's FileSystemServer, closed by the
/// program's Library.Close), while a scenario drives the windows from another thread.
/// </summary>
public class MonitorRun : MarshalByRefObject
{
    public static string Url, DataFolder, Feedback, Password;
    public static bool SecondServerDown;
    public static readonly List<string> Queries = new List<string>();
    /// <summary>
    /// The server's readings: index i holds RecordID i + 1.
    /// </summary>
    public static readonly List<byte[]> Store = new List<byte[]>();
    static readonly ManualResetEvent ended = new ManualResetEvent(false);
    static OverviewForm overview;

    public static void Run(string scenario)
    {
        string error = null;
        Helpers.Sta(() =>
        {
            AppDomain d = AppDomain.CreateDomain(scenario, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                error = ((MonitorRun)d.CreateInstanceAndUnwrap(typeof(MonitorRun).Assembly.FullName, typeof(MonitorRun).FullName)).Execute(scenario);
            }
            finally
            {
                AppDomain.Unload(d);
            }
        });
        if (error != null) throw new Xunit.Sdk.XunitException(error);
    }

    public string Execute(string scenario)
    {
        Exception failure = null;
        int port = Helpers.FreePort();
        Url = "http://127.0.0.1:" + port + "/perf";
        DataFolder = Helpers.NewFolder();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        Environment.SetEnvironmentVariable("SYDAREL_FEEDBACK_URL", "http://127.0.0.1:" + port + "/feedback");
        new FileSystemServer(new WebBinding("127.0.0.1", port, null), null, new[] { "/perf", "/feedback" }, Answer);
        Thread driver = new Thread(() =>
        {
            try { typeof(MonitorTests).GetMethod(scenario, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); }
            catch (TargetInvocationException e) { failure = e.InnerException; }
            if (failure != null)
                foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    try { f.BeginInvoke(new MethodInvoker(f.Close)); } catch { }
        });
        driver.IsBackground = true;
        driver.Start();
        try
        {
            typeof(OverviewForm).Assembly.EntryPoint.Invoke(null, null);
        }
        catch (TargetInvocationException e)
        {
            failure = failure ?? e.InnerException;
        }
        ended.Set();
        if (!driver.Join(30000)) failure = failure ?? new TimeoutException("the scenario did not end");
        return failure == null ? null : failure.ToString();
    }

    static ProcessingStatus Answer(IHttpRequest request, IHttpResponse response)
    {
        if (request.URI.LocalPath == "/feedback")
        {
            Feedback = request.Form["id"] + ": " + request.Form["report"];
            return ProcessingStatus.Complete;
        }
        NameValueCollection q = request.QueryString;
        lock (Store)
        {
            Queries.Add(request.URI.Query);
            if (SecondServerDown && q["server"] == "b")
            {
                response.HttpResponseCode = 503;
            }
            else if (Password != null && q["k"] != Password)
            {
                response.ContentType = "text/plain";
                response.Charset = "us-ascii";
                response.Write("Access Denied.");
            }
            else
            {
                int maxN = int.Parse(q["maxN"]);
                IEnumerable<byte[]> chosen = q["lastKnownID"] != null
                    ? Store.Skip(int.Parse(q["lastKnownID"])).Take(maxN)
                    : Store.Skip(Math.Max(0, Store.Count - maxN));
                response.OutputStream = new MemoryStream(chosen.SelectMany(r => r).ToArray());
            }
        }
        return ProcessingStatus.Complete;
    }

    /// <summary>
    /// Adds count readings, one second apart and ending now.
    /// </summary>
    public static void AddReadings(int count)
    {
        lock (Store)
        {
            byte[] block = Helpers.Readings(Store.Count + 1, count, DateTime.Now.AddSeconds(1 - count), TimeSpan.FromSeconds(1));
            for (int i = 0; i < count; i++)
                Store.Add(block.Skip(i * 124).Take(124).ToArray());
        }
    }

    public static int QueryCount
    {
        get { lock (Store) return Queries.Count; }
    }

    public static string DataFile(string url)
    {
        return Path.Combine(DataFolder, "VisualData", "perfData_" + url.Replace('/', '_').Replace(':', '_').Replace('?', '_') + ".log");
    }

    static T Open<T>(Func<T, bool> match) where T : Form
    {
        try
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && f.Visible && (match == null || match(f)));
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Waits for an open form of the type (and match), runs the action that closes it on the UI
    /// thread, and waits until it is gone, so that what follows runs after its modal loop.
    /// </summary>
    public static void With<T>(Action<T> action, Func<T, bool> match = null) where T : Form
    {
        T form = null;
        Helpers.WaitFor(() => (form = Open(match)) != null, typeof(T).Name);
        OnUi(form, () => action(form));
        Helpers.WaitFor(() => !form.Visible, typeof(T).Name + " closing");
    }

    /// <summary>
    /// Runs the action on the form's thread and rethrows its failure here, so that a failed
    /// assertion ends the scenario instead of the program's message loop.
    /// </summary>
    static void OnUi(Form form, MethodInvoker action)
    {
        Exception failure = null;
        form.Invoke(new MethodInvoker(() => { try { action(); } catch (Exception e) { failure = e; } }));
        if (failure != null) throw new Exception(failure.Message, failure);
    }

    public static OverviewForm Form
    {
        get
        {
            Helpers.WaitFor(() => (overview = overview ?? Open<OverviewForm>(null)) != null, "the overview");
            return overview;
        }
    }

    public static T Ui<T>(Func<OverviewForm, T> f)
    {
        T result = default(T);
        OnUi(Form, () => result = f(Form));
        return result;
    }

    public static void Ui(Action<OverviewForm> a)
    {
        OnUi(Form, () => a(Form));
    }

    static int posted;

    /// <summary>
    /// For what opens a modal window: runs later on the UI thread, without waiting.
    /// </summary>
    public static void Post(Action<OverviewForm> a)
    {
        Interlocked.Increment(ref posted);
        Form.BeginInvoke(new MethodInvoker(() => { try { a(Form); } finally { Interlocked.Decrement(ref posted); } }));
    }

    public static void WaitUi(Func<OverviewForm, bool> condition, string what, int seconds = 20)
    {
        Helpers.WaitFor(() => Ui(condition), what, seconds);
    }

    public static T Find<T>(string name) where T : Control
    {
        return (T)Form.Controls.Find(name, true).Single();
    }

    public static ServerTracker[] Trackers
    {
        get { return Ui(f => f.Controls["panel1"].Controls.OfType<ServerTracker>().ToArray()); }
    }

    /// <summary>
    /// Raises a control's event as user input would, through its protected On... method.
    /// </summary>
    public static void Raise(Control control, string onMethod, EventArgs e)
    {
        control.GetType().GetMethod(onMethod, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
    }

    /// <summary>
    /// Answers the mode dialog with OK: with two servers on the test server, "A" by name and "b"
    /// by its URL, unless asked to keep the listed ones; the setup runs last.
    /// </summary>
    public static void Start(Action<ModeSelector> setup = null, bool keepServers = false)
    {
        bool shown = false;
        With<ModeSelector>(ms =>
        {
            // the overview is still loading: it is shown once the trackers are in place
            Application.OpenForms.OfType<OverviewForm>().Single().Shown += (s, e) => shown = true;
            if (!keepServers)
            {
                ms.listView1.Items.Clear();
                ms.listView1.Items.Add(new ListViewItem(Url) { Checked = true, Tag = "A" });
                ms.listView1.Items.Add(new ListViewItem(Url + "?server=b") { Checked = true });
            }
            if (setup != null) setup(ms);
            ms.DialogResult = DialogResult.OK;
        });
        Helpers.WaitFor(() => shown, "the overview");
    }

    /// <summary>
    /// Does what should poll at once and waits for the polls. A tracker still busy with its last
    /// poll skips a refresh, so the action is repeated until they arrive.
    /// </summary>
    public static void PollNow(Action<OverviewForm> action, int polls, string what)
    {
        for (int tries = 1; ; tries++)
        {
            int before = QueryCount;
            Ui(action);
            try
            {
                Helpers.WaitFor(() => QueryCount >= before + polls, what, 2);
                return;
            }
            catch (TimeoutException)
            {
                if (tries == 5) throw;
            }
        }
    }

    /// <summary>
    /// Closes the overview once the modal loops of what was posted have returned: closed from
    /// within such a loop, Mono's main loop would not end.
    /// </summary>
    public static void Close()
    {
        Helpers.WaitFor(() => posted == 0, "the posted actions");
        Post(f => f.Close());
        WaitEnded();
    }

    public static void WaitEnded()
    {
        if (!ended.WaitOne(30000)) throw new TimeoutException("the program did not end");
    }
}
