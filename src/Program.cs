/*
 * A console program that fetches a YouTube video through VideoLibrary and saves it under the
 * user's Videos folder. Main prints the settings and hands the arguments to GetVideoUrl, which
 * chooses batch mode (first argument) or prompts for a URL. GetVideoDetails looks the video up and
 * asks for confirmation, and DownloadVideo writes the bytes to disk. Rounds repeat by calling
 * GetVideoUrl again rather than looping. The static batchMode flag, set in GetVideoUrl, decides
 * whether each ending returns to the prompt or ends the process.
 */
using System;

namespace ytDownload
{
    class Program
    {
        /// <summary>
        /// Must be assigned before GetVideoUrl runs, because that method reads its Length; Main
        /// sets it first.
        /// </summary>
        public static string[] batchCommandlineArguments;

        public static VideoLibrary.YouTube ytdl = VideoLibrary.YouTube.Default;
        /// <summary>
        /// SpecialFolderOption.Create makes the Videos folder if it is missing. The
        /// "/YoutubeDownload" subfolder itself is created later in DownloadVideo.
        /// </summary>
        public static String defaultDownloadPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos, Environment.SpecialFolderOption.Create) + "/YoutubeDownload";
        public static String divider = "/-----------------------------------------------------------------";
        /// <summary>
        /// True only while handling a command-line URL. Failures then exit with code 1 and
        /// successes or declines exit with 0, instead of prompting again.
        /// </summary>
        public static bool batchMode = false;
        static void Main(string[] args)
        {
            Console.WriteLine("Getting Configuration...");
            Console.Title = "Youtube Download";
            ShowInfo();

            batchCommandlineArguments = args;
            GetVideoUrl();
        }

        public static void ShowInfo()
        {
            Console.WriteLine("Default Download Location: " + defaultDownloadPath);
            Console.WriteLine("Made by: meldatix" +
                "\nContact: meldatix#0000 (Discord) for any questions or bugs" +
                "\n" + divider);
        }

        public static void GetVideoUrl()
        {
            // Only the first argument is used and any others are ignored. Batch mode still reads
            // the confirmation and the format from the console.
            if (batchCommandlineArguments.Length >= 1)
            {
                batchMode = true;
                GetVideoDetails(batchCommandlineArguments[0]);
                return;
            }
            batchMode = false;
            Console.WriteLine("Enter video URL:         (You can type -help to see list of commands)");
            // ReadLine returns null when input has ended, so this is treated as "-exit" and ends
            // the program.
            String userInput = Console.ReadLine() ?? "-exit";
            // A dash word that matches no case falls out of the switch and is passed on as a URL
            // below.
            if (userInput.StartsWith("-"))
            {
                switch (userInput)
                {
                    case "-help":
                        Console.WriteLine("-help: Shows this list of commands" +
                            "\n-info: Shows the download location and who made the program" +
                            "\n-exit: Exits the program");
                        GetVideoUrl();
                        return;

                    case "-exit":
                        Environment.Exit(0);
                        break;

                    case "-info":
                        ShowInfo();
                        GetVideoUrl();
                        return;
                }
            }
            GetVideoDetails(userInput);
        }

        public static void GetVideoDetails(String url)
        {
            Console.WriteLine("Getting video details for: " + url + "...");


            VideoLibrary.YouTubeVideo video;
            try
            {
                // Any exception from GetVideo, such as a malformed URL or a network error, is
                // reported as "not found".
                video = ytdl.GetVideo(url);
            }
            catch (Exception e)
            {
                Console.WriteLine("VIDEO NOT FOUND: " + e.Message +
                    "\n" + divider);
                if (batchMode)
                {
                    Environment.Exit(1);
                }
                GetVideoUrl();
                return;
            }
            // LengthSeconds is nullable; a missing length (a live stream) shows as 00:00:00. Example:
            // 3725 seconds prints as 01:02:05.
            var time = TimeSpan.FromSeconds(video.Info.LengthSeconds ?? 0);

            Console.WriteLine("VIDEO FOUND" +
                "\n" + divider);

            Console.WriteLine("Title: " + video.Title);
            Console.WriteLine("Channel: " + video.Info.Author);
            Console.WriteLine("Duration: " + time.ToString(@"hh\:mm\:ss"));
            Console.WriteLine("Resolution: " + video.Resolution.ToString() + " " + video.Fps.ToString() + " FPS");
            Console.WriteLine("Filename: " + video.FullName);

            Console.WriteLine(divider +
                "\nDOWNLOAD? (Y/N)");

            String answer = Console.ReadLine();
            // "y" or "Y" confirms. Anything else counts as no.
            if (answer?.Trim().ToLower() == "y")
            {
                DownloadVideo(video);
            }
            else
            {
                if (batchMode)
                {
                    Environment.Exit(0);
                }else
                {
                    Console.WriteLine(divider +
                        "\nDOWNLOAD ABORTED" +
                        "\n\n\n");
                    GetVideoUrl();
                }
                
            }
        }


        public static void DownloadVideo(VideoLibrary.YouTubeVideo video)
        {
            Console.WriteLine("Select format to download video in: mp3, mp4 (default)");
            string format = Console.ReadLine();
            string filename = ToFileName(video.Title);
            // An answer matching no case adds no extension. In every case the file holds the same
            // GetBytes result, and only the name's ending differs.
            switch (format?.Trim().ToLower())
            {
                case "mp3":
                    filename += ".mp3";
                    break;

                case "mp4":
                    filename += ".mp4";
                    break;

                case "":
                    filename += ".mp4";
                    break;

            }
            Console.WriteLine("Downloading Video... (This can take few moments depending on lenght of the video)");
            // The whole video is held in memory before anything is written.
            byte[] downloaded = video.GetBytes();
            Console.WriteLine("Saving video as: " + defaultDownloadPath + "/" + filename);
            if (!System.IO.Directory.Exists(defaultDownloadPath))
            {
                System.IO.Directory.CreateDirectory(defaultDownloadPath);
            }
            // WriteAllBytes replaces an existing file of the same name, so downloading the same
            // title twice overwrites the first file.
            System.IO.File.WriteAllBytes(defaultDownloadPath + "/" + filename, downloaded);
            Console.WriteLine("Done!" +
                "\n\n\n" + divider);

            if (batchMode)
            {
                Environment.Exit(0);
                return;
            }
            GetVideoUrl();
        }

        /// <summary>
        /// Replaces every character the OS forbids in file names, plus both slashes, with '_'. A
        /// null title gives an empty name. Example: on Linux, "AC/DC" becomes "AC_DC".
        /// </summary>
        private static string ToFileName(string title)
        {
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            char[] chars = (title ?? "").ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == '/' || chars[i] == '\\')
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

    }
}
