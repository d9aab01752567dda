/*
 * Pairs requests sent over an UploadMessageTransfer with their JavaScript callbacks. Each outgoing
 * message gets a new sequence number, and its callback is stored under that number. A reply
 * carrying a positive Seq completes and removes that callback; messages with no Seq go out to
 * ReceiveParam subscribers instead. Callbacks that get no reply are dropped by a scheduled job
 * after ten minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CefSharp;
using Common.CommonLibrary.Extensions;
using Common.Log;
using FluentScheduler;
using MicroLecturerLive.Models.LikeLiveUpload;
using LikeLiveFileUpload.Model;
using MicroLecturerLive.ViewModel.Upload;

namespace MicroLecturerLive.View.Upload
{
    public class LikeLiveFileUploadHelper
    {
        private readonly UploadMessageTransfer _transfer = null;

        public LikeLiveFileUploadHelper(UploadMessageTransfer transfer)
        {
            _transfer = transfer;
            _transfer.ReceiveParam += TransferOnReceiveParam;
        }


        private void TransferOnReceiveParam(LikeLiveTransferParam param)
        {
            // A positive Seq marks a reply to one of our own requests; zero or less marks a
            // message pushed without a request.
            if (param.Seq > 0)
            {
                // TryRemove makes each callback run at most once; a reply arriving after the
                // ten-minute expiry finds nothing and is ignored.
                if (_dict.TryRemove(param.Seq, out var callback))
                {
                    callback.ExecuteAsync(param.NotifyStr).ContinueWith(t => callback.Dispose());
                }
            }
            else
            {
                ReceiveParam?.Invoke(param);
            }
        }

        public event Action<LikeLiveTransferParam> ReceiveParam;

        private readonly ConcurrentDictionary<long, IJavascriptCallback> _dict =
            new ConcurrentDictionary<long, IJavascriptCallback>();

        private long _seq = 0;


        public void SendMessage(LikeLiveTransferParam param, IJavascriptCallback callback)
        {
            // Interlocked keeps numbers unique across threads, and the first one is 1, so 0 never
            // names a request.
            var seq = System.Threading.Interlocked.Increment(ref _seq);
            if (callback != null)
            {
                _dict.TryAdd(seq, callback);
                // FluentScheduler runs this once, ten minutes later, so a request that never gets
                // a reply does not keep its callback forever.
                JobManager.AddJob(() =>
                    {
                        if (_dict.TryRemove(seq, out var expired)) expired.Dispose();
                    },
                    s => { s.ToRunOnceIn(10).Minutes(); });
            }

            // The sequence is stamped even without a callback, so the other side always receives a
            // number.
            param.Seq = seq;


            var content = param.JsonSerializeObject();
            _transfer.SendMessage(content);
        }
    }
}
