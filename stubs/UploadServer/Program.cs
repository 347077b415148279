// A stand-in for the picture-upload server that SelectArea posts to, written from what SelectArea
// sends and reads. It answers POST /api/upload and /api/uploadAndPost, keeps each accepted image
// in memory and serves it back on GET at the mediaurl it returns; a posted message is printed.
// Usage: UploadServer PORT user:password [user:password ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace UploadServer
{
    static class Program
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + args[0] + "/";
            Dictionary<string, string> accounts = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                int colon = args[i].IndexOf(':');
                accounts[args[i].Substring(0, colon)] = args[i].Substring(colon + 1);
            }
            Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening at " + prefix);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                byte[] answer;
                if (context.Request.HttpMethod == "POST" && (path == "/api/upload" || path == "/api/uploadAndPost"))
                {
                    context.Response.ContentType = "text/xml";
                    answer = Encoding.UTF8.GetBytes(Upload(context.Request, accounts, images, prefix, path == "/api/uploadAndPost"));
                }
                else if (images.TryGetValue(path.Substring(1), out answer))
                {
                    context.Response.ContentType = "image/jpeg";
                }
                else
                {
                    context.Response.StatusCode = 404;
                    answer = new byte[0];
                }
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Reads the multipart body as SelectArea writes it: ISO-8859-1, lines ended by the
        /// client's Environment.NewLine, so the file bytes come back unchanged.
        /// </summary>
        static string Upload(HttpListenerRequest request, Dictionary<string, string> accounts, Dictionary<string, byte[]> images, string prefix, bool post)
        {
            string delimiter = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9);
            string body = new StreamReader(request.InputStream, Latin1).ReadToEnd();
            string newline = body.Substring(delimiter.Length).StartsWith("\r\n") ? "\r\n" : "\n";

            Dictionary<string, string> fields = new Dictionary<string, string>();
            string mediaType = "";
            foreach (string part in body.Split(new string[] { delimiter }, StringSplitOptions.None))
            {
                // Skips what precedes the first delimiter, the empty part and the closing "--".
                int headersEnd = part.IndexOf(newline + newline);
                if (!part.StartsWith(newline) || headersEnd < 0)
                {
                    continue;
                }
                string headers = part.Substring(0, headersEnd);
                string content = part.Substring(headersEnd + 2 * newline.Length);
                if (content.EndsWith(newline))
                {
                    content = content.Substring(0, content.Length - newline.Length);
                }
                string name = Regex.Match(headers, "\\bname=\"([^\"]*)\"").Groups[1].Value;
                fields[name] = content;
                if (name == "media")
                {
                    mediaType = Regex.Match(headers, "Content-Type: *(\\S*)", RegexOptions.IgnoreCase).Groups[1].Value;
                }
            }

            string username, password, media, message;
            fields.TryGetValue("username", out username);
            fields.TryGetValue("password", out password);
            if (username == null || !accounts.ContainsKey(username) || accounts[username] != password)
            {
                return Fail("1001", "Invalid username or password");
            }
            if (!fields.TryGetValue("media", out media) || media.Length == 0)
            {
                return Fail("1002", "Image not found");
            }
            if (!mediaType.StartsWith("image/"))
            {
                return Fail("1003", "Invalid image type");
            }
            if (media.Length > 4 * 1024 * 1024)
            {
                return Fail("1004", "Image larger than 4MB");
            }

            string id = (images.Count + 1).ToString();
            images[id] = Latin1.GetBytes(media);
            string url = prefix + id;
            if (post)
            {
                fields.TryGetValue("message", out message);
                Console.WriteLine(message + " " + url);
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<rsp status=\"ok\">\n <mediaurl>" + url + "</mediaurl>\n</rsp>";
        }

        /// <summary>
        /// A failure holds "fail" and the err code, and never the letters SelectArea reads as success.
        /// </summary>
        static string Fail(string code, string msg)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<rsp stat=\"fail\">\n <err code=\"" + code + "\" msg=\"" + msg + "\" />\n</rsp>";
        }
    }
}
