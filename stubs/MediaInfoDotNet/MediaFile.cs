// Stand-in for MediaInfoDotNet: the native MediaInfo reader can't be had here, so a file shows no video streams.
using System.Collections.Generic;

namespace MediaInfoDotNet
{
    public class MediaFile
    {
        public MediaFile(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public List<VideoStream> Video { get; } = new List<VideoStream>();
    }

    public class VideoStream
    {
        public int width { get; set; }

        public int height { get; set; }
    }
}
