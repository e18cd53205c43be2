/*
 * Generic base for fragments bound to a view model of type T, which is created with new T() on
 * first access. Subscriptions have two lifetimes: those made in OnStart are kept in
 * _startSubscriptions and disposed in OnStop. Those that subclasses add to Subscriptions are
 * disposed only in OnDestroy.
 */
using ReactiveUI;
using Square.Picasso;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class RoutableFragment<T> : RoutableFragment, IViewFor<T>, IActivatableView where T : BaseViewModel, new()
    {
        #region Public methods

        /// <summary>
        /// Resets the error and switch flags on every start, so a value left from an earlier visit
        /// does not fire again when the subscriptions below are created. They end in OnStop.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            ViewModel.ExceptionThrown = null;
            ViewModel.IsSwitchToMainUser = false;

            _startSubscriptions.Add
            (
                ViewModel.WhenAnyValue(vm => vm.IsSwitchToMainUser).Subscribe(isSwitchToMainUser =>
                {
                    if (isSwitchToMainUser)
                    {
                        // Routes to the main user as soon as the view model raises the flag.
                        SwitchToMainUser();
                    }
                }
            ));

            _startSubscriptions.Add
            (
                ViewModel.WhenAnyValue(vm => vm.AppException)
                .Subscribe(appException =>
                {
                    if (appException != null)
                    {
                        // Reports every non-null application error to the metric service while the
                        // fragment is started.
                        MainApplication.MetricService.RegisterError(appException.Message, appException.ExceptionApp);
                    }
                })
            );
        }

        public override void OnStop()
        {
            base.OnStop();
            // Clear disposes every subscription made in OnStart but keeps the container usable, so
            // the next OnStart can add to it again.
            _startSubscriptions.Clear();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.ExceptionThrown = null;

            // Subscriptions added anywhere else in the fragment are disposed only here.
            Unsubscribe();
        }

        protected void SwitchToMainUser()
        {
            Router.SwitchMainUser();
        }

        public void Unsubscribe()
        {
            if (_subscriptions == null)
            {
                return;
            }

            // Each disposal has its own try, so one throwing subscription does not stop the rest.
            // The list is not emptied afterwards.
            foreach (IDisposable disposable in _subscriptions)
            {
                try
                {
                    disposable.Dispose();
                }
                catch { }
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Created lazily, so reading it before any assignment yields a fresh T.
        /// </summary>
        public T ViewModel { get => _viewModel ?? (_viewModel = new T()); set => _viewModel = value; }

        public List<IDisposable> Subscriptions { get => _subscriptions ?? (_subscriptions = new List<IDisposable>()); set => _subscriptions = value; }
        /// <summary>
        /// A value of another type assigned through this non-generic view makes the cast throw.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (T)value; }

        private T _viewModel;
        private List<IDisposable> _subscriptions;
        private readonly CompositeDisposable _startSubscriptions = new CompositeDisposable();

        #endregion
    }
}
