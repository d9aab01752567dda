/*
 * Keeps the observable list of courses, the groups the user has joined. ReadGroup reloads that
 * list from the IM service and returns one group ConvInfo per course, and SetMessage moves a
 * course with new activity to the top.
 */
using Common.IM.Model;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEnum;
using Common.Mvvm;
using MicroLecturer.IServices;
using MicroLecturer.Model;
using MicroLecturer.ViewModel.BaseData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MicroLecturer.ViewModel
{
    /// <summary>
    /// 课程列表：登录用户所在的课程群
    /// </summary>
    public class CourseListViewModel : VModelBase
    {
        private readonly ITIMServercs _timServercs;

        public CourseListViewModel(ITIMServercs timServercs)
        {
            _timServercs = timServercs;
        }

        public ObservableCollection<CourseInfoVo> Courses { get; } = new ObservableCollection<CourseInfoVo>();

        /// <summary>读取课程群，返回它们的会话</summary>
        public async Task<List<ConvInfo>> ReadGroup()
        {
            var groups = await _timServercs.IMBase.GetJoinedGroupList();
            var courses = groups.Select(g => new CourseInfoVo { ID = g.GroupId, Name = g.Name, Data = g }).ToList();
            // Only the collection update runs through the dispatcher; the network call and the
            // mapping happen before it. Each course is registered for name lookup before it is
            // shown.
            DispatcherHelper.Invoke(() =>
            {
                Courses.Clear();
                courses.ForEach(c =>
                {
                    CommonDataHelper.AddNameTarget(c);
                    Courses.Add(c);
                });
            });
            return courses.Select(c => new ConvInfo { Id = c.ID, ConvType = TIMConvType.Group }).ToList();
        }

        public CourseInfoVo GetCourseInfoBy(string id)
        {
            return Courses.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>有新消息的课程排到最前</summary>
        public void SetMessage(Message msg)
        {
            var course = GetCourseInfoBy(msg.ConvId);
            int index = course == null ? -1 : Courses.IndexOf(course);
            // Index 0 is already first and -1 means an unknown conversation, so both are left
            // alone. For example, index 3 moves to 0, and the entries formerly at 0 to 2 shift
            // down by one.
            if (index > 0)
            {
                Courses.Move(index, 0);
            }
        }
    }
}
