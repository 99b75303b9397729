// Stand-in for the VideoLibrary package, which no registry here serves: only the members that
// ytDownload calls. It reads videos over HTTP from the stand-in YouTube service at YOUTUBE_URL.
using System;
using System.Net.Http;
using System.Text.Json;

namespace VideoLibrary
{
    public class YouTube
    {
        public static YouTube Default { get; } = new YouTube();
        internal static readonly HttpClient Http = new HttpClient();
        static readonly JsonSerializerOptions options = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public YouTubeVideo GetVideo(string url)
        {
            var uri = new Uri(url);
            string id = System.Web.HttpUtility.ParseQueryString(uri.Query)["v"] ?? uri.Segments[^1];
            // When YOUTUBE_URL is unset this stub falls back to localhost:8000, and one JSON file
            // supplies all metadata, unlike VideoLibrary, which queries YouTube itself.
            string videoUrl = (Environment.GetEnvironmentVariable("YOUTUBE_URL") ?? "http://localhost:8000").TrimEnd('/') + "/" + id;
            string json = Http.GetStringAsync(videoUrl + ".json").Result;
            var video = JsonSerializer.Deserialize<YouTubeVideo>(json, options);
            video.Info = JsonSerializer.Deserialize<VideoInfo>(json, options);
            video.bytesUrl = videoUrl + ".mp4";
            return video;
        }
    }

    public class VideoInfo
    {
        public string Author { get; set; }
        public int? LengthSeconds { get; set; }
    }

    public class YouTubeVideo
    {
        internal string bytesUrl;
        public string Title { get; set; }
        public int Resolution { get; set; }
        public int Fps { get; set; }
        public VideoInfo Info { get; set; }
        public string FullName => Title + ".mp4";

        public byte[] GetBytes()
        {
            return YouTube.Http.GetByteArrayAsync(bytesUrl).Result;
        }
    }
}
