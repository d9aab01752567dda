/*
 * Detects two-finger gestures on one or more InkCanvases and reports them through
 * TwoFingerStatusChanged. The touch handlers only enqueue events. One polling loop, started for
 * the first loaded canvas, takes them off the queue, keeps a set of active touches by id and runs
 * a state machine that goes Up, then Down, then Move, then back to Up. Two touches pressed less
 * than 1000 ms apart and held more than 500 ms after the later press raise TwoFingleDown. After
 * that, moves with all points are reported at most every 50 ms, and TowFingleUp is raised once no
 * touch remains. Touches silent for over 400 ms get a synthetic Up. The loop stops when the first
 * canvas's window closes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.CommonLibrary.Extensions;
using DoubleScreenTransferModel;

namespace SolreVia.Common.MultiTouch
{
    //因此，从双指按下到双指起了，把所有的事件都放入队列中，然后开始滑动时，推一组事件出来（根据模式，转换对应的事件）。
    //解决应用经常获取不接事件问题：将touch事件放入队列，延时处理，此时再去获取touch接收情况
    public class TwoFingerEraseHelper
    {
        public enum TouchType
        {
            Down,
            Move,
            Up
        }

        /// <summary>
        /// Equality and hash use TouchId alone, so the set holds one entry per touch, and Move or
        /// Up events carrying just an id find the entry made by Down.
        /// </summary>
        private class TouchEventInfo
        {
            public TouchType TouchType { get; set; }
            public int TouchId { get; set; }
            public Point Point { get; set; }
            /// <summary>
            /// Set only on Down events; moves update LastEventTime and Point but never DownTime.
            /// </summary>
            public int DownTime { get; set; }
            public int LastEventTime { get; set; }

            public override int GetHashCode()
            {
                return TouchId;
            }

            public override bool Equals(object obj)
            {
                return this.TouchId == ((TouchEventInfo)obj).TouchId;
            }
        }
        public Action<MultiTouchInfo, DoubleScreenTransferModel.MessageType, Point[]> TwoFingerStatusChanged { get; set; }

        /// <summary>
        /// Filled by the touch handlers and by CorrectUpStatus, and drained only by the StartCheck
        /// loop.
        /// </summary>
        private readonly ConcurrentQueue<TouchEventInfo> _queue = new ConcurrentQueue<TouchEventInfo>();
        /// <summary>
        /// Touches currently down, keyed by id; read and changed only from within the StartCheck
        /// loop.
        /// </summary>
        private readonly HashSet<TouchEventInfo> _dict = new HashSet<TouchEventInfo>();
        /// <summary>
        /// Gesture state: Up means idle, Down means two fingers are waiting for the hold time, and
        /// Move means the gesture has been reported and moves are being sent.
        /// </summary>
        private TouchType _twoFingerType = TouchType.Up;
        private readonly MultiTouchInfo _touchInfo;
        /// <summary>
        /// Cleared when the window closes, which ends the loop after its current iteration.
        /// </summary>
        private bool _isCheck = true;
        /// <summary>
        /// Ensures a single loop and a single Closed subscription, taken from the window of the
        /// first canvas that loads.
        /// </summary>
        private bool _isCreateTask = false;
        private int _lastMoveTime;
        /// <summary>
        /// Canvases that are already loaded are hooked now; the rest are hooked when their Loaded
        /// event fires.
        /// </summary>
        public TwoFingerEraseHelper(MultiTouchInfo touchInfo, params InkCanvas[] inks)
        {
            _touchInfo = touchInfo;
            foreach (var ink in inks)
            {
                if (ink.IsLoaded)
                {
                    InkOnLoaded(ink);
                }
                else
                {
                    ink.Loaded += (s, args) => InkOnLoaded(ink);
                }
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            _isCheck = false;
        }

        private void InkOnLoaded(InkCanvas ink)
        {
            ink.PreviewTouchDown += InkOnPreviewTouchDown;
            ink.PreviewTouchUp += InkOnPreviewTouchUp;
            ink.PreviewTouchMove += InkOnPreviewTouchMove;
            CreateTask(ink);
        }

        private void InkOnPreviewTouchMove(object sender, TouchEventArgs e)
        {
            var element = (InkCanvas)sender;
            // The position is relative to the canvas that raised the event.
            var point = e.TouchDevice.GetTouchPoint(element).Position;

            _queue.Enqueue(new TouchEventInfo
            {
                TouchId = e.TouchDevice.Id,
                TouchType = TouchType.Move,
                Point = point,
                LastEventTime = Environment.TickCount
            });
        }

        private void InkOnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            // An Up needs only the id, because removal from the set matches on TouchId.
            _queue.Enqueue(new TouchEventInfo
            {
                TouchId = e.TouchDevice.Id,
                TouchType = TouchType.Up
            });
        }

        private void InkOnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            var time = Environment.TickCount;
            var element = (InkCanvas)sender;
            var point = e.TouchDevice.GetTouchPoint(element).Position;
            _queue.Enqueue(new TouchEventInfo
            {
                TouchId = e.TouchDevice.Id,
                TouchType = TouchType.Down,
                Point = point,
                DownTime = time,
                LastEventTime = time
            });
        }

        private void CreateTask(InkCanvas ink)
        {
            if (_isCreateTask)
            {
                return;
            }

            _isCreateTask = true;

            var win = Window.GetWindow(ink);
            win.Closed += OnClosed;
            // Starts the polling loop, which keeps running until _isCheck is cleared.
            this.StartCheck();
        }


        /// <summary>
        /// Each iteration handles one queued event, or waits about 1 ms when the queue is empty.
        /// After an exception is logged, the loop restarts itself while _isCheck is still set.
        /// </summary>
        private async Task StartCheck()
        {
            try
            {
                int count = 0;
                while (_isCheck)
                {
                    if (_queue.TryDequeue(out var info))
                    {
                        CalcTouchEventInfo(info);
                        CheckTwoFinger();
                    }
                    else
                    {
                        await Task.Delay(1);
                    }

                    // The counter rises on every iteration, idle or not, so stale touches are
                    // checked after more than 400 iterations rather than after a fixed time.
                    count++;
                    if (count > 400)
                    {
                        CorrectUpStatus();
                        count = 0;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }

            if (_isCheck)
            {
                await StartCheck();
            }

        }

        /// <summary>
        /// A Down for an id already in the set is ignored by HashSet.Add, so the first entry stays.
        /// An Up for a missing id is a no-op, and a Move for an unknown id is dropped.
        /// </summary>
        private void CalcTouchEventInfo(TouchEventInfo info)
        {
            switch (info.TouchType)
            {
                case TouchType.Down:
                    _dict.Add(info);
                    break;
                case TouchType.Up:
                    _dict.Remove(info);
                    break;
                case TouchType.Move:
                    if (_dict.TryGetValue(info, out var pointInfo))
                    {
                        pointInfo.Point = info.Point;
                        pointInfo.LastEventTime = info.LastEventTime;
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Stale touches leave through the normal path: a synthetic Up is queued and later removes
        /// them. A touch may get several Ups before they are processed; the extra ones do nothing.
        /// </summary>
        private void CorrectUpStatus()
        {
            if (!_dict.Any())
            {
                return;
            }


            var time = Environment.TickCount;
            foreach (var pair in _dict)
            {
                // Example: last event at tick 10000 and now 10401 gives 10400 < 10401, so an Up is
                // queued.
                if (pair.LastEventTime + 400 < time)
                {
                    _queue.Enqueue(new TouchEventInfo
                    {
                        TouchId = pair.TouchId,
                        TouchType = TouchType.Up,
                        LastEventTime = time
                    });
                }
            }
        }

        /// <summary>
        /// Runs only after a dequeued event, so time-based changes happen on the first event after
        /// the threshold.
        /// </summary>
        private void CheckTwoFinger()
        {
            switch (_twoFingerType)
            {
                case TouchType.Down:
                    if (this.GetIsValidTwoFingerDown())
                    {
                        // Example: presses at ticks 2000 and 2300 give a latest press of 2300, so
                        // TwoFingleDown waits until the tick passes 2800.
                        if (_dict.Max(m => m.DownTime) + 500 < Environment.TickCount)
                        {
                            _twoFingerType = TouchType.Move;
                            TwoFingerStatusChanged?.Invoke(_touchInfo, MessageType.TwoFingleDown, null);
                        }
                    }
                    else
                    {
                        // Losing or adding a finger before the hold time resets to Up without any
                        // notification.
                        _twoFingerType = TouchType.Up;
                    }
                    break;
                case TouchType.Move:
                    // Once moving, the gesture continues while any touch remains, even one or
                    // three.
                    if (_dict.Any())
                    {
                        //这里投送时需要避免重复投送
                        if (GetCanMoveEvent())
                        {
                            TwoFingerStatusChanged?.Invoke(_touchInfo, MessageType.TowFingleMove, _dict.Select(m => m.Point).ToArray());
                        }
                    }
                    else
                    {
                        _twoFingerType = TouchType.Up;
                        TwoFingerStatusChanged?.Invoke(_touchInfo, MessageType.TowFingleUp, null);
                    }
                    break;
                case TouchType.Up:
                    if (this.GetIsValidTwoFingerDown())
                    {
                        _twoFingerType = TouchType.Down;
                    }
                    break;
            }


        }

        /// <summary>
        /// Example: last report at tick 1000; a move at 1040 is skipped and one at 1060 is sent and
        /// becomes the new reference.
        /// </summary>
        private bool GetCanMoveEvent()
        {
            var time = Environment.TickCount;
            if (Math.Abs(time - _lastMoveTime) > 50)
            {
                _lastMoveTime = time;
                return true;
            }

            return false;
        }

        private bool GetIsValidTwoFingerDown()
        {
            if (_dict.Count != 2)
            {
                return false;
            }

            // With exactly two entries, First and Last are the two touches; Math.Abs makes their
            // order irrelevant.
            var firstPointInfo = _dict.First();
            var lastPointInfo = _dict.Last();
            return Math.Abs(lastPointInfo.DownTime - firstPointInfo.DownTime) < 1000;
        }
    }
}
