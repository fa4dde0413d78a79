/*
 * Integration tests that start a FileSystemServer on a loopback port over a new folder from
 * Helpers.NewFolder, then send it real HTTP requests through Helpers.Http. They check static
 * files, folder listings, default-document redirects, the dynamic handler for /run.aspx, the
 * network deny list and the date-named log. Each test gets its own folder and port from Start. The
 * handler lambda either writes what it sees into the response or stores it in a captured variable
 * for the assertions. The last test checks WebBinding matching and URI prefixes without any
 * network traffic.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using SydaRel.API.Net;
using SydaRel.API.Tools;
using SydaRel.API.Web;
using SydaRel.API.Web.Server;
using Xunit;

public class WebTests
{
    /// <summary>
    /// The dynamic path list holds only "/run.aspx", so requests for that path reach the given
    /// handler. The returned base URL has no trailing slash, so tests append paths that start with
    /// '/'.
    /// </summary>
    static string Start(out FileSystemServer server, out string folder, ProcessRequestHandler dynamic)
    {
        folder = Helpers.NewFolder();
        int port = Helpers.FreePort();
        server = new FileSystemServer(new WebBinding("127.0.0.1", port, null), folder, new[] { "/run.aspx" }, dynamic);
        return "http://127.0.0.1:" + port;
    }

    [Fact]
    public void FileSystemServerServesFilesListingsRedirectsAndLogs()
    {
        FileSystemServer server;
        string folder;
        string root = Start(out server, out folder, (req, resp) =>
        {
            resp.ContentType = "text/plain";
            resp.Charset = "utf-8";
            resp.Write("{0} {1}", req.Headers["__RequestVerb"], req.QueryString["x"]);
            return ProcessingStatus.Complete;
        });
        server.EnableFolderBrowsing = true;
        server.DefaultDocument = "index.html";
        server.LogFolder = Path.Combine(folder, "logs");
        File.WriteAllText(Path.Combine(folder, "index.html"), "<p>home</p>");
        Directory.CreateDirectory(Path.Combine(folder, "docs", "sub"));
        File.WriteAllText(Path.Combine(folder, "docs", "a&b.txt"), "12345");
        // This file sits one level above the served folder, so the %2e%2e request below can show
        // that an encoded parent-directory step does not reach it.
        File.WriteAllText(Path.Combine(folder, "..", "secret.txt"), "no");
        // A '+' in the request path must map to the file a+b.txt rather than be read as a space.
        File.WriteAllText(Path.Combine(folder, "a+b.txt"), "plus");

        Helpers.Reply page = Helpers.Http(root + "/index.html");
        Assert.Equal("<p>home</p>", page.Body);
        Assert.Equal("plus", Helpers.Http(root + "/a+b.txt").Body);
        Assert.Equal("text/html", page.Headers["Content-Type"]);
        // Last-Modified is expected in RFC 1123 form ("r"), taken from the file's UTC write time.
        Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(folder, "index.html")).ToString("r"), page.Headers["Last-Modified"]);

        Helpers.Reply redirect = Helpers.Http(root + "/");
        Assert.Equal(302, redirect.Status);
        Assert.Equal(root + "/index.html", redirect.Headers["Location"]);

        // The listing is HTML, so names and the "<dir>" marker are asserted in their
        // entity-encoded form.
        string listing = Helpers.Http(root + "/docs/").Body;
        Assert.Contains("<a href='sub/'>sub</a>", listing);
        Assert.Contains("&lt;dir&gt;", listing);
        Assert.Contains("<a href='a&amp;b.txt'>a&amp;b.txt</a>", listing);
        Assert.Contains("5 bytes", listing);

        // The handler is also reached under /any/run.aspx. It echoes the verb from the
        // __RequestVerb header and the query value x, giving "POST 1".
        Assert.Equal("POST 1", Helpers.Http(root + "/any/run.aspx?x=1", "POST", "text/plain", new byte[1]).Body);
        Assert.Equal(404, Helpers.Http(root + "/%2e%2e/secret.txt").Status);
        Assert.Equal(404, Helpers.Http(root + "/missing.txt").Status);

        server.NetworkDenyList = new IP4NetworkList();
        server.NetworkDenyList.Add("127.0.0.0/8");
        Assert.Equal(403, Helpers.Http(root + "/index.html").Status);

        string[] log = File.ReadAllLines(Path.Combine(server.LogFolder, DateTime.Now.ToSortableDate() + ".log"));
        Assert.StartsWith("# time ip method", log[0]);
        Assert.Contains(log, l => l.Contains(" 127.0.0.1 GET 127.0.0.1 ") && l.Contains(" /index.html - ") && l.Contains(" 403 "));
    }

    [Fact]
    public void RequestsCarryFormFilesCookiesAndBody()
    {
        FileSystemServer server;
        string folder;
        string seen = null;
        string root = Start(out server, out folder, (req, resp) =>
        {
            seen = string.Join("|", req.Form["a"], req.IsFilesAvailable, req.Files.Count > 0 ? Encoding.ASCII.GetString((byte[])req.Files["f"]) : "",
                req.Cookies["c"] == null ? "" : req.Cookies["c"].Value, req.InputStream.Length, req.AcceptedBinding.Port);
            return ProcessingStatus.Complete;
        });
        int port = new Uri(root).Port;
        // 11 is the byte length of "a=x%20y&b=2", and Form decodes %20 to a space. No files are
        // sent, so IsFilesAvailable is False and the file part is empty.
        Helpers.Http(root + "/run.aspx", "POST", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes("a=x%20y&b=2"), "c=3; d=4");
        Assert.Equal("x y|False||3|11|" + port, seen);

        string body = "--XX\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\nfield\r\n" +
            "--XX\r\nContent-Disposition: form-data; name=\"f\"; filename=\"f.bin\"\r\nContent-Type: application/octet-stream\r\n\r\nfile\r\n--XX--\r\n";
        // No cookie is sent, so that part is empty. The input length equals body.Length because
        // the body is plain ASCII.
        Helpers.Http(root + "/run.aspx", "POST", "multipart/form-data; boundary=XX", Encoding.ASCII.GetBytes(body));
        Assert.Equal("field|True|file||" + body.Length + "|" + port, seen);
    }

    [Fact]
    public void WebBindingMatchTreatsEmptyPartsAsWildcards()
    {
        WebBinding exact = new WebBinding("127.0.0.1", 80, "a");
        // An Any address, port 0 and a null host act as wildcards and match, while a default
        // WebBinding is expected not to match.
        Assert.True(exact.Match(new WebBinding(IPAddress.Any, 0, null)));
        Assert.True(exact.Match(new WebBinding("127.0.0.1", 80, "a")));
        Assert.False(exact.Match(new WebBinding("127.0.0.2", 80, "a")));
        Assert.False(exact.Match(new WebBinding("127.0.0.1", 81, "a")));
        Assert.False(exact.Match(new WebBinding("127.0.0.1", 80, "b")));
        Assert.False(exact.Match(new WebBinding()));
        // The prefix uses the host name rather than the address, and leaves out port 80.
        Assert.Equal("http://a:8080", new WebBinding("127.0.0.1", 8080, "a").GetUriPrefix());
        Assert.Equal("http://a", exact.GetUriPrefix());
        Assert.False(exact.Equals(null));
        Assert.False(exact.Equals("a"));
    }
}
