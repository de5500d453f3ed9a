// Stands in for Microsoft.AppCenter.Crashes: App Center is an outside service, so what would be sent is printed instead.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Here appSecret is ignored and only the service names are printed, whereas the real
        /// AppCenter.Start configures the SDK with that secret and starts the services.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
            => Console.WriteLine($"[app center] started: {string.Join(", ", services.Select(s => s.Name))}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public byte[] Data { get; private set; }

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string filename, string contentType)
            => new ErrorAttachmentLog { Data = data, FileName = filename, ContentType = contentType };
    }

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            Console.WriteLine($"[app center] error {exception.GetType().Name}: {exception.Message}");
            foreach (var p in properties ?? new Dictionary<string, string>()) Console.WriteLine($"[app center]   {p.Key} = {p.Value}");
            foreach (var a in attachments ?? new ErrorAttachmentLog[0]) Console.WriteLine($"[app center]   attachment {a.FileName} ({a.ContentType}, {a.Data?.Length ?? 0} bytes)");
        }
    }
}
