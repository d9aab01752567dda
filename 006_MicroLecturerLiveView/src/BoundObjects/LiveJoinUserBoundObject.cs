/*
 * Adds nothing to LiveBoundObject, so pages bound to it get exactly the base bridge methods.
 */
using System.Windows;
using CefSharp;
using Common.CommonLibrary;
using CommonLibrary.CefSharp;
using Common.CommonLibrary.Extensions;
using Common.IM;
using Common.Log;
using Common.Model.Login;
using MicroLecturerLive.Services;
using Newtonsoft.Json;

namespace MicroLecturerLive.View.BoundObjects
{
    public class LiveJoinUserBoundObject : LiveBoundObject
    {
    }
}
