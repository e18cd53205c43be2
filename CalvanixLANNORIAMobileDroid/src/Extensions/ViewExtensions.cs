/*
 * Extension helpers for Android views. They enumerate a ViewGroup's children, tie ReactiveUI
 * view-model values to error text, progress indicators and snackbars, and set up password fields,
 * WebViews and RecyclerViews. Some helpers load resources through
 * CrossCurrentActivity.Current.Activity, so a current activity must be set when they run. The
 * Subscribe helpers return an IDisposable that the caller disposes to stop the updates.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Runtime;
using Android.Content.Res;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using AndroidX.AppCompat.Content.Res;
using AndroidX.AppCompat.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using Plugin.CurrentActivity;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Fragments;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.ItemDecorations;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Calligraphy;
using IDisposable = System.IDisposable;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using System.Threading;
using Android.OS;

namespace Calvanix.LANNORIA.Mobile.Droid.Extensions
{
  public static class ViewExtensions
  {
    /// <summary>
    /// Lazy enumeration that reads ChildCount at every step, so adding or removing children while
    /// iterating changes what is yielded.
    /// </summary>
    public static IEnumerable<View> Children(this ViewGroup viewGroup)
    {
      for(var i = 0; i < viewGroup.ChildCount; i++)
        yield return viewGroup.GetChildAt(i);
    }

    /// <summary>
    /// Skips any child that is not a T, so the result can be shorter than ChildCount.
    /// </summary>
    public static IEnumerable<View> ChildrenOfType<T>(this ViewGroup viewGroup) where T : View
    {
      for(var i = 0; i < viewGroup.ChildCount; i++)
        if(viewGroup.GetChildAt(i) is T child)
          yield return child;
    }

    public static void BindError<T>(this IViewFor<T> view, Expression<Func<T, string>> vmPropertySelector,
      TextInputLayout textInputLayout) where T : class
    {
      // A missing message turns the error display off by disabling ErrorEnabled. Any other value
      // is shown as the error text. The subscription is not returned, so it stays active as long
      // as the view model's observable does.
      view.ViewModel.WhenAnyValue(vmPropertySelector).Subscribe(x =>
      {
        if(x.IsMissing())
          textInputLayout.ErrorEnabled = false;
        else
          textInputLayout.Error = x;
      });
    }

    public static void UsePasswordInputType(this AppCompatEditText editText)
    {
      // Loads the font at the default path from the Calligraphy configuration, so the password
      // field matches the app's default font.
      var tf = Typeface.CreateFromAsset(CrossCurrentActivity.Current.Activity.Assets,
        CalligraphyConfig.Get().FontPath);
      editText.SetTypeface(tf, TypefaceStyle.Normal);
      // Replaces the whole input type, so any flags set earlier in the layout are dropped;
      // characters are masked by the transformation method below.
      editText.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword | InputTypes.TextFlagNoSuggestions;
      editText.TransformationMethod = PasswordTransformationMethod.Instance;
    }

    public static void EnablePasswordToggle(this TextInputLayout inputLayout)
    {
      // Shows an eye icon tinted with colorPrimary as the show/hide password toggle.
      inputLayout.SetPasswordVisibilityToggleDrawable(Resource.Drawable.ic_eye);
      inputLayout.SetPasswordVisibilityToggleTintList(
        AppCompatResources.GetColorStateList(CrossCurrentActivity.Current.Activity, Resource.Color.colorPrimary));
      inputLayout.PasswordVisibilityToggleEnabled = true;
    }

    public static void SetDefaultLayerType(this WebView webView)
    {
      // Uses a hardware layer on KitKat (API 19) and newer and a software layer on older versions.
      var layerType = Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat
        ? LayerType.Hardware
        : LayerType.Software;
      webView.SetLayerType(layerType, null);
    }

    public static void Render(this WebView webView, string data, string style = null)
    {
      // Missing data leaves the WebView untouched, so any earlier content stays on screen.
      if(data.IsPresent())
      {
        // The default style declares the font from fonts/mint_regular.otf. Any style passed in
        // replaces this whole block instead of adding to it.
        style = style ?? "<style type=\"text/css\"><!-- " +
                "@font-face { font-family: 'Mint-Regular'; src: url('fonts/mint_regular.otf'); } " +
                "html, body { width: 100%; height: 100%; padding: 0; margin: 0; " +
                "font-family: 'Mint-Regular'; font-size: 16px; color: #565656; line-height: 115%; } --></style>";
        // The asset base URL lets relative paths such as the font url resolve into the app's
        // assets folder.
        webView.LoadDataWithBaseURL("file:///android_asset/", style + data, "text/html", null, null);
      }
    }

    /// <summary>
    /// Turns on JavaScript and the app cache, hides scrollbars and overscroll glow, and sets the
    /// layer type only when asked. Without a client argument an InterceptingWebViewClient is
    /// installed.
    /// </summary>
    public static void UseDefaultSettings(this WebView webView, WebViewClient webViewClient = null,
      bool useHardwareLayerType = false)
    {
      webView.OverScrollMode = OverScrollMode.Never;
      webView.Settings.JavaScriptEnabled = true;
      webView.VerticalScrollBarEnabled = false;
      webView.HorizontalScrollBarEnabled = false;
      webView.Settings.CacheMode = CacheModes.Default;
      webView.Settings.SetAppCacheEnabled(true);
      if(useHardwareLayerType)
        webView.SetDefaultLayerType();
      webView.SetWebViewClient(webViewClient ?? new InterceptingWebViewClient());
    }
    
    public static T GetTag<T>(this Marker marker)
    {
      // The marker's Tag must have been set as a JavaObject<T>. Any other tag type makes the cast
      // throw InvalidCastException.
      return ((JavaObject<T>) marker.Tag).Value;
    }

    public static void SetAdapter(this RecyclerView recyclerView, RecyclerView.Adapter adapter,
      ItemDecorationType decorationType, LinearLayoutOrientation orientation = LinearLayoutOrientation.Vertical,
      RecyclerView.LayoutManager layoutManager = null)
    {
      // The layout manager and decoration are set only when the RecyclerView has no layout manager
      // yet. Later calls just swap the adapter without stacking more decorations, and they ignore
      // the layoutManager argument.
      if(recyclerView.GetLayoutManager() == null)
      {
        layoutManager = layoutManager ?? new LinearLayoutManager(recyclerView.Context, (int) orientation, false)
        {
          AutoMeasureEnabled = true
        };
        recyclerView.SetLayoutManager(layoutManager);
        // Any decoration type other than Line or Space adds no decoration.
        switch (decorationType)
        {
          case ItemDecorationType.Line:
              recyclerView.AddItemDecoration(new ItemDecorations.DividerItemDecoration(recyclerView.Context, orientation));
              break;
          case ItemDecorationType.Space:
              recyclerView.AddItemDecoration(new SpacingItemDecoration(8,
                  orientation));
              break;
        }
      }

      recyclerView.SetAdapter(adapter);
    }
      
    /// <summary>
    /// Same flow as SetAdapter, but it uses the X variants of the divider and spacing decorations.
    /// </summary>
    public static void SetAdapterX(this RecyclerView recyclerView,

        RecyclerView.Adapter adapter,

        ItemDecorationType decorationType, 

        LinearLayoutOrientation orientation = LinearLayoutOrientation.Vertical,

        RecyclerView.LayoutManager layoutManager = null)

    {

        if (recyclerView.GetLayoutManager() == null)

        {

            layoutManager = layoutManager ?? new LinearLayoutManager(recyclerView.Context, (int)orientation, false)

            {

                AutoMeasureEnabled = true

            };

            recyclerView.SetLayoutManager(layoutManager);

            switch (decorationType)

            {

                case ItemDecorationType.Line:

                    recyclerView.AddItemDecoration(new DividerItemDecorationX(recyclerView.Context, orientation));

                    break;

                case ItemDecorationType.Space:

                    recyclerView.AddItemDecoration(new SpacingItemDecorationX(8,

                        orientation));

                    break;

            }

        }



        recyclerView.SetAdapter(adapter);

    }
      
    public static IDisposable SubscribeOnExceptionThrown<T>(this T viewModel) where T : ReactiveObject, IExceptionThrownNotifier
    {
      // Shows an indefinite snackbar for each new message. Null or empty messages, such as the
      // value after an error is cleared, show nothing.
      return viewModel.WhenAnyValue(vm => vm.ExceptionThrown).Subscribe(exceptionThrown =>
      {
        if(exceptionThrown.IsMissing())
          return;
        new SnackbarBuilder().SetText(exceptionThrown).SetDuration(Snackbar.LengthIndefinite).Show();
      });
    }

    public static IDisposable SubscribeOnExceptionThrown<T>(this T viewModel,
      RecoverableExceptionView exceptionView) where T : ReactiveObject, IExceptionThrownNotifier
    {
      // Sends each new message to the exception view instead of a snackbar. Missing messages are
      // ignored.
      return viewModel.WhenAnyValue(vm => vm.ExceptionThrown).Subscribe(exceptionThrown =>
      {
        if(exceptionThrown.IsMissing())
          return;
        exceptionView.SetMessage(exceptionThrown);
      });
    }

    public static IDisposable SubscribeOnExceptionThrown<T>(this T viewModel,
      RecoverableExceptionView exceptionView, Func<ViewStates> contentVisibilityFunc) where T : ReactiveObject, IExceptionThrownNotifier
    {
      return viewModel.WhenAnyValue(vm => vm.ExceptionThrown).Subscribe(exceptionThrown =>
      {
        if(exceptionThrown.IsMissing())
          return;
        // Content visibility is checked when each message arrives. Visible content gets a snackbar
        // on top, and hidden content shows the message in the exception view.
        if(contentVisibilityFunc() == ViewStates.Visible)
          new SnackbarBuilder().SetText(exceptionThrown).SetDuration(Snackbar.LengthIndefinite).Show();
        else
          exceptionView.SetMessage(exceptionThrown);
      });
    }

    public static IDisposable SubscribeOnRefresh<T>(this T viewModel, View progressBar) where T : ReactiveObject, IRefreshable
    {
      // The progress view is Visible while refreshing and Gone otherwise, so it takes no space
      // when idle.
      return viewModel.WhenAnyValue(vm => vm.IsRefreshing)
        .Subscribe(isRefreshing => progressBar.Visibility = isRefreshing ? ViewStates.Visible : ViewStates.Gone);
    }

    public static IDisposable SubscribeOnRefresh<T>(this T viewModel, SwipeRefreshLayout swipeRefreshLayout)
      where T : ReactiveObject, IRefreshable
    {
      return viewModel.WhenAnyValue(x => x.IsRefreshing).Subscribe(isRefreshing => swipeRefreshLayout.Refreshing = isRefreshing);
    }

    public static void SetAction(this AppCompatButton appCompatButton, int textResourseId, EventHandler clickEventHandler)
    {
      // A resource id of 0 hides the button. A valid text with a null handler shows the button but
      // disables it.
      if(textResourseId == 0)
      {
        appCompatButton.Visibility = ViewStates.Gone;
        return;
      }

      appCompatButton.Visibility = ViewStates.Visible;
      appCompatButton.SetText(textResourseId);
      if(clickEventHandler == null)
      {
        appCompatButton.Enabled = false;
        return;
      }

      appCompatButton.Enabled = true;
      // Each call adds one more handler, and handlers from earlier calls stay attached.
      appCompatButton.Click += clickEventHandler;
    }

    public static void SetPaddingBottom(this CardView cardView, View spaceFiller)
    {
      // Flag for the one-shot layout callback. CompareExchange lets only the first GlobalLayout
      // callback set the padding and unsubscribe.
      var eventRaised = 0;

      // The handler only listens for the filler's first layout pass. It changes the card's bottom
      // padding, not the filler.
      spaceFiller.ViewTreeObserver.GlobalLayout += GlobalLayout;
      
      void GlobalLayout(object sender, EventArgs e)
      {
        if(Interlocked.CompareExchange(ref eventRaised, 1, 0) == 0)
        {
          var spaceHeight = spaceFiller.Height;
          // GetDimension returns pixels as a float, and the cast truncates them, so for example
          // 16.5 becomes 16.
          var dimension = (int) CrossCurrentActivity.Current.Activity.Resources.GetDimension(Resource.Dimension.standard_width_space);
          if(cardView.PaddingBottom != dimension)
            cardView.SetPadding(cardView.PaddingLeft, cardView.PaddingTop, cardView.PaddingRight, dimension);
          spaceFiller.ViewTreeObserver.GlobalLayout -= GlobalLayout;
        }
      }
    }

    public static void SetWidth(this View view, int width)
    {
      // LayoutParameters must be non-null, which means the view already has layout params.
      // Assigning them back is what applies the new width.
      var layoutParams = view.LayoutParameters;
      layoutParams.Width = width;
      view.LayoutParameters = layoutParams;
    }

    public static void SetHeight(this View view, int height)
    {
      // Same as SetWidth but for the height. This needs existing layout params too.
      var layoutParams = view.LayoutParameters;
      layoutParams.Height = height;
      view.LayoutParameters = layoutParams;
    }
  }
}
