// Stand-in for FluentScheduler (package not served): named jobs run once after a delay or now and then at an interval, on thread-pool timers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace FluentScheduler
{
    public static class JobManager
    {
        private static readonly object Lock = new object();
        private static readonly List<Schedule> Schedules = new List<Schedule>();

        public static void AddJob(Action job, Action<Schedule> schedule)
        {
            var s = new Schedule(job);
            schedule(s);
            lock (Lock)
            {
                Schedules.Add(s);
            }
            s.Start();
        }

        public static void RemoveJob(string name)
        {
            lock (Lock)
            {
                foreach (var s in Schedules.FindAll(m => m.Name == name))
                {
                    s.Stop();
                    Schedules.Remove(s);
                }
            }
        }

        internal static void Remove(Schedule schedule)
        {
            lock (Lock)
            {
                Schedules.Remove(schedule);
            }
        }
    }

    public class Schedule
    {
        private readonly Action _job;
        private Timer _timer;
        internal string Name { get; private set; }
        internal TimeSpan Delay { get; set; }
        internal TimeSpan? Interval { get; set; }

        internal Schedule(Action job)
        {
            _job = job;
        }

        public Schedule WithName(string name)
        {
            Name = name;
            return this;
        }

        public TimeUnit ToRunOnceIn(int interval) => new TimeUnit(this, interval, false);

        public Schedule ToRunNow()
        {
            Delay = TimeSpan.Zero;
            return this;
        }

        public TimeUnit AndEvery(int interval) => new TimeUnit(this, interval, true);

        internal void Start()
        {
            _timer = new Timer(_ => Run(), null, Delay, Interval ?? Timeout.InfiniteTimeSpan);
        }

        private void Run()
        {
            if (Interval == null)
            {
                JobManager.Remove(this);
            }
            // The job's exceptions are not caught here, whereas FluentScheduler catches them and
            // raises JobManager.JobException.
            _job();
        }

        internal void Stop() => _timer?.Dispose();
    }

    public class TimeUnit
    {
        private readonly Schedule _schedule;
        private readonly int _value;
        private readonly bool _isInterval;

        internal TimeUnit(Schedule schedule, int value, bool isInterval)
        {
            _schedule = schedule;
            _value = value;
            _isInterval = isInterval;
        }

        /// <summary>
        /// Only milliseconds and minutes are offered here; FluentScheduler's TimeUnit also has
        /// seconds, hours, days and longer units.
        /// </summary>
        public void Milliseconds() => Set(TimeSpan.FromMilliseconds(_value));

        public void Minutes() => Set(TimeSpan.FromMinutes(_value));

        private void Set(TimeSpan span)
        {
            if (_isInterval)
                _schedule.Interval = span;
            else
                _schedule.Delay = span;
        }
    }
}
