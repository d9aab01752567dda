/*
 * Logout reply envelope with a numeric code, a message and an untyped result; unlike the login
 * reply it has no ok flag.
 */
using System.Windows;
using SolreVia.ViewModel;

namespace SolreVia.Common
{
    public class LoginoutResultJson
    {
        public int code { get; set; }
        public string msg { get; set; }
        public object result { get; set; }
    }
}
