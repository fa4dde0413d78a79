using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SydaRel.API;
using SydaRel.API.ClassManagement;
using SydaRel.API.ComponentModel;
using SydaRel.API.Debug.Writers;
using SydaRel.API.Forms;
using SydaRel.API.Forms.Tools;
using SydaRel.API.IO;
using SydaRel.API.Performance;
using SydaRel.API.Remoting;
using SydaRel.API.Tools;
using VisualData;
using VisualData.ServerPerformance;
using Xunit;

public class FormsAndToolsTests
{
    [Fact]
    public void AreaCacheControlRedrawsItsCacheOnlyWhenScrolledPastTheMargin()
    {
        Helpers.Sta(() =>
        {
            Form form = new Form { Width = 400, Height = 200 };
            Graph graph = new Graph { Dock = DockStyle.Fill };
            form.Controls.Add(graph);
            new PerfData(null, false, 0).AssignGraph(graph);
            form.Show();
            graph.ApplyControlParameters();
            graph.ScrollToRight();
            DateTime drawn = graph.LastCacheInvalidation;
            // Half a client width stays within the cache margin, so the cache is kept while View
            // still follows the scroll bar. A further full width passes the margin and redraws.
            graph.hScrollBar1.Value -= graph.RealClientSize.X / 2;
            Assert.Equal(drawn, graph.LastCacheInvalidation);
            Assert.Equal(graph.hScrollBar1.Value, graph.View.X);
            graph.hScrollBar1.Value -= graph.RealClientSize.X;
            Assert.NotEqual(drawn, graph.LastCacheInvalidation);
            form.Close();
        });
    }

    [Fact]
    public void ModalWaitShowsProgressUntilClosed()
    {
        Helpers.Sta(() =>
        {
            ModalWait wait = new ModalWait("Saving Data", 4);
            wait.StartProgress();
            wait.WaitControl.Value = 3;
            // Single fails if a WaitForm from elsewhere is still open.
            WaitForm form = Application.OpenForms.OfType<WaitForm>().Single();
            Assert.True(form.Visible);
            Assert.Equal("Saving Data", form.GetWaitControl().Message);
            Assert.Equal(4, form.GetWaitControl().MaxValue);
            Assert.False(form.GetWaitControl().CanCancel);
            wait.Close();
            Assert.Empty(Application.OpenForms.OfType<WaitForm>());
            // Once closed, the WaitControl can no longer be reached.
            Assert.Throws<ApplicationException>(() => wait.WaitControl);

            // the animation runs from MinValue: half way in the first half period, on after it
            WaitControl bar = new WaitControl { MinValue = 100, MaxValue = 200, AnimateHalf = TimeSpan.FromSeconds(1), Animate = true };
            bar.DoAnimate();
            Assert.InRange(bar.Value, 100, 150);
            // 1200 ms passes the one-second half period with a 200 ms margin.
            Thread.Sleep(1200);
            bar.DoAnimate();
            Assert.InRange(bar.Value, 150, 200);
        });
    }

    public class SettingsForm : Form
    {
        public TextBox Box = new TextBox { Name = "box" };
        public CheckBox Check = new CheckBox { Name = "check" };
        public SettingsForm() { Controls.Add(Box); Controls.Add(Check); }
    }

    [Fact]
    public void ControlSettingsKeepFormAndControlValuesInTheRegistry()
    {
        Helpers.Sta(() =>
        {
            // Manual position keeps Left and Width as set. Values are saved on Close under "test"
            // and restored by the next form that uses the same key.
            SettingsForm first = new SettingsForm { StartPosition = FormStartPosition.Manual, Left = 120, Width = 333 };
            ControlSettings saved = new ControlSettings(first, "test");
            saved.AddControl(first.Box);
            saved.AddControl(first.Check);
            first.Show();
            first.Box.Text = "remembered";
            first.Check.Checked = true;
            first.Close();

            SettingsForm second = new SettingsForm();
            ControlSettings loaded = new ControlSettings(second, "test");
            loaded.AddControl(second.Box);
            loaded.AddControl(second.Check);
            second.Show();
            Assert.Equal("remembered", second.Box.Text);
            Assert.True(second.Check.Checked);
            Assert.Equal(333, second.Width);
            second.Close();
            // Adding a control after the form was shown and closed throws.
            Assert.Throws<InvalidOperationException>(() => loaded.AddControl(new TextBox()));
        });
    }

    [Fact]
    public void ConvertHtmlAndMathToolsKeepTheirRules()
    {
        DateTime t = new DateTime(2026, 3, 4, 5, 6, 7);
        // The sortable format is year-month-day and 24-hour time. Parsing trims surrounding
        // spaces.
        Assert.Equal("2026-03-04 05:06:07", t.ToSortableTime());
        Assert.Equal("2026-03-04", t.ToSortableDate());
        Assert.Equal(t, SydaRelConvert.ParseSortableTime(" 2026-03-04 05:06:07 "));
        // SwapByte swaps the two nibbles.
        Assert.Equal(0x60, SydaRelConvert.SwapByte(0x06));
        Assert.Equal("&lt;a href=&quot;x&quot;&gt;&amp;&#39;", "<a href=\"x\">&'".MaskHtmlSpecialChars());
        Assert.Equal("", SydaRelHtml.MaskHtmlSpecialChars(null));
        // Midpoints round away from zero, in both directions and for decimal too.
        Assert.Equal(3, SydaRelMath.RoundArithmSym(2.5, 0));
        Assert.Equal(-3, SydaRelMath.RoundArithmSym(-2.5, 0));
        Assert.Equal(-2.35m, SydaRelMath.RoundArithmSym(-2.345m, 2));

        // the sortable forms do not follow the current culture's calendar
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // th-TH defaults to the Buddhist calendar. The sortable forms must still write and read
        // Gregorian years.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            Assert.Equal(t, SydaRelConvert.ParseSortableTime(t.ToSortableTime()));
            Assert.Equal("2026-03-04", t.ToSortableDate());
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void CryptographyHashesScramblesAndMakesPasswords()
    {
        Assert.Equal(16, SydaRelCryptography.GetHashSize());
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", SydaRelCryptography.GetHashStringASCII("abc"));
        // GetHashString encodes the text differently from the ASCII variant, so the same input
        // hashes differently.
        Assert.NotEqual(SydaRelCryptography.GetHashStringASCII("abc"), SydaRelCryptography.GetHashString("abc"));
        string text = "Pass-word 12!";
        string scrambled = SydaRelCryptography.SimpleScramble(text);
        Assert.NotEqual(text, scrambled);
        Assert.Equal(text, SydaRelCryptography.SimpleDeScramble(scrambled));
        Assert.Equal("-3", SydaRelCryptography.SimpleScramble("12"));
        string password = SydaRelCryptography.GenerateStrongPassword(20);
        Assert.Equal(20, password.Length);
        // The generated password uses letters, digits and only these punctuation marks.
        Assert.All(password, c => Assert.True(char.IsLetterOrDigit(c) || "_()*&^%#@!.,[]".IndexOf(c) >= 0));
        // 32 hex characters.
        Assert.Equal(32, SydaRelCryptography.GetRandomHex().Length);
    }

    [Fact]
    public void HttpCookiesAndLanguageTools()
    {
        CookieCollection cookies = new CookieCollection();
        // Spaces around names and values are trimmed. A value containing '=' stays whole, and an
        // empty value is kept.
        SydaRelHttp.ParseCookies("a=1; b= 2", cookies);
        Assert.Equal("a=1; b=2", SydaRelHttp.CookiesString(cookies));
        cookies = new CookieCollection();
        SydaRelHttp.ParseCookies("a =1; t=YWI=; u=", cookies);
        Assert.Equal("a=1; t=YWI=; u=", SydaRelHttp.CookiesString(cookies));
        // An empty collection gives null, not an empty string.
        Assert.Null(SydaRelHttp.CookiesString(new CookieCollection()));
        // ToEnglishInternal transliterates letter by letter and keeps punctuation and digits.
        // ToEnglish throws NotSupportedException.
        Assert.Equal("SHuka i yashik, 5", SydaRelLanguage.ToEnglishInternal("Щука и ящик, 5"));
        Assert.Throws<NotSupportedException>(() => SydaRelLanguage.ToEnglish("abc"));
    }

    [Fact]
    public void ApplicationAndConsoleToolsReportAndRedirect()
    {
        Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, SydaRelApplication.BaseFolder);
        string described = SydaRelApplication.DescribeLoadedAssemblies(false);
        Assert.Contains("SydaRelAPI  ", described);
        // Framework assemblies such as mscorlib are left out. A name is followed by two spaces.
        Assert.DoesNotContain("mscorlib", described);

        MemoryStream copy = new MemoryStream();
        StreamWriter writer = new StreamWriter(copy);
        ConsoleWriter events = new ConsoleWriter();
        SydaRelConsole.AttachStreamWriter(writer);
        SydaRelConsole.AttachConsoleToDebugger();
        Debugger.AddWriter(events);
        StringWriter eventText = new StringWriter();
        try
        {
            Console.WriteLine("to every writer");
            Console.SetOut(eventText);
        }
        finally
        {
            SydaRelConsole.DetachWriter(writer);
            Debugger.RemoveWriter(events);
        }
        // A StreamWriter on a stream writes UTF-8 without a byte order mark, so the copy decodes
        // to the exact line.
        Assert.Equal("to every writer" + Environment.NewLine, Encoding.UTF8.GetString(copy.ToArray()));
        Assert.Contains("to every writer", eventText.ToString());
    }

    [Fact]
    public void FileXmlReflectionAndTimingTools()
    {
        TemporaryFolder temp = new TemporaryFolder();
        Assert.True(Directory.Exists(temp.Path));
        string a = Path.Combine(temp.Path, "a"), b = Path.Combine(temp.Path, "b");
        File.WriteAllText(a, "0123456789");
        File.WriteAllText(b, "0123456780");
        Assert.Equal(10, a.GetFileSize());
        // Reads 3 bytes starting at offset 3.
        Assert.Equal("345", Encoding.ASCII.GetString(SydaRel.API.IO.Tools.Read(new MemoryStream(SydaRel.API.IO.Tools.FileContent(a)), 3, 3)));
        Assert.Equal("0123456789", SydaRel.API.IO.Tools.FileContentString(a));
        Assert.False(SydaRel.API.IO.Tools.CompareFiles(a, b));
        Assert.True(SydaRel.API.IO.Tools.CompareFiles(a, a));

        Assert.Equal("<error comment=\"bad\" />", SydaRel.API.Xml.Tools.ErrorXml("bad").OuterXml);
        // A null value is written as an empty attribute.
        Assert.Equal("<r><item name=\"k\" value=\"\" /></r>", SydaRel.API.Xml.Tools.DictionaryXml("r", new Hashtable { { "k", null } }).OuterXml);

        RuntimeTypeDescription type = new RuntimeTypeDescription(typeof(Graph));
        // The description reads the assembly full name, a comma, then the type's full name.
        Assert.Equal(typeof(Graph).Assembly.FullName + ", VisualData.Graph", type.ToString());
        Assert.Same(typeof(Graph), SydaRel.API.Reflection.Tools.FindType(type));
        Assert.Null(SydaRel.API.Reflection.Tools.FindType("No.Such.Type"));
        Assert.Contains(typeof(IGenericProxy), SydaRel.API.Reflection.Tools.DiscoverInterfaces(typeof(GenericProxy)));
        // The first base type listed is the direct base.
        Assert.Equal(typeof(AreaCacheControl), SydaRel.API.Reflection.Tools.DiscoverBaseTypes(typeof(Graph))[0]);
        Assert.StartsWith("VisualData  1.0.0.0", SydaRel.API.Reflection.Tools.DescribeAssemblies(new[] { typeof(Graph).Assembly }));
        Assert.Null(SydaRelServiceProvider.Instance.GetService(typeof(string)));

        TimeCounter counter = new TimeCounter();
        counter.Tick();
        // The iterations line appears only because more than one iteration was given.
        Assert.Contains("Iterations:              10", counter.Tock(10));
    }
}
