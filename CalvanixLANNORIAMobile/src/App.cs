/*
 * Initialize sets up app-wide startup behavior. It first subscribes a handler that marks every
 * unobserved task exception as observed. It then starts an IStorageService deletion of stored
 * ContentServiceEntity records with a 14-day span and does not await it.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile
{
    public class App
    {
        #region Constructors

        public App()
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the app.
        /// </summary>
        public static void Initialize()
        {
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            ServiceLocator.Instance.Get<IStorageService>().DeleteAllAsync<ContentServiceEntity>(TimeSpan.FromDays(14));
        }

        #endregion

        #region Private methods

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed keeps a faulted task that nobody awaited from being
            // treated as unhandled.
            e.SetObserved();
        }

        #endregion
    }
}
