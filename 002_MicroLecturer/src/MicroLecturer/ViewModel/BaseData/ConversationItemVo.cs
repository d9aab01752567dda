/*
 * View objects for the conversation and course lists. Only Name, UnReadCount, LastMessage and
 * LastTime raise change notifications; the identifying properties are meant to be set once, when
 * the item is created.
 */
using Common.IM.Model;
using Common.IM.TIMEntity.Group;
using Common.IM.TIMEnum;
using GalaSoft.MvvmLight;
using MicroLecturer.Model;

namespace MicroLecturer.ViewModel.BaseData
{
    /// <summary>会话列表中的一个会话</summary>
    public class ConversationItemVo : ObservableObject
    {
        string name;
        int unReadCount;
        string lastMessage;
        long lastTime;

        public string ID { get; set; }
        public TIMConvType Type { get; set; }
        public ConvInfo JsonItem { get; set; }
        public string Name { get => name; set => Set(ref name, value); }
        public int UnReadCount { get => unReadCount; set => Set(ref unReadCount, value); }
        public string LastMessage { get => lastMessage; set => Set(ref lastMessage, value); }
        public long LastTime { get => lastTime; set => Set(ref lastTime, value); }
    }

    /// <summary>课程群</summary>
    public class CourseInfoVo : INameInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public GroupDetailInfo Data { get; set; }
    }
}
