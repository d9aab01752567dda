/*
 * Builds a two-level chapter tree and a selection of course, version, chapter and class, then
 * serializes it to JSON. It checks the camelCase fields the pages read, including the derived
 * chapter path, and checks that the picker objects are not written under their own names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.CommonLibrary.Extensions;
using Common.CustomControls;
using Newtonsoft.Json.Linq;
using RalneNix.Models;
using Xunit;

namespace RalneNix.Tests
{
    /// <summary>
    /// The picker's chosen course, version, chapter and classes as the attendance and question pages read them
    /// (GetSelectedCourseAndClassInfo). The picker view model itself holds WPF-typed fields, which Mono can't load.
    /// </summary>
    public class SelectCourseClassInfoTests
    {
        [Fact]
        public void The_page_gets_ids_names_and_the_chapter_path_root_first()
        {
            var unit = new Chapter { Id = "u1", Name = "第一单元", Children = new ObservableCollection<Chapter>() };
            // The lesson is linked both ways, through Parent and through the unit's Children.
            var lesson = new Chapter { Id = "l2", Name = "第二课", Parent = unit, Children = new ObservableCollection<Chapter>() };
            unit.Children.Add(lesson);
            var info = new SelectCourseClassInfo
            {
                SelectCourse = new CourseInfo { Id = "c", Name = "语文" }, SelectVersion = new CourseInfo { Id = "v", Name = "人教版" },
                SelectChapter = lesson, ChapterId = lesson.Id, ClassInfos = new List<ClassInfo> { new ClassInfo { Id = "k1", Name = "一班", PersonNum = 40 } }
            };

            var json = JObject.Parse(info.JsonSerializeObject());
            // courseVersion holds the version's Id, "v". chapterFullName joins the chapter names
            // root first with "->".
            Assert.Equal(("c", "语文", "v", "l2", "第一单元->第二课"),
                ((string)json["courseId"], (string)json["courseName"], (string)json["courseVersion"], (string)json["chapterId"], (string)json["chapterFullName"]));
            Assert.Equal(40, (int)json["classInfos"][0]["personNum"]);
            // Neither SelectCourse nor SelectChapter appears as a key in the JSON.
            Assert.Null(json["SelectCourse"] ?? json["SelectChapter"]);
            // GetHierarchy on the lesson yields its chain from the root down: u1 and then l2.
            Assert.Equal(new[] { "u1", "l2" }, ((ITreeViewItemModel)lesson).GetHierarchy().Cast<Chapter>().Select(c => c.Id));
        }
    }
}
