// Stand-in for the VisualData server that runs on each watched machine, and for the feedback
// address that the monitor reports to. It is not that server: once a second it reads this
// machine's figures from /proc and the file system into a reading, keeps the readings in memory
// and serves them as the monitor's PerfData fetches them; a POST (the feedback report) is printed.
//
//   PerfServer.exe [port] [password]      listens on 127.0.0.1, port 8090 by default
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace Stubs
{
    public class PerfServer
    {
        readonly string password;
        readonly HttpListener listener = new HttpListener();
        readonly List<byte[]> readings = new List<byte[]>();
        long nextId = 1;
        Timer sampler;
        DateTime lastTime;
        long[] lastCpu;
        Dictionary<string, long[]> lastDisks = new Dictionary<string, long[]>();
        Dictionary<string, long[]> lastNets = new Dictionary<string, long[]>();

        public PerfServer(int port, string password)
        {
            this.password = password;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            new PerfServer(port, args.Length > 1 ? args[1] : null).Start();
            Console.WriteLine("PerfServer listening on http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            Sample();
            listener.Start();
            sampler = new Timer(delegate { Sample(); }, null, 1000, 1000);
            Thread serve = new Thread(Serve);
            serve.IsBackground = true;
            serve.Start();
        }

        public void Stop()
        {
            sampler.Dispose();
            listener.Close();
        }

        /// <summary>
        /// One reading in the 124-byte layout that PerfItem.Read reads. Rates and shares are taken
        /// from the change of the counters since the previous reading.
        /// </summary>
        void Sample()
        {
            DateTime now = DateTime.Now;
            double seconds = lastCpu == null ? 1 : Math.Max((now - lastTime).TotalSeconds, 0.001);
            float[] diskQueueMax = new float[4], diskReadTime = new float[4], diskWriteTime = new float[4],
                diskReadRate = new float[4], diskWriteRate = new float[4], netSent = new float[2], netReceived = new float[2];
            float cpuUser = 0, cpuKernel = 0;

            // cpu user nice system idle iowait irq softirq steal
            long[] cpu = File.ReadAllLines("/proc/stat")[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray();
            if (lastCpu != null)
            {
                double total = cpu.Sum() - lastCpu.Sum();
                if (total > 0)
                {
                    cpuUser = (float)((cpu[0] + cpu[1] - lastCpu[0] - lastCpu[1]) / total);
                    cpuKernel = (float)((cpu[2] + cpu[5] + cpu[6] - lastCpu[2] - lastCpu[5] - lastCpu[6]) / total);
                }
            }
            lastCpu = cpu;

            // whole disks only: reads, sectors read, ms reading, writes, sectors written, ms writing
            int n = 0;
            foreach (string line in File.ReadAllLines("/proc/diskstats"))
            {
                string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (n == 4 || !Directory.Exists("/sys/block/" + f[2] + "/device"))
                    continue;
                long[] c = new[] { long.Parse(f[5]), long.Parse(f[6]), long.Parse(f[9]), long.Parse(f[10]) };
                long[] p;
                if (lastDisks.TryGetValue(f[2], out p))
                {
                    diskReadRate[n] = (float)((c[0] - p[0]) * 512 / seconds);
                    diskReadTime[n] = (float)((c[1] - p[1]) / 1000.0 / seconds);
                    diskWriteRate[n] = (float)((c[2] - p[2]) * 512 / seconds);
                    diskWriteTime[n] = (float)((c[3] - p[3]) / 1000.0 / seconds);
                }
                lastDisks[f[2]] = c;
                n++;
            }

            n = 0;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (n < 3 && drive.DriveType == DriveType.Fixed && drive.IsReady)
                    diskQueueMax[n++] = drive.AvailableFreeSpace / 1048576f;
            }

            Dictionary<string, long> memory = File.ReadAllLines("/proc/meminfo").Select(l => l.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .ToDictionary(f => f[0], f => long.Parse(f[1]));
            diskQueueMax[3] = 100f * memory["MemAvailable"] / memory["MemTotal"];

            // interface: received bytes first, sent bytes ninth
            n = 0;
            foreach (string line in File.ReadAllLines("/proc/net/dev").Skip(2))
            {
                string[] f = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (n == 2 || f[0] == "lo")
                    continue;
                long[] c = new[] { long.Parse(f[1]), long.Parse(f[9]) };
                long[] p;
                if (lastNets.TryGetValue(f[0], out p))
                {
                    netReceived[n] = (float)((c[0] - p[0]) / seconds);
                    netSent[n] = (float)((c[1] - p[1]) / seconds);
                }
                lastNets[f[0]] = c;
                n++;
            }
            lastTime = now;

            MemoryStream record = new MemoryStream(124);
            BinaryWriter w = new BinaryWriter(record);
            lock (readings)
            {
                w.Write(0);
                w.Write(nextId++);
                w.Write(now.ToFileTime());
                w.Write(cpuUser);
                w.Write(cpuKernel);
                foreach (float[] values in new[] { diskQueueMax, diskReadTime, diskWriteTime, diskReadRate, diskWriteRate, netSent, netReceived })
                    foreach (float v in values)
                        w.Write(v);
                readings.Add(record.ToArray());
            }
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// q=get answers the readings after lastKnownID, oldest first, or without it the newest,
        /// at most maxN either way; a wrong k with a password set gets "Access Denied.".
        /// </summary>
        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod == "POST")
            {
                NameValueCollection report = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                Console.WriteLine("Feedback from {0}:{1}{2}", report["id"], Environment.NewLine, report["report"]);
                return;
            }
            NameValueCollection q = request.QueryString;
            if (q["q"] != "get")
            {
                response.StatusCode = 404;
                return;
            }
            byte[] body;
            if (password != null && q["k"] != password)
            {
                body = Encoding.ASCII.GetBytes("Access Denied.");
            }
            else
            {
                int maxN = q["maxN"] != null ? int.Parse(q["maxN"]) : 1000;
                IEnumerable<byte[]> selected;
                lock (readings)
                {
                    // reading i holds RecordID i + 1
                    if (q["lastKnownID"] != null)
                        selected = readings.Skip((int)Math.Max(0, long.Parse(q["lastKnownID"]))).Take(maxN).ToList();
                    else
                        selected = readings.Skip(Math.Max(0, readings.Count - maxN)).ToList();
                }
                body = selected.SelectMany(r => r).ToArray();
                response.ContentType = "application/octet-stream";
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
