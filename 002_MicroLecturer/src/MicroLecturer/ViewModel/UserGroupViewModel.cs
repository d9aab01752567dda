/*
 * Drives the group chat side panel. It reacts to conversation-selection messages, loads the group
 * roster from the IM connection, and polls a REST presence query to mark members online or
 * offline. One threading Timer is always re-armed as a one-shot: a selection arms it,
 * TimerInterval reloads members when the conversation changed or the list is empty, and
 * OpenMemberWin then polls presence and re-arms it. membersData is the collection bound to the
 * view, so its changes are marshalled to the UI dispatcher. Setting FontStyleInfo to a non-null
 * value saves it to the ini file.
 */
using Autofac;

using Common.CommonLibrary.Extensions;

using Common.IM;


using Common.IM.IService;


using Common.IM.Model;

using Common.IM.TIMEntity.Group;

using Common.IM.TIMEntity.Message;

using Common.IM.TIMEntity.Message.Elem;

using Common.IM.TIMEntity.UserProfile;


using Common.IM.TIMEnum;

using Common.Log;

using Common.Mvvm;

using Common.Mvvm.Model;

using Common.ServiceLocator;

using GalaSoft.MvvmLight.Command;

using GalaSoft.MvvmLight.Messaging;

using IMControl.Helper;


using IMControl.Model;

using MicroLecturer.Model;

using MicroLecturer.Model.Base;

using MicroLecturer.ViewModel.BaseData;

using MicroLecturer.ViewModel.Chat;

using Newtonsoft.Json;

using System;

using System.Collections.Generic;

using System.Collections.ObjectModel;


using System.Drawing.Imaging;

using System.IO;

using System.Linq;

using System.Threading;

using System.Threading.Tasks;

using System.Windows;


using System.Windows.Media.Imaging;



namespace MicroLecturer.ViewModel

{
    public class UserGroupViewModel : MicroLecturer.ViewModel.Chat.ChatModelBase, IViewLoaded

    {



        /// <summary>
        /// Set only by RefreshClassName, from the course found by the current conversation id, and
        /// exposed through GroupDetail.
        /// </summary>
        GroupDetailInfo jsonGroupInfo;





        /// <summary>
        /// The conversation now shown. The timer callback and member loading compare against it, so
        /// results for an earlier selection are dropped.
        /// </summary>
        BaseData.ConversationItemVo conversationItem;





        /// <summary>
        /// Created stopped in RegistMessenger. Every Change call uses an Infinite period, so each
        /// tick has to schedule the next one.
        /// </summary>
        Timer timer;

        readonly ObservableCollection<MemberNodeVO> membersData = new ObservableCollection<MemberNodeVO>();





        FontStyleInfo _fontStyleInfo;





        bool isopenMemberWin = false;



        public UserGroupViewModel(IMClient imservice) : base(imservice)

        {

            // Registration also creates the timer, so it has to run before anything calls
            // timer.Change.
            RegistMessenger();



            InitInputFontStyle();



        }





        public FontStyleInfo FontStyleInfo

        {

            get { return _fontStyleInfo; }

            set

            {

                Set<FontStyleInfo>("FontStyleInfo", ref _fontStyleInfo, value);

                // A null style still raises the change notification but is not written to disk.
                if (value != null)

                {



                    SaveInputFontStyle(value);

                }

            }

        }



        /// <summary>
        /// If the ini file is missing, every field keeps its FontStyleInfo default. If a read
        /// returns text that does not parse, such as the empty default, the exception is swallowed
        /// and the fields not yet assigned keep their defaults.
        /// </summary>
        void InitInputFontStyle()

        {



            _fontStyleInfo = new FontStyleInfo();

            try

            {

                if (File.Exists(CommonDataHelper.iniFile))

                {

                    int fsize = int.Parse(Common.CommonLibrary.Utils.OperateIniFile.ReadIniData("InputFontStyle", "FontSize", "", CommonDataHelper.iniFile));

                    _fontStyleInfo.FontSize = fsize;



                    string tcolor = Common.CommonLibrary.Utils.OperateIniFile.ReadIniData("InputFontStyle", "Foreground", "", CommonDataHelper.iniFile);

                    // An empty colour keeps the default foreground instead of saving an empty
                    // value.
                    if (!string.IsNullOrEmpty(tcolor))

                    {

                        _fontStyleInfo.Foreground = tcolor;

                    }



                    bool isbold = bool.Parse(Common.CommonLibrary.Utils.OperateIniFile.ReadIniData("InputFontStyle", "IsBold", "", CommonDataHelper.iniFile));

                    _fontStyleInfo.IsBold = isbold;



                    bool isitalic = bool.Parse(Common.CommonLibrary.Utils.OperateIniFile.ReadIniData("InputFontStyle", "IsItalic", "", CommonDataHelper.iniFile));

                    _fontStyleInfo.IsItalic = isitalic;





                    bool isunderline = bool.Parse(Common.CommonLibrary.Utils.OperateIniFile.ReadIniData("InputFontStyle", "IsUnderline", "", CommonDataHelper.iniFile));

                    _fontStyleInfo.IsUnderline = isunderline;

                }

            }

            catch { }

        }



        /// <summary>
        /// Writes the five keys in order. An exception is logged and stops the remaining writes, so
        /// the file can hold a mix of new and old values.
        /// </summary>
        void SaveInputFontStyle(FontStyleInfo value)

        {

            try

            {

                Common.CommonLibrary.Utils.OperateIniFile.WriteIniData("InputFontStyle", "FontSize", value.FontSize.ToString(), CommonDataHelper.iniFile);

                Common.CommonLibrary.Utils.OperateIniFile.WriteIniData("InputFontStyle", "Foreground", value.Foreground.ToString(), CommonDataHelper.iniFile);



                Common.CommonLibrary.Utils.OperateIniFile.WriteIniData("InputFontStyle", "IsBold", value.IsBold.ToString(), CommonDataHelper.iniFile);

                Common.CommonLibrary.Utils.OperateIniFile.WriteIniData("InputFontStyle", "IsItalic", value.IsItalic.ToString(), CommonDataHelper.iniFile);

                Common.CommonLibrary.Utils.OperateIniFile.WriteIniData("InputFontStyle", "IsUnderline", value.IsUnderline.ToString(), CommonDataHelper.iniFile);

            }

            catch (Exception ex)

            {

                ComLogHelper.Error("保存最新文字样式设置出错：####" + ex.Message);

            }

        }



        /// <summary>

        /// 群成员窗口是否已经打开

        /// </summary>

        public bool IsOpenMemberWin

        {

            get { return isopenMemberWin; }

            set

            {

                Set<bool>("IsOpenMemberWin", ref isopenMemberWin, value);

            }

        }



        public GroupDetailInfo GroupDetail

        {

            get { return jsonGroupInfo; }

        }





        bool visible = true;

        public bool Visible

        {

            get { return visible; }

            set

            {

                if (value == visible)

                {

                    return;

                }



                Set<bool>("Visible", ref visible, value);

            }

        }



        /// <summary>
        /// For a different conversation it resets the name, the online count, the messages and the
        /// members, then fires the timer in 200 ms. For the same conversation it only refires the
        /// timer in 50 ms, keeping the loaded members.
        /// </summary>
        void InitUserGroupTalk2(BaseData.ConversationItemVo conversation)

        {

            if (conversation == null)

            {

                return;

            }



            if (conversation != this.conversationItem)

            {

                this.conversationItem = conversation;

                GroupName = conversation.Name;

                // Reset to 0 so the title reads "0/n" until a presence poll sees a change.
                onlineUserCount = 0;



                ViewItemSource.Clear();



                membersData.Clear();

                timer.Change(200, Timeout.Infinite);



            }

            else

            {

                timer.Change(50, Timeout.Infinite);

            }

        }







        /// <summary>
        /// Starts at int.MaxValue. It is written by the presence task only when someone's status
        /// changes, and read by RefreshClassName for the title.
        /// </summary>
        int onlineUserCount = int.MaxValue;

        /// <summary>

        /// 群组名称

        /// </summary>

        public string GroupName

        {

            get { return groupName; }

            set

            {

                Set<string>("GroupName", ref groupName, value);

            }

        }

        string groupName;



        /// <summary>

        /// 行政班级名称

        /// </summary>

        public string AdminclassName

        {

            get { return adminclassName; }

            set

            {

                Set<string>("AdminclassName", ref adminclassName, value);

            }

        }

        string adminclassName;



        /// <summary>

        /// 刷新行政班级、成员数量

        /// </summary>

        void RefreshClassName()

        {

            // Needs currentConvInfo from the base class and a CourseInfoVo in the name cache;
            // otherwise neither the class name nor the title changes. The title is "online/total":
            // for example, 3 online of 12 members gives "3/12".
            if (currentConvInfo == null)

            {

                return;

            }



            var course = CommonDataHelper.GetNameTarget(currentConvInfo.Id) as CourseInfoVo;



            if (course != null)

            {

                jsonGroupInfo = course.Data;

            }

            else

            {

                return;

            }



            var className = jsonGroupInfo.Introduction;

            if (string.IsNullOrEmpty(className))

            {

                className = "未知班级";

            }



            var cntuser = membersData.ToArray().Count();

            AdminclassName = className ?? "";



            MemberTitle = string.Format("{0}/{1}", this.onlineUserCount, cntuser);

        }





        /// <summary>

        /// 群组成员

        /// </summary>

        public ObservableCollection<MemberNodeVO> Members

        {

            get { return membersData; }

        }





        string memberTitle;

        public string MemberTitle

        {

            get { return memberTitle; }

            set

            {

                Set<string>("MemberTitle", ref memberTitle, value);

            }

        }









        void RegistMessenger()

        {



            Messenger.Default.Register<MicroLecturer.ViewModel.BaseData.ConversationItemVo>(this, MicroLecturer.Model.Base.TIMMessengerToken.ConversationSelectChanged, ConversationSelectedChanged);





            // Due time and period are both Infinite, so the timer does not fire until a Change
            // call.
            timer = new Timer(TimerInterval, null, Timeout.Infinite, Timeout.Infinite);

        }



        /// <summary>
        /// Runs on a thread-pool thread. It reads conversationItem once so that a selection change
        /// during the run cannot swap it midway.
        /// </summary>
        void TimerInterval(object state)

        {

            var convitem = this.conversationItem;



            if (convitem == null)

            {

                return;

            }



            // For example, switching from group A to group B leaves SelectedConvInfo at A, so B's
            // roster is loaded. An empty list also forces a reload of the same group.
            if (convitem.ID != SelectedConvInfo?.Id || membersData.Count == 0)

            {

                StartLoadMembers(convitem.ID);

            }





            SelectedConvInfo = convitem.JsonItem;

            if (!this.visible)

            {

                Visible = true;



            }



            //开始打开成员窗口

            OpenMemberWin(state);

        }



        void SetMainWinMax(object obj)

        {

            SetMainWinStatus(WindowsStatus.Max);

        }



        void SetMainWinNomal(object obj)

        {

            SetMainWinStatus(WindowsStatus.Default);

        }



        void SetMainWinMin(object obj)

        {

            SetMainWinStatus(WindowsStatus.Min);

        }



        void SetMainWinHide(object obj)

        {

            SetMainWinStatus(WindowsStatus.Hide);

        }



        /// <summary>
        /// Each window-state helper ignores its argument and broadcasts the requested state on the
        /// ChangeWindowStatus token.
        /// </summary>
        void SetMainWinStatus(WindowsStatus windowsStatus)

        {

            Messenger.Default.Send<Model.WindowsStatus>(windowsStatus, MessengTokenOfUI.ChangeWindowStatus);

        }



        void ConversationSelectedChanged(BaseData.ConversationItemVo itemVo)

        {



            ComLogHelper.Debug(string.Format("#338# usergroup,type={0},{1},name={2}#", itemVo?.Type, itemVo?.ID, itemVo?.Name));



            // Only group conversations show this panel.
            if (itemVo != null && itemVo.Type == TIMConvType.Group)

            {

                InitUserGroupTalk2(itemVo);

                Visible = true;

            }

            else

            {

                // Any other type, or null, stops the timer and clears both conversation fields, so
                // a callback already queued finds no conversation and returns.
                timer.Change(Timeout.Infinite, Timeout.Infinite);





                SelectedConvInfo = null;



                conversationItem = null;



                Visible = false;

            }

        }



        /// <summary>
        /// Fire-and-forget load. StartNew with an async lambda yields a nested task, and Unwrap
        /// lets the fault continuation see exceptions thrown inside the lambda. The catch only
        /// covers failures while scheduling.
        /// </summary>
        void StartLoadMembers(string convid)

        {

            if (string.IsNullOrEmpty(convid))

            {

                return;

            }



            try

            {

                Task.Factory.StartNew(async () =>

                {



                    var da = await IMConnection.GroupGetMemberInfoList(convid);

                    // The roster is applied only if the user has not moved on to another
                    // conversation. The 100 ms timer then leads straight into the presence poll.
                    if (da.ret && convid == conversationItem?.ID)

                    {

                        await GroupMemberInfoHandler(da.json);

                        timer.Change(100, Timeout.Infinite);

                    }

                }).Unwrap().ContinueWith(t => ComLogHelper.Error("#267#", t.Exception), TaskContinuationOptions.OnlyOnFaulted);

            }

            catch (Exception ex)

            {

                ComLogHelper.Error("#267#", ex);

            }

        }







        void OpenMemberWin(object obj)

        {

            // An empty roster means loading has not finished or failed, so the timer retries in 3
            // seconds.
            if (!membersData.Any())

            {

                timer.Change(3000, Timeout.Infinite);

                return;

            }



            //1载入所有人员

            List<MemberNodeVO> lstusers = membersData.ToList();





            int cntmemeber = lstusers.Count;

            string[] account = lstusers.Select(c => c.ID).ToArray();





            #region 计数器



            int onlinecount = 0;







            int cntusers = account.Count();



            // Accounts are queried in pages of 500. For example, 1201 members gives 2.402, which
            // rounds up to 3 pages; any count up to 500 gives 1 page.
            const int size = 500;

            double cntpage = (double)cntusers / size;

            int pagenum = cntpage < 1 ? 1 : (int)Math.Ceiling(cntpage);



            int skipn = 0;



            #region 调用TIMREST服务

            // Not awaited. The timer is re-armed for 10 seconds right after this is scheduled, not
            // when the poll finishes.
            Task.Run(async () =>

             {



                 // Computed from the snapshot's IsOnline flags. Like the Except results below, it
                 // is lazy and is re-read each time it is enumerated.
                 var olduser = lstusers.Where(a => a.IsOnline).Select(a => a.ID);

                 List<string> onlineuser = new List<string>();





                 for (int i = 0; i < pagenum; i++)

                 {

                     skipn = i * size;

                     var apage = account.Skip(skipn).Take(size);





                     //统计人数

                     IEnumerable<string> lstonlineuser1 = await RefreshUserCount(apage);



                     onlineuser.AddRange(lstonlineuser1);

                     onlinecount += lstonlineuser1.Count();

                 }









                 // For example, previously online {a,b} and now polled {b,c} give newly online {c}
                 // and left {a}.
                 IEnumerable<string> lstuseronline = onlineuser.Except(olduser);

                 IEnumerable<string> lstuserleave = olduser.Except(onlineuser);



                 // If nobody changed state, the online count and the title are left as they were.
                 if (lstuseronline.Count() > 0 || lstuserleave.Count() > 0)

                 {

                     onlineUserCount = onlinecount;







                     // The member objects are bound to the view, so flag and icon updates are
                     // posted to the UI thread.
                     DispatcherHelper.InvokeAsync(() =>

                     {

                         //更新新上线的人状态



                         MemberNodeVO tempvo = null;

                         foreach (var sid in lstuseronline)

                         {

                             tempvo = lstusers.FirstOrDefault(p => p.ID.Equals(sid));

                             if (tempvo != null)

                             {

                                 tempvo.IsOnline = true;

                                 tempvo.HeaderIcon = HeaderHelper.Instance.GetUserImageSource(tempvo.ID, UserIconInfo.UserState.Online, UserIconInfo.ImageSize.Size24x24, false);

                             }

                         }







                         foreach (var sid in lstuserleave)

                         {

                             tempvo = lstusers.FirstOrDefault(p => p.ID.Equals(sid));

                             if (tempvo != null)

                             {

                                 tempvo.IsOnline = false;

                                 tempvo.HeaderIcon = HeaderHelper.Instance.GetUserImageSource(tempvo.ID, UserIconInfo.UserState.Offline, UserIconInfo.ImageSize.Size24x24, false);

                             }

                         }



                         RefreshClassName();

                         membersData.Sort();

                     });

                 }

             }





            );



            timer.Change(10000, Timeout.Infinite);



            #endregion



            #endregion



        }





        /// <summary>
        /// Resolves the REST client from the container; without one it returns an empty list. Only
        /// accounts reported as "Online" that also appear in membersData are returned. A nonzero
        /// ErrorCode returns an empty list, so the caller treats that page's members as offline.
        /// </summary>
        private async Task<IEnumerable<string>> RefreshUserCount(IEnumerable<string> account)

        {

            List<string> onlineuser = new List<string>();

            var forigner = AutofacLocator.Current.Resolve<ITimRestAPI>();



            if (forigner == null)

            {

                return onlineuser;

            }





            var resule = await forigner.Querystate(account.ToArray(), 0);



            var counts = 0;

            MemberNodeVO tempvo;

            if (resule.ErrorCode == 0)

            {

                foreach (var item in resule.QueryResult)

                {

                    // membersData belongs to the UI thread, so each lookup is run synchronously
                    // through the dispatcher.
                    tempvo = Application.Current.Dispatcher.Invoke(() => membersData.FirstOrDefault(p => p.ID == item.To_Account));



                    if (tempvo == null)

                    {

                        ComLogHelper.Info("#339# 注意 刷新用户状态,此ID没有在成员列表，why?? id=" + item.To_Account + "#");

                        continue;

                    }



                    if (item.Status.Equals("Online"))

                    {

                        counts++;

                        onlineuser.Add(item.To_Account);

                    }

                }

            }



            return onlineuser;

        }

        /// <summary>

        ///获取群组成员信息

        /// </summary>

        /// <param name="jsonTim"></param>

        /// <returns></returns>

        async Task<bool> GroupMemberInfoHandler(GroupMemberInfo[] jsonTim)

        {

            // A null roster returns false and leaves the members untouched.
            if (jsonTim == null)

            {

                return false;

            }





            ComLogHelper.Debug(string.Format("#318获取群组成员##,gid={0},usercount={1}", currentConvInfo?.Id, jsonTim.Count()));



            var stuRoster = jsonTim;







            INameInfo tempiname;

            List<string> lstnoExit = new List<string>();

            List<MemberNodeVO> lstadditems = new List<MemberNodeVO>();





            //启动登录账号

            var account = IMConnection.GetUserId();

            foreach (var item in stuRoster)

            {



                MemberNodeVO tempmem = new MemberNodeVO(item.Identifier, item.MemberRole);

                // Group admins and owners are flagged as teachers.
                tempmem.IsTeacher = item.MemberRole == TIMGroupMemberRole.Admin || item.MemberRole == TIMGroupMemberRole.Owner;



                // The group name card wins. A cached profile name is used only when there is no
                // card.
                if (!string.IsNullOrEmpty(item.NameCard))

                {

                    tempmem.DisplayName = item.NameCard;

                }



                lstadditems.Add(tempmem);



                //查找用户

                tempiname = CommonDataHelper.GetNameTarget(item.Identifier);



                // Members missing from the name cache are fetched from the IM service after the
                // list is built.
                if (tempiname == null)

                {

                    lstnoExit.Add(item.Identifier);

                    continue;

                }



                var iheader = tempiname as IHeaderInfo;



                if (iheader != null)

                {



                    if (string.IsNullOrEmpty(tempmem.DisplayName))

                    {

                        tempmem.DisplayName = iheader.Name ?? "";

                    }



                    tempmem.HeaderIconStr = iheader.HeaderIconStr;

                }



            }



            // An empty roster leaves the previous members in place. Otherwise the whole list is
            // replaced on the UI thread, each member is registered in the name cache, and each
            // starts with an offline icon.
            if (lstadditems.Any())

            {

                //刷新列表UI

                DispatcherHelper.Invoke(() =>

                {

                    membersData.Clear();



                    lstadditems.ForEach(p =>

                    {

                        CommonDataHelper.AddNameTarget(p);



                        p.HeaderIcon = HeaderHelper.Instance.GetUserImageSource(p.ID, UserIconInfo.UserState.Offline, UserIconInfo.ImageSize.Size24x24, false);

                        membersData.Add(p);

                    }

                    );

                });

            }





            if (lstnoExit.Any())

            {

                return await GetUsersFromTIM(lstnoExit);

            }



            return true;

        }





        /// <summary>
        /// Returns false only for empty input or a null profile list; a failed call still returns
        /// true. Matching members get their nickname and face URL, are registered in the cache
        /// again, and then their head images are downloaded.
        /// </summary>
        private async Task<bool> GetUsersFromTIM(IEnumerable<string> groupmems)

        {

            if (!groupmems.Any())

            {

                return false;

            }



            var result = await IMConnection.GetUserProfile(groupmems.ToArray());



            if (result.ret)

            {

                var alluser = result.json;



                if (alluser == null)

                {

                    return false;

                }



                //添加字典

                //查询成员信息





                try

                {

                    DispatcherHelper.Invoke(() =>

                    {

                        MemberNodeVO tempvo;





                        foreach (var item in alluser)

                        {



                            tempvo = membersData.FirstOrDefault(c => c.ID.Equals(item.Identifier));



                            if (tempvo != null)

                            {

                                tempvo.DisplayName = item.NickName;

                                tempvo.HeaderIconStr = item.FaceUrl;



                                CommonDataHelper.AddNameTarget(tempvo);

                            }

                        }

                    });



                    // Runs after the UI update; a failure here is logged with the other errors.
                    await HeaderHelper.Instance.DownloadUserHeads(alluser);



                }

                catch (Exception ex)

                {

                    ComLogHelper.Error("#439#", ex);

                }



            }





            return true;

        }













        /// <summary>
        /// The first element decides the route. A group tip updates the members and is still added
        /// to the messages, a group report is dropped, and anything else is appended.
        /// </summary>
        public override void SetMessage(Message msg)

        {



            var item = msg.Elems.FirstOrDefault();



            if (item.Type == TIMElemType.Group)

            {

                GroupTipsElem g = msg.Elems.FirstOrDefault() as GroupTipsElem;

                RefreshMember(g);



            }

            else if (item.Type == TIMElemType.GroupReport)

            {

                return;

            }



            ViewItemSource.Add(msg);

        }



        /// <summary>

        /// 刷新群成员

        /// </summary>

        /// <param name="tipobj"></param>

        void RefreshMember(GroupTipsElem tipobj)

        {

            // Join adds a node for each changed user, with an offline icon and a cache entry. Quit
            // removes a matching node if there is one. Other tip types change nothing.
            DispatcherHelper.Invoke(() =>

            {

                foreach (var aitem in tipobj.ChangedUserInfos)

                {





                    if (tipobj.TipType == TIMGroupTipType.Join)

                    {

                        MemberNodeVO vonode = new MemberNodeVO(aitem.Identifier);



                        vonode.DisplayName = aitem.NickName;

                        vonode.HeaderIconStr = aitem.FaceUrl;



                        vonode.HeaderIcon = BitmapFrame.Create(

    HeaderHelper.Instance.GetUserImageSource(aitem, UserIconInfo.UserState.Offline, UserIconInfo.ImageSize.Size24x24,false));



                        vonode.UserType = aitem.Role;

                        membersData.Add(vonode);



                        CommonDataHelper.AddNameTarget(vonode);



                        ComLogHelper.Debug("#655#GroupChat::adduser,id=" + tipobj.GroupId + ", name=" + aitem.NickName + ",userid=" + aitem.Identifier + "#");



                    }

                    else if (tipobj.TipType == TIMGroupTipType.Quit)

                    {

                        var mem = membersData.FirstOrDefault(c => c.ID == aitem.Identifier);



                        if (mem != null)

                        {

                            membersData.Remove(mem);



                            ComLogHelper.Debug("#655#GroupChat::removeUser,id=" + tipobj.GroupId + ",userid=" + aitem.Identifier + "#");

                        }

                    }

                }

            });



            // Runs after the dispatcher call returns, so the "online/total" title counts the
            // updated list.
            RefreshClassName();

            ComLogHelper.Debug(string.Format("#667#GroupChat::RefreshMember,id={0}, num={1}#", tipobj.GroupId, tipobj.MemberNum));

        }





        void IViewLoaded.LoadedAsync()

        {



        }





        /// <summary>

        /// 取消消息通知

        /// </summary>

        public void UnregisterMessenger()

        {

            // Removes every messenger registration this instance holds, including the selection
            // handler.
            Messenger.Default.Unregister(this);

        }

    }

}
