using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using SanguoSeason.GameManager;
using SeasonContracts;

namespace SanguoSeason.Tools
{
    /// <summary>
    /// The game's web site and its transport. A call posts the DataContract JSON of a record to
    /// WebSite + "/Season/" + the record's type name (a payload, when there is one, follows the
    /// JSON after a line break) and reads back the server's record. Files come from
    /// WebSite + "/Docs/...".
    /// </summary>
    public static class WebTools
    {
        /// <summary>
        /// $SANGUOSEASON_SERVER, else the server on this machine.
        /// </summary>
        public static string WebSite = ServerSetting();

        /// <summary>
        /// The web pages where silver is bought.
        /// </summary>
        public static string WebSiteView
        {
            get { return WebSite + "/View"; }
        }

        static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Fetches WebSite + serverPath into the user file localFile, then starts done. done also
        /// starts when the file could not be had, so that the caller's follow-up finds no file.
        /// </summary>
        public static void DownloadFile(string serverPath, string localFile, SeasonTask done)
        {
            try
            {
                byte[] bytes = Send(() => client.GetByteArrayAsync(WebSite + serverPath));
                SeasonBase.Current.SaveUserFile(localFile, bytes, done);
                return;
            }
            catch (Exception ex)
            {
                TakeWarnMsg("下载文件失败:" + serverPath, "DownloadFile:", ex);
            }
            if (done != null)
            {
                done.Start();
            }
        }

        /// <summary>
        /// Shows the warning on screen (CoreGame draws it for 20 seconds) and reports it.
        /// </summary>
        public static void TakeWarnMsg(string message, string where, Exception ex = null)
        {
            if (CoreGame.Current != null)
            {
                CoreGame.Current.warn = message;
                CoreGame.Current.lastWarnTime = DateTime.Now;
            }
            Report("Warn", where + message, ex);
        }

        /// <summary>
        /// Debug text in the corner of the screen.
        /// </summary>
        public static void PrintDebugView(string text)
        {
            if (CoreGame.Current != null)
            {
                CoreGame.Current.view = text;
            }
        }

        /// <summary>
        /// Posts request and returns the server's answer as responseType.
        /// </summary>
        internal static object Post(object request, Type responseType, string payload, string query)
        {
            string body = ToJson(request) + (string.IsNullOrEmpty(payload) ? "" : "\n" + payload);
            ByteArrayContent content = new ByteArrayContent(Encoding.UTF8.GetBytes(body));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            string url = WebSite + "/Season/" + request.GetType().Name + query;
            byte[] answer = Send(async () =>
            {
                using (HttpResponseMessage response = await client.PostAsync(url, content))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync();
                }
            });
            using (MemoryStream ms = new MemoryStream(answer))
            {
                return new DataContractJsonSerializer(responseType).ReadObject(ms);
            }
        }

        /// <summary>
        /// Writes an error or warning to the console and sends it to the server in the background.
        /// </summary>
        internal static void Report(string kind, string text, Exception ex)
        {
            Console.Error.WriteLine(kind + ": " + text + (ex != null ? " " + ex : ""));
            Task.Run(() =>
            {
                try
                {
                    Post(new Record()
                    {
                        ResultStatus = kind,
                        ResultDetail = text,
                        ErrorMsg = ex != null ? ex.ToString() : "",
                        CreateTime = DateTime.Now,
                        UserIdentity = SeasonTools.GetUserIdentity()
                    }, typeof(Record), null, null);
                }
                catch (Exception)
                {
                }
            });
        }

        static byte[] Send(Func<Task<byte[]>> call)
        {
            try
            {
                return call().GetAwaiter().GetResult();
            }
            catch (TaskCanceledException ex)
            {
                throw new TimeoutException("The request timed out", ex);
            }
        }

        static string ServerSetting()
        {
            string server = Environment.GetEnvironmentVariable("SANGUOSEASON_SERVER");
            return string.IsNullOrWhiteSpace(server) ? "http://127.0.0.1:8808" : server.Trim().TrimEnd('/');
        }

        static string ToJson(object value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(ms, value);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
