// Part of the stand-in for the cloud servers: the content manager (/cmportal/api/v2/applica.php?fun=...). Its packages
// are the folders of CloudSettings.PackagesDirectory: packet.json holds a package's fields as the packet list gives
// them (packet_revision_id, revision_code, oem, proj, version, machine, environment, description, tenant,
// is_linked_content, linked_revision_code, ...), with "format" (zip, tar or lzma) and "files" (path -> tags, keywords);
// files/ holds its content, the first folder of a path being the file's category. Extra files live in
// CloudSettings.ExtraDirectory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SharpCompress.Compressors.LZMA;

namespace Cloud
{
    /// <summary>The content manager's API over its folders.</summary>
    public class ContentManager
    {
        public const string ApiPath = "/cmportal/api/v2/applica.php";

        private readonly CloudSettings settings;
        private readonly ConcurrentDictionary<string, PreparedPacket> prepared = new ConcurrentDictionary<string, PreparedPacket>();

        public ContentManager(CloudSettings settings)
        {
            this.settings = settings;
        }

        public void Map(WebApplication app)
        {
            // A delegate taking the HttpContext binds as a RequestDelegate, which drops a returned IResult: it is run here.
            app.MapMethods(ApiPath, new[] { "GET", "POST" }, async context => await (await Handle(context)).ExecuteAsync(context));
        }

        private async Task<IResult> Handle(HttpContext context)
        {
            HttpRequest request = context.Request;
            string function = request.Query["fun"];
            string refused = CloudAuth.CheckAppCookie(request, function, settings) ?? CloudAuth.CheckBearer(request);
            if (refused != null)
                return Results.Json(new { error = refused }, statusCode: StatusCodes.Status401Unauthorized);

            switch (function)
            {
                case "get_packet_list": return ListPackets(request);
                case "prepare_packet": return PreparePacket(request);
                case "get_packet_files_info": return FilesInfo(request);
                case "download_packet": return Download(request);
                case "extra_upload": return await ExtraUpload(request);
                case "extra_download": return ExtraDownload(request);
                default: return Results.Json(new { error = "unknown function" }, statusCode: StatusCodes.Status400BadRequest);
            }
        }

        private IResult ListPackets(HttpRequest request)
        {
            string machine = request.Query["machine"].ToString();
            string environment = request.Query["environment"].ToString();
            var list = Packages().Where(p =>
                    Field(p.Fields, "oem").Equals(request.Query["oem"].ToString(), StringComparison.OrdinalIgnoreCase)
                    && Field(p.Fields, "proj").Equals(request.Query["proj"].ToString(), StringComparison.OrdinalIgnoreCase)
                    && Field(p.Fields, "version") == request.Query["version"].ToString()
                    && Field(p.Fields, "machine") == machine
                    && (Field(p.Fields, "environment") is var env && (env == "" ? "PROD" : env) == environment))
                .Select(p =>
                {
                    JsonObject fields = (JsonObject)p.Fields.DeepClone();
                    fields.Remove("format");
                    fields.Remove("files");
                    return fields;
                })
                .ToArray();
            return Results.Content(new JsonArray(list).ToJsonString(), "application/json");
        }

        private IResult PreparePacket(HttpRequest request)
        {
            Package package = Find(request);
            if (package == null)
                return Results.Json(new { error = "unknown packet" }, statusCode: StatusCodes.Status404NotFound);

            string id = Guid.NewGuid().ToString("N");
            List<(string path, string category, string tags, string keywords)> files = Select(package, request);
            string format = Field(package.Fields, "format") is var f && f != "" ? f : "zip";
            var packet = new PreparedPacket { Format = format, ReadyAt = DateTime.UtcNow.AddSeconds(settings.PrepareDelay) };
            packet.Content = Task.Run(() => Pack(package, files, format));
            prepared[id] = packet;
            return Results.Json(new { packet_download_id = id, delay_time = settings.PrepareDelay });
        }

        private IResult FilesInfo(HttpRequest request)
        {
            Package package = Find(request);
            if (package == null)
                return Results.Json(new { error = "unknown packet" }, statusCode: StatusCodes.Status404NotFound);
            var list = Select(package, request).Select(file => new { packet_path = file.path, tags = file.tags, keywords = file.keywords, category = file.category });
            return Results.Json(new { file_list_info = list });
        }

        private IResult Download(HttpRequest request)
        {
            if (!prepared.TryGetValue(request.Query["packet_download_id"].ToString(), out PreparedPacket packet))
                return Results.Json(new { error = "unknown download" }, statusCode: StatusCodes.Status404NotFound);
            if (!packet.Content.IsCompleted || DateTime.UtcNow < packet.ReadyAt)
            {
                int wait = Math.Max(1, (int)Math.Ceiling((packet.ReadyAt - DateTime.UtcNow).TotalSeconds));
                return Results.Json(new { error = "not ready", delay_time = wait });
            }
            // A byte array result carries its Content-Length.
            return Results.Bytes(packet.Content.Result, "application/" + packet.Format);
        }

        private async Task<IResult> ExtraUpload(HttpRequest request)
        {
            string path = CloudSettings.Inside(settings.ExtraDirectory, request.Query["path"]);
            if (path == null)
                return Results.Json(new { error = "invalid path" }, statusCode: StatusCodes.Status400BadRequest);
            if (File.Exists(path) && request.Query["overwrite"] != "1")
                return Results.Json(new { error = "the file exists" });
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temporary = path + ".part";
            using (FileStream file = File.Create(temporary))
                await request.Body.CopyToAsync(file);
            File.Move(temporary, path, true);
            return Results.Json(new { success = "stored " + request.Query["path"] });
        }

        private IResult ExtraDownload(HttpRequest request)
        {
            string path = CloudSettings.Inside(settings.ExtraDirectory, request.Query["path"]);
            if (path == null || !File.Exists(path))
                return Results.Json(new { error = "not found" }, statusCode: StatusCodes.Status404NotFound);
            return Results.Bytes(File.ReadAllBytes(path), "application/octet-stream");
        }

        private class Package
        {
            public string Folder;
            public JsonObject Fields;
        }

        private class PreparedPacket
        {
            public string Format;
            public DateTime ReadyAt;
            public Task<byte[]> Content;
        }

        private IEnumerable<Package> Packages()
        {
            if (!Directory.Exists(settings.PackagesDirectory))
                yield break;
            foreach (string folder in Directory.GetDirectories(settings.PackagesDirectory).OrderBy(d => d, StringComparer.Ordinal))
            {
                string file = Path.Combine(folder, "packet.json");
                if (File.Exists(file) && JsonNode.Parse(File.ReadAllText(file)) is JsonObject fields)
                    yield return new Package { Folder = folder, Fields = fields };
            }
        }

        private Package Find(HttpRequest request) =>
            Packages().FirstOrDefault(p => Field(p.Fields, "packet_revision_id") == request.Query["packet_revision_id"].ToString());

        private static string Field(JsonObject fields, string name) =>
            fields.TryGetPropertyValue(name, out JsonNode value) && value != null
                ? (value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString())
                : "";

        /// <summary>
        /// The files of <paramref name="package"/> in the categories asked (all, when none is asked) whose tags are among
        /// those asked (a file without tags always).
        /// </summary>
        private static List<(string path, string category, string tags, string keywords)> Select(Package package, HttpRequest request)
        {
            string[] categories = request.Query["categories"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
            string[] tags = request.Query["tags"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
            string root = Path.Combine(package.Folder, "files");
            var described = package.Fields["files"] as JsonObject;
            var result = new List<(string, string, string, string)>();
            if (!Directory.Exists(root))
                return result;
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string path = Path.GetRelativePath(root, file).Replace('\\', '/');
                string category = path.Contains('/') ? path.Substring(0, path.IndexOf('/')) : "";
                var description = described?[path] as JsonObject;
                string fileTags = description != null ? Field(description, "tags") : "";
                string keywords = description != null ? Field(description, "keywords") : "";
                if (categories.Length > 0 && !categories.Contains(category))
                    continue;
                if (fileTags != "" && !fileTags.Split(',', StringSplitOptions.RemoveEmptyEntries).Any(tags.Contains))
                    continue;
                result.Add((path, category, fileTags, keywords));
            }
            return result;
        }

        /// <summary>The selected files of the package as an archive in <paramref name="format"/>.</summary>
        private static byte[] Pack(Package package, List<(string path, string category, string tags, string keywords)> files, string format)
        {
            string root = Path.Combine(package.Folder, "files");
            var output = new MemoryStream();
            if (format == "zip")
            {
                using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
                    foreach (var file in files)
                        zip.CreateEntryFromFile(Path.Combine(root, file.path), file.path);
                return output.ToArray();
            }

            var tar = new MemoryStream();
            using (var writer = new TarWriter(tar, TarEntryFormat.Ustar, true))
                foreach (var file in files)
                    writer.WriteEntry(Path.Combine(root, file.path), file.path);
            if (format == "tar")
                return tar.ToArray();
            if (format != "lzma")
                throw new InvalidDataException("unknown package format " + format);

            // .lzma ("LZMA alone"): the 5 property bytes, the 64-bit little-endian size, then the data.
            var properties = new LzmaEncoderProperties();
            using (var encoder = new LzmaStream(properties, false, output))
            {
                output.Write(encoder.Properties, 0, encoder.Properties.Length);
                output.Write(BitConverter.GetBytes(tar.Length), 0, 8);
                tar.Position = 0;
                tar.CopyTo(encoder);
            }
            return output.ToArray();
        }
    }
}
