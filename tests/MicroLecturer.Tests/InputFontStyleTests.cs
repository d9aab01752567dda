using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using MicroLecturer.Model;
using MicroLecturer.ViewModel;
using Xunit;

namespace MicroLecturer.Tests
{
    public class InputFontStyleTests
    {
        /// <summary>
        /// The member panel keeps MemberNodeVO items (WPF images), so Mono can't run its constructor: the panel is taken
        /// without it, and its own load step (InitInputFontStyle, which the constructor calls) is run by name.
        /// </summary>
        static FontStyleInfo Load(UserGroupViewModel panel)
        {
            typeof(UserGroupViewModel).GetMethod("InitInputFontStyle", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, null);
            return panel.FontStyleInfo;
        }

        [Fact]
        public void The_input_font_style_is_saved_in_the_user_settings_and_read_by_the_next_panel()
        {
            CommonDataHelper.UserDataSaveDir = Path.Combine(Path.GetTempPath(), "imuser-" + Guid.NewGuid().ToString("N"));
            try
            {
                var panel = (UserGroupViewModel)FormatterServices.GetUninitializedObject(typeof(UserGroupViewModel));
                Assert.Equal(14, Load(panel).FontSize);

                panel.FontStyleInfo = new FontStyleInfo { FontSize = 18, Foreground = "#FFFF0000", IsBold = true, IsUnderline = true };

                var next = Load((UserGroupViewModel)FormatterServices.GetUninitializedObject(typeof(UserGroupViewModel)));
                Assert.Equal((18, "#FFFF0000", true, false, true), (next.FontSize, next.Foreground, next.IsBold, next.IsItalic, next.IsUnderline));
            }
            finally
            {
                Directory.Delete(CommonDataHelper.UserDataSaveDir, true);
            }
        }
    }
}
