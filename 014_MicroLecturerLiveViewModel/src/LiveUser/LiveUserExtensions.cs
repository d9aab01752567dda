/*
 * Translates the live group's custom fields into speaker-slot state and back, and builds the
 * control messages and job names used around speaking. GetCustomInfo reads the three slots
 * "TRTCMain", "TRTCTwo" and "TRTCThree", plus the hand-raise and message-ban flags, from a
 * GroupDetailInfo into a LiveGroupCustomInfo. Its SpeakDict maps each slot key to a SpeakInfo, and
 * a null value means the slot is empty. CanAddSpeaker and AddSpeaker fill the first empty slot and
 * return the key and the encoded string to write back to the group. Each slot is encoded as
 * "id_mic_camera", with 3 for open and 0 for closed, or as "#" when empty, and
 * GetSpeakCustomString and GetSpeakInfo convert between the two forms.
 */
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using System.Collections.Generic;
using System.Linq;
using Common.IM.TIMEntity.Group;
using Common.IM.TIMEntity.UserProfile;
using Common.CommonLibrary.Extensions;

namespace MicroLecturerLive.ViewModel.LiveUser
{
    internal static class LiveUserExtensions
    {
        /// <summary>
        /// The two flag pairs use opposite encodings: for messages "1" means forbidden, while for
        /// speak applications "1" means allowed.
        /// </summary>
        private const string AllowSendMessage="0";
        private const string NotAllowSendMessage="1";
        private const string AllowApplySpeak="1";
        private const string NotAllowApplySpeak="0";
        /// <summary>
        /// Marks an empty speaker slot; CheckSpeakStrIsNull treats it the same as a null or empty
        /// value.
        /// </summary>
        private const string NullSpeakerStr="#";
        /// <summary>
        /// The presenter slot is always created, even when its field is missing or "#", and is
        /// stamped with presenterId and IsPresenter. The other two slots stay null when empty so
        /// CanAddSpeaker can find them. A missing CustomInfos list gives null for every lookup,
        /// which leaves both flags true.
        /// </summary>
        public static LiveGroupCustomInfo GetCustomInfo(this GroupDetailInfo groupDetailInfo,string presenterId)
        {
            var customInfo = new LiveGroupCustomInfo(){SpeakDict = new Dictionary<string, SpeakInfo>()};
            //发言人
            var speakInfo = GetSpeakInfo("TRTCMain", groupDetailInfo,true);
            speakInfo.IsPresenter = true;
            speakInfo.Id = presenterId;
            // CustomKey is "TRTCMain" here, set by GetSpeakInfo, so this matches the literal keys
            // used for the other slots.
            customInfo.SpeakDict[speakInfo.CustomKey] = speakInfo;
            //发言人2
            var speakInfo2 = GetSpeakInfo("TRTCTwo", groupDetailInfo);
            customInfo.SpeakDict["TRTCTwo"] = speakInfo2;
            //发言人3
            var speakInfo3 = GetSpeakInfo("TRTCThree", groupDetailInfo);
            customInfo.SpeakDict["TRTCThree"] = speakInfo3;
            customInfo.IsAllowApplySpeak = GetIsAllowApplySpeak(groupDetailInfo.CustomInfos?.FirstOrDefault(m => m.Key == "HandReqStatus")?.Value);
            customInfo.IsAllowSendMessage = GetIsAllowSendMessage(groupDetailInfo.CustomInfos?.FirstOrDefault(m=>m.Key=="ForbidMsgStatus")?.Value);
            return customInfo;
        }
        /// <summary>
        /// Only "1" forbids; null, empty or any other value returns true, so a group without the
        /// field allows messages.
        /// </summary>
        public static bool GetIsAllowSendMessage(string str)
        {
            return str!=NotAllowSendMessage;
        }
        public static string GetIsAllowSendMessage(bool isAllow)
        {
            return isAllow?AllowSendMessage:NotAllowSendMessage;
        }
        /// <summary>
        /// Only "0" forbids; a missing field (null) counts as allowed.
        /// </summary>
        public static bool GetIsAllowApplySpeak(string str)
        {
            return str!=NotAllowApplySpeak;
        }
        public static string GetIsAllowApplySpeak(bool isAllow)
        {
            return isAllow?AllowApplySpeak:NotAllowApplySpeak;
        }
        /// <summary>
        /// Picks the first slot the dictionary enumerates whose value is null; when every slot is
        /// taken, key is null and the result is false.
        /// </summary>
        public static bool CanAddSpeaker(this LiveGroupCustomInfo customInfo, out string key)
        {
            key =
                customInfo.SpeakDict.Where(speakInfo => speakInfo.Value == null).Select(speakInfo => speakInfo.Key)
                    .FirstOrDefault();
            return !key.IsNullOrEmpty();
        }
        /// <summary>
        /// On success the slot in customInfo is filled with a non-presenter SpeakInfo with camera
        /// and microphone closed, and pair carries the slot key and its encoded value, e.g. key
        /// "TRTCTwo" and "u1_0_0". On failure pair is default (null key and value) and nothing
        /// changes.
        /// </summary>
        public static bool AddSpeaker(this LiveGroupCustomInfo customInfo, string userImId, out KeyValuePair<string,string> pair)
        {
            string key;
            if (!CanAddSpeaker(customInfo, out key))
            {
                pair = new KeyValuePair<string, string>();
                return false;
            }
            var speakInfo = CreateSpeakerInfo(key, userImId);
            customInfo.SpeakDict[key] = speakInfo;
            pair = new KeyValuePair<string, string>(key,GetSpeakCustomString(speakInfo));
            return true;
        }
        /// <summary>
        /// When no slot holds imId, FirstOrDefault yields a default pair whose Value is null, and
        /// that is what makes the result false.
        /// </summary>
        public static bool GetSpeaker(this LiveGroupCustomInfo customInfo, string imId, out KeyValuePair<string,SpeakInfo> pair)
        {
            pair = customInfo.SpeakDict.FirstOrDefault(m => m.Value?.Id == imId);
            return pair.Value!=null;
        }
        /// <summary>
        /// Linear search by IM id; returns the index of the first match, or -1 with item set to
        /// null.
        /// </summary>
        internal static int GetItem(this IReadOnlyList<LiveUserItem> items, string imId, out LiveUserItem item)
        {
            for(var i=0;i<items.Count;i++)
            {
                if (items[i].GetUserInfo().ImId == imId)
                {
                    item = items[i];
                    return i;
                }
            }
            item = null;
            return -1;
        }
        /// <summary>
        /// Encodes microphone before camera: Id "u1" with the microphone open and the camera closed
        /// gives "u1_3_0"; a null slot gives "#".
        /// </summary>
        public static string GetSpeakCustomString(this SpeakInfo speakInfo)
        {
            if (speakInfo == null)
                return NullSpeakerStr;
            return $"{speakInfo.Id}_{(speakInfo.IsOpenMicrophone ? 3 : 0)}_{(speakInfo.IsOpenCamera ? 3 : 0)}";
        }
        public static string GetNullSpeakerCustomString()
        {
            return GetSpeakCustomString(null);
        }
        private static SpeakInfo CreateSpeakerInfo(string key, string id)
        {
            return new SpeakInfo(){CustomKey = key,Id = id,IsOpenCamera = false,IsOpenMicrophone = false,IsPresenter = false };
        }
        /// <summary>
        /// Returns null for a missing, empty or "#" value unless isCreateWhenNull is set. In that
        /// case it returns an empty SpeakInfo with a null Id and everything closed.
        /// </summary>
        private static SpeakInfo GetSpeakInfo(string key, GroupDetailInfo groupDetailInfo, bool isCreateWhenNull = false)
        {
            var str = groupDetailInfo.CustomInfos?.FirstOrDefault(m => m.Key == key)?.Value;
            if (!isCreateWhenNull && CheckSpeakStrIsNull(str))
                return null;
            return GetSpeakInfo(key, str);
        }
        public static bool CheckSpeakStrIsNull(string str)
        {
            if (str.IsNullOrEmpty())
                return true;
            return str == NullSpeakerStr;
        }
        /// <summary>
        /// Always returns an object; for an empty or "#" value it carries only the key, with camera
        /// and microphone closed.
        /// </summary>
        public static SpeakInfo GetSpeakInfo(string key, string value)
        {
            var speakInfo = new SpeakInfo(){CustomKey = key, IsOpenCamera = false, IsOpenMicrophone = false};
            if (CheckSpeakStrIsNull(value))
                return speakInfo;
            string id;
            bool isOpenCamera;
            bool isOpenMicrophone;
            GetSpeakInfo(value, out id, out isOpenCamera, out isOpenMicrophone);
            speakInfo.Id = id;
            speakInfo.IsOpenCamera = isOpenCamera;
            speakInfo.IsOpenMicrophone = isOpenMicrophone;
            return speakInfo;
        }
        /// <summary>
        /// value must split into at least three parts on '_', and only the exact text "3" counts as
        /// open, so "u1_3_0" gives id "u1", microphone open, camera closed.
        /// </summary>
        public static void GetSpeakInfo(string value,out string id,out bool isOpenCamera, out bool isOpenMicrophone)
        {
            //播放人ID_麦克风是否打开_摄像头是否打开
            var strArray = value.Split('_');
            id = strArray[0];
            isOpenMicrophone = strArray[1] == "3";
            isOpenCamera = strArray[2] == "3";
        }
        /// <summary>
        /// onlineStatus defaults to Online when not given.
        /// </summary>
        public static LiveUserInfo ConvertToLiveUserInfo(this UserProfile friend,LiveUserOnlineStatus onlineStatus=LiveUserOnlineStatus.Online)
        {
            return new LiveUserInfo()
            {
                ImId = friend.Identifier,
                ImagePath = friend.FaceUrl,
                OnlineStatus = onlineStatus,
                UserName = friend.NickName,
            };
        }
        /// <summary>
        /// Lazy iterator over the filled slots, yielding each speaker's Id; empty slots are
        /// skipped.
        /// </summary>
        public static IEnumerable<string> GetSpeakerIds(this LiveGroupCustomInfo customInfo)
        {
            foreach (var keyValuePair in customInfo.SpeakDict)
            {
                if (keyValuePair.Value != null)
                    yield return keyValuePair.Value.Id;
            }
        }
        [System.Obsolete("发言人自己结束发言，直接自己修改群自定义字段，不用发送此消息")]
        public static LiveDataInfo CreateStopSpeakMessage()
        {
            return new LiveDataInfo(){Action = LiveActionType.StopSpeak};
        }
        /// <summary>
        /// The message factories only set the action, an optional target IM id in ToId and, for the
        /// error case, a text; they do not send anything.
        /// </summary>
        public static LiveDataInfo CreateCancelInviteSpeakMessage(string imId)
        {
            return new LiveDataInfo(){Action = LiveActionType.CancelInviteSpeak,ToId = imId};
        }
        public static LiveDataInfo CreateInviteSpeakMessage(string imId)
        {
            return new LiveDataInfo(){Action = LiveActionType.InviteSpeak,ToId = imId};
        }
        public static LiveDataInfo CreateInviteSpeakTimeoutMessage(string imId)
        {
            return new LiveDataInfo(){Action = LiveActionType.InviteSpeakTimeout,ToId = imId};
        }
        /// <summary>
        /// Agree and disagree are distinct actions rather than a flag, so the receiver tells them
        /// apart by Action alone.
        /// </summary>
        public static LiveDataInfo CreateInviteSpeakResultMessage(bool inviteSpeakResult)
        {
            var action = inviteSpeakResult?  
                 LiveActionType.InviteSpeakResultAgree:
                 LiveActionType.InviteSpeakResultDisagree;
            return new LiveDataInfo(){Action = action };
        }
        public static LiveDataInfo CreateApplySpeakMessage()
        {
            return new LiveDataInfo(){Action = LiveActionType.ApplySpeak};
        }
        public static LiveDataInfo CreateCancelApplySpeakMessage()
        {
            return new LiveDataInfo(){Action = LiveActionType.CancelApplySpeak};
        }
        public static LiveDataInfo CreateApplySpeakTimeout(string imId)
        {
            return new LiveDataInfo(){Action = LiveActionType.ApplySpeakTimeout,ToId = imId};
        }
        /// <summary>
        /// maxCount is only used in the text shown to the user; it does not check the slot count.
        /// </summary>
        public static LiveDataInfo CreateAddSpeakUserErrorMessage(string imId,int maxCount)
        {
            return new LiveDataInfo(){Action=LiveActionType.AddSpeakUserError,ToId = imId,Message = $"发言席已有{maxCount}人，无法上台发言"};
        }
        public static LiveDataInfo CreateAgreeApplySpeakMessage(string imId)
        {
            return new LiveDataInfo()
            {
                Action = LiveActionType.AgreeSpeak,
                ToId = imId,
            };
        }
        public static LiveDataInfo CreateStopSpeakByPresenterMessage(string imId)
        {
            return new LiveDataInfo()
            {
                Action = LiveActionType.StopSpeakByPresenter,
                ToId = imId
            };
        }
        public static LiveDataInfo CreateCloseCameraMessage(string imId)
        {
            return new LiveDataInfo(){Action = LiveActionType.CloseCamera,ToId = imId};
        }
        public static LiveDataInfo CreateCloseMicrophoneMessage(string imId)
        {
            return new LiveDataInfo(){Action = LiveActionType.CloseMicrophone,ToId = imId};
        }
        public static LiveDataInfo CreateStartLiveMessage()
        {
            return new LiveDataInfo()
            {
                Action = LiveActionType.LiveStart
            };
        }
        public static LiveDataInfo CreateStopLiveMessage()
        {
            return new LiveDataInfo()
            {
                Action = LiveActionType.LiveStop
            };
        }
        /// <summary>
        /// Appending the IM id gives each user's timeout job its own name, e.g.
        /// "InviteSpeakTimeoutCheck" + "u1". Invite and apply jobs use different prefixes, so their
        /// names never collide.
        /// </summary>
        internal static string GetInviteSpeakTimeoutJobName(this string imId)
        {
            return "InviteSpeakTimeoutCheck" + imId;
        }
        internal static string GetApplySpeakTimeoutJobName(this string imId)
        {
            return "ApplySpeakTimeoutCheck" + imId;
        }
        /// <summary>
        /// Rewrites each item's Index to its list position from startIndex to the end, so after
        /// inserting or removing at position n, passing n is enough.
        /// </summary>
        internal static void UpdateItemIndex(this IReadOnlyList<LiveUserItem> items,int startIndex=0)
        {
            for(var i=startIndex;i<items.Count;i++)
            {
                items[i].Index = i;
            }
        }
    }
}
