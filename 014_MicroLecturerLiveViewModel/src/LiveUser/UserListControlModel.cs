/*
 * Keeps the member panel of a live session: users sit in a speaker list, a sorted online list, or
 * a hidden not-joined pool, and the view model keeps the head counts for each. LoadUserInfos
 * builds the first state from a server user list. The Move and Remove methods later shift items
 * between the collections on the captured synchronization context. Every item ever created also
 * goes into _userItemSet, which GetItem searches and GetNotJoinUserItemsAsync scans. Speaker
 * actions are passed on to LiveUserModel, with FluentScheduler jobs for invite timeouts and a
 * once-a-minute audit poll. LiveUserModel and SpeakManageViewModel are not set by the constructor
 * and must be assigned before any command or method that uses them runs.
 */
using Common.IM.Enums;
using Common.IM.TIMEntity.UserProfile;
using Common.CommonLibrary.Extensions;
using FluentScheduler;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Common.Model.Login;
using Common.IM;
using Common.CommonLibrary;
using System.Linq;

namespace MicroLecturerLive.ViewModel.LiveUser
{
    public class UserListControlModel: ViewModelBase
    {
        #region object

        /// <summary>
        /// Registry of every LiveUserItem created here: speakers, online users and not-joined users
        /// alike. Lookups build a throwaway key item, so matching depends on LiveUserItem's
        /// equality. Nothing in this class removes entries, so an item stays findable after it
        /// moves between lists.
        /// </summary>
        private readonly HashSet<LiveUserItem> _userItemSet = new HashSet<LiveUserItem>();

        #endregion

        #region property

        /// <summary>
        /// 发言管理
        /// </summary>
        public SpeakManageViewModel SpeakManageViewModel { get; set; }

        private bool _isOpenNotJoin;

        private readonly LoginInfo _loginInfo;
        private readonly IConfigService _configService;
        private readonly SynchronizationContext _syncContext;
        private readonly IMClient _imClient;
        private readonly ILiveService _liveService;
        private string _searchText;
        private int _onlineCount;
        private int _totalCount;
        private int _notJoinCount;
        private LiveStatusEnum _liveStatus;

        /// <summary>
        /// 登录用户是演讲者
        /// </summary>
        private bool _isLoginUserPresenter;
        private LiveType _liveType;
        private LiveWay _liveWay;

        /// <summary>
        /// 总的真实在直播间人数
        /// </summary>
        private int _totalJoinCount;

        /// <summary>
        /// 是否有发言席
        /// </summary>
        private bool _isSpeaker;

        /// <summary>
        /// 待审核
        /// </summary>
        private bool _hasAudit;

        /// <summary>
        /// Null until StartCheckAudit sets it to true. StopCheckAudit removes the audit job only
        /// when it is true.
        /// </summary>
        private bool? _isStart;

        /// <summary>
        /// 打开未加入窗口
        /// </summary>
        public bool IsOpenNotJoin
        {
            get => _isOpenNotJoin;
            set => Set(ref _isOpenNotJoin, value);
        }
        /// <summary>
        /// 待审核
        /// </summary>
        public bool HasAudit
        {
            get => _hasAudit;
            set => Set(ref _hasAudit, value);
        }

        /// <summary>
        /// 是否有发言席
        /// </summary>
        public bool IsSpeaker
        {
            get => _isSpeaker;
            set => Set(ref _isSpeaker, value);
        }

        /// <summary>
        /// 总的真实在直播间人数
        /// </summary>
        public int TotalJoinCount
        {
            get => _totalJoinCount;
            set => Set(ref _totalJoinCount, value);
        }

        /// <summary>
        /// 直播参与方式
        /// </summary>
        public LiveWay LiveWay
        {
            get => _liveWay;
            set => Set(ref _liveWay, value);
        }

        /// <summary>
        /// 直播类型
        /// </summary>
        public LiveType LiveType
        {
            get => _liveType;
            set => Set(ref _liveType, value);
        }

        /// <summary>
        /// 登录用户是演讲者
        /// </summary>
        public bool IsLoginUserPresenter
        {
            get => _isLoginUserPresenter;
            set => Set(ref _isLoginUserPresenter, value);
        }

        /// <summary>
        /// 直播状态
        /// </summary>
        public LiveStatusEnum LiveStatus
        {
            get => _liveStatus;
            set => Set(ref _liveStatus, value);
        }

        /// <summary>
        /// 未参与的人数
        /// </summary>
        public int NotJoinCount
        {
            get => _notJoinCount;
            set => Set(ref _notJoinCount, value);
        }

        /// <summary>
        /// 直播主界面model
        /// </summary>
        public LiveUserControlModel LiveUserModel { get; set; }
        
        /// <summary>
        /// 总人数
        /// </summary>
        public int TotalCount
        {
            get => _totalCount;
            set => Set(ref _totalCount, value);
        }

        /// <summary>
        /// 在线人数
        /// </summary>
        public int OnlineCount
        {
            get => _onlineCount;
            set => Set(ref _onlineCount, value);
        }

        /// <summary>
        /// 在线人员
        /// </summary>
        public ObservableCollection<LiveUserItem> UserItems
        {
            get => _userItems;
            set => Set(ref _userItems, value);
        }

        /// <summary>
        /// 未加入
        /// </summary>
        public ObservableCollection<LiveUserItem> NotJoinUserItems
        {
            get => _notJoinUserItems;
            set => Set(ref _notJoinUserItems, value);
        }

        /// <summary>
        /// 正在发言
        /// </summary>
        public ObservableCollection<LiveUserItem> SpeakItems
        {
            get => _speakItems;
            set => Set(ref _speakItems, value);
        }

        /// <summary>
        /// 搜索文本
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// 添加用户
        /// </summary>
        public ICommand AddUserCommand { get; set; }

        /// <summary>
        /// 打卡发言管理
        /// </summary>
        public ICommand OpenSpeakManageCommand { get; set; }

        /// <summary>
        /// 打开未加入
        /// </summary>
        public ICommand OpenNotJoinCommand { get; set; }
        /// <summary>
        /// 关闭未加入
        /// </summary>
        public ICommand CloseNotJoinCommand { get; set; }
        
        /// <summary>
        /// 正在发言
        /// </summary>
        private ObservableCollection<LiveUserItem> _speakItems = new ObservableCollection<LiveUserItem>();

        /// <summary>
        /// 在线人员
        /// </summary>
        private ObservableCollection<LiveUserItem> _userItems = new ObservableCollection<LiveUserItem>();

        /// <summary>
        /// 未加入
        /// </summary>
        private ObservableCollection<LiveUserItem> _notJoinUserItems = new ObservableCollection<LiveUserItem>();

        #endregion

        #region function

        /// <summary>
        /// Binds the commands only. LiveUserModel and SpeakManageViewModel are assigned through
        /// their properties afterwards.
        /// </summary>
        public UserListControlModel(LoginInfo loginInfo, IConfigService configService, SynchronizationContext syncContext, IMClient imClient, ILiveService liveService)
        {
            _loginInfo = loginInfo;
            _configService = configService;
            _syncContext = syncContext;
            _imClient = imClient;
            _liveService = liveService;
            SearchCommand = new RelayCommand(Search);
            OpenSpeakManageCommand = new RelayCommand(OpenSpeakManage);
            AddUserCommand = new RelayCommand(AddUser);
            OpenNotJoinCommand = new RelayCommand(OpenNotJoin);
            CloseNotJoinCommand = new RelayCommand(CloseNotJoin);
        }


        private void CloseNotJoin()
        {
            IsOpenNotJoin = false;
        }
        /// <summary>
        /// Generation counter for OpenNotJoin. Each call increments it and keeps its own value, so
        /// an older call that resumes after a newer one has started sees a mismatch and stops
        /// adding.
        /// </summary>
        private long _openLock = 0;
        /// <summary>
        /// Clears the list, builds the not-joined set on a background thread, then adds items one
        /// at a time, yielding between adds so other queued work can run. Example: two quick opens
        /// take lock values 1 and 2. When the first resumes, _openLock is 2, so only the second
        /// fills the list.
        /// </summary>
        private async void OpenNotJoin()
        {
            IsOpenNotJoin = true;
            var curLock = Interlocked.Increment(ref _openLock);
            NotJoinUserItems.Clear();

            var items = await GetNotJoinUserItemsAsync();

            // If CloseNotJoin ran while the scan was in progress, nothing is added.
            if (!IsOpenNotJoin)
            {
                return;
            }

            foreach (var item in items)
            {
                if (curLock != _openLock)
                {
                    return;
                }

                NotJoinUserItems.Add(item);
                await Task.Yield();
            }
        }
        /// <summary>
        /// 打开发言管理
        /// </summary>
        private void OpenSpeakManage()
        {
            LiveUserModel.LiveModel.CustomEvent?.Invoke(new LiveEventInfo {Key = "OpenSpeakManage", SpeakManageViewModel = SpeakManageViewModel });
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void Search()
        {
            // The filter is set on the default view of UserItems, so the bound list hides rows
            // without changing the collection or the stored indexes.
            var collectionView = CollectionViewSource.GetDefaultView(UserItems);
            collectionView.Filter = x =>
            {
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    // This is an exact, case-insensitive match on the whole name, not a substring
                    // match. " Ann " matches "ann" but not "Anna". Blank text shows everyone.
                    return (x is LiveUserItem z && string.Equals(z.Name, SearchText.Trim(), StringComparison.OrdinalIgnoreCase));
                }
                return true;
            };
        }

        /// <summary>
        /// 获取item
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public LiveUserItem GetItem(LiveUserInfo userInfo)
        {
            // A temporary item serves as the lookup key. TryGetValue hands back the stored
            // instance, or null if there is none.
            var key = new LiveUserItem(userInfo);
            _userItemSet.TryGetValue(key, out var item);
            return item;
        }

        /// <summary>
        /// 获取item
        /// </summary>
        /// <param name="imId"></param>
        /// <returns></returns>
        public LiveUserItem GetItem(string imId)
        {
            // A null or empty id returns null without building a key.
            if (imId.IsNullOrEmpty())
            {
                return null;
            }
            return GetItem(new LiveUserInfo { ImId = imId });
        }

        /// <summary>
        /// 获取item,uni不存在则添加
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="isAdd"></param>
        /// <returns></returns>
        public ValueTask<LiveUserItem> GetOrAddItem(LiveUserInfo userInfo, out bool isAdd)
        {
            // If the item exists it is returned synchronously. Otherwise AddItem may fall back to
            // the caller's userInfo. isAdd is true whenever the item was missing, even if AddItem
            // then yields null.
            var item = GetItem(userInfo);
            isAdd = item == null;
            return item != null ? new ValueTask<LiveUserItem>(item) : new ValueTask<LiveUserItem>(AddItem(userInfo, true));
        }

        /// <summary>
        /// 获取item,uni不存在则添加
        /// 如果是从邀请发言席返回并且用户不在直播间，返回的数据不准确，会找资料返回
        /// </summary>
        /// <param name="imId"></param>
        /// <param name="isAdd"></param>
        /// <returns></returns>
        public ValueTask<LiveUserItem> GetOrAddItem(string imId, out bool isAdd)
        {
            // Only the IM id is known here, so a missing user is filled from the IM profile
            // (false) rather than from this near-empty info.
            var userInfo = new LiveUserInfo { ImId = imId };
            var item = GetItem(userInfo);
            isAdd = item == null;
            return item != null ? new ValueTask<LiveUserItem>(item) : new ValueTask<LiveUserItem>(AddItem(userInfo, false));
        }

        /// <summary>
        /// 添加item
        /// 从邀请发言判断用户不在直播间的情况添加，需要查询直播间数据获取正确的信息
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="isUseCurUserInfo"></param>
        private async Task<LiveUserItem> AddItem(LiveUserInfo userInfo, bool isUseCurUserInfo)
        {
            // Asks the server for this live's user list filtered by the id, then takes the exact
            // ImId match.
            var userList = await _liveService.GetLiveUserList(LiveUserModel.LiveInfo.Id, userInfo.GetIMId());
            var liveUserInfo = userList?.FirstOrDefault(m => m.ImId == userInfo.GetIMId());
            // There is no server record. Either the IM profile is used (which returns null on
            // failure, ending with null) or the caller's own info is used as is.
            if (liveUserInfo == null)
            {
                if (!isUseCurUserInfo)
                {
                    liveUserInfo = await GetUserInfoFormIm(userInfo.GetIMId());
                    if (liveUserInfo == null)
                    {
                        return null;
                    }
                }
                else
                {
                    liveUserInfo = userInfo;
                }
            }

            // The third argument flags the logged-in user by comparing IM ids.
            var item = new LiveUserItem(liveUserInfo, this, liveUserInfo.ImId == _loginInfo.GetIMId());
            // The item is prepared with SetOtherInfo, as not-joined users are in LoadUserInfos. It
            // is registered only in the set and not placed in any visible list.
            item.SetOtherInfo();
            _userItemSet.Add(item);
            return item;
        }

        /// <summary>
        /// 加载用户数据
        /// </summary>
        /// <param name="userList"></param>
        /// <param name="customInfo"></param>
        /// <param name="isLoginUserPresenter"></param>
        /// <returns>刷新成功数</returns>
        public int LoadUserInfos(List<LiveUserInfo> userList, LiveGroupCustomInfo customInfo, bool isLoginUserPresenter)
        {
            // Splits the users in one pass, with speakers taking precedence over online users and
            // online users over the rest. Example users: A speaker, online, LivePlay; B online,
            // other join way; C offline, LivePlay; D offline, other way. This gives okCount 2,
            // TotalJoinCount 2 (A, C), TotalCount 3 (A, B, C) and NotJoinCount 1 (C). The return
            // value is okCount.
            IsLoginUserPresenter = isLoginUserPresenter;
            var speakingUserList = new List<LiveUserInfo>(3);
            var onlineUserList = new List<LiveUserInfo>(userList.Count);
            var notJoinUserList = new List<LiveUserInfo>(userList.Count);
            // The speaker ids come from the group's custom info and decide which users go to the
            // speaker list.
            var speakerList = customInfo.GetSpeakerIds().ToList();
            var notJoinCount = 0;
            var totallyLivingCount = 0;
            var okCount = 0;
            var totalCount = 0;
            foreach (var user in userList)
            {
                // The online count is taken before the branches, so online speakers count too.
                if (user.OnlineStatus == LiveUserOnlineStatus.Online)
                {
                    okCount++;
                }

                if (user.JoinWay == LiveJoinWay.LivePlay)
                {
                    totallyLivingCount++;
                }
                if (speakerList.Contains(user.ImId))
                {
                    speakingUserList.Add(user);
                    totalCount++;
                    continue;
                }

                if (user.OnlineStatus == LiveUserOnlineStatus.Online)
                {
                    onlineUserList.Add(user);
                    totalCount++;
                    continue;
                }

                notJoinUserList.Add(user);

                // Offline users who did not join by live play are pooled but left out of every
                // count.
                if (user.JoinWay == LiveJoinWay.LivePlay)
                {
                    notJoinCount++;
                    totalCount++;
                }
            }


            foreach (var userInfo in speakingUserList)
            {
                // A listed speaker with no matching SpeakDict entry is counted above but gets no
                // item at all.
                if (GetIsSpeak(userInfo.ImId, customInfo, out var speakInfo))
                {
                    var item = new LiveUserItem(userInfo, this, userInfo.ImId == _loginInfo.GetIMId());
                    item.SetSpeakInfos(speakInfo);
                    // The presenter goes first in the speaker list and the others follow in list
                    // order.
                    if (speakInfo.IsPresenter)
                    {
                        SpeakItems.Insert(0, item);
                    }
                    else
                    {
                        SpeakItems.Add(item);
                    }
                    _userItemSet.Add(item);
                }
            }
            // Items carry their own Index, which later RemoveAt calls rely on, so indexes are
            // refreshed from position 0 after the front insertions.
            SpeakItems.UpdateItemIndex(0);

            // Online users are sorted first. Inserting the self item at 0 then keeps it above the
            // sorted order.
            onlineUserList.Sort(DefaultLiveUserComparer.Default);

            foreach (var userInfo in onlineUserList)
            {
                var item = new LiveUserItem(userInfo, this, userInfo.ImId == _loginInfo.GetIMId());
                item.SetUserInfo();
                if (item.IsSelf)
                {
                    UserItems.Insert(0, item);
                }
                else
                {
                    UserItems.Add(item);
                }
                _userItemSet.Add(item);
            }
            UserItems.UpdateItemIndex(0);
            // Not-joined users are only registered. OpenNotJoin shows them on demand.
            foreach (var userInfo in notJoinUserList)
            {
                var item = new LiveUserItem(userInfo, this, userInfo.ImId == _loginInfo.GetIMId());
                item.SetOtherInfo();
                _userItemSet.Add(item);
            }

            TotalCount = totalCount;
            NotJoinCount = notJoinCount;
            TotalJoinCount = totallyLivingCount;
            return okCount;
        }

        private bool GetIsSpeak(string id, LiveGroupCustomInfo customInfo, out SpeakInfo speakInfo)
        {
            // FirstOrDefault on the dictionary yields a default pair whose Value is null when no
            // speak entry has this Id, and that null means "not speaking".
            speakInfo = customInfo.SpeakDict.FirstOrDefault(m => m.Value?.Id == id).Value;
            return speakInfo != null;
        }

        /// <summary>
        /// im上获取用户数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<LiveUserInfo> GetUserInfoFormIm(string id)
        {
            // On success the profile is converted with the status forced to Online. On failure the
            // method returns null.
            var (result, data) = await _imClient.GetUserProfile(id);
            if (result)
            {
                return data.ConvertToLiveUserInfo(LiveUserOnlineStatus.Online);
            }

            return null;
        }

        /// <summary>
        /// 移动用户到发言用户
        /// </summary>
        /// <param name="speakInfo"></param>
        public async ValueTask MoveUserToSpeaker(SpeakInfo speakInfo)
        {
            // The user leaves the speak-manage queue first, whichever path follows.
            SpeakManageViewModel.Remove(speakInfo.Id);
            
            
            //判断是否在发言席 
            if (GetSpeakerItem(speakInfo.Id, out var item) >= 0)
            {
                // The user is already on the speaker list: only the speak info is refreshed, and
                // the invite flag and its timeout job are cleared.
                item.SetSpeakInfos(speakInfo);
                ChangeInviteSpeakStatus(item, false);
                return;
            }

            //在UserItems里面
            item = await GetOrAddItem(speakInfo.Id, out var isAdd);
            if (item == null)
            {
                return;
            }

            // Corrects the counts for a user coming from the not-joined state. A non-LivePlay user
            // was never in TotalCount, so it is added. A newly created LivePlay user enters both
            // totals. An existing LivePlay user was already in TotalCount, so only NotJoinCount
            // drops.
            if (item.ItemType == UserItemType.NotJoin)
            {
                if (item.GetUserInfo().JoinWay != LiveJoinWay.LivePlay)
                {
                    TotalCount++;
                }
                else if (isAdd)
                {
                    TotalCount++;
                    TotalJoinCount++;
                }
                else
                {
                    NotJoinCount--;
                }
            }

            // Send runs the delegate synchronously on the captured context, so the bound
            // collections change on that thread and the method continues only after the change.
            _syncContext.Send(_ =>
            {
                // A Normal item is still in UserItems at its stored Index. It is removed there,
                // and the indexes after it are renumbered.
                if (item.ItemType == UserItemType.Normal)
                {
                    UserItems.RemoveAt(item.Index);
                    UserItems.UpdateItemIndex(item.Index);
                }
                item.SetSpeakInfos(speakInfo);
                SpeakItems.Add(item);
                SpeakItems.UpdateItemIndex(0);
            }, null);
        }

        /// <summary>
        /// 添加item到userItems
        /// </summary>
        /// <param name="item"></param>
        public void AddItemToUserItem(LiveUserItem item)
        {
            // The item is switched to the online state before its sort position is worked out.
            item.SetUserInfo();

            //排序插入
            var comparer = DefaultLiveUserComparer.Default;
            var index = 0;
            // Linear scan for the first item that sorts after the new one. The self item is
            // skipped so it stays first. Example: for [self, B, D] and a new C where B < C < D,
            // the scan stops at index 2.
            for (index = 0; index < UserItems.Count; index++)
            {
                if (!UserItems[index].IsSelf && comparer.Compare(item.GetUserInfo(), UserItems[index].GetUserInfo()) < 0)
                {
                    break;
                }
            }

            _syncContext.Send(_ =>
            {
                UserItems.Insert(index, item);
            }, null);
            // Only positions from the insertion point onward change, so renumbering starts there.
            UserItems.UpdateItemIndex(index);
        }

        /// <summary>
        /// 移除门户条目的显示
        /// </summary>
        /// <param name="item"></param>
        public void RemoveUserItem(LiveUserItem item)
        {
            // RemoveAt uses the item's stored Index, so UpdateItemIndex must have been kept
            // current by every earlier change to UserItems.
            item.SetOtherInfo();
            _syncContext.Send(_ =>
            {
                UserItems.RemoveAt(item.Index);
            }, null);
            UserItems.UpdateItemIndex(0);
        }

        /// <summary>
        /// 将发言人移动到成员
        /// </summary>
        /// <param name="imId"></param>
        public void MoveSpeakerToUser(string imId)
        {
            //获取item
            var index = GetSpeakerItem(imId, out var item);
            // A user who is not on the speaker list is ignored.
            if (item == null)
            {
                return;
            }

            _syncContext.Send(_ =>
            {
                SpeakItems.RemoveAt(index);
            }, null);
            SpeakItems.UpdateItemIndex(0);
            // Online speakers go back into the sorted user list. The others return to the
            // not-joined pool, counted only when they joined by live play.
            if (item.OnlineStatus == LiveUserOnlineStatus.Online)
            {
                AddItemToUserItem(item);
            }
            else
            {
                if (item.GetUserInfo().JoinWay == LiveJoinWay.LivePlay)
                {
                    NotJoinCount++;
                }
                item.SetOtherInfo();
            }
        }

        /// <summary>
        /// Returns the position in SpeakItems together with the item. Callers treat a value of 0 or
        /// more as found.
        /// </summary>
        public int GetSpeakerItem(string imId, out LiveUserItem item)
        {
            return SpeakItems.GetItem(imId, out item);
        }

        /// <summary>
        /// 邀请发言
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async void InviteSpeak(LiveUserItem item)
        {
            // The limit counts every speaker seat, presenter included. When the seats are full, a
            // dialog is shown and no invite is sent.
            var maxSpeakerCount = LiveUserModel.GetMaxSpeakerCount();
            if (SpeakItems.Count >= maxSpeakerCount)
            {
                await LiveUserModel.ShowDialog($"发言席已有{maxSpeakerCount}人，新成员无法再上台发言");
                return;
            }

            var platformType = await _liveService.GetUserPlatformType(LiveUserModel.LiveInfo.GroupId, item.GetIMId());
            // Mini-program and web viewers are refused with a bubble message. An unknown platform
            // (null) is allowed through.
            if (platformType != null && platformType is (
                    PlatformType.MINIPROGRAM or
                    PlatformType.WEB or
                    PlatformType.WEB_MOBILE))
            {
                var bubbleMsg = $"[{item.GetUserInfo().UserName}]使用web端/小程序端观看直播，无法邀请上台";
                LiveUserModel.LiveModel.ShowBubble(bubbleMsg);
                return;
            }

            // The item is marked as inviting, which also starts the timeout job, before the invite
            // request is sent.
            ChangeInviteSpeakStatus(item, true);
            await LiveUserModel.InviteSpeak(item.GetUserInfo().ImId);
        }

        /// <summary>
        /// Run by the scheduled timeout job: clears the invite flag and its job, then informs
        /// LiveUserModel.
        /// </summary>
        private void InviteSpeakTimeout(LiveUserItem item)
        {
            ChangeInviteSpeakStatus(item, false);
            LiveUserModel.InviteSpeakTimeout(item);
        }

        /// <summary>
        /// A null item is a no-op. The job name comes from the user's ImId, so clearing the invite
        /// removes the same job that setting it scheduled.
        /// </summary>
        public void ChangeInviteSpeakStatus(LiveUserItem item, bool isInviteSpeaking)
        {
            if (item == null)
            {
                return;
            }

            item.IsInviteSpeaking = isInviteSpeaking;
            if (isInviteSpeaking)
            {
                // The delay is the configured LiveTimeout, cast to int and read as milliseconds.
                JobManager.AddJob(() => InviteSpeakTimeout(item),
                    s => s.WithName(item.GetUserInfo().ImId.GetInviteSpeakTimeoutJobName()).ToRunOnceIn((int)_configService.GetConfig().LiveTimeout).Milliseconds());
            }
            else
            {
                JobManager.RemoveJob(item.GetUserInfo().ImId.GetInviteSpeakTimeoutJobName());
            }
        }

        /// <summary>
        /// 取消邀请发言
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public Task CancelInviteSpeak(LiveUserItem item)
        {
            // Local invite state and the timeout job are cleared before the cancel request is
            // returned to the caller.
            ChangeInviteSpeakStatus(item, false);
            return LiveUserModel.CancelInviteSpeak(item.GetUserInfo().ImId);
        }

        /// <summary>
        /// This and the camera and microphone methods below only forward the user's ImId to
        /// LiveUserModel.
        /// </summary>
        public void StopSpeak(LiveUserItem item)
        {
            LiveUserModel.StopSpeak(item.GetUserInfo().ImId);
        }

        public void OpenCamera(LiveUserItem item)
        {
            LiveUserModel.OpenCamera(item.GetUserInfo().ImId);
        }

        public void CloseCamera(LiveUserItem item)
        {
            LiveUserModel.CloseCamera(item.GetUserInfo().ImId);
        }

        public void OpenMicrophone(LiveUserItem item)
        {
            LiveUserModel.OpenMicrophone(item.GetUserInfo().ImId);
        }

        public void CloseMicrophone(LiveUserItem item)
        {
            LiveUserModel.CloseMicrophone(item.GetUserInfo().ImId);
        }

        public void OpenForbid(LiveUserItem item)
        {
        }

        public void CancelForbid(LiveUserItem item)
        {
        }

        /// <summary>
        /// 允许自行发言
        /// </summary>
        /// <param name="item"></param>
        public void AgreeSpeak(LiveUserItem item)
        {
            // Approval is handled by SpeakManageViewModel.
            SpeakManageViewModel.AgreeSpeak(item);
        }

        /// <summary>
        /// 获取没有参加的人
        /// </summary>
        /// <returns></returns>
        public Task<SortedSet<LiveUserItem>> GetNotJoinUserItemsAsync()
        {
            // Runs on the thread pool. ToArray takes a snapshot of the set so the scan does not
            // walk the live HashSet.
            return Task.Run(() =>
            {
                // The SortedSet orders items by LiveUserItem's own comparison, and items that
                // compare equal keep only one entry.
                var list = new SortedSet<LiveUserItem>();
                foreach (var item in _userItemSet.ToArray())
                {
                    if (item.ItemType == UserItemType.NotJoin && item.GetUserInfo().JoinWay == LiveJoinWay.LivePlay)
                    {
                        list.Add(item);
                    }
                }
                return list;
            });
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        private void AddUser()
        {
            // Raises the open-join-user event, then immediately checks for pending audits instead
            // of waiting for the next poll.
            var liveEventInfo = new LiveEventInfo {Key = "OpenJoinUser", LiveId = LiveUserModel.LiveInfo.Id };
            LiveUserModel.LiveModel.CustomEvent?.Invoke(liveEventInfo);
            CheckAudit();
        }

        /// <summary>
        /// 开始检查待审核人员
        /// </summary>
        public void StartCheckAudit()
        {
            _isStart = true;
            // The first check runs at once and then every minute under a name tied to this live,
            // so StopCheckAudit can remove it.
            JobManager.AddJob(CheckAudit, s => s.WithName(GetAudioJobName()).ToRunNow().AndEvery(1).Minutes());
        }

        /// <summary>
        /// 停止检查待审核人员
        /// </summary>
        private void StopCheckAudit()
        {
            // When checking was never started, there is no job to remove.
            if (_isStart != true)
            {
                return;
            }
            JobManager.RemoveJob(GetAudioJobName());
        }

        /// <summary>
        /// 每分钟检查有没有人待审核
        /// </summary>
        private async void CheckAudit()
        {
            // Once the live has ended or been cancelled, the poll removes its own job instead of
            // querying.
            if (LiveStatus is LiveStatusEnum.Ended or LiveStatusEnum.Cancelled)
            {
                StopCheckAudit();
                return;
            }

            // Async void run by the scheduler: the result is written to HasAudit from whatever
            // thread resumes the await.
            var hasAudit = await _liveService.GetIsAudit(LiveUserModel.LiveInfo.Id);
            HasAudit = hasAudit;
        }

        private string GetAudioJobName()
        {
            // Built from the live id so that the start and stop calls address the same job.
            return "checkAudio_" + LiveUserModel.LiveInfo.Id;
        }


        #endregion
    }
}
