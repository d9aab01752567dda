// Stand-in for FFME.Windows (a media player, not rebuilt): the element keeps source, playback state and position and raises
// the events its callers handle when those change; the library settings are only kept.
using System;
using System.Threading.Tasks;
using System.Windows;
using Unosquare.FFME.Common;

namespace Unosquare.FFME.Common
{
    public enum MediaPlaybackState { Manual, Play, Close, Pause, Stop }

    public class MediaStateChangedEventArgs : EventArgs
    {
        public MediaStateChangedEventArgs(MediaPlaybackState oldState, MediaPlaybackState newState)
        {
            OldMediaState = oldState;
            MediaState = newState;
        }

        public MediaPlaybackState OldMediaState { get; }
        public MediaPlaybackState MediaState { get; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(TimeSpan oldPosition, TimeSpan position)
        {
            OldPosition = oldPosition;
            Position = position;
        }

        public TimeSpan OldPosition { get; }
        public TimeSpan Position { get; }
    }
}

namespace Unosquare.FFME
{
    /// <summary>FFmpeg 加载的功能组合（MinimumFeatures：只加载播放需要的库）</summary>
    public static class FFmpegLoadMode
    {
        public const int MinimumFeatures = 1;
    }

    public static class Library
    {
        public static string FFmpegDirectory { get; set; }
        public static int FFmpegLoadModeFlags { get; set; }
        public static bool EnableWpfMultiThreadedVideo { get; set; }
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Loads nothing and returns true whatever FFmpegDirectory holds; the library loads the
        /// FFmpeg libraries from that folder.
        /// </summary>
        public static bool LoadFFmpeg() => IsInitialized = true;
    }

    public class MediaElement : FrameworkElement
    {
        private MediaPlaybackState _state = MediaPlaybackState.Close;
        private TimeSpan _position;

        public Uri Source { get; private set; }
        public MediaPlaybackState MediaState => _state;
        public TimeSpan Position => _position;

        public event EventHandler<MediaStateChangedEventArgs> MediaStateChanged;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler SeekingStarted;
        public event EventHandler SeekingEnded;
        public event EventHandler MediaReady;
        public event EventHandler MediaEnded;

        /// <summary>
        /// Reads nothing from the uri, always completes with true and raises MediaReady at once;
        /// the library's element opens and decodes the media and can fail.
        /// </summary>
        public Task<bool> Open(Uri uri)
        {
            Source = uri;
            SetPosition(TimeSpan.Zero);
            SetState(MediaPlaybackState.Manual);
            MediaReady?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }

        /// <summary>
        /// The state changes at once and Position stays where it is while playing, so MediaEnded is
        /// never raised here; the library's element decodes and moves Position as it plays.
        /// </summary>
        public Task<bool> Play() => Change(Source != null ? MediaPlaybackState.Play : _state);
        public Task<bool> Pause() => Change(Source != null ? MediaPlaybackState.Pause : _state);

        public Task<bool> Stop()
        {
            SetPosition(TimeSpan.Zero);
            return Change(MediaPlaybackState.Stop);
        }

        public Task<bool> Close()
        {
            Source = null;
            return Change(MediaPlaybackState.Close);
        }

        public Task<bool> Seek(TimeSpan position)
        {
            SeekingStarted?.Invoke(this, EventArgs.Empty);
            SetPosition(position);
            SeekingEnded?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }

        private Task<bool> Change(MediaPlaybackState state)
        {
            SetState(state);
            return Task.FromResult(true);
        }

        private void SetState(MediaPlaybackState state)
        {
            if (state == _state) return;
            var old = _state;
            _state = state;
            MediaStateChanged?.Invoke(this, new MediaStateChangedEventArgs(old, state));
        }

        private void SetPosition(TimeSpan position)
        {
            if (position == _position) return;
            var old = _position;
            _position = position;
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(old, position));
        }
    }
}
