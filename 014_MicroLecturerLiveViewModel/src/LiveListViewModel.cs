/*
 * Declares LiveListViewModel as an IViewModel with no members, so it holds no state or behaviour;
 * none of the imported namespaces are used in its body.
 */
using Common.Log;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using MicroLecturerLive.Models;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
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
