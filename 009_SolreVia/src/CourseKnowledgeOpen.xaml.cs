/*
 * Hosts a course-selection window that an embedded page drives through a JsCourseSelect object.
 * InitAction wires that object's three callbacks so each script call is moved onto the window's
 * dispatcher, then opens course design, confirms a selection or cancels. Confirming parses the
 * page's JSON and writes the chosen course, chapter, version and breadcrumb name into the shared
 * RalneNixHelper.curKnowledge. It then ensures the chapter's local folder exists, raises
 * M_Action_ConfirmSelect and closes. A separate helper can launch an external course-design
 * executable that is configured in app settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Model.Login;
using CefSharp;
using Newtonsoft.Json;
using Process = System.Diagnostics.Process;
using SolreVia.Common;
using SolreVia.Model;
using SolreVia.Server;
using System.Configuration;
using RalneNix.Models;

namespace SolreVia
{
	/// <summary>
	/// CourseKnowledgeOpen.xaml 的交互逻辑
	/// </summary>
	public partial class CourseKnowledgeOpen : Window
	{
		/// <summary>
		/// Raised with true just before the window closes, when the page asks to open course
		/// design.
		/// </summary>
		public Action<bool> M_Action_OpenCourseDesign;
		public Action<bool> M_Action_ConfirmSelect;
		public Action<string> M_Action_CannelSelect;

		private string _webUrl;

		private Process _courseDesignProcess;

		public CourseKnowledgeOpen()
		{
			InitializeComponent();
			this.Closed += OnClosed;
			this.PreviewKeyDown += OnKeyDown;
		}

		private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
		{
			CloseWin();
		}

		private void CloseWin()
		{
			this.Close();
		}

		private void OnClosed(object sender, EventArgs e)
		{
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
		}

		private void InitAction(JsCourseSelect cbj)
		{
			// Script-bound callbacks can arrive off the UI thread, so each handler goes through
			// Dispatcher.Invoke before touching the window or shared state; Invoke blocks the
			// calling thread until that UI work finishes.
			cbj.M_Action_OpenCourseDesign = (options, javascriptCallback) =>
			{
				this.Dispatcher.Invoke(new Action(() => { OpenCourseDesign(); }));
			};

			cbj.M_Action_ConfirmSelect = (options, javascriptCallback) =>
			{
				this.Dispatcher.Invoke(new Action(() => { ConfirmSelect(options, javascriptCallback); }));
			};

			cbj.M_Action_CancelSelect = ((isOK) =>
			{
				this.Dispatcher.Invoke(new Action(() => { this.CancelSelect(); }));
			});
		}

		private void ConfirmSelect(string options, IJavascriptCallback javascriptCallback)
		{
			var requestObj = ServiceHelper.GetjsonModel<CourseKnowledgeOptions>(options);
			if (RalneNix.RalneNixHelper.curKnowledge == null)
			{
				RalneNix.RalneNixHelper.curKnowledge = new SelectCourseKnowledge();
			}

			RalneNix.RalneNixHelper.curKnowledge.chapter = requestObj.chapter;
			RalneNix.RalneNixHelper.curKnowledge.id = requestObj.course;
			RalneNix.RalneNixHelper.curKnowledge.version = requestObj.version;

			// Builds a breadcrumb from the payload names in order, e.g. ["Unit 1", "Lesson 2"]
			// gives "Unit 1 >> Lesson 2"; an empty list leaves the previous chapterName in place.
			for (int i = 0; i < requestObj.playload.Count; i++)
			{
				if (i == 0)
				{
					RalneNix.RalneNixHelper.curKnowledge.chapterName = requestObj.playload[i].name;
				}
				else
				{
					RalneNix.RalneNixHelper.curKnowledge.chapterName = RalneNix.RalneNixHelper.curKnowledge.chapterName + " >> " + requestObj.playload[i].name;
				}
			}

			var dir = DesigenPanelServer.GetChapterLocalDir(RalneNix.RalneNixHelper.curKnowledge.chapter);
			RalneNix.RalneNixHelper.curKnowledge.witeboardLocalDir = dir;
			if (!Directory.Exists(RalneNix.RalneNixHelper.curKnowledge.witeboardLocalDir))
			{
				Directory.CreateDirectory(RalneNix.RalneNixHelper.curKnowledge.witeboardLocalDir);
			}

			// The subscriber runs after curKnowledge is filled and the folder exists, and before
			// the window closes.
			M_Action_ConfirmSelect?.Invoke(requestObj.isChecked);
			CloseWin();
		}

		private void CancelSelect()
		{
			CloseWin();
		}

		private void OpenCourseDesign()
		{
			M_Action_OpenCourseDesign?.Invoke(true);
			CloseWin();
		}

		private bool OpenCourseDesignProcess(LoginResultParam param)
		{
			try
			{
				var coursePath = ConfigurationManager.AppSettings["courseDesignPath"];
				if (string.IsNullOrEmpty(coursePath))
				{
					return false;
				}

				var filePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, coursePath);
				if (!File.Exists(filePath))
				{
					return false;
				}

				var currentPid = Process.GetCurrentProcess().Id;

				var jsonParam = JsonConvert.SerializeObject(param);
				// Each argument is wrapped in double quotes and the JSON's own quotes are doubled,
				// so {"a":1} is passed as "{""a"":1}" and stays a single argument when the command
				// line is split.
				var args = string.Join(" ", new[] { currentPid.ToString(), Constant.H5Url, Constant.RedirectUrl, jsonParam.Replace("\"", "\"\"") }.Select(arg => $"\"{arg}\""));
				_courseDesignProcess = Process.Start(filePath, args);
				return true;
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}
	}
}
