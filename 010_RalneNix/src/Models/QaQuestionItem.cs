/*
 * Holds one classroom question as the student client sees it: server fields such as task id, type,
 * options and end time, plus local state for the student's choices and the submit outcome. The
 * constructor builds option labels from a question type and an option count. CopyResult gathers
 * selections into ListCheck, and GetResult renders them as text. QAService.Submit sends ListCheck
 * and records IsSubmitSuc and ErrMsg back on the item.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using RalneNix.Enums;

namespace RalneNix.Models
{
    public class QaQuestionItem
    {
        /// <summary>
        /// 编号
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// 任务Id
        /// </summary>
        [JsonProperty("classQATaskId")]
        public string TaskId { get; set; }

        /// <summary>
        /// 老师姓名
        /// </summary>
        [JsonProperty("creatUserName")]
        public string TeacherName { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonProperty("endTime")]
        public long? EndTime { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty("questionType")]
        public QuestionType QuestionType { get; set; }

        /// <summary>
        /// 选项个数
        /// </summary>
        [JsonProperty("answerOptions")]
        public List<string> AnswerOptions { get; set; }

        /// <summary>
        /// 提交结果
        /// </summary>
        public QaSubmitType Qasubtype { get; set; }
        /// <summary>
        /// 是否已经提交
        /// </summary>
        public bool IsSubmit { get; set; }
        /// <summary>
        /// 是否已经隐藏
        /// </summary>
        public bool IsSubmitHide { get; set; }

        /// <summary>
        /// 是否已经提交成功
        /// </summary>
        public bool IsSubmitSuc { get; set; }

        /// <summary>
        /// 提交后信息提示
        /// </summary>
        public string ErrMsg { get; set; }
        /// <summary>
        /// 选择情况
        /// </summary>
        public List<string> ListCheck { get; set; }

        //拷贝数据
        public void CopyResult(List<string> result)
        {
            // CopyResult moves rather than copies: entries are appended to ListCheck without
            // clearing or de-duplicating, and the caller's list is then emptied. Calling it twice
            // with ["A"] leaves ListCheck as ["A","A"].
            if (result == null)
            { return; }
            if (ListCheck == null)
                ListCheck = new List<string>();

            foreach (var check in result)
            {
                ListCheck.Add(check);
            }
            result.Clear();
            string tempStr = "当前选择：";
            foreach (string s in ListCheck)
            {
                tempStr += (s + " ");
            }
            // The traced line lists the current choices, each followed by a space.
            Trace.WriteLine(tempStr);

        }

        public string GetResult(string strsplit = " ")
        {
            string cvstr = "";
            if (ListCheck != null)
            {
                foreach (var str in ListCheck)
                {
                    // Every entry is followed by the separator, including the last: ["A","C"]
                    // gives "A C ", and a null ListCheck gives an empty string.
                    cvstr = cvstr + str + strsplit;
                }
            }

            return cvstr;
        }



        /// <summary>
        /// 类型+选项个数+老师名字+限制的时间+uid
        /// </summary>
        /// <param name="qtype"></param>
        /// <param name="ctype"></param>
        /// <param name="username"></param>
        /// <param name="uid"></param>
        public QaQuestionItem(QaType qtype, QaCountType ctype, string username = "张三三", string uid = "", int limit = 180)
        {
            // The cast keeps the numeric value, so QaSingle, QaMulti and QaRightCheck become the
            // QuestionType values 0, 1 and 2.
            QuestionType = (QuestionType)qtype;

            if (AnswerOptions == null)
                AnswerOptions = new List<string>();

            switch (qtype)
            {
                case QaType.QaSingle:
                case QaType.QaMulti:
                    {
                        char tempchar = 'A';
                        // Option labels are consecutive letters from A: QaCountFour (4) gives A,
                        // B, C, D and QaCountEight gives A to H. The true/false case ignores
                        // ctype.
                        for (int i = 0; i < (int)ctype; i++)
                        {
                            AnswerOptions.Add($"{(char)(tempchar + i)}");
                        }
                    }
                    break;
                case QaType.QaRightCheck:
                    AnswerOptions.Add("对");
                    AnswerOptions.Add("错");
                    break;
            }

            //转换类型
            EndTime = limit;
            TeacherName = username;
            Id = uid;
        }


    }
}
