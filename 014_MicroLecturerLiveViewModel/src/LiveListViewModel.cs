using Common.CommonLibrary.Enum;
using Common.Log;
using Common.Mvvm.Model;
using DialogView.ViewModel;
using Common.ServiceLocator;
using MicroLecturerLive.Common.Utils;
using MicroLecturerLive.IServices.LIVE;
using MicroLecturerLive.Models;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Common;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.Models.Network.Live;
using MicroLecturerLive.Models.Network.Response.Live;
using MicroLecturerLive.Models.Network.Response.LivingLesson;
using MicroLecturerLive.Models.Network.Requset.Live;
using MicroLecturerLive.Utils;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System.Windows;
using Common.ServiceWeb;

namespace MicroLecturerLive.ViewModel
{
    public class LiveListViewModel : IViewModel
    {
   
    }
}
