// Loopback stand-in for the product's classroom-question web API (server not available): an HttpListener on 127.0.0.1
// serving the classqa endpoints QAService calls, with the tasks, answers and classes kept in memory.
// The caller is named by its access_token (the token is the user's name); replies are {status (200 ok), message, result}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClassQaServer
{
    public sealed class QaServer : IDisposable
    {
        class QaTask
        {
            public string Id, Teacher;
            public int QuestionType;
            public List<string> Options, ClassIds;
            public DateTime EndTime;
            public bool Ended;
            public readonly Dictionary<string, List<string>> Answers = new Dictionary<string, List<string>>();
        }

        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, string[]> _classStudents;
        readonly List<QaTask> _tasks = new List<QaTask>();
        public string Address { get; }

        /// <param name="classStudents">class id → the names of its students</param>
        public QaServer(Dictionary<string, string[]> classStudents)
        {
            _classStudents = classStudents;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                object result;
                int status = 200;
                string message = null;
                lock (_tasks)
                {
                    try { result = Handle(ctx.Request, body); }
                    catch (Exception ex) { result = null; status = 500; message = ex.Message; }
                }
                var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { status, message, result }));
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        object Handle(HttpListenerRequest request, string body)
        {
            var user = request.QueryString["access_token"];
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            var route = string.Join("/", path.Take(2));
            var running = _tasks.LastOrDefault(t => !t.Ended && t.EndTime > DateTime.Now);
            switch (route)
            {
                case "classqa/release":
                    {
                        var json = JObject.Parse(body);
                        var task = new QaTask
                        {
                            Id = Guid.NewGuid().ToString("N"), Teacher = user,
                            QuestionType = (int)json["QuestionType"],
                            Options = json["AnswerOptions"].ToObject<List<string>>(),
                            ClassIds = json["ClassIds"]?.ToObject<List<string>>() ?? new List<string>(),
                            EndTime = DateTime.Now.AddMinutes((int)json["ExpiredTime"])
                        };
                        _tasks.Add(task);
                        return Status(task);
                    }
                case "classqa/in-answer-classqa-id":
                    return running?.Id;
                case "classqa/in-end-classqa-id":
                    return _tasks.LastOrDefault(t => t.Ended || t.EndTime <= DateTime.Now)?.Id;
                case "classqa/in-answer-classqa":
                    return Status(Find(path[2]));
                case "classqa/end":
                    Find(path[2]).Ended = true;
                    return null;
                case "classqa/submit-answer":
                    {
                        var json = JObject.Parse(body);
                        var task = Find((string)json["TaskId"]);
                        if (task.Ended || task.EndTime <= DateTime.Now) throw new InvalidOperationException("答题已结束");
                        task.Answers[user] = json["answers"].ToObject<List<string>>();
                        return null;
                    }
                case "classqa/syn-start":
                    {
                        var json = JToken.Parse(body);
                        // GetClassStudentCount posts the class ids alone and reads the number of their students.
                        if (json is JArray classIds)
                        {
                            return Students(classIds.ToObject<List<string>>()).Count;
                        }
                        // SynStart: the partner teacher's classes join the published task, so their students answer it too.
                        var task = Find((string)json["ClassQATaskId"]);
                        task.ClassIds = task.ClassIds.Union(json["ClassIds"].ToObject<List<string>>()).ToList();
                        return null;
                    }
                case "classqa/joiners":
                    if (path[2] == "in-answer-classqa-tasks")
                    {
                        return _tasks.Where(t => !t.Ended && t.EndTime > DateTime.Now && Students(t.ClassIds).Contains(user) && !t.Answers.ContainsKey(user))
                            .Select(t => new
                            {
                                id = t.Id, classQATaskId = t.Id, creatUserName = t.Teacher, questionType = t.QuestionType, answerOptions = t.Options,
                                endTime = (long)(t.EndTime.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds
                            }).ToList();
                    }
                    {
                        var task = Find(path[2]);
                        bool isCommit = bool.Parse(path[3]);
                        int page = int.Parse(path[4]), size = int.Parse(path[5]);
                        var names = Students(task.ClassIds).Where(s => task.Answers.ContainsKey(s) == isCommit).ToList();
                        return new
                        {
                            content = names.Skip(page * size).Take(size).Select(s => new { joinerName = s }).ToList(),
                            totalElements = names.Count, totalPages = (names.Count + size - 1) / size
                        };
                    }
                default:
                    throw new InvalidOperationException("no such endpoint: " + request.Url.AbsolutePath);
            }
        }

        QaTask Find(string id) => _tasks.First(t => t.Id == id);

        List<string> Students(IEnumerable<string> classIds) => classIds.SelectMany(c => _classStudents.TryGetValue(c, out var s) ? s : new string[0]).Distinct().ToList();

        object Status(QaTask task)
        {
            var students = Students(task.ClassIds);
            int submitted = students.Count(task.Answers.ContainsKey);
            return new
            {
                taskId = task.Id, surplusTime = task.Ended ? 0 : Math.Max(0, (int)(task.EndTime - DateTime.Now).TotalSeconds),
                notSubmittedNum = (students.Count - submitted).ToString(), submittedNum = submitted.ToString()
            };
        }

        public void Dispose() => _listener.Close();
    }
}
