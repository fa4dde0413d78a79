using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.CSharp;
using SydaRel.API;
using SydaRel.API.ClassManagement;
using SydaRel.API.ComponentModel;
using SydaRel.API.ComponentModel.Configuration;
using SydaRel.API.Data;
using SydaRel.API.Data.Serialization;
using SydaRel.API.Debug;
using SydaRel.API.Debug.Writers;
using SydaRel.API.Net;
using SydaRel.API.Performance;
using SydaRel.API.Reflection.Emit;
using SydaRel.API.Remoting;
using SydaRel.API.Threading;
using Xunit;
using ThreadPool = SydaRel.API.Threading.ThreadPool;

public class LibraryTests
{
    [Fact]
    public void LibraryInitAndCloseMoveThroughItsStates()
    {
        // Library state is static per domain, so Init and Close run in a domain of their own.
        // Unloading that domain discards the closed state before other tests run.
        AppDomain d = AppDomain.CreateDomain("library", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            // DoCallBack gets a static method, so no test instance has to cross into the other
            // domain.
            d.DoCallBack(LibraryRun);
            // The expected states are Invalid before Init and Online after it. A second Init
            // throws, Close gives Closed, and an Init after Close is refused too.
            Assert.Equal("Invalid Online refused Closed refused", d.GetData("states"));
        }
        finally
        {
            AppDomain.Unload(d);
        }
        Assert.Equal(Environment.OSVersion.Platform == PlatformID.Unix, Library.RuntimeIsMono);
    }

    /// <summary>
    /// Runs inside the child domain and hands its record back through SetData. Each status or
    /// refusal is added after a space.
    /// </summary>
    static void LibraryRun()
    {
        string states = Library.Status.ToString();
        Library.Init();
        states += " " + Library.Status;
        try { Library.Init(); } catch (ApplicationException) { states += " refused"; }
        Library.Close();
        states += " " + Library.Status;
        try { Library.Init(); } catch (ApplicationException) { states += " refused"; }
        AppDomain.CurrentDomain.SetData("states", states);
    }

    [Fact]
    public void DebuggerSendsEventsToItsWriters()
    {
        // Old logs are deleted first so that text from an earlier run cannot satisfy the file
        // checks below.
        FileLogWriter.DeleteLogs();
        FileLogWriter file = new FileLogWriter();
        ConsoleWriter console = new ConsoleWriter();
        StringWriter output = new StringWriter();
        System.IO.TextWriter old = Console.Out;
        // ConsoleWriter's output is captured here. The old Console.Out is restored in the finally
        // block, because Console is shared by every test.
        Console.SetOut(output);
        Debugger.AddWriter(file);
        Debugger.AddWriter(console);
        // PureOutput leaves only the message on each line, so the exact-line checks below can
        // match.
        Debugger.Show.PureOutput = true;
        try
        {
            Debugger.Warning("disk {0} low", "C");
            Debugger.Critical("failed");
            Debugger.Event(EventType.Info, "{0} servers", 2);
        }
        finally
        {
            // removing a writer writes out the queued events first
            Assert.True(Debugger.RemoveWriter(console));
            Debugger.RemoveWriter(file);
            Debugger.Show.PureOutput = false;
            Console.SetOut(old);
            file.Close();
        }
        // A newline is put in front so the first line of output also matches the "\n...\n"
        // pattern.
        Assert.Contains("\ndisk C low\n", "\n" + output);
        Assert.Contains("\n2 servers\n", output.ToString());
        string logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SydaRel_Logs");
        Assert.Contains("disk C low", File.ReadAllText(Path.Combine(logs, "Application.log")));
        string critical = File.ReadAllText(Path.Combine(logs, "Critical.log"));
        Assert.Contains("failed", critical);
        // The warning goes to Application.log only. Critical.log holds just the critical event.
        Assert.DoesNotContain("disk C low", critical);
        // A writer that is no longer registered gives false.
        Assert.False(Debugger.RemoveWriter(console));

        // RemoveWriter waits for the dispatcher's pass, so batches reach a writer in order
        GatedWriter gated = new GatedWriter();
        Debugger.AddWriter(gated);
        Debugger.Info("first");
        // The dispatcher is now blocked inside WriteEvents on the batch holding "first". This
        // forces "second" into a later batch.
        Assert.True(gated.Entered.WaitOne(5000));
        Debugger.Info("second");
        // The gate opens from another thread 300 ms later, so RemoveWriter below is called while
        // the first batch is still blocked.
        new Thread(() => { Thread.Sleep(300); gated.Gate.Set(); }).Start();
        Debugger.RemoveWriter(gated);
        Assert.Equal(new[] { "first", "second" }, gated.Seen);

        // a program that logs and never calls Debugger.Close still ends
        string folder = Helpers.NewFolder();
        // The library is copied next to the compiled program so that it can load it.
        File.Copy(typeof(Debugger).Assembly.Location, Path.Combine(folder, "SydaRelAPI.dll"));
        CompilerParameters cp = new CompilerParameters(new[] { typeof(Debugger).Assembly.Location }, Path.Combine(folder, "ends.exe")) { GenerateExecutable = true };
        Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(cp, "static class P { static void Main() { SydaRel.API.Debugger.Info(\"x\"); } }").Errors.HasErrors);
        // Under Mono the program is started through "mono" with its path as the argument.
        // Elsewhere the exe is started directly.
        System.Diagnostics.Process run = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Library.RuntimeIsMono ? "mono" : cp.OutputAssembly, Library.RuntimeIsMono ? cp.OutputAssembly : "") { UseShellExecute = false });
        bool ended = run.WaitForExit(20000);
        // A hung program is killed so that it does not outlive the test.
        if (!ended) run.Kill();
        Assert.True(ended);
    }

    /// <summary>
    /// Holds back the batch holding "first" until Gate is set, at most 5 s. It records only "first"
    /// and "second", so events logged by other tests are ignored.
    /// </summary>
    class GatedWriter : IEventWriter
    {
        public readonly List<string> Seen = new List<string>();
        public readonly ManualResetEvent Entered = new ManualResetEvent(false), Gate = new ManualResetEvent(false);

        public void WriteEvents(Event[] events)
        {
            if (events.Any(e => e.Message == "first")) { Entered.Set(); Gate.WaitOne(5000); }
            // This runs on the dispatcher's thread, not the test's.
            lock (Seen) Seen.AddRange(events.Select(e => e.Message).Where(m => m == "first" || m == "second"));
        }

        public void Close() { }
    }

    [Fact]
    public void EventTextFollowsTheShowSwitches()
    {
        Event e = new Event(EventCategory.System, EventType.Warning, "Src", "msg");
        Debugger.Show.ClassAndType = true;
        Debugger.Show.DateTime = false;
        Debugger.Show.ThreadId = false;
        try
        {
            // With the date and thread id off and ClassAndType on, the text is "SW", the source
            // padded to 26 characters, then the message.
            Assert.Equal("SW " + "Src".PadRight(26) + " msg", e.ToString());
            Debugger.Show.PureOutput = true;
            // PureOutput overrides the other switches and leaves only the message.
            Assert.Equal("msg", e.ToString());
        }
        finally
        {
            // Show is static and shared by every test, so each switch is set back here.
            Debugger.Show.ClassAndType = false;
            Debugger.Show.DateTime = true;
            Debugger.Show.ThreadId = true;
            Debugger.Show.PureOutput = false;
        }
        // Each new event gets a higher EventId than the events made before it.
        Assert.True(new Event(EventCategory.Application, EventType.Debug, "a", "b").EventId > e.EventId);
    }

    [Fact]
    public void CriticalErrorDumpWritesTheExceptionToTheDriveRoot()
    {
        // under MONO_IOMAP=all, c:\ is a folder named "c:" in the current directory
        Directory.CreateDirectory("c:");
        try
        {
            Debugger.CriticalErrorDump(new InvalidOperationException("boom"));
            // Single also checks that the dump wrote exactly one matching file.
            Assert.Contains("boom", File.ReadAllText(Directory.GetFiles("c:", "__dump_sydarel_*.log").Single()));
        }
        finally
        {
            Directory.Delete("c:", true);
        }
    }

    [Fact]
    public void ThreadPoolRunsWorkQueuesWhenFullAndRepeatsPeriodicItems()
    {
        ThreadPool pool = new ThreadPool(1, 2);
        try
        {
            ManualResetEvent release = new ManualResetEvent(false);
            int done = 0;
            ThreadStart blocked = () => { release.WaitOne(); Interlocked.Increment(ref done); };
            // All jobs here block until release. The first two calls return 0 and the third
            // returns 1.
            Assert.Equal(0, pool.AddWorkItem(blocked));
            Assert.Equal(0, pool.AddWorkItem(blocked));
            Assert.Equal(1, pool.AddWorkItem(blocked));
            release.Set();
            // All three jobs, including the one added last, complete once released.
            Helpers.WaitFor(() => done == 3, "three jobs");

            int ticks = 0;
            object item = pool.AddPeriodicItem(() => Interlocked.Increment(ref ticks), TimeSpan.FromMilliseconds(50));
            Helpers.WaitFor(() => ticks >= 3, "three ticks");
            pool.RemovePeriodicItem(item);
            // The first pause lets a tick that was already running finish before the count is
            // sampled. The next 200 ms spans four periods with no tick.
            Thread.Sleep(100);
            int after = ticks;
            Thread.Sleep(200);
            Assert.Equal(after, ticks);
            // An item that was already removed cannot be removed again.
            Assert.Throws<ApplicationException>(() => pool.RemovePeriodicItem(item));
        }
        finally
        {
            // Closed in finally so that the pool's threads never outlive a failing test.
            pool.Close();
        }
    }

    [Fact]
    public void TemporaryLockUpgradesAReaderAndReleasesOnlyWhatItTook()
    {
        ReaderWriterLock rw = new ReaderWriterLock();
        TemporaryLock reader = new TemporaryLock(rw, TemporaryLockState.ReaderLock);
        // Asking for the writer lock while holding a reader lock upgrades it.
        TemporaryLock writer = new TemporaryLock(rw, TemporaryLockState.WriterLock);
        Assert.True(rw.IsWriterLockHeld);
        // A reader request made under the writer lock still leaves the writer lock held once it is
        // closed.
        TemporaryLock nested = new TemporaryLock(rw, TemporaryLockState.ReaderLock);
        nested.Close();
        Assert.True(rw.IsWriterLockHeld);
        // Closing the writer goes back to the reader lock held before it.
        writer.Close();
        Assert.True(rw.IsReaderLockHeld && !rw.IsWriterLockHeld);
        reader.Close();
        Assert.False(rw.IsReaderLockHeld);
    }

    [Fact]
    public void SortedListKeepsOrderAndIndexesAcrossClusterSplits()
    {
        // 50 keys are added to a list built with 4, which per the test's name makes it split
        // clusters many times.
        SydaRel.API.Collections.SortedList list = new SydaRel.API.Collections.SortedList(Comparer.Default, 4);
        // 37 and 50 share no factor, so i*37%50 hits every key from 0 to 49 once, out of order: 0,
        // 37, 24, 11, 48, and so on.
        foreach (int k in Enumerable.Range(0, 50).Select(i => i * 37 % 50))
            list.Add(k, "v" + k);
        Assert.Equal(Enumerable.Range(0, 50), list.Keys.Cast<int>());
        Assert.All(Enumerable.Range(0, 50), i => Assert.Equal(i, list.GetKey(i)));
        Assert.All(Enumerable.Range(0, 50), i => Assert.Equal(i, list.IndexOfKey(i)));

        list.Remove(10);
        list.RemoveAt(0);
        // Removing a key that is not there does nothing and does not throw.
        list.Remove(99);
        int[] left = Enumerable.Range(1, 49).Where(i => i != 10).ToArray();
        Assert.Equal(left.Length, list.Count);
        Assert.Equal(left, list.Keys.Cast<int>());
        Assert.Equal(left.Select(k => "v" + k), list.Values.Cast<string>());
        Assert.Equal(left, list.Cast<DictionaryEntry>().Select(e => (int)e.Key));
        // The expected index is 28: keys 1–9 take indexes 0–8, keys 11–29 take 9–27, and 30 comes
        // next.
        Assert.Equal(Array.IndexOf(left, 30), list.IndexOfKey(30));
        Assert.Equal(-1, list.IndexOfKey(10));
        Assert.False(list.Contains(10));
        Assert.Equal("v30", list[30]);
        // Setting an existing key replaces its value without changing Count.
        list[30] = "w30";
        Assert.Equal("w30", list[30]);
        Assert.Equal(left.Length, list.Count);
    }

    [Serializable]
    public class Version1 { public int Value; }

    /// <summary>
    /// This has the same field as Version1, so Value carries over when the binder swaps the type.
    /// </summary>
    [Serializable]
    public class Version2 { public int Value; }

    /// <summary>
    /// Not marked Serializable. Only PlainSelector's surrogate lets it be serialized.
    /// </summary>
    public class Plain { public string Text; }

    /// <summary>
    /// Redirects Version1 to Version2 and returns false for every other type name.
    /// </summary>
    public class RenamingBinder : ICMLibBinder
    {
        public bool BindToType(string assemblyName, string typeName, ref Type targetType)
        {
            if (typeName != typeof(Version1).FullName) return false;
            targetType = typeof(Version2);
            return true;
        }
    }

    /// <summary>
    /// Gives itself as the surrogate for Plain and null for every other type.
    /// </summary>
    public class PlainSelector : SydaRelSelectorBase, ISerializationSurrogate
    {
        public override ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
        {
            selector = this;
            return type == typeof(Plain) ? this : null;
        }

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            info.AddValue("text", ((Plain)obj).Text);
        }

        /// <summary>
        /// Fills in the object it is handed and returns that same object.
        /// </summary>
        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            ((Plain)obj).Text = info.GetString("text");
            return obj;
        }
    }

    [Fact]
    public void SerializationToolsRoundTripBinaryAndXmlWithTheXmlDocumentSurrogate()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<a b='1'/>");
        Hashtable table = new Hashtable { { "doc", doc }, { "n", 5 } };
        // The Hashtable holds an XmlDocument, which only the library's XmlDocument surrogate lets
        // go through the formatter.
        Hashtable clone = (Hashtable)SerializationTools.CloneObjectBySerialization(table, null);
        // OuterXml normalizes the quotes and the spacing, so the original text is not compared.
        Assert.Equal("<a b=\"1\" />", ((XmlDocument)clone["doc"]).OuterXml);

        MemoryStream ms = new MemoryStream();
        SerializationTools.Serialize(table, null, ms, SerializationTools.FormatterType.Xml);
        // The Xml formatter writes a SOAP envelope.
        Assert.Contains("SOAP-ENV:Envelope", Encoding.UTF8.GetString(ms.ToArray()));
        // The stream is rewound, because Serialize left it at the end.
        ms.Position = 0;
        Assert.Equal(5, ((Hashtable)SerializationTools.Deserialize(ms, null, SerializationTools.FormatterType.Xml))["n"]);
        Assert.Equal("text", SerializationTools.DeserializeBuffer(SerializationTools.SerializeToBuffer("text", null), null));
    }

    [Fact]
    public void SerializationToolsUseRegisteredBindersAndSelectors()
    {
        Configuration.AddBinder(typeof(RenamingBinder));
        Configuration.AddSelector(typeof(PlainSelector));
        object renamed = null, plain = null;
        // formatters are made once per thread, with the binders and selectors registered then
        Thread t = new Thread(() =>
        {
            renamed = SerializationTools.CloneObjectBySerialization(new Version1 { Value = 7 }, null);
            plain = SerializationTools.CloneObjectBySerialization(new Plain { Text = "kept" }, null);
        });
        // A fresh thread builds its formatters after both registrations. A thread that had already
        // serialized could keep older ones.
        t.Start();
        t.Join();
        // The Version1 clone comes back as a Version2 holding the same Value.
        Assert.Equal(7, Assert.IsType<Version2>(renamed).Value);
        Assert.Equal("kept", Assert.IsType<Plain>(plain).Text);
    }

    [Fact]
    public void FileObjectDBStoresObjectsByKey()
    {
        FileObjectDB db = new FileObjectDB(Helpers.NewFolder());
        db.Set("a/b", new Version1 { Value = 1 });
        // Set refuses a key that already exists. Update is the call for replacing.
        Assert.Throws<ApplicationException>(() => db.Set("a/b", 2));
        Assert.True(db.Update("a/b", 3));
        // Update gives false for a missing key and does not add it.
        Assert.False(db.Update("c", 4));
        Assert.Equal(3, db.Get("a/b"));
        // an object that fails to serialize leaves the stored value as it was
        Assert.ThrowsAny<SerializationException>(() => db.Update("a/b", new object[] { 5, new LibraryTests() }));
        Assert.Equal(3, db.Get("a/b"));
        // Removing a missing key does not throw.
        db.Remove("c");
        Assert.False(db.Contains("c"));
        // Get throws for a missing key instead of returning null.
        Assert.Throws<ApplicationException>(() => db.Get("c"));
        db.Clear();
        Assert.False(db.Contains("a/b"));
    }

    [Fact]
    public void XmlConfigurationJoinsTheItemsOfEveryListOfAName()
    {
        string file = Path.Combine(Helpers.NewFolder(), "c.xml");
        // Two lists named servers are split by another list. Their items are joined in document
        // order.
        File.WriteAllText(file, "<root><list name='servers'><item url='a' name='A'/></list><list name='other'><item url='x'/></list><list name='servers'><item url='b'/></list></root>");
        var servers = new XmlConfiguration(file).GetList("servers");
        Assert.Equal(new[] { "a", "b" }, servers.Select(s => s["url"]));
        // An item without an attribute gives null for it.
        Assert.Equal(new[] { "A", null }, servers.Select(s => s["name"]));
        // A name that no list has gives an empty result, not null.
        Assert.Empty(new XmlConfiguration(file).GetList("none"));
    }

    [Fact]
    public void NetworkListMatchesAddressesByCidrLines()
    {
        string file = Path.Combine(Helpers.NewFolder(), "deny.txt");
        // This covers a comment line, a blank line, leading spaces, and a space in place of the
        // slash.
        File.WriteAllText(file, "# denied\n10.1.0.0/16\n\n  192.168.5.0 24\n");
        IP4NetworkList list = new IP4NetworkList();
        list.LoadFromFile(file);
        Assert.True(list.ContainsIP("10.1.200.3"));
        Assert.True(list.ContainsIP("192.168.5.77"));
        Assert.False(list.ContainsIP("10.2.0.1"));
        Assert.False(list.ContainsIP("192.168.6.1"));
        // A /0 network holds every address.
        Assert.True(new IP4NetworkDefinition("0.0.0.0/0").ContainsIP("8.8.8.8"));
        // ToString ends with the mask as bits: /8 gives 8 ones and 24 zeros.
        Assert.EndsWith("/ " + new string('1', 8) + new string('0', 24), new IP4NetworkDefinition("1.2.3.4/8").ToString());
    }

    /// <summary>
    /// Calculator does not implement this interface, so the proxy matches its members by name.
    /// TryParse has no counterpart.
    /// </summary>
    public interface ICalculator
    {
        int Add(int a, int b);
        string Greet(string name);
        void Reset();
        bool TryParse(string s, out int value);
        int Twice(ref int value);
        string Label { set; }
        string this[int i] { get; }
        string this[string s] { get; }
    }

    public class Calculator
    {
        public int Resets;
        public int Add(int a, int b) { return a + b; }
        public string Greet(string name) { return "hi " + name; }
        public void Reset() { Resets++; }
        /// <summary>
        /// Takes the value without ref, yet the interface's ref Twice still reaches it.
        /// </summary>
        public int Twice(int value) { return 2 * value; }
        /// <summary>
        /// Stores the length, so a Label of "abc" sets Resets to 3.
        /// </summary>
        public string Label { set { Resets = value.Length; } }
        /// <summary>
        /// These get_Item overloads serve the interface's two indexers.
        /// </summary>
        public string get_Item(int i) { return "#" + i; }
        public string get_Item(string s) { return "'" + s; }
    }

    [Fact]
    public void GenericProxyForwardsInterfaceCallsByName()
    {
        Calculator target = new Calculator();
        // the hook that the program building proxies hands in
        EmitHelpers.ImplementPropertyAttributes = (p, b) => { };
        ICalculator proxy = (ICalculator)GenericProxy.Create(new GenericSymbolicProxy(target), typeof(ICalculator));
        Assert.Equal(5, proxy.Add(2, 3));
        Assert.Equal("hi you", proxy.Greet("you"));
        proxy.Reset();
        Assert.Equal(1, target.Resets);
        // Concatenating null gives an empty string, so "hi " is returned.
        Assert.Equal("hi ", proxy.Greet(null));
        int n = 4;
        Assert.Equal(8, proxy.Twice(ref n));
        proxy.Label = "abc";
        Assert.Equal(3, target.Resets);
        Assert.Equal("#1 'x", proxy[1] + " " + proxy["x"]);
        int v;
        // A member with no counterpart on the target throws NotSupportedException when called.
        Assert.Throws<NotSupportedException>(() => proxy.TryParse("1", out v));
        Assert.IsAssignableFrom<IGenericProxy>(proxy);
        // A second proxy for the same interface reuses the type made for the first.
        Assert.Same(proxy.GetType(), GenericProxy.Create(new GenericSymbolicProxy(target), typeof(ICalculator)).GetType());
    }

    [Fact]
    public void CompiledScriptCompilesABodyOverItsBaseTypeAndRuns()
    {
        CompiledScript script = new CompiledScript("((IList)context).Add(\"ran \" + Environment.NewLine.Length);", typeof(ScriptBase));
        // The assembly holding ScriptBase is added so that the script compiles against it.
        script.AddAssembly(typeof(ScriptBase).Assembly.Location);
        ArrayList context = new ArrayList();
        ((ScriptBase)Activator.CreateInstance(script.CompiledType)).Run(context);
        // NewLine's length is computed here as in the script, so the check holds on every
        // platform.
        Assert.Equal("ran " + Environment.NewLine.Length, context[0]);

        CompiledScript broken = new CompiledScript("no such code", typeof(ScriptBase));
        broken.AddAssembly(typeof(ScriptBase).Assembly.Location);
        // A body that fails to compile gives a null CompiledType instead of throwing.
        Assert.Null(broken.CompiledType);
    }

    [Fact]
    public void AssemblyImageCacheActivatesStoredImagesAndResolvesThem()
    {
        string dll = Path.Combine(Helpers.NewFolder(), "CachedLibrary.dll");
        CompilerResults cr = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = dll }, "public class CachedType { }");
        Assert.False(cr.Errors.HasErrors);
        AssemblyImage image = new AssemblyImage(dll);
        Assert.Equal(File.ReadAllBytes(dll), image.rawAssembly);
        // An image is not found before it is stored.
        Assert.Null(AssemblyImageCache.GetAssemblyByHash(image.GetAssemblyHashString()));
        AssemblyImageCache.StoreAssemblyImage(image);

        Assembly activated = AssemblyImageCache.GetAssemblyByHash(image.GetAssemblyHashString());
        Assert.Equal("CachedLibrary", activated.GetName().Name);
        // Later lookups return the Assembly loaded by the first lookup, without loading it again.
        Assert.Same(activated, AssemblyImageCache.GetAssemblyByHash(image.GetAssemblyHashString()));
        // Resolving a type by the assembly's name also lands on the cached assembly.
        Assert.Same(activated, Type.GetType("CachedType, CachedLibrary").Assembly);
        Assert.Equal(new string('0', 64), AssemblyImage.CurrentDomainAssemblyHash);
        // The current-domain image can be neither stored nor looked up.
        Assert.Throws<InvalidOperationException>(() => AssemblyImageCache.StoreAssemblyImage(AssemblyImage.CurrentDomainAssembly));
        Assert.Throws<InvalidOperationException>(() => AssemblyImageCache.GetAssemblyByHash(AssemblyImage.CurrentDomainAssemblyHash));
    }

    [Fact]
    public void AssemblyImageOfALoadedAssemblyReadsItsFileAndReferences()
    {
        AssemblyImage image = new AssemblyImage(typeof(LibraryTests).Assembly, null, true);
        Assert.Equal(File.ReadAllBytes(typeof(LibraryTests).Assembly.Location), image.rawAssembly);
        Assert.NotNull(image.rawSymbolStore);
        string[] referenced = image.referencedAssemblies.Select(r => Path.GetFileName(r.Description)).ToArray();
        Assert.Contains("VisualData.dll", referenced);
        Assert.DoesNotContain("SydaRelAPI.dll", referenced);
    }
}
