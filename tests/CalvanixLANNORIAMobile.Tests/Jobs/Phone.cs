using System;
using System.IO;
using System.Linq;
using AndroidHost;
using Calvanix.LANNORIA.Mobile.Helpers;
using CalvanixLANNORIAMobile.Tests.Remote;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    /// <summary>
    /// The app as a user has it: started the way the host starts it, against the stand-in server,
    /// driven with the host's commands. Each test begins with the seed's data and no one signed in.
    /// </summary>
    public static class Phone
    {
        public const string Number = "9780000001";
        public const string Password = "123456";

        private static Finger _finger;

        /// <summary>Fresh server data, signed out, the app on its first screen.</summary>
        public static Finger Start()
        {
            RemoteServer.Restart();
            Settings.Authorization = null;
            Plugin.Settings.CrossSettings.Current.Clear();
            if (_finger == null)
            {
                _finger = new Finger();
                _finger.Start();
            }
            else
            {
                _finger.Restart();
            }
            return _finger;
        }

        /// <summary>Signs in through the sign-in screen; returns the screen shown after it.</summary>
        public static string SignIn(string number = Number, string password = Password)
        {
            var finger = Start();
            finger.Execute("menu menu_guest_login");
            finger.Execute("type phoneNumberInput +7" + number);
            finger.Execute("type passwordInput " + password);
            return finger.Execute("tap loginButton");
        }

        /// <summary>What the host prints for a link the app handed to another app (browser, maps), before its address.</summary>
        public const string Opened = "== opened: android.intent.action.VIEW ";

        /// <summary>Runs the commands in turn and returns the last screen.</summary>
        public static string Do(params string[] commands) => commands.Select(_finger.Execute).ToList().LastOrDefault();
    }

    [CollectionDefinition(nameof(Phone), DisableParallelization = true)]
    public class PhoneCollection
    {
    }
}
