/*
 * Runs the audience and presenter side of a live room over an IM group: it joins the group, builds
 * the member list and keeps counts, speaker slots, mute state and raise-hand state in step with
 * the group's custom fields. IM callbacks do not handle group tips or live-data and system
 * messages directly. They push them into a concurrent queue, and a single background loop takes
 * items off one at a time and sends each to its handler. Local actions such as muting, inviting or
 * adding a speaker mostly only write a group custom string or send a LiveData message. The
 * resulting state change comes back as a group tip and is applied there. LiveModel, UserListModel
 * and SpeakManageModel are assigned from outside and must be set before Load, which starts the
 * queue. CloseCompleted detaches the IM handlers and leaves the group.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Common.CommonLibrary;
using Common.CommonLibrary.Extensions;
using Common.IM;
using Common.IM.Enums;
using Common.IM.Extensions;
using Common.IM.Model;
using Common.IM.TIMEntity;
using Common.IM.TIMEntity.Group;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEntity.SysMsg;
using Common.IM.TIMEntity.UserProfile;
using Common.IM.TIMEnum;
using Common.Log;
using Common.Model.Login;
using DialogView;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using Newtonsoft.Json;
using RalneNix.Enums;

namespace MicroLecturerLive.ViewModel.LiveUser
{
    /// <summary>
    /// Sits between the IM client, the live service and the live window's view models, relaying IM
    /// events into user-list and live-window callbacks.
    /// </summary>
    public class LiveUserControlModel : ViewModelBase
    {
        #region 变量

        private readonly IConfigService _configService;
        private readonly IMClient _imClient;
        private readonly ILiveService _liveService;
        private readonly LoginInfo _loginInfo;

        /// <summary>
        /// Local copy of the group's custom fields (speaker slot dictionary, allow-send and
        /// allow-apply flags), parsed in Load and then updated from ModifyGroupInfo tips; it stays
        /// null until Load succeeds, so the handlers that read it depend on Load having run.
        /// </summary>
        private LiveGroupCustomInfo? _groupCustomInfo;

        /// <summary>
        /// Starts true so that CloseCompleted quits the group; EnterLiveOnOtherPlatfrom sets it
        /// false, and the close then leaves the group membership untouched.
        /// </summary>
        private bool _isExitGroup = true;
        /// <summary>
        /// Set in Load from the group info query; its MemberNum seeds the online count.
        /// </summary>
        private GroupDetailInfo? _groupDetailInfo;
        /// <summary>
        /// Chosen in Load; gates the presenter-only handlers (applications, invite results,
        /// stop-speak requests, closing other users' devices) and exempts the presenter from the
        /// chat input restriction.
        /// </summary>
        private bool _isPresenter;
        /// <summary>
        /// 群全体禁言
        /// </summary>
        private bool _isForbidAllMessage;
        /// <summary>
        /// 发言人最大数量
        /// </summary>
        private int _maxSpeakerCount;
        /// <summary>
        /// 任务队列
        /// </summary>
        private readonly ConcurrentQueue<object> _queueTask = new ();
        /// <summary>
        /// 用户列表
        /// </summary>
        private UserListControlModel _userListModel;
        /// <summary>
        /// 直播信息
        /// </summary>
        public LiveInfo? LiveInfo { get; set; }
        /// <summary>
        /// 用户列表是否显示
        /// </summary>
        private bool _isUserList;
        /// <summary>
        /// 聊天室是否显示
        /// </summary>
        private bool _isChat;
        #endregion

        #region 方法
        /// <summary>
        /// 更新未读数量回调
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void UpdateUnReadcountAction(LiveIMChatUIViewModel arg1, int arg2)
        {
            // The chat view model reports its unread count through this callback; the
            // null-conditional is there because LiveModel is assigned after construction.
            LiveModel?.SetMessageCountCallback(arg2);
        }
        #endregion

        #region 属性

        /// <summary>
        /// Assigned from outside; the apply-speak handlers and SetStopLiveStatus use it without a
        /// null check.
        /// </summary>
        public SpeakManageViewModel SpeakManageModel { get; set; }
        /// <summary>
        /// Assigned from outside before Load; the queue loop reads LiveModel.IsCloseCompleted on
        /// every pass, and most handlers call back into it without a null check.
        /// </summary>
        public LiveViewModel LiveModel { get; set; }


        /// <summary>
        /// Injected chat view model; receives group chat messages and has its input mode switched
        /// by the forbid-all state.
        /// </summary>
        public LiveIMChatUIViewModel LiveChatViewModel { get; }

        /// <summary>
        /// 用户列表数据
        /// </summary>
        public UserListControlModel UserListModel
        {
            get => _userListModel;
            // Set raises PropertyChanged only when the reference changes, so bindings refresh when
            // a new list model is assigned.
            set => Set(ref _userListModel, value);
        }

        /// <summary>
        /// 网络状态是否正常
        /// </summary>
        public bool NetworStatus { get; set; } = true;
        /// <summary>
        /// 禁言状态
        /// </summary>
        public bool IsForbidAllMessage
        {
            get => _isForbidAllMessage;
            // Bound to the mute toggle; holds the inverse of the group's allow-send flag and is
            // written only by SetAllowSendMessageStatus.
            set => Set(ref _isForbidAllMessage, value);
        }
        /// <summary>
        /// 开启禁言指令
        /// </summary>
        public ICommand ForbidAllMessageCommand { get; set; }
        /// <summary>
        /// 取消禁言
        /// </summary>
        public ICommand CancelForbidAllMessageCommand { get; set; }
        #endregion

        #region 构造函数

        /// <summary>
        /// The IM handlers are attached here, before any room is known; the group-tip and message
        /// handlers drop everything while LiveInfo is null, so nothing is processed until Load sets
        /// it.
        /// </summary>
        public LiveUserControlModel(ILiveService liveService, IMClient imClient, LoginInfo loginInfo,
            IConfigService configService, LiveIMChatUIViewModel chatViewModel)
        {
            LiveChatViewModel = chatViewModel;
            _liveService = liveService;
            _imClient = imClient;
            _loginInfo = loginInfo;
            _configService = configService;
            // These three subscriptions are removed together in RemoveImEvent, on either normal
            // close or remote login.
            _imClient.GroupTipsEvent += ImClientOnGroupTipsEvent;
            _imClient.ReceiveMessage += ImClientOnReceiveMessage;
            _imClient.NetworkStatusChanged += ImClientOnNetworkStatusChanged;
            // Both commands only write the group's "ForbidMsgStatus" field; the visible mute state
            // changes when that write returns as a group tip.
            ForbidAllMessageCommand = new RelayCommand(ForbidAllMessage);
            CancelForbidAllMessageCommand = new RelayCommand(CancelForbidAllMessage);
            //修复聊天回调
            LiveChatViewModel.UpdateUnReadcount = UpdateUnReadcountAction;
        }

        /// <summary>
        /// 在其他端进入直播
        /// </summary>
        private void EnterLiveOnOtherPlatfrom()
        {
            // Handlers are detached first so no further tips or messages from this group are
            // handled while the window shuts down.
            RemoveImEvent();
            // Clearing the flag makes the later CloseCompleted skip GroupQuit.
            _isExitGroup = false;
            LiveModel.SetRemoteLogin(true);
            LiveModel.OtherLoginCloseWindowCallback();
            var window = LiveModel.GetWindow();
            // The async lambda is handed to Dispatcher.Invoke, which returns its Task without
            // waiting for it; CloseModel.Close therefore runs only after the user dismisses the
            // notice.
            window.Dispatcher.Invoke(async () =>
            {
                await DialogHelper.ShowDialogAsync("您已在其他终端进入直播", ShowButtonFlag.Right, "关闭", "确定", window, "提示", null);
                LiveModel.CloseModel.Close();
            });
        }
        /// <summary>
        /// 网络状态发生了变化
        /// </summary>
        /// <param name="obj"></param>
        private void ImClientOnNetworkStatusChanged(TIMNetworkStatus obj)
        {
            // Only Ok and ReqConnServer change the flag; any other status keeps the previous
            // value, and the player is still told that value below.
            switch (obj)
            {
                case TIMNetworkStatus.Ok:
                    NetworStatus = true;
                    break;
                case TIMNetworkStatus.ReqConnServer:
                    NetworStatus = false;
                    break;
                default:
                    break;
            }
            // Pushes the current flag to the player on every status event, including ones that
            // left it unchanged.
            LiveModel.UserPlayer.SetIMClientStatus(NetworStatus);
        }

        /// <summary>
        /// Im是否正常
        /// </summary>
        /// <returns></returns>
        public bool IMClientIsNormal()
        {
            // Returns the flag as last set by a network status event; it is true until the first
            // ReqConnServer arrives.
            return NetworStatus;
        }
        public Task ShowDialog(string msg)
        {
            var window = LiveModel.GetWindow();
            // Invoke returns the Task produced by the async lambda, so awaiting ShowDialog waits
            // until the dialog is closed.
            return window.Dispatcher.Invoke(async () =>
            {
                await DialogHelper.ShowDialogAsync(msg, ShowButtonFlag.Right, "确定", "确定", window, "提示", null);
            });
        }
        #endregion

        #region IM

        #region 共用方法

        /// <summary>
        /// 发送直播数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task SendLiveData(LiveDataInfo data)
        {
            // Stamps the sender so receivers can check FromId and ToId against their own IM id;
            // the handlers below drop messages not addressed to them.
            data.FromId = _loginInfo.GetIMId();
            CustomElem elem = new();
            // Tagged as LiveData so that receiving clients' ImClientOnReceiveMessage queues it for
            // ReceiveLiveData instead of showing it in chat.
            elem.SetData(CustomDataType.LiveData, data);
            // Sent to the live group as a whole; LiveInfo must already be set by Load.
            var message = new Message
            {
                ConvId = LiveInfo.GroupId,
                ConvType = TIMConvType.Group,
                Elems = new[]{elem},
            };
            await _imClient.SendMessage(message);
        }
        /// <summary>
        /// 开始直播
        /// </summary>
        public async Task<bool> StartLive()
        {
            // The list status moves to Start only when the service reports success; on failure
            // nothing local changes.
            var ret = await _liveService.StartLive(LiveInfo.Id);
            if (ret == false) return false;
            UserListModel.LiveStatus = LiveStatusEnum.Start;
            return true;
        }
        /// <summary>
        /// 结束直播
        /// </summary>
        public async Task<bool> StopLive()
        {
            // On failure only an error is logged; StopLiveCallback runs only after the service
            // confirms the stop.
            if (await _liveService.StopLive(LiveInfo.Id) == false)
            {
                ComLogHelper.Error("结束会议失败", null);
                return false;
            }

            LiveModel.StopLiveCallback();
            return true;
        }
        /// <summary>
        /// 设置停止直播状态
        /// </summary>
        public void SetStopLiveStatus()
        {
            // Resets the user-facing state after a stop: list status, pending application count,
            // and the speak management dialog is closed.
            UserListModel.LiveStatus = LiveStatusEnum.End;
            SpeakManageModel.ApplySpeakCount = 0;
            SpeakManageModel.CloseModel.Close();
        }

        #endregion

        #region 禁言相关
        /// <summary>
        /// 全体禁言
        /// </summary>
        private void ForbidAllMessage()
        {
            // GetIsAllowSendMessage(false) produces the "forbidden" value that is written to the
            // group field; the local flag is not touched here.
            var isAllow = LiveUserExtensions.GetIsAllowSendMessage(false);
            _imClient.GroupModifyGroupCustomString(LiveInfo.GroupId,
                "ForbidMsgStatus", isAllow);
        }

        private void CancelForbidAllMessage()
        {
            // Writes the "allowed" value; every member, this client included, applies it on
            // receiving the ModifyGroupInfo tip.
            var isAllow = LiveUserExtensions.GetIsAllowSendMessage(true);
            _imClient.GroupModifyGroupCustomString(LiveInfo.GroupId,
                "ForbidMsgStatus", isAllow);
        }
        /// <summary>
        /// 收到允许发言状态
        /// </summary>
        /// <param name="isAllow"></param>
        private void ReceiveAllowSendMessageStatus(bool isAllow)
        {
            // Keeps the cached custom info consistent with the group before updating the UI; Load
            // must have filled _groupCustomInfo.
            _groupCustomInfo.IsAllowSendMessage = isAllow;
            SetAllowSendMessageStatus(isAllow);
        }
        /// <summary>
        /// 设置发言状态
        /// </summary>
        /// <param name="isAllow"></param>
        private void SetAllowSendMessageStatus(bool isAllow)
        {
            // The toggle state is always updated, but the early return keeps the presenter's chat
            // input in its normal mode whatever the flag says.
            IsForbidAllMessage = !isAllow;
            if (_isPresenter)
            {
                return;
            }

            // Non-presenters get the NoAllow input mode while forbidden and Normal otherwise.
            if (!isAllow)
            {
                LiveChatViewModel.InputMessageType = IMControl.IMUIInputMsgType.NoAllow;
            }
            else
            {
                LiveChatViewModel.InputMessageType = IMControl.IMUIInputMsgType.Normal;
            }
        }
        #endregion

        #region IM初始化
        /// <summary>
        /// 计算数量
        /// </summary>
        private void CalcCount()
        {
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        /// <returns>(是否成功，发言数据)</returns>
        public async Task<(bool, SpeakInfo)> Load(LiveInfo liveInfo, IMConfigInfo configInfo, bool isPresenter)
        {
            // Order matters: join the group, read its info, build the user list, cache the custom
            // info, then start the queue; each failing step logs and returns (false, null).
            if (liveInfo == null) throw new Exception("直播信息为null");
            // Set first so that group tips and messages arriving during the rest of Load pass the
            // LiveInfo checks and are queued; they run once StartTaskQueue starts.
            LiveInfo = liveInfo;
            _isPresenter = isPresenter;
            //加入IM直播群
            var imJoinGroup = await _imClient.GroupJoin(liveInfo.GroupId);
            // The join result converts to bool for success; ErrDesc carries the SDK's error text.
            if ((bool)imJoinGroup == false)
            {
                ComLogHelper.Error("IM加入直播群失败," + imJoinGroup.ErrDesc);
                return (false, null);
            }

            // Waits half a second after joining before reading group info.
            await Task.Delay(500);
            //获取直播群信息
            var retGetGroupInfo = await _imClient.GetGroupInfo(liveInfo.GroupId);
            // Both the SDK call result and the response code inside the data must indicate
            // success.
            if (!(bool)retGetGroupInfo.Item1 || !retGetGroupInfo.Item2.Code.IsCodeSuccess(out _))
            {
                ComLogHelper.Error("获取直播群详细信息失败," + retGetGroupInfo.Item1.ErrDesc);
                return (false, null);
            }

            _groupDetailInfo = retGetGroupInfo.Item2.DetailInfo;
            // Custom fields such as speaker slots and permission flags are parsed from the group
            // detail, with the teacher's IM id passed along.
            var groupCustomInfo =
                LiveUserExtensions.GetCustomInfo(_groupDetailInfo, liveInfo.TeacherInfo.GetIMId());
            //获取用户信息
            var retGetUserInfo = await GetLiveUsers(liveInfo, groupCustomInfo);
            if (retGetUserInfo.Item1 == false)
            {
                ComLogHelper.Error("获取直播群成员信息失败");
                return (false, null);
            }
            // The list is filled before the speaker lookup and count setup that follow, which read
            // and write UserListModel.
            _userListModel.LoadUserInfos(retGetUserInfo.Item2, groupCustomInfo, isPresenter);
            //是否为发言人
            var isSpeaker = LiveUserExtensions.GetSpeaker(groupCustomInfo, _loginInfo.GetIMId(),
                out var speakerInfo);
            UserListModel.IsSpeaker = isSpeaker;
            //基本信息
            _groupCustomInfo = groupCustomInfo;
            // Counts dictionary entries, including empty slots, because cleared slots stay in
            // SpeakDict as null; with the three slot keys handled in ChangeGroupInfo this gives 3.
            _maxSpeakerCount = groupCustomInfo.SpeakDict.Count;
            
            UserListModel.LiveStatus = liveInfo.LiveStatus;
            UserListModel.LiveType = liveInfo.LiveType;
            // A missing live way falls back to Video.
            UserListModel.LiveWay = liveInfo.LiveWay ?? LiveWay.Video;
            // Seeded from the group's member count; joins and exits then adjust it one at a time.
            UserListModel.OnlineCount = (int)_groupDetailInfo.MemberNum;
            
            if (liveInfo.LiveType == LiveType.Meeting)
            {
                // In meeting mode the presenter is forced to online even if the member data said
                // otherwise.
                UpdatePresenterToOnline();
            }

            // The queue loop starts only now, so queued handlers see a populated user list and a
            // non-null _groupCustomInfo.
            StartTaskQueue();
            // Applies the group's current forbid state to the toggle and, for non-presenters, to
            // the chat input.
            SetAllowSendMessageStatus(groupCustomInfo.IsAllowSendMessage);
            if (liveInfo.LiveType == LiveType.Meeting)
            {
                //会议直播默认禁用群聊
                ForbidAllMessageCommand.Execute(null);
            }

            //直播预告启动判断是否审核
            if (isPresenter &&
                liveInfo.LiveType == LiveType.Plan &&
                liveInfo.IsAudit == true)
            {
                // Audit checking starts only for a presenter of a planned live that requires
                // audit.
                UserListModel.StartCheckAudit();
            }

            // Item2 is the Value of the slot entry found by GetSpeaker.
            return (true, speakerInfo.Value);
        }
        /// <summary>
        /// 更新主讲、助理为上线
        /// </summary>
        private void UpdatePresenterToOnline()
        {
            // Looks up the teacher by IM id; a missing or already online item is left unchanged.
            var item = UserListModel.GetItem(LiveInfo.TeacherInfo.ImId);
            if (item == null) return;
            if (item.OnlineStatus == LiveUserOnlineStatus.Online) return;
            // isAdd false means OnlineCount rises only if UpdateOnlineStatus reports an actual
            // change to online.
            UserAdd(item, false);
        }
        /// <summary>
        /// 加载群成员列表
        /// </summary>
        /// <param name="liveInfo"></param>
        /// <param name="customInfo"></param>
        /// <returns></returns>
        private async Task<(bool, List<LiveUserInfo>)> GetLiveUsers(LiveInfo liveInfo,
            LiveGroupCustomInfo customInfo)
        {
            // Merges four sources into one list keyed by IM id: the service's user list plus the
            // teacher, IM group members, the current user, and speaker slot occupants. The first
            // occurrence of an id wins.
            var defaultList = await _liveService.GetLiveUserList(liveInfo.Id);
            //接口获取不到数据
            if (defaultList == null)
            {
                ComLogHelper.Error("接口获取群成员列表失败");
                // default here is (false, null), which Load treats as failure.
                return default;
            }
            //将主讲添加到群
            if (liveInfo.TeacherInfo != null)
            {
                // The teacher goes after the service list with JoinWay cleared; if the service
                // list already contains the teacher, that earlier entry is the one kept.
                liveInfo.TeacherInfo.JoinWay = null;
                defaultList.Add(liveInfo.TeacherInfo);
            }
            
            //获取IM群信息失败
            var (isImRet, memberList) =
                await _imClient.GroupGetMemberInfoList(liveInfo.GroupId);
            if (!(bool)isImRet)
            {
                ComLogHelper.Error("获取群成员列表失败，" + isImRet.ErrDesc);
                return default;
            }
            // Sized for the worst case, where every service user and every IM member is distinct.
            var userList = new List<LiveUserInfo>(defaultList.Count + memberList.Length);
            //远端是否有多对用户数据
            var ids = new HashSet<string>();
            foreach (var userInfo in defaultList)
            {
                // HashSet.Add returns false for an id already seen, so duplicates from the service
                // are skipped.
                if (ids.Add(userInfo.ImId) == false) continue;
                //自己的id设置为上线
                if (userInfo.ImId == _loginInfo.GetIMId())
                {
                    // The current user is always shown online, whatever the service reported.
                    userInfo.OnlineStatus = LiveUserOnlineStatus.Online;
                }

                userList.Add(userInfo);
            }
            // Maps each id not covered by the service list to whether it should be shown online.
            var list = new Hashtable();

            // Group members and the current user are flagged online and speaker slot occupants
            // offline; because the first add wins, an id that is both a member and a speaker stays
            // online. For example, member "a" plus speaker "a" gives online, while speaker "b"
            // alone gives offline.
            var retIm = memberList.Select(m => (m.Identifier, true)).ToList();
            retIm.Add((_loginInfo.GetIMId(), true));
            foreach (var id in customInfo.GetSpeakerIds())
            {
                retIm.Add((id, false));
            }
            foreach (var (id,it) in retIm)
            {
                if (ids.Add(id))
                {
                    list[id] = it;
                }
            }
            // Profiles are fetched only when some ids lack service data; otherwise the IM profile
            // call is skipped.
            if (list.Count > 0)
            {
                var retIM = list.Cast<DictionaryEntry>().Select(key => key.Key.ToString()).ToArray();
                var (code, data) = await _imClient.GetUserProfile(retIM);
                //获取IM用户信息失败
                if (!(bool)code)
                {
                    // A failed profile query fails the whole load through Load's Item1 check.
                    return default;
                }

                foreach (var u in data)
                {
                    var d = u.ConvertToLiveUserInfo(LiveUserOnlineStatus.Online);
                    // The online default from the conversion is replaced by the flag; a profile
                    // whose id is missing from the table reads null and becomes offline.
                    d.OnlineStatus = (list[d.ImId] is bool it && it) ? LiveUserOnlineStatus.Online : LiveUserOnlineStatus.Offline;
                    d.JoinWay = null;
                    userList.Add(d);
                }
            }

            return (true, userList);
        }
        #endregion

        #region IM 收发回调

        /// <summary>
        /// 关闭流程
        /// </summary>
        /// <returns></returns>
        public async Task CloseCompleted()
        {
            // Detaches the handlers before leaving, so the group's quit tip is not processed. The
            // quit is skipped when no room was loaded or after a remote login.
            RemoveImEvent();
            if (LiveInfo != null && _isExitGroup)
            {
                await _imClient.GroupQuit(LiveInfo.GroupId);
            }
        }

        /// <summary>
        /// 移除
        /// </summary>
        private void RemoveImEvent()
        {
            // Each -= matches a += in the constructor; subscribing again would need a new
            // instance.
            _imClient.GroupTipsEvent -= ImClientOnGroupTipsEvent;
            _imClient.ReceiveMessage -= ImClientOnReceiveMessage;
            _imClient.NetworkStatusChanged -= ImClientOnNetworkStatusChanged;
        }

        /// <summary>
        /// IM 群提示回调
        /// </summary>
        /// <param name="elem"></param>
        private void ImClientOnGroupTipsEvent(GroupTipsElem elem)
        {
            // Tips for other groups are dropped; the rest are queued so they run in order with
            // live-data messages on the queue loop.
            if (LiveInfo == null || elem.GroupId != LiveInfo.GroupId) return;
            AddTask(elem);
        }
        /// <summary>
        /// 群信息发生了变化
        /// </summary>
        /// <param name="elem"></param>
        private ValueTask RunGroupTipsEvent(GroupTipsElem elem)
        {
            // Join and ModifyGroupInfo return their asynchronous work so the queue loop awaits it;
            // Quit is synchronous; other tip types are ignored.
            switch (elem.TipType)
            {
                //成员加入回调
                case TIMGroupTipType.Join:
                    return UserAdd(elem);
                //成员退出回调
                case TIMGroupTipType.Quit:
                    UserExit(elem);
                    break;
                case TIMGroupTipType.ModifyGroupInfo:
                    return ChangeGroupInfo(elem);
            }
            return default;
        }
        /// <summary>
        /// 修改群信息回调
        /// </summary>
        /// <param name="elem"></param>
        public async ValueTask ChangeGroupInfo(GroupTipsElem elem)
        {
            // One tip can carry several changes; only custom-field changes are handled, one key
            // after another in order.
            foreach (var groupChangeInfo in elem.GroupChangeInfos)
            {
                if (groupChangeInfo.Flag != TIMGroupTipGroupChangeFlag.Custom) continue;
                switch (groupChangeInfo.Key)
                {
                    //屏幕分享
                    case "ScreenShareUId":
                        // Screen-share changes are received but nothing is done with them.
                        break;
                    //允许发言状态
                    case "ForbidMsgStatus":
                        // The string is converted back to a bool and applied to the cache and the
                        // UI.
                        ReceiveAllowSendMessageStatus(LiveUserExtensions.GetIsAllowSendMessage(groupChangeInfo.Value));
                        break;
                    //允许申请发言
                    case "HandReqStatus":
                        ReceiveAllowApplySpeakStatus(LiveUserExtensions.GetIsAllowApplySpeak(groupChangeInfo.Value));
                        break;
                    //发言人
                    case "TRTCMain":
                    // The three slot keys share one handler; the key tells which slot changed and
                    // the value carries the occupant or the empty marker.
                    case "TRTCTwo":
                    case "TRTCThree":
                        await ChangeSpeakerStatus(groupChangeInfo.Key, groupChangeInfo.Value);
                        break;
                }
            }
        }

        private async ValueTask ChangeSpeakerStatus(string key, string value)
        {
            // FirstOrDefault yields a default pair with a null Value when the key is not present
            // locally.
            var speaker = _groupCustomInfo.SpeakDict.FirstOrDefault(m => m.Key == key);
            //如果为空结束某个人开始直播
            if (LiveUserExtensions.CheckSpeakStrIsNull(value))
            {
                // An empty slot value means someone left the stage; if the slot was already empty
                // locally there is nothing to undo.
                if (speaker.Value == null) return;
                //发言人放到用户列表
                _userListModel.MoveSpeakerToUser(speaker.Value.Id);
                //置空
                _groupCustomInfo.SpeakDict[key] = null;

                // If the one leaving is the current user, they stop being a speaker and switch
                // from pushing to pulling the stream.
                if (speaker.Value.Id == _loginInfo.GetIMId())
                {
                    UserListModel.IsSpeaker = false;
                    LiveModel.StartPullStreamCallback();
                }
            }
            //发送某个人开始直播
            else
            {
                // A non-empty value is parsed into the slot's occupant, stored, and the matching
                // user is moved into the speaker list.
                var speakerInfo = LiveUserExtensions.GetSpeakInfo(key, value);
                _groupCustomInfo.SpeakDict[key] = speakerInfo;
                await _userListModel.MoveUserToSpeaker(speakerInfo);

                // If the new occupant is the current user, pushing starts with the camera and
                // microphone flags carried in the slot string.
                if (speakerInfo.Id == _loginInfo.GetIMId())
                {
                    UserListModel.IsSpeaker = true;
                    //获取是否开启摄像头
                    LiveModel.StartPushStreamCallback(speakerInfo.IsOpenCamera, speakerInfo.IsOpenMicrophone);
                }
            }
        }
        /// <summary>
        /// 用户添加
        /// </summary>
        public async ValueTask UserAdd(GroupTipsElem elem)
        {
            // Finds or creates the list item for the joining user; isAdd tells whether it was
            // newly created, which affects the counters below.
            var item = await UserListModel.GetOrAddItem(
                elem.OpUserInfo.ConvertToLiveUserInfo(LiveUserOnlineStatus.Online), out var isAdd);
            if (item == null) return;
            UserAdd(item, isAdd);
        }
        /// <summary>
        /// 用户添加
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isAdd"></param>
        public void UserAdd(LiveUserItem item, bool isAdd)
        {
            // OnlineCount rises when the status actually flips to online or the item is new. An
            // existing offline item gives +1, a new item gives +1, and an already online existing
            // item gives no change.
            if (item.UpdateOnlineStatus(LiveUserOnlineStatus.Online) || isAdd)
            {
                UserListModel.OnlineCount++;
            }


            // Only plain user items affect the join counters and the visible user section.
            if (item.ItemType == UserItemType.UserInfo)
            {
                // A NoJoin user arriving leaves the not-joined group; a new one also adds to Total
                // and TotalJoin, while a known one was already counted.
                if (item.GetUserInfo().JoinWay == LiveJoinWay.NoJoin)
                {
                    UserListModel.NotJoinCount--;

                    if (isAdd)
                    {
                        UserListModel.TotalCount++;
                        UserListModel.TotalJoinCount++;
                    }
                }
                else
                {
                    // Users with any other join way add to the total each time this path runs.
                    UserListModel.TotalCount++;
                }

                UserListModel.AddItemToUserItem(item);
            }
        }
        /// <summary>
        /// 用户退出
        /// </summary>
        public void UserExit(GroupTipsElem elem)
        {
            // The leaving user is converted with Offline status and looked up in the list.
            var userInfo = LiveUserExtensions.ConvertToLiveUserInfo(elem.OpUserInfo, LiveUserOnlineStatus.Offline);
            var item = UserListModel.GetItem(userInfo);
            // A user unknown to the list still lowers the online count, since the count came from
            // the group's member number.
            if (item == null)
            {
                UserListModel.OnlineCount--;
                return;
            }
            //会议直播中主讲不处理
            if (LiveInfo.LiveType == LiveType.Meeting && item.IsPresenter)
            {
                return;
            }
            //从列表把这个人移除
            if (item.UpdateOnlineStatus(LiveUserOnlineStatus.Offline))
            {
                UserListModel.OnlineCount--;
            }

            // NoJoin users move back to the not-joined count; others are subtracted from the
            // total, and the item leaves the visible list either way.
            if (item.ItemType == UserItemType.UserInfo)
            {
                if (item.GetUserInfo().JoinWay == LiveJoinWay.NoJoin)
                {
                    UserListModel.NotJoinCount++;
                }
                else
                {
                    UserListModel.TotalCount--;
                }

                //退出中不管在不在线就移除，所有这里不用修复TotalCount
                UserListModel.RemoveUserItem(item);
            }
        }
        /// <summary>
        /// 收到消息
        /// </summary>
        /// <param name="message"></param>
        private void ImClientOnReceiveMessage(Message message)
        {
            // Messages are ignored until Load has set LiveInfo.
            if (LiveInfo == null)
            {
                return;
            }

            // Direct messages from the "command_admin" conversation carry Q&A items; they are
            // logged and only the first element is read.
            if (message.ConvId.Equals("command_admin") && message.ConvType == TIMConvType.C2C)
            {
                ComLogHelper.Debug(GetType(), $"#322#receive msg#Live{message.ToString()}");
                if (message.ConvType == TIMConvType.C2C && LiveModel != null && LiveModel.QaModel != null)
                {
                    var elem = message.Elems.FirstOrDefault();
                    if (elem is CustomElem celem)
                    {
                        // The insert runs on the UI dispatcher without being awaited, so the rest
                        // of this handler continues at once.
                        _ = Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // Flags are raised only when InsertItem accepts the item, and the
                            // has-message marker only while the Q&A source is Live.
                            if (LiveModel.QaModel.InsertItem(celem.Data.ToString()))
                            {
                                if (LiveModel.QaModel.Soursetype == QaSourceType.Live)
                                {
                                    LiveModel.ClassDealVModel.IsHasQaMsg = true;
                                    if (LiveModel.UserPlayer != null)
                                    {
                                        LiveModel.UserPlayer.IsHasQaMsg = LiveModel.ClassDealVModel.IsHasQaMsg;
                                    }
                                }
                                // IsNeedActiveWindow is one-shot: it is cleared before
                                // LiveDealStatus is raised, so the window-activation event fires
                                // once until something sets the flag again.
                                if (LiveModel.QaModel.IsNeedActiveWindow)
                                {
                                    LiveModel.QaModel.IsNeedActiveWindow = false;
                                    LiveModel.LiveDealStatus?.Invoke(LiveModel,LiveDealType.HasQAMsg);
                                }

                            }
                        });
                    }

                }
            }


            //不是群聊天类型
            if (message.ConvType != TIMConvType.Group)
            {
                // Every non-group message, including the Q&A ones handled above, goes to
                // GroupSystemMsg without being awaited.
                _ = GroupSystemMsg(message);

                return;
            }

            //不是当前群号
            if (message.ConvId != LiveInfo.GroupId)
            {
                return;
            }

            //获取
            foreach (var elem in message.Elems)
            {
                if (elem.Type == TIMElemType.Custom)
                {
                    var element = elem as CustomElem;
                    var data = element.GetData();
                    if (data == null) return;
                    if (!data.Type.HasValue) continue;
                    switch (data.Type.Value)
                    {
                        //普通信息
                        case CustomDataType.NormalMessage:
                            // The whole message is added once for each NormalMessage element it
                            // contains.
                            LiveChatViewModel.AddMessage(message);
                            break;
                        //直播业务
                        case CustomDataType.LiveData:
                            // Live business data is queued rather than handled here, so it runs in
                            // order with group tips.
                            AddTask(data.GetBody<LiveDataInfo>());
                            break;
                    }
                }
                else
                {
                    LiveChatViewModel.AddMessage(message);
                    break;
                }
            }

            if (LiveModel != null)
            {
                // Refreshes the unread badge after the chat may have received new messages.
                LiveModel.SetMessageCountCallback(LiveChatViewModel.UnreadCount);
            }
        }

        /// <summary>
        /// 群系统消息 提示远程登录等
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public async Task GroupSystemMsg(Message msg)
        {
            // Polls once a second until LiveModel has its LiveInfo, since the live id checks below
            // compare against it; LiveModel itself must already be set.
            while (LiveModel.LiveInfo == null)
            {
                await Task.Delay(1000);
            }
            // Any exception while parsing or dispatching is logged and the message is dropped.
            try
            {
                //系统消息
                if (msg.ConvType == TIMConvType.C2C)
                {
                    // Only C2C messages that contain at least one custom element are examined.
                    if (msg.Elems.FirstOrDefault(F => F.Type == TIMElemType.Custom) != null)
                    {
                        foreach (var elem in msg.Elems)
                        {
                            if (elem is CustomElem elements)
                            {
                                var data = elements.GetData();
                                // An element with no data stops the scan of the remaining
                                // elements.
                                if (data == null) break;
                                switch (data.Type)
                                {
                                    //带模板的系统消息
                                    case CustomDataType.IMSysCustomMsg:
                                        IMSysCustomMsg imSenMsg = data.GetBody<IMSysCustomMsg>();
                                        if (imSenMsg == null)
                                        {
                                            continue;
                                        }
                                        switch (imSenMsg.BizIdentifyType)
                                        {
                                            //直播业务
                                            case BizIdentifyType.TordenexVodVline:
                                                // Inside the switch, continue moves on to the next
                                                // element of the message.
                                                if (imSenMsg.CommandType == null) continue;
                                                switch (imSenMsg.CommandType)
                                                {
                                                    case ServerCommandType.VlineLiveLiveStatusChange:
                                                    case ServerCommandType.AnnotationSend:
                                                    case ServerCommandType.AnnotationUpdate:
                                                        LiveStatusMsg statusMsg = imSenMsg.GetContent<LiveStatusMsg>();
                                                        //数据验证不正确
                                                        if (statusMsg?.LiveId != LiveModel.LiveInfo.Id) break;
                                                        AddTask(statusMsg);
                                                        break;
                                                }
                                                break;
                                            //直播群业务
                                            case BizIdentifyType.VlineGroup:
                                                if (imSenMsg.CommandType == ServerCommandType.VlineLiveInfoChange)
                                                {
                                                    JoinGroupSystemMessage dataMsg = imSenMsg.GetContent<JoinGroupSystemMessage>();
                                                    //数据验证不正确
                                                    if (dataMsg.GroupId != LiveInfo.GroupId)
                                                    {
                                                        break;
                                                    }
                                                    //其他平台的不是主讲人的任何操作均不可选择进入
                                                    if (dataMsg.OptPlatformType == PlatformType.Presenter) break;

                                                    EnterLiveOnOtherPlatfrom();
                                                }
                                                break;
                                        }
                                        break;
                                    case CustomDataType.IMSysMsg:
                                        IMSysMessage imSysMsg = data.GetBody<IMSysMessage>();
                                        if(imSysMsg.Customparam != null)
                                        {
                                            // The custom parameter is a JSON string; it is acted
                                            // on only when its query id names the current live.
                                            SysMsgExOpConfigLiveMsgCustomParam param = imSysMsg.Customparam.JsonDeserializeObject<SysMsgExOpConfigLiveMsgCustomParam>();
                                            if (param?.Query != null && !string.IsNullOrEmpty(param.Query.Id) && param.Query.Id.Equals(LiveModel.LiveInfo.Id))
                                            {
                                                switch (imSysMsg.TemplateCode)
                                                {
                                                    case SysMessageTemplateCode.LiveRoomInfoChange:
                                                    case SysMessageTemplateCode.OpConfigLive:
                                                        // Both template codes queue the same parameter,
                                                        // which RunTask sends to ReceiveLiveInfoChange.
                                                        AddTask(param);
                                                        break;
                                                }
                                            }
                                        }
                                        
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ComLogHelper.Error(e);
            }
        }
        /// <summary>
        /// 接收直播数据
        /// </summary>
        /// <returns></returns>
        private ValueTask ReceiveLiveData(LiveDataInfo data)
        {
            // Runs on the queue loop; handlers that need to await return their ValueTask, the rest
            // return default after the switch.
            switch (data.Action)
            {
                //开始直播
                case LiveActionType.LiveStart:
                    // The remote start and stop update the shared LiveInfo status; only stop also
                    // calls back into the live window.
                    LiveInfo.LiveStatus = LiveStatusEnum.Start;
                    break;
                //停止直播
                case LiveActionType.LiveStop:
                    LiveInfo.LiveStatus = LiveStatusEnum.End;
                    LiveModel.StopLiveCallback();
                    break;
                //邀请发言
                case LiveActionType.InviteSpeak:
                    ReceiveInviteSpeak(data);
                    break;
                //取消邀请
                case LiveActionType.CancelInviteSpeak:
                    ReceiveInviteSpeakCancel(data);
                    break;
                //同意邀请
                case LiveActionType.InviteSpeakResultAgree:
                    // The Task-returning handler is wrapped so the queue loop awaits it like the
                    // others.
                    return new ValueTask(ReceiveAgreeInviteSpeak(data));
                //拒绝邀请
                case LiveActionType.InviteSpeakResultDisagree:
                    ReceiveRefuseInviteSpeak(data);
                    break;
                //邀请超时
                case LiveActionType.InviteSpeakTimeout:
                    ReceiveInviteSpeakTimeout(data);
                    break;
                //申请发言
                case LiveActionType.ApplySpeak:
                    return ReceiveApplySpeak(data);
                case LiveActionType.CancelApplySpeak:
                    ReceiveCancelApplySpeak(data);
                    break;
                case LiveActionType.ApplySpeakTimeout:
                    ReceiveApplySpeakTimeout(data);
                    break;
                case LiveActionType.StopSpeak:
                    return ReceiveStopSpeak(data);
                case LiveActionType.AddSpeakUserError:
                    ReceiveAddInviteSpeakUserError(data);
                    break;
                case LiveActionType.AgreeSpeak:
                    ReceiveAgreeApplySpeak(data);
                    break;
                case LiveActionType.StopSpeakByPresenter:
                    ReceiveStopSpeakByPresenter(data);
                    break;
                case LiveActionType.CloseCamera:
                    ReceiveCloseCamera(data);
                    break;
                case LiveActionType.CloseMicrophone:
                    ReceiveCloseMicrophone(data);
                    break;
                // Pause and RefuseApplySpeak are accepted but produce no action.
                case LiveActionType.Pause:
                case LiveActionType.RefuseApplySpeak:
                    break;
                default:
                    // Any other action throws; StartTask catches it, logs, and resumes with the
                    // next queued item.
                    throw new ArgumentOutOfRangeException();
            }
            return default;
        }
        /// <summary>
        /// 接收直播状态
        /// </summary>
        /// <param name="data"></param>
        public async ValueTask ReceiveLiveStatusChange(LiveStatusMsg data)
        {
            // Passes the new status and the full message to LiveModel; nothing is awaited, so the
            // ValueTask completes at once.
            LiveModel?.SetLiveStatus(data.liveStatus, data);
        }
        public async ValueTask ReceiveLiveInfoChange(SysMsgExOpConfigLiveMsgCustomParam data)
        {
            // Signals LiveModel to refresh room information; the parameter's contents are not used
            // here.
            LiveModel?.LiveInfoChangeCallback();
        }

        #endregion

        #region 发言相关

        #region 摄像头和麦克风
        /// <summary>
        /// 打开摄像头
        /// </summary>
        /// <param name="imId"></param>
        public void OpenCamera(string imId)
        {
            // Opening a device applies only to the current user; requests for anyone else are
            // ignored.
            if (imId != _loginInfo.GetIMId()) return;
            LiveModel.OpenCameraCallback();
        }
        /// <summary>
        /// 打开麦克风
        /// </summary>
        /// <param name="imId"></param>
        public void OpenMicrophone(string imId)
        {
            if (imId != _loginInfo.GetIMId()) return;
            LiveModel.OpenMicrophoneCallback();
        }
        /// <summary>
        /// 关闭摄像头
        /// </summary>
        /// <param name="imId"></param>
        public async ValueTask CloseCamera(string imId)
        {
            // Closing one's own camera is local; closing someone else's is allowed only for the
            // presenter and is sent as a message that the target applies itself.
            if (imId == _loginInfo.GetIMId())
            {
                LiveModel.CloseCameraCallback();
                return;
            }

            if (!_isPresenter) return;
            await SendLiveData(LiveUserExtensions.CreateCloseCameraMessage(imId));
        }
        /// <summary>
        /// 关闭麦克风
        /// </summary>
        /// <param name="imId"></param>
        public async ValueTask CloseMicrophone(string imId)
        {
            // Same rule as CloseCamera: local for oneself, a message for others, and nothing for a
            // non-presenter acting on others.
            if (imId == _loginInfo.GetIMId())
            {
                LiveModel.CloseMicrophoneCallback();
                return;
            }

            if (!_isPresenter) return;
            await SendLiveData(LiveUserExtensions.CreateCloseMicrophoneMessage(imId));
        }

        private void ReceiveCloseMicrophone(LiveDataInfo data)
        {
            // Only the addressed user reacts: the microphone is closed locally and a tip explains
            // that the presenter muted it.
            if (data.ToId != _loginInfo.GetIMId()) return;
            LiveModel.CloseMicrophoneCallback();
            LiveModel.ClassDealVModel.TipMicContent = "主讲已将您设为静音，如需恢复请重新开启";
            LiveModel.ClassDealVModel.InitTip(LiveTipType.MicStatus, 3000);
        }

        private void ReceiveCloseCamera(LiveDataInfo data)
        {
            // Same as the microphone case, for the camera.
            if (data.ToId != _loginInfo.GetIMId()) return;
            LiveModel.CloseCameraCallback();
            LiveModel.ClassDealVModel.TipCamContent = "主讲已关闭您的摄像头，如需恢复请重新开启";
            LiveModel.ClassDealVModel.InitTip(LiveTipType.CameraStatus, 3000);
        }
        #endregion

        #region 结束某个人或自己发言
        /// <summary>
        /// 停止发言
        /// </summary>
        /// <param name="imId"></param>
        /// <returns></returns>
        public async Task StopSpeak(string imId)
        {
            // Stopping oneself goes through the live window's stop command; stopping another user
            // notifies them and then clears their slot in the group fields.
            if (imId == _loginInfo.GetIMId())
            {
                LiveModel.StopLiveCommand();
            }
            else
            {
                await SendLiveData(LiveUserExtensions.CreateStopSpeakByPresenterMessage(imId));
                await SetStopSpeakCustomString(imId);
            }
        }
        /// <summary>
        /// 发言人停止发言
        /// </summary>
        /// <param name="data"></param>
        [Obsolete("发言人自己结束发言，直接自己修改群自定义字段，不用发送此消息")]
        private ValueTask ReceiveStopSpeak(LiveDataInfo data)
        {
            // Only the presenter clears the slot of the sender who stopped speaking.
            if (!_isPresenter) return default;
            return SetStopSpeakCustomString(data.FromId);
        }
        /// <summary>
        /// 设置群自定义
        /// </summary>
        /// <param name="imId"></param>
        /// <returns></returns>
        private ValueTask SetStopSpeakCustomString(string imId)
        {
            // Nothing is written when imId holds no slot; otherwise the slot's key gets the
            // empty-speaker string. That comes back as a tip, and ChangeSpeakerStatus then moves
            // the user back to the audience.
            if (!LiveUserExtensions.GetSpeaker(_groupCustomInfo, imId, out var speakerInfo)) return default;
            return new ValueTask(_imClient.GroupModifyGroupCustomString(LiveInfo.GroupId, speakerInfo.Key,
                LiveUserExtensions.GetNullSpeakerCustomString()));
        }
        /// <summary>
        /// 主讲人停止了某个发言人的发言
        /// </summary>
        /// <param name="data"></param>
        private void ReceiveStopSpeakByPresenter(LiveDataInfo data)
        {
            // Only the addressed user sees the tip; their slot is cleared separately by the
            // presenter's SetStopSpeakCustomString.
            if (data.ToId != _loginInfo.GetIMId()) return;
            LiveModel.UpdateApplyTip($"主讲已结束您的发言，您已进入观看席");
        }
        /// <summary>
        /// 结束发言
        /// </summary>
        public Task StopSpeak()
        {
            // A speaker ending their own turn clears their slot directly instead of messaging the
            // presenter.
            return SetStopSpeakCustomString(_loginInfo.GetIMId()).AsTask();
        }

        #endregion

        #region 发言相关
        /// <summary>
        /// 获取发言人最大数量
        /// </summary>
        /// <returns></returns>
        public int GetMaxSpeakerCount()
        {
            // Number of speaker slots counted in Load; it is also used in the seats-full messages.
            return _maxSpeakerCount;
        }
        /// <summary>
        /// 主讲人撤销邀请
        /// </summary>
        /// <param name="imId"></param>
        public Task CancelInviteSpeak(string imId)
        {
            // Sent to the whole group; only the invitee acts on it, by raising the
            // CancelInviteSpeak event.
            return SendLiveData(LiveUserExtensions.CreateCancelInviteSpeakMessage(imId));
        }

        #region 邀请

        /// <summary>
        /// 邀请发言
        /// </summary>
        public Task InviteSpeak(string imId)
        {
            // The invitee handles this in ReceiveInviteSpeak; the answer comes back as an agree or
            // disagree result message.
            return SendLiveData(LiveUserExtensions.CreateInviteSpeakMessage(imId));
        }
        /// <summary>
        /// 邀请发言超时
        /// </summary>
        /// <param name="item"></param>
        public Task InviteSpeakTimeout(LiveUserItem item)
        {
            // The presenter sees the tip locally and the invitee gets a timeout message that
            // closes their invite prompt.
            LiveModel.UpdateApplyTip($"{item.GetUserInfo().UserName}未响应，已撤销邀请");
            return SendLiveData(LiveUserExtensions.CreateInviteSpeakTimeoutMessage(item.GetUserInfo().ImId));
        }
        /// <summary>
        /// 拒绝邀请
        /// </summary>
        /// <param name="data"></param>
        private void ReceiveRefuseInviteSpeak(LiveDataInfo data)
        {
            // Only the presenter handles refusals; an unknown sender is ignored, otherwise the tip
            // is shown and the invite flag is cleared.
            if (!_isPresenter) return;
            var item = _userListModel.GetItem(data.FromId);
            if (item == null) return;
            //修改UI
            LiveModel.UpdateApplyTip($"{item.GetUserInfo().UserName}拒绝上台发言");
            UserListModel.ChangeInviteSpeakStatus(item, false);
        }
        /// <summary>
        /// 同意邀请
        /// </summary>
        /// <param name="data"></param>
        private async Task ReceiveAgreeInviteSpeak(LiveDataInfo data)
        {
            // The invite flag is cleared before the slot is taken; if no slot is free, the invitee
            // is told the maximum speaker count.
            if (!_isPresenter) return;
            //修改UI
            var item = UserListModel.GetItem(data.FromId);
            if (item != null)
            {
                UserListModel.ChangeInviteSpeakStatus(item, false);
            }
            //在用户列表设置状态
            if (!await AddSpeaker(data.FromId))
            {
                await SendLiveData(LiveUserExtensions.CreateAddSpeakUserErrorMessage(data.FromId, _maxSpeakerCount));
            }
        }
        /// <summary>
        /// 增加发言人
        /// </summary>
        /// <param name="imId"></param>
        /// <returns></returns>
        private async Task<bool> AddSpeaker(string imId)
        {
            // A user who already holds a slot counts as success, and nothing is written.
            if (LiveUserExtensions.GetSpeaker(_groupCustomInfo, imId, out var exitSpeaker))
            {
                return true;
            }

            // A false result from the extension is treated by callers as a full stage.
            if (LiveUserExtensions.AddSpeaker(_groupCustomInfo, imId, out var newSpeaker) == false)
            {
                return false;
            }

            // Writes the chosen slot key and value to the group; every client then moves the user
            // when the tip arrives.
            await _imClient.GroupModifyGroupCustomString(LiveInfo.GroupId, newSpeaker.Key, newSpeaker.Value);
            return true;
        }

        /// <summary>
        /// 收到邀请发言
        /// </summary>
        /// <param name="data"></param>
        private void ReceiveInviteSpeak(LiveDataInfo data)
        {
            // Only the invitee reacts, by raising CustomEvent with a callback the UI calls with
            // the answer.
            if (data.ToId != _loginInfo.GetIMId()) return;
            var eventInfo = new LiveEventInfo
            {
                Key = "InviteSpeak",
                LiveDataInfo = data,
                InviteSpeakCompleted = inviteSpeakCompleted =>
                {
                    // A null answer sends nothing; true or false sends the matching result
                    // message, whose FromId tells the presenter who answered.
                    if (!inviteSpeakCompleted.HasValue) return;
                    //发送接受或取消消息
                    var liveData = LiveUserExtensions.CreateInviteSpeakResultMessage((bool)inviteSpeakCompleted);
                    _ = SendLiveData(liveData);
                }
            };
            LiveModel.CustomEvent?.Invoke(eventInfo);
        }
        /// <summary>
        /// 邀请发言取消通知
        /// </summary>
        /// <param name="data"></param>
        private void ReceiveInviteSpeakCancel(LiveDataInfo data)
        {
            // Lets the UI close the invite prompt for the addressed user.
            if (data.ToId != _loginInfo.GetIMId()) return;
            var eventInfo = new LiveEventInfo
            {
                Key = "CancelInviteSpeak",
                LiveDataInfo = data
            };
            LiveModel.CustomEvent?.Invoke(eventInfo);
        }

        /// <summary>
        /// 添加人失败
        /// </summary>
        /// <param name="data"></param>
        private void ReceiveAddInviteSpeakUserError(LiveDataInfo data)
        {
            // The error text from the presenter is passed to the live window.
            if (data.ToId != _loginInfo.GetIMId()) return;
            LiveModel.AddInviteSpeakUserErrorCallback(data.Message);
        }
        /// <summary>
        /// 邀请超时
        /// </summary>
        /// <param name="data"></param>
        private void ReceiveInviteSpeakTimeout(LiveDataInfo data)
        {
            if (data.ToId != _loginInfo.GetIMId()) return;
            // A timeout raises the same CancelInviteSpeak key as a cancel, so the UI handles both
            // alike.
            var eventInfo = new LiveEventInfo
            {
                Key = "CancelInviteSpeak",
                LiveDataInfo = data
            };
            LiveModel.CustomEvent?.Invoke(eventInfo);
        }
        #endregion

        #region 申请发言

        #region 修改摄像头麦克风状态

        /// <summary>
        /// 修改摄像头标志位
        /// </summary>
        /// <param name="imId"></param>
        /// <param name="isOpenCamera"></param>
        public async void ModifyCameraStatus(string imId, bool isOpenCamera)
        {
            // Finds the slot held by imId; a user with no slot, or with the flag already at the
            // requested value, causes no write.
            var kv = _groupCustomInfo.SpeakDict.FirstOrDefault(m => m.Value?.Id == imId);
            if (kv.Value == null)
            {
                return;
            }

            if (kv.Value.IsOpenCamera == isOpenCamera)
            {
                return;
            }

            // The cached slot is changed first, and then the whole slot string is written back so
            // the other clients see the new camera flag.
            kv.Value.IsOpenCamera = isOpenCamera;
            var value = LiveUserExtensions.GetSpeakCustomString(kv.Value);
            await _imClient.GroupModifyGroupCustomString(LiveInfo.GroupId, kv.Key, value);
        }
        /// <summary>
        /// 修改麦克风标志位
        /// </summary>
        /// <param name="imId"></param>
        /// <param name="isOpenMicrophone"></param>
        public async void ModifyMicrophoneStatus(string imId, bool isOpenMicrophone)
        {
            // Same flow as ModifyCameraStatus, for the microphone flag.
            var kv = _groupCustomInfo.SpeakDict.FirstOrDefault(m => m.Value?.Id == imId);
            if (kv.Value == null)
            {
                return;
            }

            if (kv.Value.IsOpenMicrophone == isOpenMicrophone)
            {
                return;
            }

            kv.Value.IsOpenMicrophone = isOpenMicrophone;
            var value = LiveUserExtensions.GetSpeakCustomString(kv.Value);
            await _imClient.GroupModifyGroupCustomString(LiveInfo.GroupId, kv.Key, value);
        }

        #endregion

        /// <summary>
        /// 发送申请超时消息
        /// </summary>
        /// <param name="imId"></param>
        /// <returns></returns>
        public Task SendApplySpeakTimeout(string imId)
        {
            // Sent to the group; only the user named by imId reacts, in ReceiveApplySpeakTimeout.
            return SendLiveData(LiveUserExtensions.CreateApplySpeakTimeout(imId));
        }
        /// <summary>
        /// 收到申请发言
        /// </summary>
        /// <param name="data"></param>
        public async ValueTask ReceiveApplySpeak(LiveDataInfo data)
        {
            // Only the presenter handles applications; the applicant is added to the list if
            // missing, counted online and placed in the speak manager.
            if (!_isPresenter) return;
            //获取用户信息
            var item = await _userListModel.GetOrAddItem(data.FromId, out var isAdd);
            if (item == null) return;
            UserAdd(item, isAdd);
            SpeakManageModel.Add(item);
        }
        /// <summary>
        /// 收到取消申请发言
        /// </summary>
        /// <param name="data"></param>
        public void ReceiveCancelApplySpeak(LiveDataInfo data)
        {
            if (!_isPresenter) return;
            // Removes the sender's pending application from the speak manager.
            SpeakManageModel.Remove(data.FromId);
        }

        /// <summary>
        /// 允许发言
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<(bool, string)> AgreeApplySpeak(LiveUserItem item)
        {
            // Taking a slot comes first. A pending invite is then cancelled, with a 100 ms pause
            // before the agree message is sent.
            if (await AddSpeaker(item.GetUserInfo().ImId))
            {
                if (item.IsInviteSpeaking)
                {
                    await UserListModel.CancelInviteSpeak(item);
                    await Task.Delay(100);
                }
                await SendLiveData(LiveUserExtensions.CreateAgreeApplySpeakMessage(item.GetUserInfo().ImId));
                return (true, $"{item.GetUserInfo().UserName}已上台发言");
            }

            // For example, with three slots the message reports that the speaker seats already
            // hold 3 people.
            return (false, $"发言席已有{_maxSpeakerCount}人，新成员无法再上台发言");
        }
        /// <summary>
        /// 发送申请发言
        /// </summary>
        /// <returns></returns>
        public Task ApplySpeak()
        {
            // Goes to the whole group; only the presenter acts on it in ReceiveApplySpeak.
            return SendLiveData(LiveUserExtensions.CreateApplySpeakMessage());
        }
        /// <summary>
        /// 发送取消申请发言
        /// </summary>
        /// <returns></returns>
        public Task CancelApplySpeak()
        {
            return SendLiveData(LiveUserExtensions.CreateCancelApplySpeakMessage());
        }
        /// <summary>
        /// 申请发言超时
        /// </summary>
        public void ReceiveApplySpeakTimeout(LiveDataInfo data)
        {
            // Only the user named in the message is told that their application timed out.
            if (data.ToId != _loginInfo.GetIMId()) return;
            LiveModel.ApplySpeakTimeoutCallback();
        }
        /// <summary>
        /// 同意申请发言
        /// </summary>
        /// <param name="data"></param>
        private void ReceiveAgreeApplySpeak(LiveDataInfo data)
        {
            if (data.ToId != _loginInfo.GetIMId()) return;
            // Only a tip is shown; the move on stage comes from the slot change tip.
            LiveModel.UpdateApplyTip("主讲已同意您发言");
        }
        /// <summary>
        /// 设置允许申请发言状态
        /// </summary>
        /// <param name="isAllow"></param>
        public Task SetAllowApplySpeakStatus(bool isAllow)
        {
            // Writes "HandReqStatus"; the cached flag changes when the tip returns through
            // ReceiveAllowApplySpeakStatus.
            var isAllowStr = LiveUserExtensions.GetIsAllowApplySpeak(isAllow);
            return _imClient.GroupModifyGroupCustomString(LiveInfo.GroupId,
                "HandReqStatus", isAllowStr);
        }
        /// <summary>
        /// 获取允许申请发言状态
        /// </summary>
        /// <returns></returns>
        public bool GetIsAllowApplySpeak()
        {
            // Reads the cached flag; Load must have run first.
            return _groupCustomInfo.IsAllowApplySpeak;
        }
        /// <summary>
        /// 收到允许申请发言状态
        /// </summary>
        /// <param name="isAllow"></param>
        private void ReceiveAllowApplySpeakStatus(bool isAllow)
        {
            // The cache is always updated, but a user who holds a speaker slot (index 0 or higher)
            // gets no raise-hand UI change.
            _groupCustomInfo.IsAllowApplySpeak = isAllow;
            //自己已是发言人时不处理
            if (UserListModel.GetSpeakerItem(_loginInfo.GetIMId(), out _) >= 0) return;
            if (isAllow)
            {
                LiveModel.CancelForbidApplySpeakCallback();
            }
            else
            {
                LiveModel.ForbidApplySpeakCallback();
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region 其他方法

        /// <summary>
        /// 运行任务队列
        /// </summary>
        private void StartTaskQueue()
        {
            // LongRunning applies only until StartTask's first await; after that the loop
            // continues on thread-pool threads.
            Task.Factory.StartNew(StartTask, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// 开始任务
        /// </summary>
        /// <returns></returns>
        private async Task StartTask()
        {
            try
            {
                // Runs until the live window reports it has closed. An empty queue is polled every
                // 50 ms, and each item is awaited before the next is taken, so handlers never
                // overlap.
                while (LiveModel.IsCloseCompleted == false)
                {
                    if (_queueTask.TryDequeue(out var task) == false)
                    {
                        await Task.Delay(50);
                        continue;
                    }
                    await Task.Delay(1);
                    await RunTask(task);
                    task = null;
                }
            }
            catch (Exception e)
            {
                // The failing item was already dequeued, so after logging, the loop re-enters and
                // carries on with the next item.
                ComLogHelper.Error(e);
                await StartTask();
            }
        }

        /// <summary>
        /// 添加任务
        /// </summary>
        /// <param name="obj"></param>
        private void AddTask(object obj)
        {
            // Thread-safe enqueue; it is called from IM callbacks and from the system-message
            // handler.
            _queueTask.Enqueue(obj);
        }

        /// <summary>
        /// 运行任务
        /// </summary>
        /// <param name="obj"></param>
        private ValueTask RunTask(object obj)
        {
            // Dispatches by runtime type; objects of any other type are dropped.
            switch (obj)
            {
                case GroupTipsElem elem:
                    return RunGroupTipsEvent(elem);
                case LiveDataInfo liveData:
                    return ReceiveLiveData(liveData);
                case LiveStatusMsg liveStatusMsg:
                    return ReceiveLiveStatusChange(liveStatusMsg);
                case SysMsgExOpConfigLiveMsgCustomParam liveInfoData:
                    return ReceiveLiveInfoChange(liveInfoData);
            }
            return default;
        }
        #endregion
    }
}
