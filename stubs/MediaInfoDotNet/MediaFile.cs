// Stand-in for MediaInfoDotNet (wrapper of the native MediaInfo library, not served): the video streams' frame sizes are
// read with TagLibSharp; a file it can't read shows no video stream.
using System.Collections.Generic;
using TagLib;

namespace MediaInfoDotNet
{
    public class MediaFile
    {
        public MediaFile(string filePath)
        {
            FilePath = filePath;
            try
            {
                using (var file = File.Create(filePath))
                {
                    foreach (var codec in file.Properties.Codecs)
                    {
                        if (codec is IVideoCodec video)
                            Video.Add(new VideoStream { width = video.VideoWidth, height = video.VideoHeight });
                    }
                }
            }
            catch (UnsupportedFormatException)
            {
            }
            catch (CorruptFileException)
            {
            }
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
