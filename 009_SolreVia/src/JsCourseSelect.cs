/*
 * Exposes openWindow, closeWindow and postData for the embedded page to call. Each forwards to the
 * matching delegate only if one is set, so calls made before the host assigns handlers are
 * dropped; closeWindow ignores its arguments.
 */
using CefSharp;
using Common.CommonLibrary;
using Newtonsoft.Json;
using System;

namespace SolreVia
{
	public class JsCourseSelect
	{
		public Action<string, IJavascriptCallback> M_Action_OpenCourseDesign;
		public Action<string, IJavascriptCallback> M_Action_ConfirmSelect;
		public Action<bool> M_Action_CancelSelect;

		public void openWindow(string options, IJavascriptCallback javascriptCallback)
		{
			M_Action_OpenCourseDesign?.Invoke(options, javascriptCallback);
		}

		public void closeWindow(string options, IJavascriptCallback javascriptCallback)
		{
			M_Action_CancelSelect?.Invoke(true);
		}

		public void postData(string options, IJavascriptCallback javascriptCallback)
		{
			M_Action_ConfirmSelect?.Invoke(options, javascriptCallback);
		}
	}
}
